/*
 * Holds process-wide state in one static class: constants, settings filled in at run time, file
 * and folder paths under the common application data folder, and, for each device family, a list
 * of configured devices beside a list of their controllers. The ...Ativo methods turn those lists
 * into on/off flags that other code can query. Nested classes carry shared data: a default input
 * choice, a fingerprint template entry that can be copied, and a row describing an output button.
 * Nothing here loads values, so fields without initializers keep their defaults until other code
 * assigns them.
 */
using Integrador.Controller;
using Integrador.Controller.Arduino;
using Integrador.Controller.Bravas;
using Integrador.Controller.Commbox;
using Integrador.Controller.Hikvision;
using Integrador.Controller.Impressora;
using Integrador.Controller.Intelbras;
using Integrador.Controller.Motorola;
using Integrador.Controller.Monuv;
using Integrador.Controller.Sonoff;
using Integrador.Model;
using Integrador.Sincronismo.Models;
using Permissao = MiveMex.DB.Model.Permissao;
using Pessoa = MiveMex.DB.Model.Pessoa;
using MiveMex;
using MiveMex.Controller;
using MiveMex.Controller.ForAcesso;
using MiveMex.Controller.Impressora;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Model.Modulo.ControlId;
using MiveMex.Model.Modulo.ForAcesso;
using MiveMex.Model.Modulo.Hikvision;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Model.Modulo.Motorola;
using MiveMex.Model.Modulo.Virdi;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceProcess;
using System.Windows;

namespace Integrador
{
    /// <summary>
    /// Every member is static, so the whole process sees one copy of each value, and a write from
    /// any thread or window is seen by all readers.
    /// </summary>
    public static class GlobalVariables
    {
        public static string NOME_COMANDO;
        // Bibliotecas nativas do VLC, ao lado do programa, na pasta da arquitetura do processo.
        public static string LIB_VLC = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libvlc", IntPtr.Size == 4 ? "win-x86" : "win-x64");
        public static bool SERVIDOR;
        /// <summary>
        /// These are const, so their values are compiled into every place that uses them; changing
        /// one needs the users rebuilt, not just this class.
        /// </summary>
        public const string UNIDADE_CONDOMINIO_ID = "123456789";
        public const int NUMERO_EVENTOS_DASHBOARD = 15;
        public const int GRUPO_LISTA_NEGRA_ID = 1599;
        public const int VISITANTE_TIPO_LISTA_NEGRA_ID = 214;
        public const int PESSOA_TOTEM = 22;
        public const int CONDOMINIO_INTEGRACAO_ID = 12;
        public const TipoDispositivo DISPOSITIVO_TIPO_TOTEM = TipoDispositivo.TOTEM;

        /// <summary>
        /// Fields with no initializer start at the type default until something assigns them: false
        /// for bools, 0 for ints, and null for strings, lists and the nullable ints, e.g.
        /// CONFIGURACAO_CONDOMINIO is null and CONTROLE_VAGAS_ATIVACAO has no value.
        /// </summary>
        public static CartaoTipo CARTAO_TIPO;
        public static string FACILITY_CODE;
        public static bool CADASTRADORA_LINEAR;
        public static int TIMEOUT_PASSAGEM;
        public static bool OPERAR_OFFLINE;

        public static string UF_PADRAO;

        public static bool CONTROLE_ACESSO_ATIVO;
        public static bool AUTORIZACAO_ACESSO_ATIVO;
        public static bool CONTROLE_VAGAS_ATIVO;
        public static int? CONTROLE_VAGAS_ATIVACAO;
        public static int? CONTROLE_VAGAS_TIPO;
        public static bool SINCRONIZA_RESERVA;

        public static int ID_CONDOMINIO;
        public static bool VAGAS_IGNORAR_MOTO;
        public static int? QR_CODE_CRIPTOGRAFIA;
        public static bool CARREGA_ULTIMA_VISITA;
        public static bool EDICAO_DOCUMENTO;
        public static List<ConfigCondominio> CONFIGURACAO_CONDOMINIO;
        public static bool SIGNALR_WEB;

        public static int? COND_PAI;
        public static bool ATIVO;
        public static bool PRE_CADASTRA_VISITANTE;
        
        public static string FUSO_HORARIO;
        public static bool INTERFONAR;

        public static string VERSAO = "7.9.302";
        public static string URL_API = "https://api.portal-app.example/api/";
        /// <summary>
        /// Static field initializers run in the order they are written, so DATA_PATH must stay
        /// above every path built from it. If it were moved below, those paths would see null,
        /// which interpolates as empty, and DATA_PATH_CONFIG would become just "\Config".
        /// </summary>
        public static string DATA_PATH = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\Integrador Linear";
        public static string DATA_PATH_CONFIG = $"{DATA_PATH}\\Config";
        public static string CONNECTION_STRING_PATH = $"{DATA_PATH}\\Config\\connection_string.json";
        public static string CONFIG_PATH = $"{DATA_PATH}\\Config\\config.json";
        public static string PADRAO_INPUT_PATH = $"{DATA_PATH}\\Config\\padrao_input.json";
        public static string SERVER_COM_DEVICES_PATH = $"{DATA_PATH}\\Config\\server_com_devices.json";
        public static string BIOMETRIA_PATH = $"{DATA_PATH}\\Dados\\Biometria";
        public static string TEMP_PATH = $"{DATA_PATH}\\Dados\\Temp";
        public static string PLACAS_PATH = $"{DATA_PATH}\\Dados\\Temp\\placasLPR.xls";

        /// <summary>
        /// This also depends on declaration order: BIOMETRIA_PATH is declared above, so this
        /// resolves to DATA_PATH\Dados\Biometria\Historico.
        /// </summary>
        public static string BIOMETRIA_HISTORICO_PATH = $"{BIOMETRIA_PATH}\\Historico";

        public static string BIOMETRIA_TEMP_PATH = $"{BIOMETRIA_PATH}\\Temp";
        /// <summary>
        /// Built from BIOMETRIA_TEMP_PATH, which must already be set, e.g.
        /// DATA_PATH\Dados\Biometria\Temp\digital1.bmp; the three digital files and the feature
        /// file share that one folder.
        /// </summary>
        public static string BIOMETRIA_TEMP_PATH_DIGITAL1 = $"{BIOMETRIA_TEMP_PATH}\\digital1.bmp";
        public static string BIOMETRIA_TEMP_PATH_DIGITAL2 = $"{BIOMETRIA_TEMP_PATH}\\digital2.bmp";
        public static string BIOMETRIA_TEMP_PATH_DIGITAL3 = $"{BIOMETRIA_TEMP_PATH}\\digital3.bmp";
        public static string BIOMETRIA_TEMP_PATH_FEATURE = $"{BIOMETRIA_TEMP_PATH}\\feature.anv";
        public static string FOTO_PATH = $"{DATA_PATH}\\Dados\\Foto";
        public static string FOTO_PATH_CONDOMINIO = $"{DATA_PATH}\\Dados\\Foto\\Condominio";
        public static string FOTO_PATH_MORADOR = $"{DATA_PATH}\\Dados\\Foto\\Morador";
        public static string FOTO_PATH_VISITANTE = $"{DATA_PATH}\\Dados\\Foto\\Visitante";
        public static string FOTO_PATH_CACHE = $"{DATA_PATH}\\Dados\\Foto\\Cache";
        public static string AUDITORIA_PATH = $"{DATA_PATH}\\Dados\\Auditoria";
        public static string ATUALIZACAO_PATH = $"{DATA_PATH}\\Config\\atualizacao.json";

        public static string URL_VDS = "https://app.portal-app.example/";
        public static int TEMPO_TIMEOUT_COMANDOS = 10000;
        public static string CAMINHO_FOTO_MORADOR_PADRAO = "https://app.portal-app.example/app/images/icone/153/cinza/MORADOR.png";
        public static string CHAVE_CRIPTOGRAFIA = "<CHAVE_CRIPTOGRAFIA>";
        public static string CHAVE_NAMED_PIPES = "5fa34252-8e8f-4c31-80ec-a9c1adba39d4";
        /// <summary>
        /// This path and QR_CODE_TEMP_PATH, LOG_PATH, PATH_RECORDS, BACKUP_PATH and MIP_PATH end
        /// with a backslash, so a file name can be appended directly. The other folder paths here
        /// have no trailing separator.
        /// </summary>
        public static string HIKVISION_LOG_PATH = $"{DATA_PATH}\\hikvision_log\\";
        public static string QR_CODE_TEMP_PATH = $"{DATA_PATH}\\Dados\\QRCode\\Temp\\";
        /// <summary>
        /// Stays null until a server date is assigned, so readers must handle the missing value.
        /// </summary>
        public static DateTime? DATA_SERVIDOR = null;

        /// <summary>
        /// Starts as an empty list rather than null, so it can be enumerated before any permissions
        /// are stored.
        /// </summary>
        public static List<Permissao> ListaPermissoes { get; set; } = new List<Permissao>();

        public static int PESSOA_REGISTRO_AUTOMATICO = 1;
        public static int PESSOA_LEITURA_EQUIPAMENTO = 2;
        public static int PESSOA_ADMINCA = 3;
        public static int BLOCO_ADMINCA = 11688;
        public static int MORADOR_MODULO_ADMINCA = 999;

        /// <summary>
        /// WPF pack URIs that point to image resources inside the application assembly, not to
        /// files on disk.
        /// </summary>
        public static string FOTO_PADRAO_MORADOR = @"pack://application:,,,/Resources/morador.png";
        public static string FOTO_PADRAO_VEICULO = @"pack://application:,,,/Resources/veiculo.png";
        public static string FOTO_PADRAO_UNIDADE = @"pack://application:,,,/Resources/unidade.png";
        public static string FOTO_PADRAO_MOTO = @"pack://application:,,,/Resources/moto.png";
        public static string FOTO_PADRAO_VISITANTE = @"pack://application:,,,/Resources/visitante.png";

        public static int TIPO_AUTORIZACAO = -999;
        public static int DISPOSITIVO_BOTOEIRA = 12;
        public static bool IS_SERVICE = false;
        /// <summary>
        /// Both stay null until assigned, so code that runs before the main window exists or before
        /// anyone logs in must check them.
        /// </summary>
        public static MainWindow MainWindow { get; set; }
        public static Pessoa PessoaLogada { get; set; }
        public static string SISTEMA_NOME = "Portal Condominial";
        public static string LOG_PATH = $"{DATA_PATH}\\Dados\\Logs\\";
        public static string PATH_RECORDS = $"{DATA_PATH}\\Dados\\Records\\";
        public static string BACKUP_PATH = $"{DATA_PATH}\\Backup\\";

        public static bool ATALHO_EXISTENTE;

        /// <summary>
        /// A getter-only property with a literal value, so it always returns 5 and cannot be
        /// changed at run time.
        /// </summary>
        public static int MaxTentativasEscritaDispositivo { get { return 5; } } //maximo de tentativas de escrita no dispositivo (BIO, suprema); preferencial!!!
        public static string EXCEL_2CD7A46G0_PATH = $"{AppDomain.CurrentDomain.BaseDirectory}/Resources/plateNolist_2CD7A46G0.xls";
        public static string MIP_PATH = $"{DATA_PATH}\\Dados\\Mip1000\\";
        /// <summary>
        /// Both resolve to the same folder, DATA_PATH\Dados\.
        /// </summary>
        public static string PATH_CONEXOES_ABERTAS_NO_BANCO = $"{DATA_PATH}\\Dados\\";
        public static string PATH_RETORNO_COMANDOS_FFMPEG = $"{DATA_PATH}\\Dados\\";
        /// <summary>
        /// Unlike the plain fields, these properties have defaults, e.g. Modulos and FiltroEventos
        /// start as empty arrays, so callers can iterate them without a null check before the
        /// settings are loaded.
        /// </summary>
        public static int? Margem_padrao_pre_cadastro { get; set; }
        public static bool Sincronizar_dados { get; set; } = true;
        public static bool Conectar_equipamentos { get; set; } = true;
        public static string Ip_servidor { get; set; } = "localhost";
        public static string Nome_Maquina_Servidor { get; set; } = ".";
        public static bool Abertura_Automatica_Cadastro { get; set; } = false;
        public static short Nivel_Biometria { get; set; } = 3;
        public static bool Som_Evento { get; set; } = true;
        public static int[] Modulos { get; set; } = new int[0];
        public static int[] FiltroEventos { get; set; } = new int[0];
        public static bool FACIAL_ATIVO;
        public static string Token { get; set; } = "";
        public static double Intervalo_execucao { get; set; } = 1;
        public static int Tempo_notificacao { get; set; } = 3;
        public static bool EVENTO_INADIPLENTE = false;

        public static string PATH_CLOUDFLARE_BUCKET = "app/dados/cond/id_condominio/gravacao/";

        /// <summary>
        /// Every list check below follows one rule: a device family counts as active only when its
        /// list exists and holds at least one entry. A null list (never filled) and an empty list
        /// (nothing configured) both give false. Only the device lists are tested, never the
        /// matching controller lists.
        /// </summary>
        public static bool ModuloGuaritaAtivo()
        {
            return listGuaritas != null && listGuaritas.Count > 0;
        }

        /// <summary>
        /// A property placed among the checks, which BiometriaIpAtiva reads. Like the lists in the
        /// region below, it is null until assigned.
        /// </summary>
        public static List<BiometriaIp> listBiometrias { get; set; }
        public static bool BiometriaIpAtiva()
        {
            return listBiometrias != null && listBiometrias.Count > 0;
        }

        public static bool ControladoraCatracaAtiva()
        {
            return listCatracas != null && listCatracas.Count > 0;
        }

        public static Controller.COMControllers.GPSController GpsController { get; set; }
        public static Controller.COMControllers.QRCodeController QrCodeController { get; set; }

        public static bool ControlIdAtiva()
        {
            return listControladoraControlId != null && listControladoraControlId.Count > 0;
        }

        public static bool ControlIdBiometriaOnline()
        {
            // ControlIdAtiva is evaluated first, so Any never runs on a null list. A Control iD in
            // online validation sends its fingerprints to be identified here.
            return ControlIdAtiva() && listControladoraControlId.Any(x => x.ValidacaoOnline);
        }

        public static bool ImpressoraAtiva()
        {
            return listImpressoras != null && listImpressoras.Count > 0;
        }

        public static bool LeitorCodBarrasAtivo()
        {
            return listLeitorCodBarras != null && listLeitorCodBarras.Count > 0;
        }

        public static bool IntelbrasCameraAtiva()
        {
            return listIntelbrasCamera != null && listIntelbrasCamera.Count > 0;
        }

        public static bool IntelbrasBiometriaAtiva()
        {
            return listIntelbrasBiometria != null && listIntelbrasBiometria.Count > 0;
        }

        public static bool IntelbrasMip1000Ativo()
        {
            return listIntelbrasMip1000 != null && listIntelbrasMip1000.Count > 0;
        }

        public static bool IntelbrasControladoraAtiva()
        {
            return listIntelbrasControladora != null && listIntelbrasControladora.Count > 0;
        }

        public static bool HikvisionFacialAtivo()
        {
            return listHikvisionFacial != null && listHikvisionFacial.Count > 0;
        }

        public static bool IntelbrasFacialAtivo()
        {
            return listIntelbrasFacial != null && listIntelbrasFacial.Count > 0;
        }

        public static bool MotorolaCameraAtiva()
        {
            return listMotorolaCamera != null && listMotorolaCamera.Count > 0;
        }

        public static bool VirdiModuloAtivo()
        {
            return listVirdiModulo != null && listVirdiModulo.Count > 0;
        }

        /// <summary>
        /// ForAcesso is a single object, not a list, so this is true as soon as forAcesso is
        /// assigned.
        /// </summary>
        public static bool ForAcessoAtivo()
        {
            return forAcesso != null;
        }

        public static bool BravasControladoraAtivo()
        {
            return listBravasControladora != null && listBravasControladora.Count > 0;
        }

        public static bool SonoffAtivo()
        {
            return listSonoffs != null && listSonoffs.Count > 0;
        }

        public static bool MonuvAtivo()
        {
            return listMonuv != null && listMonuv.Count > 0;
        }

        public static bool ArduinoAtivo()
        {
            return listArduinos != null && listArduinos.Count > 0;
        }

        public static bool QrCodeAtivo()
        {
            return listQrCode != null && listQrCode.Count > 0;
        }

        public static bool CameraIPAtiva()
        {
            return listCameraIP != null && listCameraIP.Count > 0;
        }

        public static bool XpeIntelbrasAtivo()
        {
            return listXpeIntelbras != null && listXpeIntelbras.Count > 0;
        }

        public static bool Mio400Ativo()
        {
            return listMio400 != null && listMio400.Count > 0;
        }

        public static bool IntelbrasCt3000Ativo()
        {
            return listIntelbrasCt3000 != null && listIntelbrasCt3000.Count > 0;
        }

        public static bool AlphadigiAtiva()
        {
            return listAlphadigi != null && listAlphadigi.Count > 0;
        }

        /// <summary>
        /// Any() on a List gives the same result as Count &gt; 0 in the other checks; the null test
        /// still comes first, so Any is never called on null.
        /// </summary>
        public static bool ZktecoAtiva()
        {
            return listZkteco != null && listZkteco.Any();
        }

        #region All Controllers, Without Configurators or such

        /// <summary>
        /// Each device family has a list of configured models next to a list of controllers that
        /// drive them. Nothing in this class keeps the two lists the same length or order.
        /// </summary>
        public static List<Guarita> listGuaritas;
        public static List<Controller.Nice.GuaritaController> listGuaritaController;

        public static List<Controller.BiometriaIpController> listBiometriaIpController;

        public static List<ControladoraCatraca> listCatracas;
        public static List<CatracaController> listCatracaController;

        public static List<ControladoraControlId> listControladoraControlId;
        public static List<Controller.ControlId.ControlIdController> listControlIdController;

        public static List<ImpressoraIp> listImpressoras;
        public static List<ImpressoraController> listImpressoraController;
        public static List<ImpressoraElginI9Controller> listImpressoraElginI9Controller;
        public static List<ImpressoraControlIdController> listImpressoraControlIdController;
        public static List<ImpressoraElginL42ProController> listImpressoraElginL42ProController;
        public static List<ImpressoraDymoController> listImpressoraDymoController;

        public static List<LeitorCodBarras> listLeitorCodBarras;
        public static List<Controller.Nice.LeitorCodBarrasController> listLeitorCodBarrasController;

        public static List<IntelbrasCamera> listIntelbrasCamera;
        public static List<IntelbrasCameraController> listIntelbrasCameraController;

        public static List<IntelbrasBiometria> listIntelbrasBiometria;
        public static List<IntelbrasBiometriaController> listIntelbrasBiometriaController;

        public static List<IntelbrasMip1000> listIntelbrasMip1000;
        public static List<MiveMex.Controller.Intelbras.IntelbrasMip1000Controller> listIntelbrasMip1000Controller;

        public static List<IntelbrasControladora> listIntelbrasControladora;
        public static List<IntelbrasControladoraController> listIntelbrasControladoraController;

        public static List<HikvisionFacial> listHikvisionFacial;
        public static List<HikvisionFacialController> listHikvisionFacialController;

        public static List<IntelbrasFacial> listIntelbrasFacial;
        public static List<IntelbrasFacialController> listIntelbrasFacialController;

        public static List<MotorolaCamera> listMotorolaCamera;
        public static List<MotorolaCameraController> listMotorolaCameraController;

        public static List<VirdiModulo> listVirdiModulo;
        public static List<VirdiModuloController> listVirdiModuloController;

        public static ForAcesso forAcesso;
        public static ForAcessoController forAcessoController;

        public static List<BravasControladora> listBravasControladora;
        public static List<BravasController> listBravasController;

        public static List<Sonoff> listSonoffs;
        public static List<SonoffController> listsonoffController;

        public static List<Monuv> listMonuv;
        public static List<MonuvController> listMonuvController;

        public static List<Arduino> listArduinos;
        public static List<ArduinoController> listarduinoController;

        /// <summary>
        /// QrCodeAtivo reads this list of Servidor entries, while the controllers for it sit in
        /// listQrCodeController.
        /// </summary>
        public static List<Servidor> listQrCode;
        public static List<Integrador.Controller.COMControllers.QRCodeController> listQrCodeController;

        public static List<Model.Modulo.CameraIP.CameraIP> listCameraIP;
        public static List<Controller.CameraIPC.CameraIPController> listCameraIpControler;

        public static List<XpeIntelbras> listXpeIntelbras;
        public static List<XpeIntelbrasControler> listXpeIntelbrasControler;

        public static List<Mio400> listMio400;
        public static List<Mio400Controller> listMio400Controller;

        public static List<IntelbrasCt3000> listIntelbrasCt3000;
        public static List<IntelbrasCt3000Controller> listIntelbrasCt3000Controller;

        public static List<Alphadigi> listAlphadigi;
        public static List<Zkteco> listZkteco;

        #endregion

        #region Variaveis de Controle

        // Os termos das telas do MiveMex e do menu (MainWindow.xaml).
        public static string MoradorNomePlural { get; set; } = "Moradores";
        public static string MoradorNome { get; set; } = "Morador";
        public static string BlocoNome { get; set; } = "Bloco";
        public static string UnidadeNome { get; set; } = "Unidade";
        /// <summary>
        /// Nullable, so no value is possible until a default input method and device type are
        /// chosen.
        /// </summary>
        public static MetodoEntradaDispositivo? MetodoEntradaDispositivo { get; set; }
        public static int? DispositivoTipo { get; set; }
        public static string DocumentoTipo { get; set; }
        public static string CameraPadrao { get; set; }
        #endregion

        /// <summary>
        /// Carries the same two nullable members as the static MetodoEntradaDispositivo and
        /// DispositivoTipo above, so that pair can be held as one value.
        /// </summary>
        public class PadraoInput
        {
            public MetodoEntradaDispositivo? MetodoEntradaDispositivo { get; set; }
            public int? DispositivoTipo { get; set; }

            /// <summary>
            /// Declaring the two-argument constructor removes the implicit parameterless one, so
            /// this empty one keeps new PadraoInput() available.
            /// </summary>
            public PadraoInput()
            {

            }

            public PadraoInput(MetodoEntradaDispositivo? metodoEntradaDispositivo, int? dispositivoTipo)
            {
                MetodoEntradaDispositivo = metodoEntradaDispositivo;
                DispositivoTipo = dispositivoTipo;
            }
        }

        /// <summary>
        /// One fingerprint template tied to a device and, when id_morador has a value, to a
        /// resident.
        /// </summary>
        public class BiometriaComparacao : ICloneable
        {
            public int id_dispositivo { get; set; }
            public byte[] template { get; set; }
            public bool atestado_medico { get; set; }
            public int? id_morador { get; set; }
            public string nome { get; set; }
            public BiometriaComparacao()
            {

            }

            /// <summary>
            /// MemberwiseClone makes a shallow copy: the copy refers to the same template byte
            /// array, so writing bytes into one copy's array changes the other's, while assigning a
            /// new array to one copy does not.
            /// </summary>
            public object Clone()
            {
                return this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Unlike ListaPermissoes, this has no initializer and is null until assigned.
        /// </summary>
        public static List<BiometriaComparacao> ListaBiometriaTemplates { get; set; }


        /// <summary>
        /// All three stay null until assigned; CONDOMINIO_SELECIONADO being null means no
        /// selection.
        /// </summary>
        public static List<int> LISTA_CONDOMINIO_ID;
        public static int? CONDOMINIO_SELECIONADO;
        public static List<int> LISTA_CONDOMINIOS_VISIVEIS;

        /// <summary>
        /// Describes one output button and how it is shown. ellipse_visibility defaults to
        /// Visibility.Visible, the enum's zero value, so a new row shows its ellipse unless this is
        /// set.
        /// </summary>
        public class BotaoRow
        {
            public bool ativo { get; set; }
            public int botao { get; set; }
            public string modulo { get; set; }
            public string nome { get; set; }
            public int receptor_saida_id { get; set; }
            public string botaoCorFundo { get; set; }
            public string botaoIcone { get; set; }
            public string receptorTipo { get; set; }
            public int? modulo_tipo_id { get; set; }
            public int? modelo { get; set; }
            public int? tempo_acionamento { get; set; }
            public bool? identifica_acionamento { get; set; }
            public Visibility ellipse_visibility { get; set; }
            public string ellipse_color { get; set; }
            public int saida_numero { get; set; }
        }
    }
}
