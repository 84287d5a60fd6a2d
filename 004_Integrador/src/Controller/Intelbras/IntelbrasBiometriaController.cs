using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Request = Integrador.Sincronismo.Models.Request;

namespace Integrador.Controller.Intelbras
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;

    /// <summary>
    /// Intelbras fingerprint/card reader (module type 90, models SS311/SS420) on a TCP connection to
    /// Ip:Porta. Commands go out as text lines and the reader answers "OK[;n]" or "ERRO;message";
    /// USUARIOS is answered with one line per user:
    /// "enroll;name;card;enabled(0/1);type(3 card, 5 fingerprint);template(base64)".
    /// </summary>
    public class IntelbrasBiometriaController : IDisposable
    {
        public class UsuarioBiometria
        {
            public int idwEnrollNumber { get; set; }
            public string sName { get; set; }
            public string sCardNumber { get; set; }
            public bool bEnabled { get; set; }
            public int tipoDispositivo { get; set; }
            public string template { get; set; }
        }

        private readonly IntelbrasBiometria biometria;
        private readonly object sendLock = new object();
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        public IntelbrasBiometriaController(IntelbrasBiometria biometria)
        {
            this.biometria = biometria;
        }

        public IntelbrasBiometria GetBiometria()
        {
            return biometria;
        }

        public bool Conectar()
        {
            lock (sendLock)
            {
                try
                {
                    Fechar();
                    client = new TcpClient();
                    client.Connect(biometria.Ip, int.Parse(biometria.Porta));
                    reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    LogManager.AddLogModuloStatus(biometria, ModuloStatus.CONECTADO, null);
                    return true;
                }
                catch (Exception ex)
                {
                    LogManager.AddLogModuloStatus(biometria, ModuloStatus.DESCONECTADO, ex);
                    Fechar();
                    return false;
                }
            }
        }

        /// <summary>Sends a command; returns the answer line and, for "OK;n", the n lines that follow.</summary>
        private List<string> Enviar(string comando)
        {
            lock (sendLock)
            {
                try
                {
                    if ((client == null || !client.Connected) && !Conectar()) return null;
                    writer.WriteLine(comando);
                    var resposta = reader.ReadLine();
                    if (resposta == null) throw new IOException("conexão encerrada");
                    var linhas = new List<string> { resposta };
                    var partes = resposta.Split(';');
                    if (partes[0] == "OK" && partes.Length > 1 && int.TryParse(partes[1], out int total))
                    {
                        for (int i = 0; i < total; i++) linhas.Add(reader.ReadLine());
                    }
                    else if (partes[0] != "OK")
                    {
                        LogManager.Add(biometria, LogTipo.ERRO, "Biometria Intelbras - " + comando.Split(';')[0] + ": " + resposta);
                    }
                    return linhas;
                }
                catch (Exception ex)
                {
                    LogManager.Add(biometria, LogTipo.EXCECAO, "Biometria Intelbras - " + ex.Message);
                    LogManager.AddLogModuloStatus(biometria, ModuloStatus.DESCONECTADO, ex);
                    Fechar();
                    return null;
                }
            }
        }

        private bool EnviarOk(string comando)
        {
            return Enviar(comando)?[0].StartsWith("OK") == true;
        }

        public List<UsuarioBiometria> GetAllUsers()
        {
            var linhas = Enviar("USUARIOS");
            if (linhas == null || !linhas[0].StartsWith("OK")) return null;
            var usuarios = new List<UsuarioBiometria>();
            foreach (var linha in linhas.Skip(1).Where(l => !string.IsNullOrEmpty(l)))
            {
                var c = linha.Split(';');
                if (c.Length < 6 || !int.TryParse(c[0], out int enroll)) continue;
                usuarios.Add(new UsuarioBiometria
                {
                    idwEnrollNumber = enroll,
                    sName = c[1],
                    sCardNumber = c[2],
                    bEnabled = c[3] == "1",
                    tipoDispositivo = int.TryParse(c[4], out int tipo) ? tipo : 0,
                    template = c[5]
                });
            }
            return usuarios;
        }

        public bool SetDateTime(DateTime dataHora)
        {
            return EnviarOk("DATA_HORA;" + dataHora.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public bool DeleteAllUsers()
        {
            return EnviarOk("APAGAR_TODOS");
        }

        private Request NovaRequest()
        {
            return new Request
            {
                token = GlobalVariables.Token,
                data = DateTime.Now.ToString("s"),
                versao = GlobalVariables.VERSAO,
                usuario = GlobalVariables.PessoaLogada?.pessoa,
                ip = biometria.Ip
            };
        }

        /// <summary>Sends every credential of the reader to the web service, one reading each.</summary>
        public void LerDispositivoToVDS()
        {
            var usuarios = GetAllUsers();
            if (usuarios == null) return;
            var request = NovaRequest();
            foreach (var usuario in usuarios)
            {
                SincronizacaoDados.postDispositivoLeitura(SincronizacaoDados.getToken(), request,
                    new DispositivoLeitura { token = SincronizacaoDados.getToken(), ip = biometria.Ip, dados = JsonConvert.SerializeObject(usuario) });
            }
            LogManager.Add(biometria, LogTipo.INFO, $"Biometria Intelbras - {usuarios.Count} credenciais enviadas");
        }

        /// <summary>Writes the reader's credentials to the audit file "ip_Leitura_credencial.txt".</summary>
        public void LerQuantidadeDispositivosArquivo()
        {
            var usuarios = GetAllUsers();
            if (usuarios == null) return;
            var lista = usuarios.Select(u => new AuditoriaController.DispositivoDevice
            {
                ativo = u.bEnabled,
                nome = u.sName,
                serial = u.tipoDispositivo == 3 ? u.sCardNumber : u.idwEnrollNumber.ToString(),
                user_id = u.idwEnrollNumber.ToString(),
                tipo_id = u.tipoDispositivo == 3 ? (int)TipoDispositivo.Tag : (int)TipoDispositivo.Biometria
            }).ToList();
            AuditoriaController.EscreverRelatorioAuditoria("\\" + biometria.Ip + "_Leitura_credencial.txt", new List<AuditoriaController.DispositivoAuditoria>(), lista);
        }

        /// <summary>Answers the command with the reader's counts: "0-users|3-cards|5-fingerprints".</summary>
        public void ReadAllUsers(ComandoModulo comando)
        {
            var usuarios = GetAllUsers();
            try
            {
                comando.status = usuarios == null ? 3 : 2;
                comando.resultado = usuarios == null ? "Não foi possível ler os usuários"
                    : $"0-{usuarios.Select(u => u.idwEnrollNumber).Distinct().Count()}|3-{usuarios.Count(u => u.tipoDispositivo == 3)}|5-{usuarios.Count(u => u.tipoDispositivo == 5)}";
                comando.dt_fim = DateTime.Now;
                SincronizacaoDados.postComandoModulo(SincronizacaoDados.getToken(), NovaRequest(), comando);
            }
            catch (Exception ex)
            {
                LogManager.Add(biometria, LogTipo.EXCECAO, "Biometria Intelbras - erro ao enviar contagem: " + ex.Message);
            }
        }

        private void Fechar()
        {
            try { client?.Close(); } catch { }
            client = null;
            reader = null;
            writer = null;
        }

        public void Dispose()
        {
            lock (sendLock) Fechar();
        }
    }
}
