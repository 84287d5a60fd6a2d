using Integrador.Connectivity;
using Integrador.Connectivity.SignalR.WebClient;
using Microsoft.Win32;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using MiveMex.Support.DataBase;
using System;
using System.Data.Entity.Migrations;
using System.Linq;

namespace Integrador.Controller
{
    /// <summary>
    /// Start of the program, called by MainWindow: the first steps read the settings, the last input defaults, the
    /// condominium and this workstation; RodarAplicacao then starts the background services.
    /// </summary>
    public static class SetUpController
    {
        /// <summary>
        /// Registry key of this installation; its "uuid" value is the workstation's serial_number in the Client table.
        /// </summary>
        private const string CHAVE_REGISTRO = "SOFTWARE\\Integrador Linear";
        private const string VALOR_UUID = "uuid";

        private static HubWebClientController hubWebClientController;

        public static void ExecutarPrimeirosPassos()
        {
            CarregarConfiguracao();
            CarregarPadraoInputs();
            try
            {
                using (var db = new IntegradorDbContext())
                {
                    CarregarCondominio(db);
                    RegistrarEstacao(db);
                    CarregarNomeMaquinaServidor(db);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, "Erro ao carregar os dados iniciais: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts the services of the program: the background workers, the named pipe server and, when the
        /// condominium uses it, the connection to the web hub.
        /// </summary>
        public static void RodarAplicacao()
        {
            StartUpController.StartBackGroundWorker();
            PipeServer.Start();
            if (GlobalVariables.SIGNALR_WEB)
            {
                hubWebClientController = new HubWebClientController();
                hubWebClientController.Start();
            }
        }

        /// <summary>
        /// Keeps the entry method and device type last chosen, for the next credential and for the next start.
        /// </summary>
        public static void SalvarPadraoInputs(MetodoEntradaDispositivo? metodoEntradaDispositivo, int? dispositivoTipo)
        {
            GlobalVariables.MetodoEntradaDispositivo = metodoEntradaDispositivo;
            GlobalVariables.DispositivoTipo = dispositivoTipo;
            try
            {
                Util.WriteToJsonFile(GlobalVariables.PADRAO_INPUT_PATH, new GlobalVariables.PadraoInput(metodoEntradaDispositivo, dispositivoTipo));
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, "Erro ao salvar o padrão de cadastro: " + ex.Message);
            }
        }

        /// <summary>
        /// The uuid of this installation, or null when it has none yet.
        /// </summary>
        public static string LerChaveDeRegistroDaAplicacao()
        {
            using (var chave = Registry.CurrentUser.OpenSubKey(CHAVE_REGISTRO))
            {
                return chave?.GetValue(VALOR_UUID) as string;
            }
        }

        internal static void CarregarConfiguracao()
        {
            try
            {
                // Como no serviço: é o servidor a estação cujo banco de dados está nela mesma.
                var conexao = Util.ReadFromJsonFile<ConnectionStringJson>(GlobalVariables.CONNECTION_STRING_PATH);
                GlobalVariables.SERVIDOR = conexao?.Server == "localhost";

                // O código do MiveMex que roda no Integrador lê as GlobalVariables dele: as duas recebem os mesmos valores.
                var config = Util.ReadFromJsonFile<Configuracoes.Config>(GlobalVariables.CONFIG_PATH);
                if (config == null)
                    return;
                MiveMex.GlobalVariables.Token = GlobalVariables.Token = config.Token;
                MiveMex.GlobalVariables.Intervalo_execucao = GlobalVariables.Intervalo_execucao = config.Intervalo_execucao;
                MiveMex.GlobalVariables.Sincronizar_dados = GlobalVariables.Sincronizar_dados = config.Sincronizar_dados;
                MiveMex.GlobalVariables.Conectar_equipamentos = GlobalVariables.Conectar_equipamentos = config.Conectar_equipamentos;
                MiveMex.GlobalVariables.Ip_servidor = GlobalVariables.Ip_servidor = config.Ip_Servidor;
                MiveMex.GlobalVariables.Abertura_Automatica_Cadastro = GlobalVariables.Abertura_Automatica_Cadastro = config.Abertura_Automatica_Cadastro;
                MiveMex.GlobalVariables.Nivel_Biometria = GlobalVariables.Nivel_Biometria = config.Nivel_Biometria;
                MiveMex.GlobalVariables.Som_Evento = GlobalVariables.Som_Evento = config.Som_Evento;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, "Erro ao ler as configurações: " + ex.Message);
            }
        }

        private static void CarregarPadraoInputs()
        {
            try
            {
                var padrao = Util.ReadFromJsonFile<GlobalVariables.PadraoInput>(GlobalVariables.PADRAO_INPUT_PATH);
                if (padrao == null)
                    return;
                GlobalVariables.MetodoEntradaDispositivo = padrao.MetodoEntradaDispositivo;
                GlobalVariables.DispositivoTipo = padrao.DispositivoTipo;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, "Erro ao ler o padrão de cadastro: " + ex.Message);
            }
        }

        internal static void CarregarCondominio(IntegradorDbContext db)
        {
            var condominio = db.Condominio.FirstOrDefault();
            if (condominio == null)
                return;
            MiveMex.GlobalVariables.ID_CONDOMINIO = GlobalVariables.ID_CONDOMINIO = condominio.condominio;
            GlobalVariables.COND_PAI = condominio.cond_pai;
            MiveMex.GlobalVariables.CARTAO_TIPO = GlobalVariables.CARTAO_TIPO = (CartaoTipo)condominio.cartao_tipo;
            MiveMex.GlobalVariables.FACILITY_CODE = GlobalVariables.FACILITY_CODE = condominio.facility_code;
            MiveMex.GlobalVariables.CADASTRADORA_LINEAR = GlobalVariables.CADASTRADORA_LINEAR = condominio.cadastradora_linear;
            MiveMex.GlobalVariables.TIMEOUT_PASSAGEM = GlobalVariables.TIMEOUT_PASSAGEM = condominio.timeout_passagem ?? 0;
            MiveMex.GlobalVariables.OPERAR_OFFLINE = GlobalVariables.OPERAR_OFFLINE = condominio.operar_offline;
            MiveMex.GlobalVariables.UF_PADRAO = GlobalVariables.UF_PADRAO = condominio.uf_padrao;
            MiveMex.GlobalVariables.CONTROLE_ACESSO_ATIVO = GlobalVariables.CONTROLE_ACESSO_ATIVO = condominio.controle_acesso_ativo;
            MiveMex.GlobalVariables.AUTORIZACAO_ACESSO_ATIVO = GlobalVariables.AUTORIZACAO_ACESSO_ATIVO = condominio.autorizacao_acesso_ativo;
            MiveMex.GlobalVariables.CONTROLE_VAGAS_ATIVO = GlobalVariables.CONTROLE_VAGAS_ATIVO = condominio.controle_vagas_ativo;
            GlobalVariables.CONTROLE_VAGAS_ATIVACAO = condominio.controle_vagas_ativacao;
            GlobalVariables.CONTROLE_VAGAS_TIPO = condominio.controle_vagas_tipo;
            MiveMex.GlobalVariables.VAGAS_IGNORAR_MOTO = GlobalVariables.VAGAS_IGNORAR_MOTO = condominio.vagas_ignorar_moto;
            GlobalVariables.SINCRONIZA_RESERVA = condominio.sinc_reserva;
            GlobalVariables.QR_CODE_CRIPTOGRAFIA = condominio.qr_code_cript;
            GlobalVariables.CARREGA_ULTIMA_VISITA = condominio.carrega_ultima_visita;
            GlobalVariables.EDICAO_DOCUMENTO = condominio.edicao_documento;
            GlobalVariables.SIGNALR_WEB = condominio.signalr_web;
            GlobalVariables.PRE_CADASTRA_VISITANTE = condominio.pre_cadastra_visitante;
            GlobalVariables.FUSO_HORARIO = condominio.fuso_horario;
            GlobalVariables.INTERFONAR = condominio.interfonar;

            // Como no serviço: os condomínios filhos ativos deste e os visíveis, pelos quais as consultas filtram (WhereCondominioId).
            GlobalVariables.LISTA_CONDOMINIO_ID = db.CondominioRelacionado.Where(x => x.ativo && x.cond_pai == condominio.condominio).Select(x => x.condominio).ToList();
            MiveMex.GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = db.CondominioRelacionado.Where(x => x.ativo).Select(x => x.condominio).ToList();
        }

        /// <summary>
        /// Gives this installation its uuid on the first start and keeps its Client row, which the login asks to
        /// name (ApelidoJanela), up to date.
        /// </summary>
        private static void RegistrarEstacao(IntegradorDbContext db)
        {
            var uuid = LerChaveDeRegistroDaAplicacao();
            if (string.IsNullOrWhiteSpace(uuid))
            {
                uuid = Guid.NewGuid().ToString();
                using (var chave = Registry.CurrentUser.CreateSubKey(CHAVE_REGISTRO))
                {
                    chave.SetValue(VALOR_UUID, uuid);
                }
            }

            var client = db.Client.FirstOrDefault(x => x.serial_number == uuid);
            if (client == null)
            {
                db.Client.Add(new Client(Environment.MachineName, uuid, Util.GetIPMachine(), null, GlobalVariables.VERSAO, DateTime.Now, GlobalVariables.SERVIDOR, null, null));
            }
            else
            {
                client.nome_da_maquina = Environment.MachineName;
                client.versao = GlobalVariables.VERSAO;
                client.dt_update = DateTime.Now;
            }
            db.SaveChanges();
        }

        /// <summary>
        /// O servidor grava o nome da sua máquina no parâmetro nome_maquina_servidor; as estações o leem para buscar
        /// nele a nova versão (UpdateController).
        /// </summary>
        private static void CarregarNomeMaquinaServidor(IntegradorDbContext db)
        {
            if (GlobalVariables.SERVIDOR)
            {
                db.Parametro.AddOrUpdate(x => x.chave, new Parametro(Parametro.ParametroChave.NOME_MAQUINA_SERVIDOR, Environment.MachineName));
                db.SaveChanges();
            }
            var nome = db.Parametro.Where(x => x.chave == Parametro.ParametroChave.NOME_MAQUINA_SERVIDOR).Select(x => x.valor).FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(nome))
                MiveMex.GlobalVariables.Nome_Maquina_Servidor = GlobalVariables.Nome_Maquina_Servidor = nome;
        }
    }
}
