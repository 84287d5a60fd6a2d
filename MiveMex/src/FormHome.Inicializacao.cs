/*
 * Builds the main window and starts the integration worker. The constructor attaches the DoWork
 * handler, publishes the form through GlobalVariables.formHome, loads the JSON settings and the
 * condominium flags into GlobalVariables, shows the logged-in user, and only then calls
 * RunWorkerAsync. The loading has to come before the worker starts, because each worker pass reads
 * flags such as Sincronizar_dados and Conectar_equipamentos from GlobalVariables. The
 * Get...Controller helpers search the global controller lists for the entry whose device has a
 * given IP and port.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MiveMex.Controller;
using MiveMex.Controller.ControlId;
using MiveMex.Controller.Intelbras;
using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.Support;
using MiveMex.View;
using GuaritaController = Integrador.Controller.Nice.GuaritaController;
using CatracaController = Integrador.Controller.CatracaController;
using LeitorCodBarrasController = Integrador.Controller.Nice.LeitorCodBarrasController;
using IntelbrasBiometriaController = Integrador.Controller.Intelbras.IntelbrasBiometriaController;
using IntelbrasControladoraController = Integrador.Controller.IntelbrasControladoraController;
using HikvisionFacialController = Integrador.Controller.Hikvision.HikvisionFacialController;
using IntelbrasFacialController = Integrador.Controller.Intelbras.IntelbrasFacialController;
using MotorolaCameraController = Integrador.Controller.Motorola.MotorolaCameraController;

namespace MiveMex
{
    /// <summary>
    /// Main window of the earlier integrator: on creation it reads the settings and the
    /// condominium flags and starts the integration loop (bgwIntegracao_DoWork), which syncs with
    /// the web service, configures the devices and runs their commands.
    /// </summary>
    public partial class FormHome : Form
    {
        private IntegradorDbContext dbContext = new IntegradorDbContext();

        public FormHome()
        {
            InitializeComponent();
            // Attached before RunWorkerAsync below, because a worker started without a DoWork
            // handler would complete at once without running the integration loop.
            bgwIntegracao.DoWork += bgwIntegracao_DoWork;
            GlobalVariables.formHome = this;
            // Both loads run synchronously on the UI thread before the worker starts, so the first
            // pass already sees the stored token, interval and flags.
            CarregarConfiguracao();
            CarregarDadosCondominio();
            SetDadosUsuario();
            bgwIntegracao.RunWorkerAsync();
        }

        private void CarregarConfiguracao()
        {
            // When the read returns null, the method returns early and every setting below keeps
            // its current value.
            var config = Util.ReadFromJsonFile<Configuracoes.Config>(GlobalVariables.CONFIG_PATH);
            if (config == null)
                return;
            GlobalVariables.Token = config.Token;
            // The worker treats this value as minutes when it sleeps between passes.
            GlobalVariables.Intervalo_execucao = config.Intervalo_execucao;
            GlobalVariables.Sincronizar_dados = config.Sincronizar_dados;
            GlobalVariables.Conectar_equipamentos = config.Conectar_equipamentos;
            GlobalVariables.Ip_servidor = config.Ip_Servidor;
            GlobalVariables.Abertura_Automatica_Cadastro = config.Abertura_Automatica_Cadastro;
            GlobalVariables.Nivel_Biometria = config.Nivel_Biometria;
            GlobalVariables.Som_Evento = config.Som_Evento;
        }

        /// <summary>
        /// Copies the flags of the first Condominio row into GlobalVariables; with no row they
        /// keep their values.
        /// </summary>
        private void CarregarDadosCondominio()
        {
            // Opens its own short-lived context instead of using the dbContext field, since
            // SincronizarDados also calls this method from the worker thread; a new context per
            // call shares no tracked entities with other calls.
            using (var db = new IntegradorDbContext())
            {
                var condominio = db.Condominio.FirstOrDefault();
                if (condominio == null)
                    return;
                GlobalVariables.ID_CONDOMINIO = condominio.condominio;
                // The stored integer is cast straight to CartaoTipo, so a number with no matching
                // member is kept as it is rather than rejected.
                GlobalVariables.CARTAO_TIPO = (CartaoTipo)condominio.cartao_tipo;
                GlobalVariables.FACILITY_CODE = condominio.facility_code;
                GlobalVariables.CADASTRADORA_LINEAR = condominio.cadastradora_linear;
                // A null timeout is stored as 0.
                GlobalVariables.TIMEOUT_PASSAGEM = condominio.timeout_passagem ?? 0;
                GlobalVariables.OPERAR_OFFLINE = condominio.operar_offline;
                GlobalVariables.UF_PADRAO = condominio.uf_padrao;
                GlobalVariables.CONTROLE_ACESSO_ATIVO = condominio.controle_acesso_ativo;
                GlobalVariables.AUTORIZACAO_ACESSO_ATIVO = condominio.autorizacao_acesso_ativo;
                GlobalVariables.CONTROLE_VAGAS_ATIVO = condominio.controle_vagas_ativo;
                GlobalVariables.VAGAS_IGNORAR_MOTO = condominio.vagas_ignorar_moto;
            }
        }

        private GuaritaController GetGuaritaController(string ip, string porta)
        {
            // Returns null when the list itself is null or when no controller matches. IP and port
            // are compared as exact strings, so "80" and " 80" differ, and when several entries
            // match, the first in list order wins.
            return GlobalVariables.listGuaritaController?.FirstOrDefault(a => a.GetGuarita().Ip == ip && a.GetGuarita().Porta == porta);
        }

        private BiometriaIpController GetBiometriaIpController(string ip, string porta)
        {
            return GlobalVariables.listBiometriaIpController?.FirstOrDefault(a => a.GetBiometriaIp().Ip == ip && a.GetBiometriaIp().Porta == porta);
        }

        private CatracaController GetCatracaController(string ip, string porta)
        {
            return GlobalVariables.listCatracaController?.FirstOrDefault(a => a.GetCatraca().Ip == ip && a.GetCatraca().Porta == porta);
        }

        private ControlIdController GetControlIdController(string ip, string porta)
        {
            // Same IP-and-port lookup as the others, checked here against each ControlId
            // controller's device.
            return GlobalVariables.listControlIdController?.FirstOrDefault(a => a.GetControladoraControlId().Ip == ip && a.GetControladoraControlId().Porta == porta);
        }

        private LeitorCodBarrasController GetLeitorCodBarrasController(string ip, string porta)
        {
            return GlobalVariables.listLeitorCodBarrasController?.FirstOrDefault(a => a.GetLeitorCodBarras().Ip == ip && a.GetLeitorCodBarras().Porta == porta);
        }

        private IntelbrasCameraController GetIntelbrasCameraController(string ip, string porta)
        {
            return GlobalVariables.listIntelbrasCameraController?.FirstOrDefault(a => a.GetCamera().Ip == ip && a.GetCamera().Porta == porta);
        }

        private IntelbrasBiometriaController GetIntelbrasBiometriaController(string ip, string porta)
        {
            return GlobalVariables.listIntelbrasBiometriaController?.FirstOrDefault(a => a.GetBiometria().Ip == ip && a.GetBiometria().Porta == porta);
        }

        private IntelbrasControladoraController GetIntelbrasControladoraController(string ip, string porta)
        {
            return GlobalVariables.listIntelbrasControladoraController?.FirstOrDefault(a => a.GetControladora().Ip == ip && a.GetControladora().Porta == porta);
        }

        private HikvisionFacialController GetHikvisionFacialController(string ip, string porta)
        {
            return GlobalVariables.listHikvisionFacialController?.FirstOrDefault(a => a.GetFacial().Ip == ip && a.GetFacial().Porta == porta);
        }

        private IntelbrasFacialController GetIntelbrasFacialController(string ip, string porta)
        {
            return GlobalVariables.listIntelbrasFacialController?.FirstOrDefault(a => a.GetFacial().Ip == ip && a.GetFacial().Porta == porta);
        }

        private MotorolaCameraController GetMotorolaCameraController(string ip, string porta)
        {
            // Like the Intelbras camera lookup, this reads the device through GetCamera, but on
            // the Motorola list.
            return GlobalVariables.listMotorolaCameraController?.FirstOrDefault(a => a.GetCamera().Ip == ip && a.GetCamera().Porta == porta);
        }
    }
}
