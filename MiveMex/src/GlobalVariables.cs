/*
 * Keeps process-wide state that the rest of the application reads and writes directly, all held as
 * public static members of one class. Folder and file paths are built from the common application
 * data folder. The class also holds runtime settings and fixed ids, and lists of module records
 * next to lists of controllers for each device family. Checks such as ModuloGuaritaAtivo return
 * true only when the matching list has been assigned and has at least one entry, so callers must
 * load those lists before they rely on the checks.
 */
using MiveMex.Controller;
using MiveMex.Controller.COMControllers;
using MiveMex.Controller.ControlId;
using MiveMex.Controller.Hikvision;
using MiveMex.Controller.Impressora;
using MiveMex.Controller.Intelbras;
using CatracaController = Integrador.Controller.CatracaController;
using GuaritaController = Integrador.Controller.Nice.GuaritaController;
using HikvisionFacialController = Integrador.Controller.Hikvision.HikvisionFacialController;
using IntelbrasBiometriaController = Integrador.Controller.Intelbras.IntelbrasBiometriaController;
using IntelbrasControladoraController = Integrador.Controller.IntelbrasControladoraController;
using IntelbrasFacialController = Integrador.Controller.Intelbras.IntelbrasFacialController;
using LeitorCodBarrasController = Integrador.Controller.Nice.LeitorCodBarrasController;
using MotorolaCameraController = Integrador.Controller.Motorola.MotorolaCameraController;
using MiveMex.Controller.Virdi;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Model.Modulo.ControlId;
using MiveMex.Model.Modulo.Hikvision;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Model.Modulo.Motorola;
using MiveMex.Model.Modulo.Virdi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiveMex
{
    public static class GlobalVariables
    {
        #region

        /// <summary>
        /// Static field initializers run in the order they are written, and every path below joins
        /// onto DATA_PATH with backslash separators. Moving this line beneath its users would make
        /// them join onto null, which gives an empty string, so CONFIG_PATH would become
        /// "\Config\config.json". The derived paths are computed once, so assigning DATA_PATH later
        /// does not move them.
        /// </summary>
        public static string DATA_PATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Integrador Linear";
        public static string CONNECTION_STRING_PATH = DATA_PATH + "\\Config\\connection_string.json";
        public static string CONFIG_PATH = DATA_PATH + "\\Config\\config.json";
        public static string SERVER_COM_DEVICES_PATH = DATA_PATH + "\\Config\\server_com_devices.json";
        public static string BIOMETRIA_PATH = DATA_PATH + "\\Dados\\Biometria";
        /// <summary>
        /// Built from BIOMETRIA_PATH, so the same ordering rule applies here and in the temp paths
        /// below.
        /// </summary>
        public static string BIOMETRIA_HISTORICO_PATH = BIOMETRIA_PATH + "\\Historico";
        public static string BIOMETRIA_TEMP_PATH = BIOMETRIA_PATH + "\\Temp";
        /// <summary>
        /// These three are full file paths with fixed names inside BIOMETRIA_TEMP_PATH, unlike the
        /// folder paths around them.
        /// </summary>
        public static string BIOMETRIA_TEMP_PATH_DIGITAL1 = BIOMETRIA_TEMP_PATH + "\\digital1.bmp";
        public static string BIOMETRIA_TEMP_PATH_DIGITAL2 = BIOMETRIA_TEMP_PATH + "\\digital2.bmp";
        public static string BIOMETRIA_TEMP_PATH_FEATURE = BIOMETRIA_TEMP_PATH + "\\feature.anv";
        public static string FOTO_PATH = DATA_PATH + "\\Dados\\Foto";
        /// <summary>
        /// These repeat the "\Dados\Foto" text instead of building on FOTO_PATH, so changing
        /// FOTO_PATH alone does not move them.
        /// </summary>
        public static string FOTO_PATH_CONDOMINIO = DATA_PATH + "\\Dados\\Foto\\Condominio";
        public static string FOTO_PATH_MORADOR = DATA_PATH + "\\Dados\\Foto\\Morador";
        public static string FOTO_PATH_VISITANTE = DATA_PATH + "\\Dados\\Foto\\Visitante";
        public static string FOTO_TEMP_PATH = DATA_PATH + "\\Dados\\Foto\\Temp";
        public static string FOTO_PATH_CACHE = DATA_PATH + "\\Dados\\Foto\\Cache";
        public static string URL_VDS = "https://app.portal-condominio.example/";
        public static string VERSAO = "6.6.176";

        #endregion
        #region

        public static string NOME_COMANDO;
        /// <summary>
        /// 7000 ms is seven seconds.
        /// </summary>
        public static int TEMPO_TIMEOUT_COMANDOS = 7000;  // em ms
        public static string CHAVE_CRIPTOGRAFIA = "CHAVE_CRIPTOGRAFIA_PLACEHOLDER";
        /// <summary>
        /// Stays null until assigned, and ModuloGuaritaAtivo treats null and an empty list alike.
        /// </summary>
        public static List<Model.Modulo.Guarita> listGuaritas;
        /// <summary>
        /// These are const, so their values are compiled into any code that uses them, and changing
        /// one means recompiling that code.
        /// </summary>
        public const int NUMERO_EVENTOS_DASHBOARD = 15;
        public const int CONDOMINIO_INTEGRACAO_ID = 12;
        public static string CHAVE_NAMED_PIPES = "CHAVE_NAMED_PIPES_PLACEHOLDER";
        public static List<GuaritaController> listGuaritaController;
        public static List<BiometriaIpController> listBiometriaIpController;
        public static List<ControladoraCatraca> listCatracas;
        public static List<CatracaController> listCatracaController;
        public static List<ControladoraControlId> listControladoraControlId;
        public static List<ControlIdController> listControlIdController;
        public static List<ImpressoraIp> listImpressoras;
        public static List<ImpressoraController> listImpressoraController;
        public static List<ImpressoraElginI9Controller> listImpressoraElginI9Controller;
        public static List<ImpressoraControlIdController> listImpressoraControlIdController;
        public static List<LeitorCodBarras> listLeitorCodBarras;
        public static List<LeitorCodBarrasController> listLeitorCodBarrasController;
        public static List<IntelbrasCamera> listIntelbrasCamera;
        public static List<IntelbrasCameraController> listIntelbrasCameraController;
        public static List<IntelbrasBiometria> listIntelbrasBiometria;
        public static List<IntelbrasBiometriaController> listIntelbrasBiometriaController;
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
        /// <summary>
        /// This is a single object rather than a list, and ForAcessoAtivo only checks that it is
        /// not null.
        /// </summary>
        public static Model.Modulo.ForAcesso.ForAcesso forAcesso;
        /// <summary>
        /// Local rows the synchronization matches the web service records against (FormHome).
        /// </summary>
        public static List<Morador> listaMorProprietarios;
        public static List<Pessoa> listaMorPessoas;
        public static List<Veiculo> listaMorVeiculos;
        public static List<Morador> listaMoradorIdLocal;
        public static List<Visitante> listaVisitanteIdLocal;
        public static List<AutorizacaoAcesso> listaAutorizacaoAcessoIdLocal;
        public static List<Dispositivo> listaDispostivoDB;
        public static List<DispositivoModulo> listaDispositivoModuloDB;
        public static List<MoradorModulo> listaDispositivoControlIdDB;
        public static List<Morador> listaMoradorDB;
        public static List<Visitante> listaVisitanteDB;
        public static Controller.ForAcesso.ForAcessoController forAcessoController;

        #endregion

        /// <summary>
        /// Pairs a biometric template with its device, an optional morador id and a name;
        /// ListaBiometriaTemplates holds these.
        /// </summary>
        public class BiometriaComparacao : ICloneable
        {
            public int id_dispositivo { get; set; }
            public byte[] template { get; set; }
            public bool atestado_medico { get; set; }
            public int? id_morador { get; set; }
            public string nome { get; set; }

            /// <summary>
            /// MemberwiseClone makes a shallow copy, so the clone and the original share the same
            /// template byte array. Changing bytes through one shows in the other, but assigning a
            /// new array to one does not.
            /// </summary>
            public object Clone()
            {
                return MemberwiseClone();
            }
        }

        #region

        /// <summary>
        /// Starts as an empty string, not null, so string methods can be called on it before any
        /// value is assigned.
        /// </summary>
        public static string Token { get; set; } = "";
        public static double Intervalo_execucao { get; set; } = 1d;
        public static int Tempo_notificacao { get; set; } = 3;
        public static Pessoa PessoaLogada { get; set; }
        public static bool Sincronizar_dados { get; set; } = true;
        public static bool Conectar_equipamentos { get; set; } = true;
        /// <summary>
        /// Holds the enum's default (zero) value until it is assigned.
        /// </summary>
        public static Enumeration.CartaoTipo CARTAO_TIPO;
        public static string FACILITY_CODE;
        public static bool CADASTRADORA_LINEAR = false;
        public static int PESSOA_REGISTRO_AUTOMATICO = 1; // pessoa criada no banco para registrar eventos automaticos quando nao houver usuario logado
        public static int PESSOA_LEITURA_EQUIPAMENTO = 2; // pessoa para ser utilizada em eventos de entrada sem cadastro no equipamento
        public static int PESSOA_ADMINCA = 3;
        public static int BLOCO_ADMINCA = 11688;
        public static int MORADOR_MODULO_ADMINCA = 999;
        public static int DISPOSITIVO_BOTOEIRA = 12;
        public static int TIMEOUT_PASSAGEM = 0;
        public static int TIPO_AUTORIZACAO = -999; // Tipo de visitante que abrirá a janela de autorização (Procurar nas configurações da aplicação web, configuração de usuario, para colocar id correspondente)
        public static string Ip_servidor { get; set; } = "localhost";
        public static string Nome_Maquina_Servidor { get; set; } = ".";
        public static bool OPERAR_OFFLINE = false;
        public static string UF_PADRAO; // usado caso n sejam recebidos normalmente por parametro
        public static bool Abertura_Automatica_Cadastro { get; set; } = false;
        public static bool CONTROLE_ACESSO_ATIVO = false;
        public static bool AUTORIZACAO_ACESSO_ATIVO = false;
        public static bool CONTROLE_VAGAS_ATIVO = false;
        public static int GRUPO_LISTA_NEGRA_ID = 1599;
        public static int VISITANTE_TIPO_LISTA_NEGRA_ID = 214;
        public static int ID_CONDOMINIO;
        public static bool VAGAS_IGNORAR_MOTO = false;
        /// <summary>
        /// These are WPF pack URIs that point at image resources built into the application
        /// assembly, not at files on disk.
        /// </summary>
        public static string FOTO_PADRAO_MORADOR = "pack://application:,,,/Resources/morador.png";
        public static string FOTO_PADRAO_VEICULO = "pack://application:,,,/Resources/veiculo.png";
        public static string FOTO_PADRAO_MOTO = "pack://application:,,,/Resources/moto.png";
        public static string FOTO_PADRAO_VISITANTE = "pack://application:,,,/Resources/visitante.png";
        /// <summary>
        /// This is the list BiometriaIpAtiva checks, not listBiometriaIpController.
        /// </summary>
        public static List<Model.Modulo.BiometriaIp> listBiometrias { get; set; }
        /// <summary>
        /// It is expression-bodied and has no setter, so it always returns 5 and, unlike the fields
        /// around it, cannot be changed at runtime.
        /// </summary>
        public static int MaxTentativasEscritaDispositivo => 5;
        /// <summary>
        /// Null means no server date has been set yet.
        /// </summary>
        public static DateTime? DATA_SERVIDOR = null;
        public static List<int> LISTA_CONDOMINIOS_VISIVEIS; // usado quando o id_condominio = 0
        public static short Nivel_Biometria { get; set; } = 3;
        /// <summary>
        /// Unlike most folder paths here, this one and HIKVISION_LOG_PATH end with a backslash, so
        /// a file name can be appended directly.
        /// </summary>
        public static string QR_CODE_TEMP_PATH = DATA_PATH + "\\Dados\\QRCode\\Temp\\";
        public static FormHome formHome { get; set; }
        public static bool Som_Evento { get; set; } = true;

        public static string HIKVISION_LOG_PATH = DATA_PATH + "\\hikvision_log\\";


        /// <summary>
        /// For example, null gives false, an empty list gives false, and a list with one guarita
        /// gives true; the &amp;&amp; stops Count from being read on null.
        /// </summary>
        public static bool ModuloGuaritaAtivo()
        {
            return (listGuaritas != null && listGuaritas.Count > 0);
        }

        public static bool BiometriaIpAtiva()
        {
            return (listBiometrias != null && listBiometrias.Count > 0);
        }

        public static bool ControladoraCatracaAtiva()
        {
            return (listCatracas != null && listCatracas.Count > 0);
        }

        #endregion

        #region

        public static GPSController GpsController { get; set; }
        public static QRCodeController QrCodeController { get; set; }

        /// <summary>
        /// Same null-or-empty test as the other checks, applied to listControladoraControlId.
        /// </summary>
        public static bool ControlIdAtiva()
        {
            return (listControladoraControlId != null && listControladoraControlId.Count > 0);
        }

        /// <summary>
        /// Returns false first when no module is loaded, which also keeps Any from running on a
        /// null list. After that, only an entry whose ValidacaoOnline equals true counts, so one
        /// online module among several is enough.
        /// </summary>
        public static bool ControlIdOnline()
        {
            if (!ControlIdAtiva()) { return false; }
            return listControladoraControlId.Any(x => x.ValidacaoOnline == true);
        }
        #endregion

        #region

        /// <summary>
        /// Null until assigned, and nothing in this class fills it.
        /// </summary>
        public static List<BiometriaComparacao> ListaBiometriaTemplates { get; set; }
        /// <summary>
        /// These are nullable enums, so null means no entry method or device type has been chosen.
        /// </summary>
        public static MetodoEntradaDispositivo? MetodoEntradaDispositivo { get; set; }
        public static TipoDispositivo? DispositivoTipo { get; set; }

        #endregion

        #region

        /// <summary>
        /// Checks listImpressoras only, so the controller lists in the impressora group are not
        /// consulted.
        /// </summary>
        public static bool ImpressoraAtiva()
        {
            return (listImpressoras != null && listImpressoras.Count > 0);
        }
        #endregion

        #region

        /// <summary>
        /// Checks listLeitorCodBarras only; listLeitorCodBarrasController is not consulted.
        /// </summary>
        public static bool LeitorCodBarrasAtivo()
        {
            return (listLeitorCodBarras != null && listLeitorCodBarras.Count > 0);
        }

        #endregion

        #region

        /// <summary>
        /// Checks the module list, not listIntelbrasCameraController, so it can return true before
        /// any controller exists.
        /// </summary>
        public static bool IntelbrasCameraAtiva()
        {
            return (listIntelbrasCamera != null && listIntelbrasCamera.Count > 0);
        }

        #endregion

        #region

        /// <summary>
        /// Same rule as the other checks: null or empty gives false.
        /// </summary>
        public static bool IntelbrasBiometriaAtiva()
        {
            return (listIntelbrasBiometria != null && listIntelbrasBiometria.Count > 0);
        }

        #endregion

        #region

        /// <summary>
        /// Checks listIntelbrasControladora only, not its controller list.
        /// </summary>
        public static bool IntelbrasControladoraAtiva()
        {
            return (listIntelbrasControladora != null && listIntelbrasControladora.Count > 0);
        }

        #endregion

        #region

        /// <summary>
        /// Checks listHikvisionFacial only, not its controller list.
        /// </summary>
        public static bool HikvisionFacialAtivo()
        {
            return (listHikvisionFacial != null && listHikvisionFacial.Count > 0);
        }

        #endregion

        #region

        /// <summary>
        /// Checks listIntelbrasFacial only, not its controller list.
        /// </summary>
        public static bool IntelbrasFacialAtivo()
        {
            return (listIntelbrasFacial != null && listIntelbrasFacial.Count > 0);
        }

        #endregion

        #region

        /// <summary>
        /// Checks listMotorolaCamera only, not its controller list.
        /// </summary>
        public static bool MotorolaCameraAtiva()
        {
            return (listMotorolaCamera != null && listMotorolaCamera.Count > 0);
        }

        #endregion

        #region

        /// <summary>
        /// Checks listVirdiModulo only, not its controller list.
        /// </summary>
        public static bool VirdiModuloAtivo()
        {
            return (listVirdiModulo != null && listVirdiModulo.Count > 0);
        }
        #endregion

        #region

        /// <summary>
        /// There is no count test here because forAcesso is a single object; any non-null value
        /// counts as active.
        /// </summary>
        public static bool ForAcessoAtivo()
        {
            return (forAcesso != null);
        }
        #endregion

        /// <summary>
        /// modulo_tipo_id of the modules whose commands and writes the service handles itself.
        /// </summary>
        public enum TipoModulos
        {
            /// <summary>
            /// Each member reuses the number of the matching ModuloTipo member, so a modulo_tipo_id
            /// can be cast between the two enums. Ids of other module types have no named member
            /// here.
            /// </summary>
            ControlId = (int)Enumeration.ModuloTipo.CONTROLADORA_CONTROLID,
            Zkteco = (int)Enumeration.ModuloTipo.ZKTECO,
            Alphadigi = (int)Enumeration.ModuloTipo.ALPHADIGI
        }

        /// <summary>
        /// modelo of a ZKTeco module.
        /// </summary>
        public enum ModelosZkteco
        {
            /// <summary>
            /// The value is set explicitly, so it matches a stored modelo number of 1 whatever the
            /// member order.
            /// </summary>
            InbioSeries = 1
        }
    }
}
