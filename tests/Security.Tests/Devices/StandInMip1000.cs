using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Security.Tests.Devices
{
    /// <summary>
    /// An access panel on 127.0.0.1 speaking the MIP 1000 frames: a 22-byte header (0xA6, version, address,
    /// command at 4, flag at 5, id 6-9, password 10-17, data size 18-19 little-endian) then the data and two
    /// checksum bytes. It keeps 162-byte user records by id (include, change, remove, search), answers the
    /// login and the sync with its counts, keeps tags (80-byte records: id, user id at 4, code at 8) the same way,
    /// and has no events (polls for one get no answer) or remotes. Replies go out one at a time.
    /// </summary>
    public sealed class StandInMip1000 : IDisposable
    {
        private const byte LOGIN = 0x4A, SINCRONISMO = 0x17, USUARIO = 0x01, TAG = 0x06, UID = 0x32, EVENTOS = 0x05;
        private const byte INCLUIR = 6, EXCLUIR = 7, ALTERAR = 8, BUSCAR = 9, SUCESSO = 10, IDENTIFICADOR_INVALIDO = 13, IDENTIFICADOR_RECUSADO = 14, AUTENTICACAO_INVALIDA = 15;

        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string login, senha;
        private readonly object sendLock = new object();
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public SortedDictionary<int, byte[]> Usuarios { get; } = new SortedDictionary<int, byte[]>();

        public SortedDictionary<int, byte[]> Tags { get; } = new SortedDictionary<int, byte[]>();

        public StandInMip1000(string login, string senha)
        {
            this.login = login;
            this.senha = senha;
            listener.Start();
            Task.Run(() => StandInTcpDevice.Aceitar(listener, client =>
            {
                lock (clients) clients.Add(client);
                Serve(client);
            }));
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public bool LoginAceito { get; private set; }

        /// <summary>The flag of its answer to the sync (a panel that refuses it answers with another).</summary>
        public byte FlagSincronismo { get; set; } = SUCESSO;

        public int PedidosDeEvento { get; private set; }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var pendente = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++) pendente.Add(buffer[i]);
                    // one request = header + data + 2 checksum bytes
                    while (pendente.Count >= 24)
                    {
                        int tamanho = pendente[18] | (pendente[19] << 8);
                        if (pendente.Count < 22 + tamanho + 2) break;
                        var frame = pendente.GetRange(0, 22 + tamanho).ToArray();
                        pendente.RemoveRange(0, 22 + tamanho + 2);
                        var resposta = Responder(frame);
                        if (resposta == null) continue;
                        lock (sendLock)
                        {
                            stream.Write(resposta, 0, resposta.Length);
                            // replies are read one per receive, so they must not run together
                            Thread.Sleep(300);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        private static byte[] Frame(byte comando, byte flag, byte[] dados)
        {
            dados = dados ?? new byte[0];
            var frame = new byte[22 + dados.Length];
            frame[0] = 0xA6;
            frame[1] = 2;
            frame[4] = comando;
            frame[5] = flag;
            frame[18] = (byte)(dados.Length & 0xff);
            frame[19] = (byte)(dados.Length >> 8);
            Array.Copy(dados, 0, frame, 22, dados.Length);
            return frame;
        }

        private byte[] Responder(byte[] frame)
        {
            byte comando = frame[4], flag = frame[5];
            var dados = new byte[frame.Length - 22];
            Array.Copy(frame, 22, dados, 0, dados.Length);
            switch (comando)
            {
                case LOGIN:
                    LoginAceito = Encoding.ASCII.GetString(dados, 0, 10).TrimEnd('\0') == login && Encoding.ASCII.GetString(dados, 10, 6).TrimEnd('\0') == senha;
                    return Frame(comando, LoginAceito ? SUCESSO : AUTENTICACAO_INVALIDA, null);
                case SINCRONISMO:
                    var contagens = new byte[48];
                    lock (Usuarios) BitConverter.GetBytes(Usuarios.Count).CopyTo(contagens, 4);
                    lock (Usuarios) BitConverter.GetBytes(Tags.Count).CopyTo(contagens, 12);
                    return Frame(comando, FlagSincronismo, contagens);
                case USUARIO:
                case TAG:
                    int id = BitConverter.ToInt32(dados, 0);
                    var registros = comando == USUARIO ? Usuarios : Tags;
                    lock (Usuarios)
                    {
                        if (!LoginAceito) return Frame(comando, AUTENTICACAO_INVALIDA, null);
                        switch (flag)
                        {
                            case INCLUIR:
                                if (registros.ContainsKey(id)) return Frame(comando, IDENTIFICADOR_RECUSADO, null);
                                registros[id] = dados;
                                return Frame(comando, SUCESSO, BitConverter.GetBytes(id));
                            case ALTERAR:
                                if (!registros.ContainsKey(id)) return Frame(comando, IDENTIFICADOR_INVALIDO, null);
                                registros[id] = dados;
                                return Frame(comando, SUCESSO, BitConverter.GetBytes(id));
                            case EXCLUIR:
                                return Frame(comando, registros.Remove(id) ? SUCESSO : IDENTIFICADOR_INVALIDO, null);
                            case BUSCAR:
                                return registros.TryGetValue(id, out var registro) ? Frame(comando, SUCESSO, registro) : Frame(comando, IDENTIFICADOR_INVALIDO, null);
                        }
                        return Frame(comando, 24, null);
                    }
                case UID:
                    return Frame(comando, SUCESSO, null);
                case EVENTOS:
                    PedidosDeEvento++;
                    // it records no events, so a poll for the next event gets no answer
                    return null;
                default:
                    // no events, remotes; everything else is acknowledged
                    return Frame(comando, flag == BUSCAR ? IDENTIFICADOR_INVALIDO : SUCESSO, null);
            }
        }

        /// <summary>A 162-byte user record laid out as the panel stores it (id, name at 16, apartment at 109, block at 135).</summary>
        public static byte[] Registro(int id, string nome, string bloco, string apto)
        {
            var r = new byte[162];
            BitConverter.GetBytes(id).CopyTo(r, 0);
            Encoding.ASCII.GetBytes(nome).CopyTo(r, 16);
            Encoding.ASCII.GetBytes(apto).CopyTo(r, 109);
            Encoding.ASCII.GetBytes(bloco).CopyTo(r, 135);
            return r;
        }

        /// <summary>Drops the open connections; it still accepts new ones.</summary>
        public void Derrubar()
        {
            lock (clients) foreach (var c in clients) c.Close();
        }

        public void Dispose()
        {
            listener.Stop();
            Derrubar();
        }
    }
}
