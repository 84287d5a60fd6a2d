using Integrador.Sincronismo.Models;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using MiveMexLibrary;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;

    /// <summary>
    /// Turnstile controller (module type 20) on a TCP connection to Ip:Porta. Commands go out as
    /// text lines ("COMANDO;arg;arg"); the controller answers each with one line, and reports a
    /// credential it read as "EVT;tipo;serial;contador", which raises EventoDispositivoNaoCadastrado.
    /// </summary>
    public class CatracaController : IDisposable
    {
        public enum LeituraEventoTipo
        {
            NAO_LIDOS = 0,
            TODOS = 1
        }

        public event EventoDispositivoNaoCadastrado EventoDispositivoNaoCadastrado;

        private readonly ControladoraCatraca catraca;
        private readonly object formHome;
        private readonly object sendLock = new object();
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;
        private CancellationTokenSource tokenSource;

        public CatracaController(ControladoraCatraca catraca, object formHome)
        {
            this.catraca = catraca;
            this.formHome = formHome;
        }

        public ControladoraCatraca GetCatraca()
        {
            return catraca;
        }

        public void Conectar()
        {
            try
            {
                Fechar();
                client = new TcpClient();
                client.Connect(catraca.Ip, int.Parse(catraca.Porta));
                var stream = client.GetStream();
                reader = new StreamReader(stream, Encoding.ASCII);
                writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
                LogManager.AddLogModuloStatus(catraca, ModuloStatus.CONECTADO, null);
            }
            catch (Exception ex)
            {
                LogManager.AddLogModuloStatus(catraca, ModuloStatus.DESCONECTADO, ex);
            }
        }

        /// <summary>Sends one command line and returns the answer line, or null when the controller can't be reached.</summary>
        private string Enviar(string comando)
        {
            lock (sendLock)
            {
                try
                {
                    if (client == null || !client.Connected) Conectar();
                    if (writer == null) return null;
                    writer.WriteLine(comando);
                    string resposta;
                    // event lines may arrive before the answer
                    while ((resposta = reader.ReadLine()) != null && resposta.StartsWith("EVT;"))
                    {
                        TratarEvento(resposta);
                    }
                    return resposta;
                }
                catch (Exception ex)
                {
                    LogManager.Add(catraca, LogTipo.EXCECAO, "Catraca - erro ao enviar " + comando + ": " + ex.Message);
                    LogManager.AddLogModuloStatus(catraca, ModuloStatus.DESCONECTADO, ex);
                    Fechar();
                    return null;
                }
            }
        }

        private bool EnviarOk(string comando)
        {
            return Enviar(comando)?.StartsWith("OK") == true;
        }

        private void TratarEvento(string linha)
        {
            var partes = linha.Split(';');
            if (partes.Length < 4) return;
            EventoDispositivoNaoCadastrado?.Invoke(new EventoCatraca
            {
                TipoDispositivo = byte.TryParse(partes[1], out var tipo) ? tipo : (byte)0,
                Serial = partes[2],
                Contador = partes[3]
            });
        }

        public void IniciarLeituraDeDispositivosControladora()
        {
            var resposta = Enviar("LER_DISPOSITIVOS");
            LogManager.Add(catraca, LogTipo.INFO, "Leitura de dispositivos da catraca: " + (resposta ?? "sem resposta"));
        }

        public void LerEventos(LeituraEventoTipo tipo)
        {
            lock (sendLock)
            {
                var resposta = Enviar("LER_EVENTOS;" + (int)tipo);
                // the answer is the number of event lines that follow
                if (int.TryParse(resposta?.Replace("OK;", ""), out int total))
                {
                    for (int i = 0; i < total; i++)
                    {
                        var linha = reader.ReadLine();
                        if (linha == null) break;
                        TratarEvento(linha);
                    }
                }
            }
        }

        public bool EscreverDataHora(DateTime dataHora)
        {
            return EnviarOk("DATA_HORA;" + dataHora.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public void TratarNumeroDeRegistro(ComandoModulo comando)
        {
            var resposta = Enviar("NUMERO_REGISTROS");
            LogManager.Add(catraca, LogTipo.INFO, "Número de registros da catraca: " + (resposta ?? "sem resposta"));
        }

        public bool Restart()
        {
            return EnviarOk("REINICIAR");
        }

        public bool DefinirModoRemoto()
        {
            return EnviarOk("MODO_REMOTO;" + (catraca.ValidacaoOnline ? 1 : 0));
        }

        public bool AcionarSaida(byte indice, byte rele, int tempo)
        {
            return EnviarOk($"ACIONAR;{indice};{rele};{tempo}");
        }

        public bool AcionarSaidaComIdentificacao(MiveMex.DB.Model.Dispositivo dispositivo, byte indice, byte rele)
        {
            return EnviarOk($"ACIONAR_ID;{indice};{rele};{dispositivo?.serial}");
        }

        /// <summary>Reads the controller's setup (mode, relays) into the log.</summary>
        public void LerSetup()
        {
            var resposta = Enviar("LER_SETUP");
            LogManager.Add(catraca, LogTipo.INFO, "Setup da catraca: " + (resposta ?? "sem resposta"));
        }

        public void LerDispositivos()
        {
            IniciarLeituraDeDispositivosControladora();
        }

        /// <summary>Answers the command with the number of credentials of the given type stored in the controller.</summary>
        public void LerQuantidadeDispositivos(int tipo, bool responderComando, MiveMex.WSAcesso.ComandoModulo comando)
        {
            var resposta = Enviar("NUMERO_REGISTROS;" + tipo);
            if (!responderComando || comando == null) return;
            try
            {
                comando.status = resposta == null ? 3 : 2;
                comando.resultado = resposta?.Replace("OK;", "") ?? "Sem resposta da catraca";
                comando.dt_fim = DateTime.Now;
                new MiveMex.WSAcesso.WSAcessoV3().atualizaComandoModulo(new MiveMex.WSAcesso.Requisicao { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa }, comando);
            }
            catch (Exception ex)
            {
                LogManager.Add(catraca, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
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
            tokenSource?.Cancel();
            Fechar();
        }
    }
}
