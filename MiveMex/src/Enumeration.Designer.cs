namespace MiveMex.Enumeration
{
    using System;
    using System.Xml.Serialization;
    using System.Net.Sockets;
    using System.Windows.Forms;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.ComponentModel;

        public enum EventoTipoGuarita
        {
            DISPOSITIVO_ACIONADO = 0,
            PASSAGEM = 1,
            EQUIPAMENTO_LIGADO = 2,
            DESPERTA_PORTEIRO = 3,
            MUDANCA_PROGRAMACAO_USUARIO = 4,
            ACIONAMENTO_SAIDAS_PELAS_TECLAS_GUARITA = 5,
            ACIONAMENTO_PELO_PC = 6,
            RECEPTORES_NAO_ATUALIZADOS = 7,
            TENTATIVA_CLONAGEM = 8,
            PANICO = 9,
            SD_INTERNO_REMOVIDO = 10,
            RESTORE_EFETUADO = 11,
            EVENTO_RECEPTOR = 12,
            BACKUP_AUTOMATICO = 13,
            BACKUP_MANUAL = 14,
            PORTEIRO_ELETRONICO = 15,
            NAO_CADASTRADO = 30,
        }

        public enum EventoTipoGeral
        {
            DISPOSITIVO_ACIONADO = 0,
            PASSAGEM = 1,
            BOTOEIRA = 6,
            NAO_CADASTRADO = 30,
            ACESSO_NEGADO = 31,
            CONTROLE_VAGAS_RECUSADO = 152,
            ANTIPASSBACK_RECUSADO = 153,
            ZONA_TEMPO_RECUSADO = 154,
            INTERFONE_RECUSADO = 155,
            LISTA_NEGRA = 156,
            VAGA_DESBLOQUEADA = 157,
            AGUARDANDO_LIBERACAO = 158,
            ANTICLONAGEM = 159,
            NEGADO_ADMINISTRACAO = 160,
            PORTA_ABERTA = 161,
            PORTA_FECHADA = 162,
            PORTA_ABERTA_TIME_OUT = 163,
            ENTRADA_REGISTRADA_PORTEIRO = 164,
            SAIDA_REGISTRADA_PORTEIRO = 165,
            MARCO_SAIDA = 166,
            CREDENCIAL_INATIVA = 167,
            Consulta = 168,
            FORCANDO_ABERTURA = 169,
            OUTROS = 170,
            SISTEMA = 171,
            ENTRADA = PASSAGEM, AutorizadoOuAcionado = PASSAGEM, LIBERACAO = DISPOSITIVO_ACIONADO,
            SAIDA = MARCO_SAIDA, BOTAO = BOTOEIRA, BotaoLivreEntrada = BOTOEIRA, BotaoLivreSaida = BOTOEIRA,
            SEM_ACESSO = ACESSO_NEGADO, NegadoOuNaoReconhecido = ACESSO_NEGADO, BIOMETRIA_SEM_LIBERACAO = ACESSO_NEGADO,
            ANTIPASSBACK = ANTIPASSBACK_RECUSADO,
            VISITANTE_ENTRADA = ENTRADA_REGISTRADA_PORTEIRO, VISITANTE_SAIDA = SAIDA_REGISTRADA_PORTEIRO,
            MARCAR_SAIDA_MANUAL_V = SAIDA_REGISTRADA_PORTEIRO, ACESSO_REGISTRAR_SAIDA = SAIDA_REGISTRADA_PORTEIRO,
        }

        public enum EventoTipoCatraca
        {
            DISPOSITIVO_ACIONADO = 0,
            PASSAGEM = 1,
            EQUIPAMENTO_LIGADO = 2,
            HABILITACAO_SEM_VAGAS = 3,
            MUDANCA_DA_PROGRAMACAO = 4,
            ACIONAMENTO_REMOTO_CONCENTRADOR = 5,
            ACIONAMENTO_REMOTO_PC = 6,
            CONTADOR_DE_ATUALIZACAO = 7,
            TENTATIVA_DE_CLONAGEM = 8,
            EVENTO_DE_PANICO = 9,
            SDCARD_REMOVIDO = 10,
            RESTORE_EFETUADO = 11,
            ERRO_DE_GRAVAÇÃO = 12,
            BACKUP_AUTOMATICO = 13,
            BACKUP_MANUAL = 14,
            NAO_CADASTRADO = 15,
            DUPLA_PASSAGEM = 16,
            NAO_HABILITADO = 17,
            BOOTLOADER = 18,
            ALARME_ENTRADA_DIGITAL = 19,
            RESET_POR_WATCHDOG = 20,
            ATUALIZACAO = 21,

        }

        public enum EventoTipoBioT
        {
            NEGADO = 0,
            LIBERADO = 1,
        }

        public struct TipoEventoBiotT
        {
            public const string Upgrade = "Upgrade";
            public const string Reboot = "Reboot";
            public const string BreakIn = "BreakIn";
            public const string DoorStatus = "DoorStatus";
            public const string AlarmLocal = "AlarmLocal";
            public const string NewFile = "NewFile";
            public const string UpdateFile = "UpdateFile";
            public const string DoorNotClosed = "DoorNotClosed";
            public const string NetworkChange = "NetworkChange";
            public const string AccessControl = "AccessControl";
            public const string KeepLightOn = "KeepLightOn";
            public const string KeepLightOff = "KeepLightOff";
            public const string ScreenSaver = "ScreenSaver";
            public const string TimeChange = "TimeChange";
            public const string ManagerLog = "ManagerLog";
            public const string Button = "Button";
            public const string ButtonExit = "ButtonExit";
            public const string Duress = "Duress";
            public const string ChassisIntruded = "ChassisIntruded";
        }

        public enum MetodoAcessoBioT
        {
            POR_SENHA = 0,
            POR_CARTAO_DE_ACESSO = 1,
            POR_CARTAO_E_SENHA = 2,
            POR_SENHA_E_CARTAO = 3,
            POR_DESBLOQUEIO_REMOTO = 4,
            POR_BOTAO_SAIR = 5,
            POR_IMPRESSAO_DIGITAL = 6,
            POR_SENHA_CARTAO_E_IMPRESSAO_DIGITAL_JUNTOS = 7,
            POR_SENHA_E_IMPRESSAO_DIGITAL_JUNTOS = 8,
            POR_CARTAO_E_IMPRESSAO_DIGITAL_JUNTOS = 9,
            RESERVADO_10 = 10,
            POR_USUARIO_DE_ACESSO_MULTIPLO = 11,
            POR_CHAVE = 12,
            POR_SENHA_DE_COACAO = 13,
            POR_CODIGO_QR_LOCAL = 14,
            POR_RECONHECIMENTO_FACIAL_LOCAL = 15,
            RESERVADO_16 = 16,
            POR_CARTAO_DE_IDENTIFICACAO = 17,
            POR_ROSTO_E_DOCUMENTO_DE_IDENTIFICACAO = 18,
            POR_BLUETOOTH = 19,
            POR_SENHA_PERSONALIZADA = 20,
            POR_USERID_E_SENHA = 21,
            POR_ROSTO_E_SENHA = 22,
            POR_IMPRESSAO_DIGITAL_E_SENHA = 23,
            POR_IMPRESSAO_DIGITAL_E_ROSTO = 24,
            POR_CARTAO_E_FACE = 25,
            POR_ROSTO_OU_SENHA = 26,
            POR_IMPRESSAO_DIGITAL_OU_SENHA = 27,
            POR_IMPRESSAO_DIGITAL_OU_ROSTO = 28,
            POR_CARTAO_OU_FACE = 29,
            POR_CARTAO_OU_IMPRESSAO_DIGITAL = 30,
            POR_IMPRESSAO_DIGITAL_ROSTO_E_SENHA = 31,
            POR_CARTAO_FACE_E_SENHA = 32,
            POR_CARTAO_IMPRESSAO_DIGITAL_E_SENHA = 33,
            POR_CARTAO_IMPRESSAO_DIGITAL_E_ROSTO = 34,
            POR_IMPRESSAO_DIGITAL_OU_ROSTO_OU_SENHA = 35,
            POR_CARTAO_OU_FACE_OU_SENHA = 36,
            POR_CARTAO_OU_IMPRESSAO_DIGITAL_OU_ROSTO = 37,
            POR_CARTAO_IMPRESSAO_DIGITAL_ROSTO_E_SENHA = 38,
            POR_CARTAO_OU_IMPRESSAO_DIGITAL_OU_ROSTO_OU_SENHA = 39,
            POR_BILHETE_IDENTIDADE_FACE_OU_CARTAO_OU_FACE = 40,
            POR_CARTAO_IDENTIFICACAO_OU_CODIGO_QR_OU_ROSTO = 41,
            POR_DTMF_SIP_INFO_RFC2833_INBAND = 42,
            POR_CODIGO_QR_REMOTO = 43,
            POR_RECONHECIMENTO_FACIAL_REMOTO = 44,
            POR_DOCUMENTO_E_IMPRESSAO_DIGITAL_NO_DOCUMENTO = 45,
            POR_SENHA_TEMPORARIA = 46,
            POR_CODIGO_DE_SAUDE = 47
        }

        public enum EventoIdentificacaoControlId
        {
            EQUIPAMENTO_INVALIDO = 1,
            PARAMETROS_REGRA_IDENTIFICACAO_INVALIDOS = 2,
            NAO_IDENTIFICADO = 3,
            IDENTIFICACAO_PENDENTE = 4,
            TIMEOUT_IDENTIFICACAO = 5,
            ACESSO_NEGADO = 6,
            ACESSO_AUTORIZADO = 7,
            ACESSO_PENDENTE = 8,
            USUARIO_NAO_ADMINISTRADOR = 9,
            ACESSO_NAO_IDENTIFICADO = 10,
            ACESSO_BOTOEIRA = 11,
            ACESSO_WEB = 12,
            DESISTENCIA_ENTRADA = 13,
        }

        public enum AccessControlErrorsCt3000
        {
            accessControlErrorCredencialInvalida = 286064897,
            accessControlErrorSenhaInvalida = 286064898,
            accessControlErrorInvalidFingerprintData = 286064899,
            accessControlErrorInvalidFaceData = 286064900,
            accessControlErrorInvalidCardData = 286064901,
            accessControlErrorInvalidUserData = 286064902,
            accessControlErrorGetSubServiceFalha = 286064903,
            accessControlErrorGetServiceMethodsFalha = 286064904,
            accessControlErrorGetSubCapsFalha = 286064905,
            accessControlErrorExceedMaxCapacity = 286064912,
            accessControlErrorExceedMaxInsertRate = 286064913,
            accessControlErrorEraseFingerprintFailed = 286064914,
            accessControlErrorEraseFaceFalha = 286064915,
            accessControlErrorEraseCardFalha = 286064916,
            accessControlErrorNoRecords = 286064917,
            accessControlErrorNoMoreRecords = 286064918,
            accessControlErrorDuplicateRecord = 286064919,
            accessControlErrorExceedMaxImpressõesDigitaisPorUsuario = 286064920,
            accessControlErrorExceedMaxCardsPorUsuario = 286064921,
            accessControlErrorExtractFaceEigenvalueFalha = 286064922,
            accessControlErrorMaxPhotoFileSizeExcedido = 286064923,
            accessControlErrorMaxFacePhotosExcedido = 286064924,
            accessControlErrorRelevantUserNaoEncontrado = 286064925,
            accessControlErrorPhotoJaExiste = 286064926,
            accessControlErrorFormatoDeFotoInvalido = 286064927,
            accessControlErrorExceedMaxManagerUser = 286064928,
            accessControlErrorUsuarioJaExiste = 286064929,
            accessControlErrorCardJaExiste = 286064930,
            accessControlErrorFingerprintAlreadyExist = 286064931,
            accessControlErrorCitizenIDNoAlreadyExist = 286064932,
            accessControlErrorFingerprintDownloadFail = 286064933,
            accessControlErrorNotSupportNormalUser = 286064934,
            accessControlErrorContaEmUso = 286064935,

            businessCommonErrorBadRequest = 268632321,
            businessCommonErrorInvalidArgs = 268632322,
            businessCommonErrorInProgress = 268632323,
            businessCommonErrorErroDesconhecido = 268632324,
            businessCommonErrorNoResource = 268632325,
            businessCommonErrorUnSupported = 268632326,
            businessCommonErrorTimeout = 268632327,
            businessCommonErrorTooManyRequests = 268632328,
            businessCommonErrorRequestedTooMuchData = 268632329,
            businessCommonErrorBatchProcessError = 268632336,
            businessCommonErrorOperationCancelado = 268632337,

            businessCommonErrorDeviceWarmUP = 268632577,
            businessCommonErrorDeviceInvalido = 268632578,
            businessCommonErrorDeviceIndisponivel = 268632579,

            INTERFACE_COMPONENTE_NAO_ENCONTRADA = 268632064,
            CLASSE_DE_IMPLEMENTO_DE_COMPONENTE_NAO_ENCONTRADA = 268632065,
            COMPONENTE_CLIENTE_NAO_ENCONTRADO = 268632066,
            CLIENTE_INSTANCIA_NAO_ENCONTRADA = 268632067,
            AINDA_NAO_FAZ_LOGIN = 268632068,
            TENTANDO_LOGIN_SEM_BLOQUEIO = 268632069,
            NOME_DE_USUARIO_NAO_VALIDO = 268632070,
            SENHA_NAO_VALIDA = 268632071,
            O_PAR_FOI_BLOQUEADO = 268632072,
            PEER_IN_BLACKLIST = 268632073,
            NOME_DE_USUARIO_FOI_USADO = 268632074,
            MUITAS_CONEXOES = 268632075,
            AUTORIDADE_NAO_SUFICIENTE = 268632076,
            FALHA_NA_REACAO_DO_OBJETO = 268632077,
            FALHA_EM_OBTER_INSTANCIA = 268632078,
            DESAFIO_DE_LOGIN = 268632079,
            METODO_COMPONENTE_NAO_IMPLEMENTADO = 268632080,
            CONTA_FOI_BLOQUEADA = 268632081,
            LOGIN_CONNECT_FALHOU = 268632082,
            TEMPO_LIMITE_DE_LOGIN = 268632083,
            FALHA_DE_LOGIN = 268632084,
            NOME_DE_USUARIO_OU_SENHA_NAO_VALIDO = 268632085,
            DADOS_DE_LOGIN_NAO_INICIAIS = 268632086,
            ADMIN_PASSWORD_DEVE_SER_MODIFICADO = 268632087,
            TEMPO_LIMITE_DE_CONEXAO_DE_LOGIN = 268632088,
            SENHA_ATRASADA = 268632089,
            REGISTRO_DUPLICADO = 286064919
        }

        public enum ImpressoraModelo
        {
            DIEBOLD_IT402TS = 1,
            ELGIN_I9 = 2,
            PRINT_ID = 3,
            EPSON_TM_T20X = 4,
            ELGIN_L42_PRO = 5,
            DYMO = 6,
            // The modules name the models by their printers: model 1 is driven by ImpressoraController
            // (as for the Diebold) and model 5 by the L42 PRO controller.
            ARGOX = DIEBOLD_IT402TS,
            Zebra42477a = ELGIN_L42_PRO,
            Dymo = DYMO, ImpressoraDymo = DYMO, IW_DYMO = DYMO, EPSON = EPSON_TM_T20X, SNBC_I9 = ELGIN_I9,
            CONTROLID = PRINT_ID, Argox = ARGOX,
        }

        public enum StatusImpressora
        {
            NORMAL = 1,
            TAMPA_ABERTA = 2,
            PAUSADA = 3,
            SEM_PAPEL = 4,
            DESCONECTADA = 5,
            ETIQUETA_MAL_POSICIONADA = 6,
            ProblemaRibbon = 7,
            Desconhecido = 0,
            PRONTA = NORMAL, Pronta = NORMAL, Online = NORMAL, PortaAberta = TAMPA_ABERTA, Pausada = PAUSADA,
            SEM_ETIQUETA = SEM_PAPEL, SemPapel = SEM_PAPEL, SEM_CONEXÃO = DESCONECTADA, Offline = DESCONECTADA,
            MAL_ENCAIXADA = ETIQUETA_MAL_POSICIONADA,
        }

        public enum CodePage
        {
            EXTENDED_ASCII = 437
        }

        public enum ComandosImpressoraDieboldIT402TS
        {
            AVANCAR_LINHA = 10, 
            CORTE_PARCIAL = 16, 
            CORTE_TOTAL = 17, 
            ESCAPE = 27, 
        }

        public enum ComandosImpressoraDieboldIT402TS_ESC
        {
            RESET = 64, 
            ATIVA_IMPRESSAO_EXPANDIDO = 65, 
            CANCELA_IMPRESSAO_EXPANDIDO = 66, 
            ATIVA_IMPRESSAO_ALTURA_DUPLA = 67, 
            CANCELA_IMPRESSAO_ALTURA_DUPLA = 68, 
            ATIVA_IMPRESSAO_ENFATIZADO = 69, 
            CANCELA_IMPRESSAO_ENFATIZADO = 70,
            CANCELA_ATRIBUTOS_IMPRESSAO = 71,
            PROGRAMA_TAMANHO_AVANCO_LINHA = 72,
            IMPRESSAO_CODIGO_BARRAS = 73,
            MODO_GRAFICO_DOT_LINE_J = 74,
            MODO_GRAFICO_DOT_LINE_L = 76,
            OBTER_STATUS_IMPRESSORA = 81
        }

        public enum CartaoTipo
        {
            C_125KHZ = 1,
            MIFARE = 2,
            Serial = C_125KHZ, Linear = C_125KHZ, Ultimos6Caracteres = MIFARE, Condominio = MIFARE,
        }

        public enum DispositivoAuditoriaDono
        {
            MORADOR = 1,
            VISITANTE = 2,
            
            AUTORIZACAO_ACESSO = 3
        }

        public enum DispositivoStatusEscrita
        {
            PROCESSANDO = 1,
            SUCESSO = 2,
            ERRO = 3,
            OCULTO = 4,
            REMOVIDO = 5,
        }

        /// <summary>
        /// Estado da escrita de uma credencial em um módulo (DispositivoModulo.status), na mesma
        /// numeração de DispositivoStatusEscrita: 1 pendente, 2 processado, 3 erro.
        /// </summary>
        public enum DispositivoModuloStatus
        {
            PENDENTE = 1,
            PROCESSADO = 2,
            ERRO = 3,
        }

        public enum RespostaWebServices
        {
            AGUARDANDO_PROCESSAMENTO = 1,
            SUCESSO = 2,
            FALHA = 3
        }

        public enum StatusAberturaControladoraVirdi
        {
            ABERTURA_TEMPORARIA = 0,
            INICIAR_ABERTURA = 1,
            FINALIZAR_ABERTURA = 2,
            ARMAR = 3,
            DESARMAR = 4
        }

        public enum EquipamentoFabricante
        {
            LINEAR = 1,

            CONTROL_ID = 2,

            ACURA = 3,

            INTELBRAS = 4,

            VIRDI = 5,
            
            HIKVISION = 6,

            MOTOROLA = 7,

            OUTROS = 8,

            SISTEMA = 9,
            
            BRAVAS = 10,
            
            SONOFF = 11,
            
            ZKTECO = 12,
            
            ALPHADIGI = 13,
            
            COMMBOX = 14,
            GUARITA_VIRTUAL = 15,
            INTELBRAS_CM351 = 16,
            SUPREMA = 17,
            TOPDATA = 18,
            COFACE = 19,
            PROXPRO = 20,
            SMARTI = 21,
            AnviandMesa = 22,
            SAMSUNG = 23,
            ORBITA = 24,
            Intelbras = INTELBRAS, Control = CONTROL_ID, ControlID = CONTROL_ID, CONTROLID = CONTROL_ID,
            ControlIDRU = CONTROL_ID, ControlIDRemoto = CONTROL_ID, ZKTeco = ZKTECO,
        }

        public enum StatusScoreFacial
        {
            ERRO = 0,

            OK = 1
        }

        public enum FacialErroGeral
        {
            GENERIC_ERROR = 1,

            FACE_NOT_DETECTED = 2,

            FACE_EXISTS = 3,

            FACE_NOT_CENTERED = 4,

            FACE_TOO_DISTANT = 5,

            FACE_TOO_CLOSE = 6,

            FACE_POSE_NOT_CENTERED = 7,

            LOW_SHARPNESS = 8,

            FACE_CLOSE_BORDERS = 9,

            IMAGE_TOO_SHORT = 10,

            PIC_FORMAT_ERROR = 11,

            PUPIL_DISTANCE_TOO_SMALL = 12,

            RELACIONAMENTO_MORADOR_MODULO = 100
        }

        public enum HikvisionFacialErro
        {
            FACE_DETECT_FAILED = 200,

            BAD_JSON_CONTENT = 201,

            PIC_FORMAT_ERROR = 202,

            PUPIL_DISTANCE_TOO_SMALL = 203
        }

        public enum IntelbrasFacialErro
        {
            ERRO_CADASTRO = 1
        }

        public enum DispositivoErroEscrita
        {
            ERRO_GENERICO = 1,

            FACE_NAO_DETECTADA = 2,

            FACE_EXISTE = 3,

            FACE_NAO_CENTRALIZADA = 4,

            FACE_DISTANTE = 5,
            
            FACE_PERTO = 6,
            
            POSE_NAO_CENTRALIZADA = 7,
            
            POUCA_NITIDEZ = 8,
            
            FACE_PERTO_BORDA = 9,
            
            IMAGE_TOO_SHORT = 10,

            PROCESSAMENTO_BRAVAS = 11,

            RELACAO_USUARIO_EQUIPAMENTO_NAO_ENCONTRADA = 100,
            TamanhoFacialCurto = IMAGE_TOO_SHORT,
        }
        
        public enum DispositivoErroEscritaBiometriaHikvision
        {

            CONNECTING_FAILED = 0,

            CONNECTED = 1,
            
            THE_FINGERPRINT_MODULE_IS_OFFLINE = 2,

            THE_FINGERPRINT_QUALITY_IS_POOR = 3,

            THE_MEMORY_IS_FULL = 4,

            THE_FINGERPRINT_ALREADY_EXISTS = 5,

            THE_FINGERPRINT_ID_ALREADY_EXISTS = 6,
            
            INVALID_FINGERPRINT_ID = 7,

            THIS_FINGERPRINT_MODULE_IS_ALREADY_CONFIGURED = 8,
            
            THE_FINGERPRINT_MODULE_VERSION_IS_TOO_OLD_TO_SUPPORT_THE_EMPLOYEE = 10
        }
        
        public enum DispositivoErroEscritaHikvision
        {
            FACEDETECTFAILED = 1073746117,

            PICTUREDECODINGFAILED = 1073782798,

            PUPILDISTANCETOOSMALL = 1610637371,

            DEVICEUSERALREADYEXISTFACE = 1610641412,

            PICFORMATERROR = 1610612795,

            WRITEDATABASEERROR = 805306385,

            EMPLOYEENOALREADYEXIST = 1610637344,

            OVERSIZEPUPILDISTANCE = 1610612805,

            SubpicAnalysisModelingError = 1610612791
        }

        public enum TotemLiberacaoModo
        {
            DIRETA = 0,
            INTERFONAR = 1,
            APLICATIVO = 2
        }

        public enum TipoCondominio
        {
            CONDOMINIO = 1,
            CONDOMINIO_TESTE = 2,
            REVENDA_APP = 3,
            APLICATIVO_PROPRIO = 4,
            ASSOCIACAO = 5,
            EMPRESA = 6,
        }

        public enum ControleVagasTipoAtivacao
        {
            DESLIGADO = 0,

            BLOQUEIO = 1,

            RELATORIO = 2,
            SAIDA_ESPECIFICA = 3,
            SAIDA_PADRAO = 4,
        }

        public struct BotoesMessageBox
        {
            public const string YesNo = "YesNo";
            public const string OK = "OK";
        }

        public enum ReservaStatus
        {
            AGUARDANDO_APROVACAO = 1,
            APROVADA = 2,
            CANCELADA = 3,
            INTERDITADO = 4,
            FILA_ESPERA = 5,
            AGUARDANDO_SORTEIO = 6,
            AGUARDANDO_PAGAMENTO = 7,
            BOLETO_GERADO = 8,
            DISPONIVEL = 10,
            INDISPONIVEL = 11,
            EMPRESTADO = 12,
            DEVOLUCAO_ATRASADA = 13,
            DEVOLVIDO = 14,
            EMPRESTIMO_SOLICITADO = 15
        }

        public enum ReservaPeriodo
        {
            HORA = 0,
            DIA = 1,
            PERIODO_CUSTOMIZADO = 2,
            CONVITE = 3,
        }

        public enum ControleVagasTipo
        {
            MORADOR = 1,
            MORADOR_VISITANTE = 2,
            MORADOR_CONFIRMACAO = 3,
            MORADOR_VISITANTE_CONFIRMACAO = 4,
            MORADOR_SEM_VEICULO = 5,
            MORADOR_COM_VEICULO = 6,
            VISITANTE_SEM_VEICULO = 7,
            VISITANTE_COM_VEICULO = 8,
        }

        public enum ControleVagaAcao
        {
            ENTRADA = 1,
            SAIDA = 2,
            MANUAL = 3,
            OUTRO = 99,
            Saida = SAIDA, Desocupar = SAIDA,
        }

        public enum EventoTipoZkteco
        {
            ABERTURA_NORMAL = 0,
            ABERTURA_DURANTE_ZONA_DE_TEMPO_DE_PASSAGEM_ZONE = 1,
            ABERTURA_PRIMEIRO_USUÁRIO = 2,
            ABERTURA_MÚLTIPLOS_USUÁRIOS = 3,
            ABERTURA_SENHA_EMERGÊNCIA = 4,
            ABERTURA_DURANTE_ZONA_DE_TEMPO_NORMALMENTE_ABERTA = 5,
            DISPARO_DE_LIGAÇÃO = 6,
            CANCELAMENTO_DE_ALARME = 7,
            ABERTURA_REMOTA = 8,
            FECHAMENTO_REMOTO = 9,
            NORMALMENTE_ABERTO_DESABILITADO = 10,
            NORMALMENTE_ABERTO_HABILITADO = 11,
            ABERTURA_PORTA_AUXILIAR = 12,
            FECHAMENTO_PORTA_AUXILIAR = 13,
            ABERTURA_POR_IMPRESSÃO_DIGITAL = 14,
            ABERTURA_MÚLTIPLOS_USUÁRIOS_FOR_DIGITAL = 15,
            ABERTURA_POR_IMPRESSÃO_DIGITAL_DURANTE_ZONA_DE_TEMPO = 16,
            ABERTURA_POR_CARTÃO_E_IMPRESSÃO_DIGITAL = 17,
            ABERTURA_POR_CARTÃO_OU_DIGITAL = 18,
            ABERTURA_POR_CARTÃO_E_DIGITAL = 19,
            INTERVALO_ENTRE_ACESSOS_MUITO_CURTO = 20,
            PORTA_INATIVA = 21,
            ZONA_DE_TEMPO_INVÁLIDA = 22,
            ACESSO_NÃO_PERMITIDO = 23,
            ANTI_PASSBACK = 24,
            INTERTRAVAMENTO = 25,
            ABERTURA_MÚLTIPLOS_USUÁRIOS_CARTÃO = 26,
            CARTÃO_NÃO_AUTORIZADO = 27,
            TEMPO_DE_ABERTURA_ESGOTADO = 28,
            PESSOAL_COM_AUTORIZAÇÃO_VENCIDA = 29,
            ERRO_DE_SENHA = 30,
            INTERVALO_VERIFICAÇÃO_DIGITAL_MUITO_CURTO = 31,
            ABERTURA_MULTIPLOS_USUARIOS_CARTÃO = 32,
            DIGITAL_VENCIDA = 33,
            DIGITAL_NÃO_REGISTRADA = 34,
            AUTENTICAÇÃO_POR_DIGITAL_EM_HORÁRIO_INVÁLIDO = 35,
            PORTA_INATIVA_BOTAO_DE_SAIDA = 36,
            FALHA_DE_FECHAMENTO = 37,
            CARTÃO_MARCADO_COMO_PERDIDO = 38,
            DESABILITADO = 39,
            AUTENTICAÇÃO_MÚLTIPLOS_USUÁRIOS_POR_DIGITAL_FALHOU = 40,
            ERRO_DE_MODO_DE_VERIFICAÇÃO = 41,
            ERRO_DE_FORMATO_WIEGAND = 42,
            IDENTIFICACAO_REMOTA_FALHOU = 44,
            IDENTIFICACAO_REMOTA_TEMPO_ESGOTADO = 45,
            FALHA_AO_ENVIAR_COMANDO = 47,
            VERIFICACAO_MÚLTIPLOS_USUÁRIOS_POR_CARTAO_FALHOU = 48,
            ABERTURA_DE_PORTA_POR_SENHA_EM_HORÁRIO_INVÁLIDO = 49,
            INTERVALO_DE_VERIFICAÇÃO_DE_SENHA_MUITO_CURTO = 50,
            VERIFICAÇÃO_MÚLTIPLOS_USUÁRIOS_POR_SENHA = 51,
            VERIFICAÇÃO_MÚLTIPLOS_USUÁRIOS_POR_SENHA_FALHOU = 52,
            SENHA_VENCIDA = 53,
            TENSÃO_DE_BATERIA_MUITO_BAIXA = 54,
            TROQUE_A_BATERIA_IMEDIATAMENTE = 55,
            OPERAÇÃO_PROIBIDA = 56,
            FONTE_DE_EMERGÊNCIA = 57,
            ALARME_ABERTURA_NORMAL = 58,
            ADMIN_NÃO_AUTORIZADO = 59,
            PORTA_TRANCADA_POR_DENTRO = 60,
            REPETIÇÃO_PROIBIDA = 61,
            USUÁRIO_NÃO_PERMITIDO = 62,
            ZONA_DE_TEMPO_BOTÃO_INATIVO = 64,
            ZONA_DE_TEMPO_ENTRADA_AUXILIAR_INVALIDA = 65,
            TEMPERATURA_CORPORAL_ALTA = 68,
            TENTATIVA_DE_ACESSO_SEM_MASCARA = 69,
            ALARME_PORTA_ARROMBADA = 100,
            ALARME_ABERTURA_POR_COAÇÃO = 101,
            ABERTURA_ACIDENTAL = 102,
            ABERTURA_POR_DIGITAL = 103,
            ALARME_AUTENTICAÇÃO_COM_CARTÃO_INVÁLIDA = 104,
            SEM_CONEXÃO_COM_O_SERVIDOR = 105,
            FALHA_ALIMENTAÇÃO_POR_BATERIA = 106,
            FALHA_ALIMENTAÇÃO_PRINCIPAL = 107,
            FALHA_AO_CONECTAR_AO_CONTROLADOR_PRINCIPAL = 108,
            PORTA_ABERTA_CORRETAMENTE = 200,
            PORTA_FECHADA_CORRETAMENTE = 201,
            ABERTURA_POR_BOTÃO = 202,
            FINAL_DA_ZONA_DE_TEMPO_DE_ABERTURA_NORMAL = 204,
            ABERTURA_REMOTA_NORMAL = 205,
            DISPOSITIVO_INICIALIZADO = 206,
            ABERTURA_POR_SENHA = 207,
            ABERTURA_PELO_SUPERUSUÁRIO = 208,
            BOTÃO_DE_SAÍDA_ACIONADO = 209,
            PARTIDA_PORTA_CORTA_FOGO = 210,
            PORTA_FECHADA_PELO_SUPERUSUÁRIO = 211,
            FUNÇÃO_DE_CONTROLE_DE_ELEVADORES_HABILITADA = 212,
            FUNÇÃO_DE_CONTROLE_DE_ELEVADORES_BLOQUEADA = 213,
            CONECTADO_AO_SERVIDOR = 214,
            PRIMEIRO_CARTÃO_ABRE_A_PORTA_POR_SENHA = 215,
            PORTA_ABERTA_POR_SENHA_DURANTE_PERÍODO_DE_PORTA_ABERTA = 216,
            CONECTADO_AO_CONTROLADOR_PRINCIPAL = 217,
            PASSAGEM_PORTA_CARTÃO_DE_IDENTIDADE = 218,
            DESCONECTADO_DO_PONTO_DE_ENTRADA_AUXILIAR = 220,
            ENTRADA_AUXILIAR_EM_CURTO_CIRCUITO = 221,
            IDENTIFICACAO_REMOTA_COM_SUCESSO = 222,
            IDENTIFICACAO_REMOTA = 223,
            ENTRADA_AUXILIAR_OK = 225,
            ENTRADA_AUXILIAR_ACIONADA = 226,
            PORTA_EM_MODO_DUPLO_LIGADO = 227,
            PORTA_EM_MODO_DUPLO_DESLIGADO = 228,
            NORMAL_ABERTO_PARA_SAÍDA_AUXILIAR_LIGADO = 229,
            NORMAL_ABERTO_PARA_SAÍDA_AUXILIAR_DESLIGADO = 230,
            LIGAÇÃO_DE_FIRMWARE_IPC = 231,
            AUTENTICAÇÃO_OK = 232,
            ENTRADA_AUXILIAR_NÃO_FOI_OPERADA_NO_TEMPO_DEVIDO = 237,
            NÚMERO_DE_EVENTO_ESTENDIDO_A_SEGUIR = 254,
            ESTADOS_DOS_SENSORES_DAS_PORTAS = 255
        }

        public enum EventTypeIntelbrasXPE
        {
            CADASTRO_AUTORIZADO = 0x0B,
            ACESSO_NEGADO = 0x0C,
            ABERTURA_DE_FECHADURA_POR_DTMF = 0x0E,
            ARROMBAMENTO = 0x01,
            PORTA_ABERTA = 0x02,
            TAMPER = 0x04,
            PONTO_A_PONTO = 0x00
        }
        
        public enum ErroCodeEventoBioT
        {
            NO_ERROR = 0x00,
            UNAUTHORIZED = 0x10,
            CARD_LOST_OR_CANCELLED = 0x11,
            NO_PERMISSION_OF_THIS_GATE = 0x12,
            OPEN_DOOR_MODE_IS_WRONG = 0x13,
            EXPIRATION_DATE_ERROR = 0x14,
            ANTI_PASSBACK_MODE = 0x15,
            DURESS_ALARM_NOT_OPEN = 0x16,
            DOOR_NC_STATUS = 0x17,
            AB_INTERLOCK_STATUS = 0x18,
            PATROL_CARD = 0x19,
            TIME_PERIOD_ERROR = 0x20,
            WRONG_OPENING_TIME_DURING_HOLIDAYS= 0x21,
            CARD_CORRECT_PASSWORD_INCORRECT = 0x40,
            CARD_CORRECT_PASSWORD_TIMED_OUT = 0x41,
            CARD_CORRECT_FINGERPRINT_INCORRECT = 0x42,
            CARD_CORRECT_FINGERPRINT_TIMED_OUT = 0x43,
            FINGERPRINT_CORRECT_PASSWORD_INCORRECT = 0x44,
            FINGERPRINT_CORRECT_PASSWORD_TIMED_OUT = 0x45,
            USERID_CORRECT_WRONG_PASSWORD = 0x46,
            USERID_CORRECT_PASSWORD_TIMED_OUT = 0x47,
            SINGLE_USER_COMBINATION_REQUIRES_CONTINUED_VERIFICATION = 0x52,
            WAITING_REMOTE_VERIFICATION = 96,
            CARD_CORRECT_FACE_INCORRECT = 0x61,
            CARD_CORRECT_FACE_TIMED_OUT = 0x62,
            REPEAT_ENTRY = 0x63,
            HIGH_TEMPERATURE = 0x65,
            NOT_WEARING_A_MASK = 0x66,
            SINGLE_USER_COMBINATION_DOOR_OPEN_SEQUENCE_WRONG = 0xa2,
            USER_STATUS_ERROR_FROZEN = 0xa4,
            GUEST_USAGE_TIME_FULL = 0xa5,
            ILLEGAL_CARD_OVERTIME = 0xa9
        }


        public enum ModuloStatus
        {
            CONECTADO = 1,
            DESCONECTADO = 2,
            ERRO_CONEXAO = 3,
            Reconectando = 4,
            Conectado = CONECTADO, ONLINE = CONECTADO, Online = CONECTADO, LIGADO = CONECTADO,
            Desconectado = DESCONECTADO, OFFLINE = DESCONECTADO, Offline = DESCONECTADO, OFF_LINE = DESCONECTADO, Desativado = DESCONECTADO,
            ErroConexao = ERRO_CONEXAO, COM_FALHA = ERRO_CONEXAO,
            Ativo = CONECTADO, Operando = CONECTADO, ON_LINE = CONECTADO,
        }

        public enum ModuloTipo
        {
            GUARITA = 1
            ,
            BIOMETRIA = 10
            ,
            CATRACA = 20
            ,
            SERVIDOR = 30
            ,
            CONTROLADORA_CONTROLID = 40
            ,
            IMPRESSORA = 50
            ,
            LEITOR_COD_BARRAS = 60,
            ACURA = 70
            ,
            INTELBRAS_CAMERA = 80
            ,
            INTELBRAS_BIOMETRIA = 90
            ,
            INTELBRAS_CONTROLADORA = 100
            ,
            INTELBRAS_MIP1000 = 101
            ,
            INTELBRAS_CT3000 = 102
            ,
            HIKVISION_FACIAL = 110
            ,
            ARQUIVO = 120
            ,
            INTELBRAS_FACIAL = 130
            ,
            VIRDI_BIOMETRIA = 140
            ,
            VIRDI_CONTROLADORA = 141
            ,
            MOTOROLA_CAMERA = 150
            ,
            FOR_ACESSO = 160
            ,
            CAMERA_IP = 170
            ,
            BRAVAS = 180
            ,
            SONOFF = 190,
            MONUV = 200
            ,
            ARDUINO = 202
            ,
            ZKTECO = 203
            ,
            INTELBRAS_XPE = 204
            ,
            ALPHADIGI = 205
            ,
            MIO400 = 206
            ,
            PC = 999,
            ZkTeco = ZKTECO, IMPRESSORA_CODIGO_BARRAS = IMPRESSORA,
            Integrador = PC, INTEGRADOR = PC, SIGNALR = PC, ColetorBiometria = BIOMETRIA,
            NC2000 = GUARITA, Guarita = GUARITA, BIO_BOX_IP = BIOMETRIA, BARREIRA_ARGOS_REDE = CATRACA, Catraca = CATRACA,
            CONTROL_ID = CONTROLADORA_CONTROLID, ControlId = CONTROLADORA_CONTROLID,
            ControlliD = CONTROLADORA_CONTROLID, REST_API_CONTROL_ID = CONTROLADORA_CONTROLID,
            INTELBRAS_IP_CAMERA = INTELBRAS_CAMERA, CameraIntelbras = INTELBRAS_CAMERA,
            INTELBRAS_IP_BIOMETRIA = INTELBRAS_BIOMETRIA, IntelbrasBiometriaCom5R = INTELBRAS_BIOMETRIA,
            INTELBRAS_IP_PLACA = INTELBRAS_CONTROLADORA, CredIntelbras = INTELBRAS_CONTROLADORA,
            IntelbrasBiometriaMip1000 = INTELBRAS_MIP1000, MIP1000 = INTELBRAS_MIP1000, TipoIntelbrasMip1000 = INTELBRAS_MIP1000,
            INTELBRAS_IP_FACIAL = HIKVISION_FACIAL, HikvisionFacial = HIKVISION_FACIAL, Hikvision_Facial = HIKVISION_FACIAL, FACIAL_HIKVISION = HIKVISION_FACIAL,
            INTELBRAS_IP_FACIAL_19_2 = INTELBRAS_FACIAL, FacialIntelbrasBio = INTELBRAS_FACIAL, FacialIntelbras = INTELBRAS_FACIAL,
            XPE_IDFLEX_IP = INTELBRAS_XPE, XpeIntelbras = INTELBRAS_XPE, XPEIntelbras = INTELBRAS_XPE, XPE = INTELBRAS_XPE,
            BRAVAS_CONTROLADORA = BRAVAS, CameraIP = CAMERA_IP, ZKTECO_BL = ZKTECO, ALPHADIGI_REDE_360 = ALPHADIGI,
            X_SECURITY = VIRDI_BIOMETRIA, XPE_IDFLEX_LPR_IP = ALPHADIGI, CAMERA_LPR_XPE = ALPHADIGI,
            // Module types that screens and events name but no Modulo row of this integrator carries
            // (the central service numbers its module types below 1000): their branches never match.
            IntegradorGuarita = 1001,
            DEVICE_READER = 1002,
            DEVICE_CONTROLLER_STAND_ALONE = 1003,
            DEVICE_CONTROLLER_MULTI_MODULO = 1004,
            DC_Linear_1 = 1005,
            DC_Linear_2 = 1006,
            DC_Placa_Rele_08 = 1007,
            DC_Linear_4 = 1008,
            DC_Placa_Rele_01 = 1009,
            DC_Placa_Rele_16 = 1010,
            DC_Linear_5 = 1011,
            DC_Facial_1 = 1012,
            DC_Facial_2 = 1013,
            DC_Monitora_Alarme_32 = 1014,
            DC_Monitora_Alarme_8 = 1015,
            INTEGRADOROLD = PC,
            LeitoraPerimetral = 1017,
            StandVapt = 1018,
            VaptTotem = 1019,
            StandRodoviarioApp = 1020,
            ReleSimples = 1021,
            Led = 1022,
            Gateway = 1023,
            ReleExterno = 1024,
            FacialBase = 1025,
            IndoorCommander = 1026,
            Dvr = 1027,
            Hikivision = HIKVISION_FACIAL,
            FACIAL_LINEAR = 1029,
            FACIAL_NAMO = 1030,
            FACIAL_OPI69 = 1031,
            CONTROLADORA = 1032,
            INVALIDO = PC,
            Modulo_NENHUM = PC,
            BIO_CLOUD = 1035,
            APIP100 = 1036,
            CENTRAL_IP = 1037,
            CENTRAL_AGL_BRX = 1038,
            WIEGAND_CLOUD = 1039,
            WIEGAND_CLOUD_EXA = 1040,
            SP300 = 1041,
            ModuloIntegrador = PC,
            StationIntelbras = 1043,
            ControlIDIDFlex = CONTROLADORA_CONTROLID,
            Topdata = 1045,
            Comunc = 1046,
            Eletromatica = 1047,
            Urmet = 1048,
            Diebold = 1049,
            Waggon = 1050,
            VDS = 1051,
            MHS = 1052,
            Ragazzo = 1053,
            Linear = 1054,
            Arni = 1055,
            ControllEquipments = 1056,
            SIP = 1057,
            Idteck = 1058,
            Garen = 1059,
            Anviz = 1060,
            Proprietaria = 1061,
            Desenvolvimento = 1062,
            Outro = 1063,
            Acesso = 1064,
            // The printer-linked output drives these through the Guarita and the turnstile controllers.
            ALMOXARIFADO_NICE = GUARITA,
            CATRACA_RUBI = CATRACA,
            BENNER = 1067,
            INTELBRAS_COMPACTO = 1068,
            Hikvision = HIKVISION_FACIAL,
            // Control iD terminals (type 40) are the facial readers behind the Bravas outputs and the
            // ones whose events GetEventoTipoGeral translates; ControlID, a case of its own there, keeps
            // a number of its own.
            ControlidFacial = CONTROLADORA_CONTROLID,
            ControlID = 1070,
            TipoModulo0 = PC, NAO_ESPECIFICADO = PC, None = PC, N_A = PC, NaoDefinido = PC, DESCONHECIDO = PC,
            Util = PC, ADMIN = PC, COINTEGRADOR = PC, COINTEGRADOR_ADM = PC, Gestor = PC, TelaLogin = PC, All = PC,
        }

        public enum InfoPanico
        {
            SUB_LOG_PANICO,
            SUB_LOG_PANICO_NAO_ATENDIDO,
            SUB_LOG_PANICO_CANCELADO,
            SUB_LOG_PANICO_2X_CARTAO,
            SUB_LOG_PANICO_IMEDIATO,
            SUB_LOG_PANICO_TEMPORIZADO,
            SUB_LOG_PANICO_DISPOSITIVO_PANICO,
        }

        public enum InfoAlarmeEntradaDigital
        {
            SUB_LOG_ALARME_ED_1,
            SUB_LOG_ALARME_ED_2,
            SUB_LOG_ALARME_ED_3,
            SUB_LOG_ALARME_ED_4,
            SUB_LOG_ARROMBAMENTO1,
            SUB_LOG_ARROMBAMENTO2,
            SUB_LOG_ARROMBAMENTO3,
            SUB_LOG_ARROMBAMENTO4,
        }

        public enum InfoAtualizacaoAssincrona
        {
            SUB_LOG_ATUALIZACAO_FALHA_DE_GRAVACAO,
            SUB_LOG_ATUALIZACAO_FALHA_AO_LER_ARQUIVO,
            SUB_LOG_ATUALIZACAO_CONCLUIDA_COM_SUCESSO,
            SUB_LOG_ATUALIZACAO_SERIAL_FORA_DO_LIMITE,
            SUB_LOG_ATUALIZACAO_SEM_BIOMETRIA
        }

        public enum InfoErroGravacao
        {
            SUB_LOG_ERRO_DE_GRAVACAO_BIOMETRIA_1,
            SUB_LOG_ERRO_DE_GRAVACAO_BIOMETRIA_2,
            SUB_LOG_ERRO_DE_GRAVACAO_BIOMETRIA_3,
            SUB_LOG_ERRO_DE_GRAVACAO_BIOMETRIA_4,
            SUB_LOG_ERRO_DE_GRAVACAO_ATUALIZACAO_DE_BIOMETRIA_CANCELADA
        }

        public enum InfoDispositivoAcionado
        {
            SUB_LOG_ACIONAMENTO_ENTRADA,
            SUB_LOG_ACIONAMENTO_SAIDA,
            SUB_LOG_ACIONAMENTO_BOTAO_1,
            SUB_LOG_ACIONAMENTO_BOTAO_2,
            SUB_LOG_ACIONAMENTO_BOTAO_3,
            SUB_LOG_ACIONAMENTO_BOTAO_4,
            SUB_LOG_AGUARDANDO_SEGUNDA_VALIDACAO,
        }

        public enum InfoDispositivoNaoCadastrado
        {
            SUB_LOG_NAO_CADASTRADO = 1,
            SUB_LOG_LEITORA_EXPEDIDORA = 2,
        }

        public enum InfoDispositivoNaoHabilitado
        {
            VALIDO = 0,
            INVALIDO_NAO_CADASTRADO = 1,
            INVALIDO_LEITORA_COFRE = 2,
            INVALIDO_ANTI_PASSBACK = 3,
            INVALIDO_SEM_CREDITOS = 4,
            INVALIDO_DATA_VALIDADE_EXPIRADA = 5,
            INVALIDO_TEMPO_ANTICARONA = 6,
            INVALIDO_LEITORA_NAO_HABILITADA = 7,
            INVALIDO_FERIADO = 8,
            INVALIDO_JORNADA_TURNO = 9,
            INVALIDO_SEM_VAGAS_NIVEL = 10,
            INVALIDO_LEITORA_INIBIDA = 11,
        }

        public enum InfoPassagem
        {
            SUB_LOG_PASSAGEM_ENTRADA_1,
            SUB_LOG_PASSAGEM_SAIDA_1,
            SUB_LOG_PASSAGEM_ENTRADA_2,
            SUB_LOG_PASSAGEM_SAIDA_2,
            SUB_LOG_PASSAGEM_ENTRADA_3,
            SUB_LOG_PASSAGEM_SAIDA_3,
            SUB_LOG_PASSAGEM_ENTRADA_4,
            SUB_LOG_PASSAGEM_SAIDA_4,
            SUB_LOG_PASSAGEM_TOUT,
            SUB_LOG_PASSAGEM_SAIDA_LIVRE,
            SUB_LOG_PASSAGEM_BOTAO_1,
            SUB_LOG_PASSAGEM_BOTAO_2,
            SUB_LOG_PASSAGEM_BOTAO_3,
            SUB_LOG_PASSAGEM_BOTAO_4,
            SUB_LOG_PASSAGEM_ENTRADA_APB_DESLIGADO,
            SUB_LOG_PASSAGEM_SAIDA_APB_DESLIGADO,
        }

        public enum InfoDuplaPassagem
        {
            SUB_LOG_DUPLA_PASSAGEM_ENTRADA_1,
            SUB_LOG_DUPLA_PASSAGEM_SAIDA_1,
            SUB_LOG_DUPLA_PASSAGEM_ENTRADA_2,
            SUB_LOG_DUPLA_PASSAGEM_SAIDA_2,
            SUB_LOG_DUPLA_PASSAGEM_ENTRADA_3,
            SUB_LOG_DUPLA_PASSAGEM_SAIDA_3,
            SUB_LOG_DUPLA_PASSAGEM_ENTRADA_4,
            SUB_LOG_DUPLA_PASSAGEM_SAIDA_4,
        }

        public enum InfoHabilitacaoSemVagas
        {
            SUB_LOG_HABILITACAO_SEM_VAGAS,
        }

        public enum InfoAcionamentoRemotoConcentrador
        {
            SUB_LOG_ACIONAMENTO_REMOTO_OK,
            SUB_LOG_ACIONAMENTO_REMOTO_ERRO,
            SUB_LOG_ACIONAMENTO_REMOTO_COM_ID_OK,
            SUB_LOG_ACIONAMENTO_REMOTO_COM_ID_ERRO,
            SUB_LOG_ACIONAMENTO_REMOTO_RELE_5,
            SUB_LOG_ACIONAMENTO_REMOTO_RELE_6,
        }

        public enum InfoAcionamentoRemotoPC
        {
            SUB_LOG_ACIONAMENTO_REMOTO_OK,
            SUB_LOG_ACIONAMENTO_REMOTO_ERRO,
            SUB_LOG_ACIONAMENTO_REMOTO_COM_ID_OK,
            SUB_LOG_ACIONAMENTO_REMOTO_COM_ID_ERRO,
        }

        public enum TipoAcessoInadiplente
        {
            BLOQUEIO = 4,
        }

        public enum TipoRestricaoBloco
        {
            TODOS = 1,
            MORADOR = 2,
            VISITANTE = 3,
        }

        public struct Request
        {
            public const string Get = "GET";

            public const string Post = "POST";
        }

        public struct TipoRestricaoArea
        {
            public const string RESTRINGE_POR_MORADOR = "M";

            public const string RESTRINGE_POR_UNIDADE = "U";
        }

        public enum LiberacaoStatus
        {
            AGUARDANDO = 1,

            LIBERADO = 2,

            RECUSADO = 3,

            CANCELADO = 4,
            AguardandoAprovacao = AGUARDANDO, Autorizado = LIBERADO, Cancelado = CANCELADO,
        }


        public enum TipoDispositivoMip1000
        {
            Senha = 0,
            Chaveiro_RFID = 1,
            Controle_RF = 2,
            Via_Apartamento = 3,
            Via_botoeira = 4,
            Remotamente = 5,
            Digital_Template = 6,
            RECURSO_CHAMADA = 7,
            RECURSO_ARQUIVO_CONDOMINIO = 8,
            RECURSO_ARQUIVO_CONFIG = 9,
            RECURSO_ARQUIVO_DISPOSITIVO = 10,
            RECURSO_ARQUIVO_RF = 11,
            RECURSO_ARQUIVO_TAG = 12,
            RECURSO_ARQUIVO_RELACAO = 13,
            RECURSO_ARQUIVO_VEICULO = 14,
            RECURSO_ARQUIVO_STATUSM = 15,
            RECURSO_ARQUIVO_USUARIO = 16,
            RECURSO_ARQUIVO_TEMPLATE = 17,
            RECURSO_ARQUIVO_CFGNETWORK = 18,
            RECURSO_ARQUIVO_FERIADO = 19,
            RECURSO_ARQUIVO_USUARIO_VISITANTE = 20,
            RECURSO_ARQUIVO_RF_VISITANTE = 21,
            RECURSO_ARQUIVO_TAG_VISITANTE = 22,
            RECURSO_ARQUIVO_TEMPLATE_VISITANTE = 23,
            RECURSO_INCLUSAO_TODOS_USUARIOS = 24,
            RECURSO_EXCLUSAO_TODOS_USUARIOS = 25,
            RECURSO_CARONA = 26,
            RECURSO_FACE = 27,
            RECURSO_ARQUIVO_FACIAL = 28,
            RECURSO_ARQUIVO_FACIAL_VISITANTE = 29,
            RECURSO_PADRAO = 255,
        }

        public enum StatusLogChaveVirtual
        {
            ENVIANDO_WEB = 1,
            ACIONAMENTO = 2,
            ERRO = 3,
        }

        public enum NivelMip1000
        {
            Nivel01 = 1,
            Nivel02 = 2,
            Nivel03 = 3,
            Nivel04 = 4
        }

        public enum EventoTipoMip1000
        {
            EVENTO_ACESSO_LIBERADO = 0,
            EVENTO_BLOQ_DISPOSITIVO = 1,
            EVENTO_BLOQ_USUARIO = 2,
            EVENTO_BLOQ_DATA = 3,
            EVENTO_ARMAZENADO = 4,
            EVENTO_IGNORADO = 5,
            EVENTO_ROUBADO_PERDIDO = 6,
            EVENTO_LIBERADO_DISPOSITIVO = 7,
            EVENTO_ACION_SENSOR01 = 8,
            EVENTO_DESACION_SENSOR01 = 9,
            EVENTO_ACION_SENSOR02 = 10,
            EVENTO_DESACION_SENSOR02 = 11,
            EVENTO_ACION_TAMPER = 12,
            EVENTO_ACION_TIMEOUT = 13,
            EVENTO_DESACION_TIMEOUT = 14,
            EVENTO_NENHUM_ALERTA = 15,
            EVENTO_ALERTA_PORT_ON = 16,
            EVENTO_ALERTA_PORT_OFF = 17,
            EVENTO_ACION_TECLA_RAPIDA_1 = 18,
            EVENTO_ACION_TECLA_RAPIDA_2 = 19,
            EVENTO_ACION_TECLA_RAPIDA_3 = 20,
            EVENTO_ACION_TECLA_RAPIDA_4 = 21,
            EVENTO_ACION_TECLA_RAPIDA_5 = 22,
            EVENTO_ACION_PANICO = 23,
            EVENTO_ACION_REMOTO = 24,
            EVENTO_ACION_SENSOR03 = 25,
            EVENTO_DESACION_SENSOR03 = 26,
            EVENTO_ACION_SENSOR04 = 27,
            EVENTO_DESACION_SENSOR04 = 28,
            EVENTO_ACION_SENSOR05 = 29,
            EVENTO_DESACION_SENSOR05 = 30,
            EVENTO_ACION_SENSOR06 = 31,
            EVENTO_DESACION_SENSOR06 = 32,
            EVENTO_ACION_SENSOR07 = 33,
            EVENTO_DESACION_SENSOR07 = 34,
            EVENTO_ACION_SENSOR08 = 35,
            EVENTO_DESACION_SENSOR08 = 36,
            EVENTO_DESACION_PANICO = 37,
            Evento_Reservado = 38,
            EVENTO_ATUALIZACAO_ARQUIVO = 39,
            EVENTO_CHAMADA = 40,
            EVENTO_ARRROMBAMENTO = 41,
            EVENTO_DESACION_TAMPER = 42,
            EVENTO_DESACION_ARROMBAMENTO = 43,
            EVENTO_CONSULTA_RAPIDA = 44,
            EVENTO_DESCONEXAO_FORCADA = 45
        }

        public enum EventoTipoNiceBiometria
        {
            ACESSO_NEGADO = 0,
            DISPOSITIVO_ACIONADO = 1
        }

        public enum EventoLeitorCodBarras
        {
            PASSAGEM = 1
        }

        public enum ControladoraLinearTipoSaida : byte
        {
            RELE_PRINCIPAL = 0,
            SAIDA_AUXILIAR = 1,
            BUZZER = 2,
            LEITORA_1 = 3,
            LEITORA_2 = 4,
            LEITORA_3 = 5,
            LEITORA_4 = 6,
            BIOMETRIA_1 = 7,
            BIOMETRIA_2 = 8,
            RS485_1 = 9,
            RS485_2 = 16,
            RS485_3 = 17,
            RS485_4 = 18
        }

        public enum CatracaTipoSaida
        {
            RELÉ_PRINCIPAL = 0,
            SAÍDA_AUXILIAR_DIGITAL = 1,
            BUZZER = 2,
            LEITORA_1 = 3,
            LEITORA_2 = 4,
            LEITORA_3 = 5,
            LEITORA_4 = 6,
            BIOMETRIA_1 = 7,
            BIOMETRIA_2 = 8,
            RS485_1 = 9,
            RS485_2 = 10,
            RS485_3 = 11,
            RS485_4 = 12,
        }

        public struct ModeloControlId
        {
            public const string iDAccessBioASK = "iDAccess Bio ASK";

            public const string iDAccessBio = "iDAccess Bio";

            public const string iDAccessBioMIFARE = "iDAccess Bio MIFARE";

            public const string iDAccessProxASK = "iDAccess Prox ASK";

            public const string iDAccessProxMIFARE = "iDAccess Prox MIFARE";

            public const string iDBlock = "iDBlock";

            public const string iDBoxController = "iDBox Controller";

            public const string iDFitBioASK = "iDFit Bio ASK";

            public const string iDFitBio = "iDFit Bio";

            public const string iDFitBioMIFARE = "iDFit Bio MIFARE";

            public const string iDBlockPlus = "iDBlock Plus (PNE, BQC, etc)";

            public const string iDFlexPro = "iDFlex Pro";

            public const string iDFlexLite = "iDFlex Lite";

            public const string iDFlexIP65Pro = "iDFlex IP65 Pro";

            public const string iDFlexIP65Lite = "iDFlex IP65 Lite";

            public const string iDFlexProPonto = "iDFlex Pro Ponto";

            public const string iDFlexLitePonto = "iDFlex Lite Ponto";

            public const string iDFlexIP65ProPonto = "iDFlex IP65 Pro Ponto";

            public const string iDFlexIP65LitePonto = "iDFlex IP65 Lite Ponto";

            public const string iDAccessPro = "iDAccess Pro";

            public const string iDAccessNano = "iDAccess Nano";

            public const string iDFlexH2Pro = "iDFlex H2 Pro";

            public const string iDFlexH2Lite = "iDFlex H2 Lite";

            public const string iDFlexH2IP65Pro = "iDFlex H2 IP65 Pro";

            public const string iDFlexH2IP65Lite = "iDFlex H2 IP65 Lite";

            public const string iDFlexH2ProPonto = "iDFlex H2 Pro Ponto";

            public const string iDFlexH2LitePonto = "iDFlex H2 Lite Ponto";

            public const string iDFlexH2IP65ProPonto = "iDFlex H2 IP65 Pro Ponto";

            public const string iDFlexH2IP65LitePonto = "iDFlex H2 IP65 Lite Ponto";

            public const string iDAccessH2 = "iDAccess H2";

            public const string iDFitH2 = "iDFit H2";

            public const string iDBlockH2Inox = "iDBlock H2 Inox";

            public const string iDBlockH2Preta = "iDBlock H2 Preta";

            public const string iDBlockH2PNEInox = "iDBlock H2 PNE Inox";

            public const string iDBlockH2BalcaoInox = "iDBlock H2 Balcao Inox";

            public const string iDBlockH2BalcaoPreta = "iDBlock H2 Balcao Preta";

            public const string iDBlockH2BQCInox = "iDBlock H2 BQC Inox";

            public const string iDBlockH2BQCPreta = "iDBlock H2 BQC Preta";

            public const string iDBlockH2Simulador = "iDBlock H2 Simulador";

            public const string iDFace = "iDFace";
        }

        public static class EventoCatracaControlId
        {
            public const string EVENT_TURN_LEFT = "TURN LEFT";

            public const string EVENT_TURN_RIGHT = "TURN RIGHT";

            public const string EVENT_GIVE_UP = "GIVE UP";
        }

        public enum ControlIdModelo
        {
            IDACCESS = 1,

            IDFIT = 2,

            IDBLOCK = 3,

            IDBOX = 4,

            IDFLEX = 5,

            IDACCESS_PRO = 6,

            IDACCESS_NANO = 7,

            IDUHF = 8,

            IDFACE = 9,

            IDFACE_MAX = 10,

            iDFlex = IDFLEX, iDFace = IDFACE, iDFaceMax = IDFACE_MAX,

            IDBLOCK_NEXT = 11,

            // Turnstile models under the names the service uses: 3 is the model it releases by turn.
            TILE_LITE_CATRACA = 3,

            BIO_ID_KIT = 12,
        }

        public enum HikvisionModelo
        {
            FACIAL = 19,

            BIOMETRIA = 20,

            LPR = 21,
        }

        public enum EventTypeHikvision
        {
            MINOR_ALARMIN_SHORT_CIRCUIT = 1024,
            MINOR_ALARMIN_BROKEN_CIRCUIT = 1025,
            MINOR_ALARMIN_EXCEPTION = 1026,
            MINOR_ALARMIN_RESUME = 1027,
            MINOR_HOST_DESMANTLE_ALARM = 1028,
            MINOR_HOST_DESMANTLE_RESUME = 1029,
            MINOR_CARD_READER_DESMANTLE_ALARM = 1030,
            MINOR_CARD_READER_DESMANTLE_RESUME = 1031,
            MINOR_CASE_SENSOR_ALARM = 1032,
            MINOR_CASE_SENSOR_RESUME = 1033,
            MINOR_STRESS_ALARM = 1034,
            MINOR_OFFLINE_ECENT_NEARLY_FULL = 1035,
            MINOR_CARD_MAX_AUTHENTICATE_FAIL = 1036,
            MINOR_SD_CARD_FULL = 1037,
            MINOR_LINKAGE_CAPTURE_PIC = 1038,
            MINOR_SECURITY_MODULE_DESMANTLE_ALARM = 1039,
            MINOR_SECURITY_MODULE_DESMANTLE_RESUME = 1040,
            MINOR_FIRE_IMPORT_SHORT_CIRCUIT = 1045,
            MINOR_FIRE_IMPORT_BROKEN_CIRCUIT = 1046,
            MINOR_FIRE_IMPORT_RESUME = 1047,
            MINOR_FIRE_BUTTON_TRIGGER = 1048,
            MINOR_FIRE_BUTTON_RESUME = 1049,
            MINOR_MAINTENANCE_BUTTON_TRIGGER = 1050,
            MINOR_MAINTENANCE_BUTTON_RESUME = 1051,
            MINOR_EMERGENCY_BUTTON_TRIGGER = 1052,
            MINOR_EMERGENCY_BUTTON_RESUME = 1053,
            MINOR_DISTRACT_CONTROLLER_ALARM = 1054,
            MINOR_DISTRACT_CONTROLLER_RESUME = 1055,
            MINOR_CHANNEL_CONTROLLER_DESMANTLE_ALARM = 1058,
            MINOR_CHANNEL_CONTROLLER_DESMANTLE_RESUME = 1059,
            MINOR_CHANNEL_CONTROLLER_FIRE_IMPORT_ALARM = 1060,
            MINOR_CHANNEL_CONTROLLER_FIRE_IMPORT_RESUME = 1061,
            MINOR_PRINTER_OUT_OF_PAPER = 1088,
            MINOR_LEGAL_EVENT_NEARLY_FULL = 1090,

            MINOR_NET_BROKEN = 39,
            MINOR_RS485_DEVICE_ABNORMAL = 58,
            MINOR_RS485_DEVICE_REVERT = 59,
            MINOR_DEV_POWER_ON = 1024,
            MINOR_DEV_POWER_OFF = 1025,
            MINOR_WATCH_DOG_RESET = 1026,
            MINOR_LOW_BATTERY = 1027,
            MINOR_BATTERY_RESUME = 1028,
            MINOR_AC_OFF = 1029,
            MINOR_AC_RESUME = 1030,
            MINOR_NET_RESUME = 1031,
            MINOR_FLASH_ABNORMAL = 1032,
            MINOR_CARD_READER_OFFLINE = 1033,
            MINOR_CAED_READER_RESUME = 1034,
            MINOR_INDICATOR_LIGHT_OFF = 1035,
            MINOR_INDICATOR_LIGHT_RESUME = 1036,
            MINOR_CHANNEL_CONTROLLER_OFF = 1037,
            MINOR_CHANNEL_CONTROLLER_RESUME = 1038,
            MINOR_SECURITY_MODULE_OFF = 1039,
            MINOR_SECURITY_MODULE_RESUME = 1040,
            MINOR_BATTERY_ELECTRIC_LOW = 1041,
            MINOR_BATTERY_ELECTRIC_RESUME = 1042,
            MINOR_LOCAL_CONTROL_NET_BROKEN = 1043,
            MINOR_LOCAL_CONTROL_NET_RSUME = 1044,
            MINOR_MASTER_RS485_LOOPNODE_BROKEN = 1045,
            MINOR_MASTER_RS485_LOOPNODE_RESUME = 1046,
            MINOR_LOCAL_CONTROL_OFFLINE = 1047,
            MINOR_LOCAL_CONTROL_RESUME = 1048,
            MINOR_LOCAL_DOWNSIDE_RS485_LOOPNODE_BROKEN = 1049,
            MINOR_LOCAL_DOWNSIDE_RS485_LOOPNODE_RESUME = 1050,
            MINOR_DISTRACT_CONTROLLER_ONLINE = 1051,
            MINOR_DISTRACT_CONTROLLER_OFFLINE = 1052,
            MINOR_ID_CARD_READER_NOT_CONNECT = 1053,
            MINOR_ID_CARD_READER_RESUME = 1054,
            MINOR_FINGER_PRINT_MODULE_NOT_CONNECT = 1055,
            MINOR_FINGER_PRINT_MODULE_RESUME = 1056,
            MINOR_CAMERA_NOT_CONNECT = 1057,
            MINOR_CAMERA_RESUME = 1058,
            MINOR_COM_NOT_CONNECT = 1059,
            MINOR_COM_RESUME = 1060,
            MINOR_DEVICE_NOT_AUTHORIZE = 1061,
            MINOR_PEOPLE_AND_ID_CARD_DEVICE_ONLINE = 1062,
            MINOR_PEOPLE_AND_ID_CARD_DEVICE_OFFLINE = 1063,
            MINOR_LOCAL_LOGIN_LOCK = 1064,
            MINOR_LOCAL_LOGIN_UNLOCK = 1065,
            MINOR_SUBMARINEBACK_COMM_BREAK = 1066,
            MINOR_SUBMARINEBACK_COMM_RESUME = 1067,
            MINOR_MOTOR_SENSOR_EXCEPTION = 1068,
            MINOR_CAN_BUS_EXCEPTION = 1069,
            MINOR_CAN_BUS_RESUME = 1070,
            MINOR_GATE_TEMPERATURE_OVERRUN = 1071,
            MINOR_IR_EMITTER_EXCEPTION = 1072,
            MINOR_IR_EMITTER_RESUME = 1073,
            MINOR_LAMP_BOARD_COMM_EXCEPTION = 1074,
            MINOR_LAMP_BOARD_COMM_RESUME = 1075,
            MINOR_IR_ADAPTOR_COMM_EXCEPTION = 1076,
            MINOR_IR_ADAPTOR_COMM_RESUME = 1077,
            MINOR_PRINTER_ONLINE = 1078,
            MINOR_PRINTER_OFFLINE = 1079,
            MINOR_4G_MOUDLE_ONLINE = 1080,
            MINOR_4G_MOUDLE_OFFLINE = 1081,
            MINOR_AUXILIARY_BOARD_OFFLINE = 1084,
            MINOR_AUXILIARY_BOARD_RESUME = 1085,
            MINOR_IDCARD_SECURITY_MOUDLE_EXCEPTION = 1086,
            MINOR_IDCARD_SECURITY_MOUDLE_RESUME = 1087,
            MINOR_FP_PERIPHERAL_EXCEPTION = 1088,
            MINOR_FP_PERIPHERAL_RESUME = 1089,

            MINOR_LOCAL_LOGIN = 80,
            MINOR_LOCAL_LOGOUT = 81,
            MINOR_LOCAL_UPGRADE = 90,
            MINOR_REMOTE_LOGIN = 112,
            MINOR_REMOTE_LOGOUT = 113,
            MINOR_REMOTE_ARM = 121,
            MINOR_REMOTE_DISARM = 122,
            MINOR_REMOTE_REBOOT = 123,
            MINOR_REMOTE_UPGRADE = 126,
            MINOR_REMOTE_CFGFILE_OUTPUT = 134,
            MINOR_REMOTE_CFGFILE_INTPUT = 135,
            MINOR_REMOTE_ALARMOUT_OPEN_MAN = 214,
            MINOR_REMOTE_ALARMOUT_CLOSE_MAN = 215,
            MINOR_REMOTE_OPEN_DOOR = 1024,
            MINOR_REMOTE_CLOSE_DOOR = 1025,
            MINOR_REMOTE_ALWAYS_OPEN = 1026,
            MINOR_REMOTE_ALWAYS_CLOSE = 1027,
            MINOR_REMOTE_CHECK_TIME = 1028,
            MINOR_NTP_CHECK_TIME = 1029,
            MINOR_REMOTE_CLEAR_CARD = 1030,
            MINOR_REMOTE_RESTORE_CFG = 1031,
            MINOR_ALARMIN_ARM = 1032,
            MINOR_ALARMIN_DISARM = 1033,
            MINOR_LOCAL_RESTORE_CFG = 1034,
            MINOR_REMOTE_CAPTURE_PIC = 1035,
            MINOR_MOD_NET_REPORT_CFG = 1036,
            MINOR_MOD_GPRS_REPORT_PARAM = 1037,
            MINOR_MOD_REPORT_GROUP_PARAM = 1038,
            MINOR_UNLOCK_PASSWORD_OPEN_DOOR = 1039,
            MINOR_AUTO_RENUMBER = 1040,
            MINOR_AUTO_COMPLEMENT_NUMBER = 1041,
            MINOR_NORMAL_CFGFILE_INPUT = 1042,
            MINOR_NORMAL_CFGFILE_OUTTPUT = 1043,
            MINOR_CARD_RIGHT_INPUT = 1044,
            MINOR_CARD_RIGHT_OUTTPUT = 1045,
            MINOR_LOCAL_USB_UPGRADE = 1046,
            MINOR_REMOTE_VISITOR_CALL_LADDER = 1047,
            MINOR_REMOTE_HOUSEHOLD_CALL_LADDER = 1048,
            MINOR_REMOTE_ACTUAL_GUARD = 1049,
            MINOR_REMOTE_ACTUAL_UNGUARD = 1050,
            MINOR_REMOTE_CONTROL_NOT_CODE_OPER_FAILED = 1051,
            MINOR_REMOTE_CONTROL_CLOSE_DOOR = 1052,
            MINOR_REMOTE_CONTROL_OPEN_DOOR = 1053,
            MINOR_REMOTE_CONTROL_ALWAYS_OPEN_DOOR = 1054,
            MINOR_M1_CARD_ENCRYPT_VERIFY_OPEN = 1055,
            MINOR_M1_CARD_ENCRYPT_VERIFY_CLOSE = 1056,
            MINOR_NFC_FUNCTION_OPEN = 1057,
            MINOR_NFC_FUNCTION_CLOSE = 1058,
            MINOR_OFFLINE_DATA_OUTPUT = 1059,
            MINOR_CREATE_SSH_LINK = 1069,
            MINOR_CLOSE_SSH_LINK = 1070,

            MINOR_LEGAL_CARD_PASS = 1,
            MINOR_CARD_AND_PSW_PASS = 2,
            MINOR_CARD_AND_PSW_FAIL = 3,
            MINOR_CARD_AND_PSW_TIMEOUT = 4,
            MINOR_CARD_AND_PSW_OVER_TIME = 5,
            MINOR_CARD_NO_RIGHT = 6,
            MINOR_CARD_INVALID_PERIOD = 7,
            MINOR_CARD_OUT_OF_DATE = 8,
            MINOR_INVALID_CARD = 9,
            MINOR_ANTI_SNEAK_FAIL = 10,
            MINOR_INTERLOCK_DOOR_NOT_CLOSE = 11,
            MINOR_NOT_BELONG_MULTI_GROUP = 12,
            MINOR_INVALID_MULTI_VERIFY_PERIOD = 13,
            MINOR_MULTI_VERIFY_SUPER_RIGHT_FAIL = 14,
            MINOR_MULTI_VERIFY_REMOTE_RIGHT_FAIL = 15,
            MINOR_MULTI_VERIFY_SUCCESS = 16,
            MINOR_LEADER_CARD_OPEN_BEGIN = 17,
            MINOR_LEADER_CARD_OPEN_END = 18,
            MINOR_ALWAYS_OPEN_BEGIN = 19,
            MINOR_ALWAYS_OPEN_END = 20,
            MINOR_LOCK_OPEN = 21,
            MINOR_LOCK_CLOSE = 22,
            MINOR_DOOR_BUTTON_PRESS = 23,
            MINOR_DOOR_BUTTON_RELEASE = 24,
            MINOR_DOOR_OPEN_NORMAL = 25,
            MINOR_DOOR_CLOSE_NORMAL = 26,
            MINOR_DOOR_OPEN_ABNORMAL = 27,
            MINOR_DOOR_OPEN_TIMEOUT = 28,
            MINOR_ALARMOUT_ON = 29,
            MINOR_ALARMOUT_OFF = 30,
            MINOR_ALWAYS_CLOSE_BEGIN = 31,
            MINOR_ALWAYS_CLOSE_END = 32,
            MINOR_MULTI_VERIFY_NEED_REMOTE_OPEN = 33,
            MINOR_MULTI_VERIFY_SUPERPASSWD_VERIFY_SUCCESS = 34,
            MINOR_MULTI_VERIFY_REPEAT_VERIFY = 35,
            MINOR_MULTI_VERIFY_TIMEOUT = 36,
            MINOR_DOORBELL_RINGING = 37,
            MINOR_FINGERPRINT_COMPARE_PASS = 38,
            MINOR_FINGERPRINT_COMPARE_FAIL = 39,
            MINOR_CARD_FINGERPRINT_VERIFY_PASS = 40,
            MINOR_CARD_FINGERPRINT_VERIFY_FAIL = 41,
            MINOR_CARD_FINGERPRINT_VERIFY_TIMEOUT = 42,
            MINOR_CARD_FINGERPRINT_PASSWD_VERIFY_PASS = 43,
            MINOR_CARD_FINGERPRINT_PASSWD_VERIFY_FAIL = 44,
            MINOR_CARD_FINGERPRINT_PASSWD_VERIFY_TIMEOUT = 45,
            MINOR_FINGERPRINT_PASSWD_VERIFY_PASS = 46,
            MINOR_FINGERPRINT_PASSWD_VERIFY_FAIL = 47,
            MINOR_FINGERPRINT_PASSWD_VERIFY_TIMEOUT = 48,
            MINOR_FINGERPRINT_INEXISTENCE = 49,
            MINOR_CARD_PLATFORM_VERIFY = 50,
            MINOR_CALL_CENTER = 51,
            MINOR_FIRE_RELAY_TURN_ON_DOOR_ALWAYS_OPEN = 52,
            MINOR_FIRE_RELAY_RECOVER_DOOR_RECOVER_NORMAL = 53,
            MINOR_EMPLOYEENO_AND_FP_VERIFY_PASS = 69,
            MINOR_EMPLOYEENO_AND_FP_VERIFY_FAIL = 70,
            MINOR_EMPLOYEENO_AND_FP_VERIFY_TIMEOUT = 71,
            MINOR_EMPLOYEENO_AND_FP_AND_PW_VERIFY_PASS = 72,
            MINOR_EMPLOYEENO_AND_FP_AND_PW_VERIFY_FAIL = 73,
            MINOR_EMPLOYEENO_AND_FP_AND_PW_VERIFY_TIMEOUT = 74,
            MINOR_FACE_VERIFY_PASS = 75,
            MINOR_FACE_VERIFY_FAIL = 76,
            MINOR_EMPLOYEENO_AND_FACE_VERIFY_PASS = 77,
            MINOR_EMPLOYEENO_AND_FACE_VERIFY_FAIL = 78,
            MINOR_EMPLOYEENO_AND_FACE_VERIFY_TIMEOUT = 79,
            MINOR_FACE_RECOGNIZE_FAIL = 80,
            MINOR_FIRSTCARD_AUTHORIZE_BEGIN = 81,
            MINOR_FIRSTCARD_AUTHORIZE_END = 82,
            MINOR_DOORLOCK_INPUT_SHORT_CIRCUIT = 83,
            MINOR_DOORLOCK_INPUT_BROKEN_CIRCUIT = 84,
            MINOR_DOORLOCK_INPUT_EXCEPTION = 85,
            MINOR_DOORCONTACT_INPUT_SHORT_CIRCUIT = 86,
            MINOR_DOORCONTACT_INPUT_BROKEN_CIRCUIT = 87,
            MINOR_DOORCONTACT_INPUT_EXCEPTION = 88,
            MINOR_OPENBUTTON_INPUT_SHORT_CIRCUIT = 89,
            MINOR_OPENBUTTON_INPUT_BROKEN_CIRCUIT = 90,
            MINOR_OPENBUTTON_INPUT_EXCEPTION = 91,
            MINOR_DOORLOCK_OPEN_EXCEPTION = 92,
            MINOR_DOORLOCK_OPEN_TIMEOUT = 93,
            MINOR_FIRSTCARD_OPEN_WITHOUT_AUTHORIZE = 94,
            MINOR_CALL_LADDER_RELAY_BREAK = 95,
            MINOR_CALL_LADDER_RELAY_CLOSE = 96,
            MINOR_AUTO_KEY_RELAY_BREAK = 97,
            MINOR_AUTO_KEY_RELAY_CLOSE = 98,
            MINOR_KEY_CONTROL_RELAY_BREAK = 99,
            MINOR_KEY_CONTROL_RELAY_CLOSE = 100,
            MINOR_EMPLOYEENO_AND_PW_PASS = 101,
            MINOR_EMPLOYEENO_AND_PW_FAIL = 102,
            MINOR_EMPLOYEENO_AND_PW_TIMEOUT = 103,
            MINOR_CERTIFICATE_BLACK_LIST = 113,
            MINOR_LEGAL_MESSAGE = 114,
            MINOR_ILLEGAL_MESSAGE = 115,
            MINOR_DOOR_OPEN_OR_DORMANT_FAIL = 117,
            MINOR_AUTH_PLAN_DORMANT_FAIL = 118,
            MINOR_CARD_ENCRYPT_VERIFY_FAIL = 119,
            MINOR_SUBMARINEBACK_REPLY_FAIL = 120,
            MINOR_DOOR_OPEN_OR_DORMANT_OPEN_FAIL = 130,
            MINOR_DOOR_OPEN_OR_DORMANT_LINKAGE_OPEN_FAIL = 132,
            MINOR_TRAILING = 133,
            MINOR_REVERSE_ACCESS = 134,
            MINOR_FORCE_ACCESS = 135,
            MINOR_CLIMBING_OVER_GATE = 136,
            MINOR_PASSING_TIMEOUT = 137,
            MINOR_INTRUSION_ALARM = 138,
            MINOR_FREE_GATE_PASS_NOT_AUTH = 139,
            MINOR_DROP_ARM_BLOCK = 140,
            MINOR_DROP_ARM_BLOCK_RESUME = 141,
            MINOR_PASSWORD_MISMATCH = 151,
            MINOR_EMPLOYEE_NO_NOT_EXIST = 152,
            MINOR_COMBINED_VERIFY_PASS = 153,
            MINOR_COMBINED_VERIFY_TIMEOUT = 154,
            MINOR_VERIFY_MODE_MISMATCH = 155,
            MINOR_INFORMAL_MIFARE_CARD_VERIFY_FAIL = 162,
            MINOR_CPU_CARD_ENCRYPT_VERIFY_FAIL = 163,
            MINOR_NFC_DISABLE_VERIFY_FAIL = 164,
            MINOR_EM_CARD_RECOGNIZE_NOT_ENABLED = 168,
            MINOR_M1_CARD_RECOGNIZE_NOT_ENABLED = 169,
            MINOR_CPU_CARD_RECOGNIZE_NOT_ENABLED = 170,
            MINOR_ID_CARD_RECOGNIZE_NOT_ENABLED = 171,
            MINOR_CARD_SET_SECRET_KEY_FAIL = 172,
            MINOR_LOCAL_UPGRADE_FAIL = 173,
            MINOR_REMOTE_UPGRADE_FAIL = 174,
            MINOR_REMOTE_EXTEND_MODULE_UPGRADE_SUCC = 175,
            MINOR_REMOTE_EXTEND_MODULE_UPGRADE_FAIL = 176,
            MINOR_REMOTE_FINGER_PRINT_MODULE_UPGRADE_SUCC = 177,
            MINOR_REMOTE_FINGER_PRINT_MODULE_UPGRADE_FAIL = 178,
            MINOR_DYNAMICCODE_VERIFY_PASS = 179,
            MINOR_DYNAMICCODE_VERIFY_FAIL = 180,
            MINOR_PASSWD_VERIFY_PASS = 181,
            HUMAN_DETECTION_FAILED = 104,
        }

        public enum IntelbrasBiometriaModelo
        {
            SS311 = 0x02,

            SS420 = 0x03,
        }

        public enum IntelbrasBiometriaPrivilege
        {
            COMMON_USER = 0x00,
            ENROLLER = 0x01,
            ADMINISTRATOR = 0x02,
            SUPER_ADMINISTRATOR = 0x03,
        }

        public enum ModuloModeloIntelbras
        {
            FACIAL_INTELBRAS = 0x01,

            DVR = 0x02,

            SS_3710_UHF = 0x03,
            bioT = 0x04,
            FacialIntelbras = FACIAL_INTELBRAS, Bio = bioT,
        }

        public enum CatracaModoRemoto
        {
            MODO_REMOTO_FIXO_90S = 0,
            MODO_REMOTO_STAND_BY = 1,
            MODO_REMOTO_CANCEL_STAND_BY = 2,
            MODO_REMOTO_TEMPO_CONFIGURAVEL = 3
        }

        public enum RetornoComandoCatraca
        {
            [System.ComponentModel.Description("Sucesso")]
            OK = 0,
            [System.ComponentModel.Description("Memória cheia")]
            MEMORIA_CHEIA = 1,
            [System.ComponentModel.Description("Dispositivo já cadastrado")]
            DISP_JA_APRENDIDO = 2,
            [System.ComponentModel.Description("Dispositivo não encontrado")]
            DISP_NAO_ENCONTRADO = 3,
            SEM_MAIS_EVENTOS = 4,
            FIM_DO_ARQUIVO = 5,
            ESTOURO_BUFFER_INTERNO = 6,
            CONFLITO_DE_PORTAS = 7,
            ERRO_NO_TAMANHO_PACOTE = 8,
            ERRO_DE_CHECKSUM = 9,
            ERRO_NO_MODO_OPERACAO = 10,
            ERRO_ESCRITA_LEITURA = 11,
            ERRO_FORA_DO_LIMITE_DO_DISPOSITIVO = 12,
            ERRO_TIPO_DIFERENTE = 13,
            ERRO_OPERACAO_INVALIDA = 14,
            ERRO_DISPOSITIVO_DIFERENTE = 15,
            ERRO_INDICE_INVALIDO = 16,
            ERRO_DE_SINTAXE = 17,
            ERRO_VALOR_INVALIDO = 18,
            ERRO_SERIAL_INVALIDO = 19,
            ERRO_SETOR_DIFERENTE = 20,
            ERRO_ENDERECO_DIFERENTE = 21,
            ERRO_BIOMETRIA_1_SUCESSO_BIOMETRIA_2 = 22,
            ERRO_BIOMETRIA_2_SUCESSO_BIOMETRIA_1 = 23,
            ERRO_BIOMETRIA_1_E_2 = 24,
            ERRO_SEM_RESPOSTA_DO_MODULO = 25,
            ERRO_FECHAR_ARQUIVO = 244,
            ERRO_MIDIA_LEITURA = 245,
            ERRO_MIDIA_ESCRITA = 246,
            ERRO_SEM_ARQUIVO_ABERTO = 247,
            ERRO_ARQUIVO_ABERTO = 248,
            ERRO_EOF = 249,
            ERRO_MIDIA = 250,
            ERRO_TIMEOUT = 251,
            ERRO_ARQUIVO = 252,
            ERRO_PASTA = 253,
            ERRO_SD = 254,
            ERRO = 255,
        }

        public enum CorVeiculo
        {
            AMARELO = 0,
            AZUL = 1,
            BEGE = 2,
            BRANCO = 3,
            CINZA = 4,
            DOURADO = 5,
            FANTASIA = 6,
            GRENA = 7,
            LARANJA = 8,
            MARROM = 9,
            PRATA = 10,
            PRETO = 11,
            ROSA = 12,
            ROXO = 13,
            VERDE = 14,
            VERMELHO = 15
        }

        public enum MarcaVeiculo
        {
            AUDI = 0,
            BMW = 1,
            CHEVROLET = 2,
            CHRYSLER = 3,
            CITROEN = 4,
            FERRARI = 5,
            FIAT = 6,
            FORD = 7,
            GM = 8,
            HONDA = 9,
            HYUNDAI = 10,
            IMPORTADO = 11,
            JAGUAR = 12,
            JEEP = 13,
            KIA = 14,
            LAMBORGHINI = 15,
            LAND_ROVER = 16,
            MAZDA = 17,
            MERCEDES = 18,
            MITSUBISHI = 19,
            MOTO = 20,
            NISSAN = 21,
            VEICULO = 22,
            PEUGEOT = 23,
            PORSCHE = 24,
            RENAULT = 25,
            SUBARU = 26,
            SUZUKI = 27,
            TOYOTA = 28,
            VOLKSWAGEN = 29,
            VOLVO = 30,
            SEM_VEICULO
        }

        public enum TipoReceptorBravas
        {
            RELE = 1,

            LEITORA = 2
        }

        public enum ComandoMip1000 : byte
        {
            SOLICITAR_LOGIN = 0x4A, 
            CONFIGURAR_DATA_HORA = 0x08, 
            VERIFICAR_SINCRONISMO = 0x17, 
            BUSCAR_ULTIMOS_EVENTOS = 0x09, 
            MANUTENIR_USUARIO = 0x01, 
            MANUTENIR_TAG = 0x06, 
            MANUTENIR_RF = 0x07, 
            MANUTENIR_EVENTOS = 0x05, 
            LER_TAG_RFID = 0x1C, 
            LER_CONTROLE_RF = 0x26, 
            LER_TEMPLATE_BIO_REMOTAMENTE = 0x45, 
            MANUTENIR_UID = 0x32, 
            ACIONAR_SAIDA_REMOTAMENTE = 0x18, 
            MANUTENIR_TEMPLATE_BIO = 0x3A, 
            MANUTENIR_DISPOSITIVO = 0x04
        }

        public enum FlagMip1000 : byte
        {
            DESABILITADO = 0,
            URGENTE = 1,
            RESET_COMUNICACAO = 2,
            ERRO_DADOS = 3,
            ERRO_CHKS = 4,
            COMANDO_INV = 5,
            INCLUIR_RECURSO = 6,
            EXCLUIR_RECURSO = 7,
            ALTERAR_RECURSO = 8,
            BUSCAR_RECURSO = 9,
            SUCESSO = 10,
            FALHA = 11,
            ESPACO_INSUFICIENTE = 12,
            IDENTIFICADOR_INVALIDO = 13,
            IDENTIFICADOR_RECUSADO = 14,
            AUTENTICACAO_INVALIDA = 15,
            USUARIO = 16,
            EVENTO = 17,
            TAG = 18,
            RF = 19,
            VEICULO = 20,
            CONDOMINIO = 21,
            DISPOSITIVO = 22,
            IDENTIFICADOR_MIP_INVALIDO = 23,
            FLAG_INVALIDO = 24,
            SEM_SOLICITACAO = 25,
            TIMEOUT = 26,
            IGNORAR = 27,
            INCLUIR_RECURSO_RESTAURACAO = 28,
            EXCLUIR_RECURSO_PERDA_ROUBO = 29,
            RESINCRONISMO = 30,
            INICIO_BUSCA_TEMPLATE = 31,
            BUSCA_TEMPLATE_COMPLETA = 32
        }

        public enum SaidaAcionamentoTipo
        {
            RELE = 1, 
            SECBOX = 2
        }

        public enum ModoGiroCatraca
        {
            BIDIRECIONAL = 0,
            SOMENTE_ENTRADA = 1,
            SOMENTE_SAIDA = 2,
            AUTOMATICO = 3,
            AUTOMATICO_LEITORA = 4,
            AUTOMATICO_BM = 5
        }

        public struct SentidoPassagem
        {
            public const string AMBOS = "A";
            public const string ENTRADA = "E";
            public const string SAIDA = "S";
        }

        public enum ForAcessoIdentificacaoStatus
        {
            LIVRE = 0,
            EM_USO = 1,
            INVALIDA = 2,
        }

        public enum ControladoraIntelbrasSaida
        {
            SAIDA_1 = 0x01,

            SAIDA_2 = 0x02,

            SAIDAS_1_E_2 = 0x03,

            SAIDA_3 = 0x04,

            SAIDAS_1_E_3 = 0x05,

            SAIDAS_2_E_3 = 0x06,

            SAIDAS_1_E_2_E_3 = 0x07,

            SAIDA_4 = 0x08,

            SAIDAS_1_E_4 = 0x09,

            SAIDAS_2_E_4 = 0x0A,

            SAIDAS_1_E_2_E_4 = 0x0B,

            SAIDAS_3_E_4 = 0x0C,

            SAIDAS_1_E_3_E_4 = 0x0D,

            SAIDAS_2_E_3_E_4 = 0x0E,

            SAIDAS_1_E_2_E_3_E_4 = 0x0F,
            SAIDA_1_2 = SAIDAS_1_E_2, SAIDA_1_3 = SAIDAS_1_E_3, SAIDA_2_3 = SAIDAS_2_E_3, SAIDA_1_2_3 = SAIDAS_1_E_2_E_3,
            SAIDA_1_4 = SAIDAS_1_E_4, SAIDA_2_4 = SAIDAS_2_E_4, SAIDA_1_2_4 = SAIDAS_1_E_2_E_4, SAIDA_3_4 = SAIDAS_3_E_4,
            SAIDA_1_3_4 = SAIDAS_1_E_3_E_4, SAIDA_2_3_4 = SAIDAS_2_E_3_E_4, SAIDA_1_2_3_4 = SAIDAS_1_E_2_E_3_E_4,
        }

        public enum ControladoraLinear485Saida : byte
        {
            VERMELHO = 0x00,
            VERDE = 0x01
        }

        public enum AntipassbackCatracaLinear
        {
            DESLIGADO, 
            ENTROU, 
            SAIU, 
            INDETERMINADO
        }

        public enum AutorizacaoStatus
        {
            AGUARDANDO_ENVIO_DOCUMENTOS = 1, 
            AGUARDANDO_APROVACAO = 2, 
            APROVADA = 3, 
            VENCIDA = 4,
            CONVIDADO_NOTIFICADO = 5,
            PRE_VALIDADA = 6,
            CONFIRMADA = 7,
            REVOGADA = 8,
            PENDENTE = AGUARDANDO_APROVACAO, VALIDADA = CONFIRMADA,
        }

        public enum StatusEncomendaPublica
        {
            ABRIR_BOCA_LOBO = 1,
            TIMEOUT_ENTREGA = 2,
            CONFIRMA_ENTREGA = 3
        }

        public enum TipoVeiculo
        {
            AUTOMOVEL = 31,
            MOTOCICLETA = 32,
            BICICLETA = 33,
            MOTO_ELETRICA = 34,
        }

        public enum AlgoritmoCriptografia
        {
            AES_64 = 1,
            AES_36 = 2,
            ROT = 3,
        }

        public enum VeiculoTipo
        {
            AUTOMOVEL = 31,
            MOTOCICLETA = 32,
            BICICLETA = 33,
            MOTO_ELETRICA = 34
        }

        public struct IconesMessageBox
        {
            public const string Warning = "warning";

            public const string Error = "error";

            public const string Information = "info";

        }

        public enum EventoMarca
        {
            NAO_LIDOS = 0,
            LIDOS = 1,
            TODOS = 2,
            Novos = NAO_LIDOS, Antigos = TODOS,
        }

        public enum UnidadeStatus
        {
            [System.ComponentModel.Description("Desocupado")]
            DESOCUPADO = 0,

            [System.ComponentModel.Description("Ocupado")]
            OCUPADO = 1
        }

        public enum UnidadeTipo
        {
            UNIDADE = 1,

            CASA = 2,

            LOJA = 3,

            CONDOMINIO = 4,

            GARAGEM = 5,

            VAGA_SIMPLES = 6,

            VAGA_DUPLA = 7,

            VAGA_TRIPLA = 8,

            VAGA_PNE = 9,

            VAGA_SIMPLES_PRESA = 10,

            DEPOSITO = 11,

            VAGA_IDOSO = 12,

            VAGA_BICICLETARIO = 13,
            VAGA_VISITANTE = 14,
            VAGA_OCIOSA = 15,
            VAGA_FIXA = 16,
            VAGA_MOTO = 17,
            VAGA_CARRETA = 18,
            VAGA_ESTACIONAMENTO = VAGA_SIMPLES, VAGA_DEFICIENTE = VAGA_PNE, FRACIONAMENTO_DUPLEX = GARAGEM,
        }

        public static class EnumeracaoVeiculo
        {
        public static Enumeration.MarcaVeiculo getMarcaVeiculoEnum(string marcaVeiculo)
        {

            if (String.IsNullOrEmpty(marcaVeiculo))
            {
                return Enumeration.MarcaVeiculo.SEM_VEICULO;
            }
            else
            {
                return (Enumeration.MarcaVeiculo)Enum.Parse(typeof(Enumeration.MarcaVeiculo), marcaVeiculo);

            }
        }

        public static Enumeration.CorVeiculo getCorVeiculoEnum(string corVeiculo)
        {

            if (String.IsNullOrEmpty(corVeiculo))
            {
                return Enumeration.CorVeiculo.AMARELO;
            }
            else
            {
                return (Enumeration.CorVeiculo)Enum.Parse(typeof(Enumeration.CorVeiculo), corVeiculo);

            }
        }

        }

        public static class EventosBravas
        {
            public const string ACESSO = "3";
        }

        public enum EventoIdentificacaoBravas
        {
            PORTA_ABERTA = 0,
            PORTA_FECHADA = 1,
            PORTA_VIOLADA = 2,
            BOTAO_PRESSIONADO = 3,
            CREDENCIAL_TAG = 4,
            CREDENCIAL_SENHA = 5,
            CREDENCIAL_PANICO = 6,
            CREDENCIAL_BIOMETRIA = 7,
            CREDENCIAL_CONTROLE = 8,
            CREDENCIAL_DESCONHECIDA = 9,
            CONEXAO_REMOTA_FALHOU = 10,
            CONEXAO_REMOTA_OK = 11,
            COMANDO_REMOTO = 12,
            FALHA_DE_SISTEMA = 13,
            BOOT_FINALIZADO = 14,
            REBOOT = 15,
            SISTEMA_EXECUTANDO = 16,
            DESLIGAMENTO_SOLICITADO = 17,
            LOGIN = 18,
            LOGOUT = 19,
            EDICAO_DE_DADOS = 20,
            ACAO_DE_AUTOMACAO = 21,
            EVENTO_DE_AUTOMACAO = 22,
            SOLICITADO_TRAVAR_PORTA = 23,
            SOLICITADO_DESTRAVAR_PORTA = 24,
            USUARIO_DESABILITADO = 25,
            SOLICITADO_ABRIR_PORTA = 26,
            CREDENCIAL_QRCODE = 27,
            RELE_ACIONADO = 28,
            RELE_LIBERADO = 29,
            ESTADO_DE_ENTRADA_PGM = 30,
            CREDENCIAL_CTRLID = 31,
            CREDENCIAL_INCOMPATIVEL = 32,
            CREDENCIAL_REMOTA = 33
        }

        public static class ComandosBravas
        {
            public const string CADASTRAR = "addUser";

            public const string EDITAR = "editUser";

            public const string DELETAR = "deleteUser";
        }

        public enum EventoTipoIntelbrasControladora
        {
            NORMAL_PUNCH_OPEN = 0,
            PUNCH_NORMAL_OPEN_TIME = 1,
            FIRST_CARD_NORMAL_OPEN_CARD = 2,
            MULTI_CARD_OPEN_CARD = 3,
            EMERGENCY_PASSWORD_OPEN = 4,
            OPEN_NORMAL_OPEN_TIME = 5,
            LINKAGE_EVENT_TRIGGERED = 6,
            CANCEL_ALARM = 7,
            REMOTE_OPENING = 8,
            REMOTE_CLOSING = 9,
            DISABLE_INTRADAY_NORMAL_OPEN_TIME = 10,
            ENABLE_INTRADAY_NORMAL_OPEN_TIME = 11,
            OPEN_AUXILIARY_OUTPUT = 12,
            CLOSE_AUXILIARY_OUTPUT = 13,
            PRESS_FINGERPRINT_OPEN = 14,
            MULTI_CARD_OPEN_FINGERPRINT = 15,
            PRESS_FINGERPRINT_NORMAL_OPEN_TIME = 16,
            CARD_FINGERPRINT_OPEN = 17,
            FIRST_CARD_NORMAL_OPEN_FINGERPRINT = 18,
            FIRST_CARD_NORMAL_OPEN_CARD_FINGERPRINT = 19,
            SHORT_INTERVAL = 20,
            DOOR_INACTIVE_TIME_ZONE_CARD = 21,
            ILLEGAL_TIME_ZONE = 22,
            ACCESS_DENIED = 23,
            ANTI_PASSBACK = 24,
            INTERLOCK = 25,
            MULTI_CARD_AUTHENTICATION_CARD = 26,
            UNREGISTERED_CARD = 27,
            OPENING_TIMEOUT = 28,
            CARD_EXPIRED = 29,
            PASSWORD_ERROR = 30,
            SHORT_FINGERPRINT_INTERVAL = 31,
            MULTI_CARD_AUTHENTICATION_FINGERPRINT = 32,
            FINGERPRINT_EXPIRED = 33,
            UNREGISTERED_FINGERPRINT = 34,
            DOOR_INACTIVE_TIME_ZONE_FINGERPRINT = 35,
            DOOR_INACTIVE_TIME_ZONE_BUTTON = 36,
            FAILED_CLOSE_NORMAL_OPEN_TIME = 37,
            DURESS_PASSWORD_OPEN = 101,
            OPENED_ACCIDENTALLY = 102,
            DURESS_FINGERPRINT_OPEN = 103,
            DOOR_OPENED_CORRECTLY = 200,
            DOOR_CLOSED_CORRECTLY = 201,
            EXIT_BUTTON_OPEN = 202,
            MULTI_CARD_OPEN_CARD_FINGERPRINT = 203,
            NORMAL_OPEN_TIME_ZONE_OVER = 204,
            REMOTE_NORMAL_OPENING= 205,
            DEVICE_START = 206,
            AUXILIARY_INPUT_DISCONNECTED = 220,
            AUXILIARY_INPUT_SHORTED = 221,
            DOOR_AND_ALARM_STATUS = 255,
        }

        public enum ControlIdFacialErro
        {
            GENERIC_ERROR = 1,
            FACE_NOT_DETECTED = 2,
            FACE_EXISTS = 3,
            FACE_NOT_CENTERED = 4,
            FACE_TOO_DISTANT = 5,
            FACE_TOO_CLOSE = 6,
            FACE_POSE_NOT_CENTERED = 7,
            LOW_SHARPNESS = 8,
            FACE_CLOSE_BORDERS = 9,
            IMAGE_TOO_SHORT = 10,
        }

        public enum ControlIdFingerType
        {
            COMUM = 0,
            PANICO = 1,
        }
        /// <summary>
        /// Kind of a log line (Log.log_tipo). The callers name the same five kinds under several
        /// spellings; each spelling is an alias of one value.
        /// </summary>
        public enum LogTipo
        {
            information = 0,
            error = 1,
            exception = 2,
            success = 3,
            warning = 4,
            debug = 5,
            negado = 6,
            INFORMACAO = information, INFO = information, Info = information, Informativo = information, Informacao = information,
            informacao = information, INFORMATION = information, Information = information, INFORMATIVO = information,
            LOG_INFORMATION = information, LOG = information, LogGeral = information, Geral = information, Mensagem = information,
            APP = information, CONTROLLER = information, INTEGRACAO = information, SENTINELLA = information, Trace = information,
            STATUS = information, KeepAlive = information, Processando = information, Sistema = information,
            ERRO = error, Erro = error, ERROR = error, Error = error, LogErro = error, LOG_ERRO = error, LOG_ERROR = error,
            Falha = error, erro = error, CRITICAL = error, Critico = error, FATAL = error, FATAL_ERROR = error,
            EXCECAO = exception, EXCEPTION = exception, CatchError = exception,
            SUCESSO = success, Sucesso = success, SUCCESS = success, LOG_SUCESSO = success, AUTORIZADO = success,
            ALERTA = warning, Alerta = warning, WARNING = warning, Warning = warning, Warn = warning, WARN = warning,
            LogAlerta = warning, LOG_ALERTA = warning, Aviso = warning, AVISO = warning, ADVERTENCIA = warning, LOG_WARNING = warning,
            DEBUG = debug, Debug = debug, LOG_DEPURACAO = debug,
            NEGADO = negado,
            SystemAction = information, IntegradorGeral = information, TodoSistema = information, Abertura = information, L = information,
            ErroTratado = error, E = error, S = success,
            danger = error, SEMANTICO = information,
        }

        /// <summary>
        /// Credential type (Dispositivo.tipo_id, DispositivoTipo table); the numbers are the ones the
        /// devices and the stored rows use (1 remote control, 2 active tag, 3 card, 5 fingerprint,
        /// 6 passive tag, 7 password or keypad code, 8 QR code, 9 plate, 11 face), which are also the
        /// reader types a Guarita output is driven for. Other spellings are aliases.
        /// </summary>
        public enum TipoDispositivo : byte
        {
            NAO_DEFINIDO = 0,
            CONTROLE = 1,
            TAG_ATIVO = 2,
            CARTAO = 3,
            BIOMETRIA = 5,
            TAG_PASSIVA = 6,
            SENHA = 7,
            QR_CODE = 8,
            PLACA = 9,
            ATALHO = 10,
            FACIAL = 11,
            SECURPASS = 12,
            WiegandControlId = 13,
            Wiegand = 14,
            TAG_UHF = 16,
            CARTAO_VISITANTE = 17,
            BOTOEIRA = 18,
            CONTROLE_TX = CONTROLE, RF = CONTROLE,
            // Cards read by a Control iD RFID or Wiegand reader, stored as card credentials.
            CONTROLE_REMOTO_RFID = CARTAO,
            TX_TAG = TAG_ATIVO,
            Cartao = CARTAO, Mifare = CARTAO, Rfid = CARTAO, RFID = CARTAO,
            TAG_PASSIVO = TAG_PASSIVA,
            Biometria = BIOMETRIA, biometria = BIOMETRIA, BIOMETRICO = BIOMETRIA, DT_BIOMETRIA = BIOMETRIA, FINGERPRINT = BIOMETRIA,
            Digital = BIOMETRIA, BIOMETRIA_IP = BIOMETRIA,
            TAG = TAG_PASSIVA, Tag = TAG_PASSIVA, FOB = TAG_PASSIVA, CHAVEIRO = TAG_PASSIVA, Telaprox = TAG_PASSIVA,
            Senha = SENHA,
            QRCODE = QR_CODE, QRCode = QR_CODE, QrCode = QR_CODE, Qrcode = QR_CODE,
            Placa = PLACA, placa = PLACA, VEICULO = PLACA,
            Facial = FACIAL, Face = FACIAL, IDFACE = FACIAL,
            UHF = TAG_UHF, Uhf = TAG_UHF,
            CodigoTeclado = SENHA, KEYPAD = SENHA, Teclado = SENHA, TECLADO = SENHA, Leitor = CARTAO,
            // Readers and device kinds that registration screens name and no stored credential has.
            TOTEM = 100,
            IntegradorBiometria = BIOMETRIA,
            IntegradorSenha = SENHA,
            IntegradorCartao = CARTAO,
            SAIDA = 106,
            Push = 107,
            DispositivoInterfone = 108,
            LeitoraBluetooth = 109,
            Crachá = 110,
            Leitora = 111,
            LeitoraBiometria = 112,
            Controladora = 113,
            DispositivoBiometriaFacial = 114,
            ANONIMA = 115,
            LEITOR_CODIGO_BARRAS = QR_CODE,
        }

        /// <summary>
        /// How a credential number was entered in a registration form, as its entry-method combos
        /// give it: typed by hand, read by a reader or taken from a shortcut.
        /// </summary>
        public enum MetodoEntradaDispositivo
        {
            MANUAL = 1,
            LEITORA = 2,
            ATALHO = 3,
        }

        /// <summary>
        /// ComandoModulo.status of a command the module has carried out.
        /// </summary>
        public enum ComandoModuloStatus
        {
            Concluido = 2,
            SUCESSO = Concluido,
        }

        public enum ComandoModuloEnvioStatus
        {
            Concluido = ComandoModuloStatus.Concluido,
        }
        /// <summary>
        /// Event codes: the first members are the general types (EventoTipoGeral) that the event
        /// recording gives an event itself; the others are the device-specific codes that
        /// GetEventoTipoGeral translates, numbered from 1000 so that they never meet a general type.
        /// </summary>
        public enum EventoTipo
        {
            AcessoPermitido = (int)EventoTipoGeral.PASSAGEM,
            AcessoPermitidoRecepcao = (int)EventoTipoGeral.ENTRADA_REGISTRADA_PORTEIRO,
            DispositivoNaoReconhecido = (int)EventoTipoGeral.NAO_CADASTRADO,
            AcessoNegadoPorGrupo = (int)EventoTipoGeral.NEGADO_ADMINISTRACAO,
            VisitanteAguardandoAtualizacao = (int)EventoTipoGeral.AGUARDANDO_LIBERACAO,
            ACESSO_LIBERADO = 1000,
            ACESSO_PARA_SAIDA = 1001,
            ACESSO_TOPACART_LIBERADO = 1002,
            ALTERACOES_LINHA = 1003,
            ALTERACOES_LINHA2 = 1004,
            BIOMETRIA_INVALIDA = 1005,
            BIOMETRIA_INVALIDA_BLOQUEADO = 1006,
            BIOMETRIA_INVALIDA_SEM_LIBERACAO = 1007,
            BIOMETRIA_N_RECONHECIDA = 1008,
            BIOMETRIA_SEM_LIBERACAO = 1009,
            BOTAO = 1010,
            CATRACA_BIOMETRIA_AMBIGUO = 1011,
            CONTROLID_HTTP_NOTIFICATION_EVENT = 1012,
            CRACHA_LEGAL = 1013,
            DUPLO_MAIS_20_SEG = 1014,
            DUPLO_MAIS_20s = 1015,
            DUPLO_MAIS_30_SEG = 1016,
            DUPLO_MAIS_5_MIN_REV = 1017,
            DUPLO_REVERSO = 1018,
            ELEVADOR_IRREGULAR = 1019,
            ELEVADOR_IRREGULARES = 1020,
            ENTRADA = 1021,
            ENTRADA_BIOMETRIA_N_RECONHECIDA = 1022,
            ENTRADA_CARTAO_ABORTADA = 1023,
            ENTRADA_CARTAO_MATIVO = 1024,
            ENTRADA_CARTAO_NIVEL_SEGURANCA = 1025,
            ENTRADA_CARTAO_SENHA = 1026,
            ENTRADA_HTTP_NOTIFICATION_EVENT = 1027,
            ENTRADA_INVALIDO = 1028,
            ENTRADA_LIBERADO = 1029,
            ENTRADA_PINDURESS = 1030,
            ENTRADA_SENHA_APENAS = 1031,
            ENTRADA_SENSOR_BIOMETRIA = 1032,
            EVENTO_ACESSO_COM_CARTAO_INVALIDO = 1033,
            EVENTO_ACESSO_COM_CARTAO_LEGAL = 1034,
            EVENTO_ACESSO_LIBERADO = 1035,
            EVENTO_BOTAO_PRESSIONADO = 1036,
            EVENTO_BOTAO_SAIDA = 1037,
            EVENTO_CARTAO_FORA_HORARIO = 1038,
            EVENTO_CARTAO_INVALIDO = 1039,
            EVENTO_CARTAO_LEGAL = 1040,
            EVENTO_CARTAO_LEGAL_NAO_DOMICILIADO = 1041,
            EVENTO_CARTAO_SEM_PERMISSAO = 1042,
            EVENTO_CARTAO_VENCIDO = 1043,
            EVENTO_COMERCIAL_LEGAL = 1044,
            EVENTO_DICOTOMICO = 1045,
            EVENTO_DIGITAL_COM_CARTAO_INVALIDA = 1046,
            EVENTO_DIGITAL_INVALIDA = 1047,
            EVENTO_DIGITAL_LEGAL = 1048,
            EVENTO_EXCECAO_FRANCA_PORTA = 1049,
            EVENTO_FACE_COM_CARTAO_INVALIDO = 1050,
            EVENTO_FACE_COM_CARTAO_LEGAO = 1051,
            EVENTO_FACE_FORA_HORARIO = 1052,
            EVENTO_FACE_INVALIDA = 1053,
            EVENTO_FACE_LEGAL = 1054,
            EVENTO_FACE_LEGAL_NAO_DOMICILIADO = 1055,
            EVENTO_FACE_NAO_CADASTRADA = 1056,
            EVENTO_MOBILE_LIBERADO = 1057,
            EVENTO_MOBILE_NFC = 1058,
            EVENTO_NAO_INDEVIDO = 1059,
            EVENTO_PRIMEIRO_ACESSO_NECESSITA_AUTORIZACAO = 1060,
            EVENTO_SAIDA_LEGAL = 1061,
            EVENTO_SAIDA_REMOTA = 1062,
            EVENTO_SENHA_COM_CARTAO_INVALIDA = 1063,
            EVENTO_SENHA_INVALIDA = 1064,
            EVENTO_SENHA_LEGAL = 1065,
            LIBERACAO = 1066,
            MAIS_UM_EM_ITEM_PASSADO = 1067,
            MAIS_UM_ITEM_PASSADO = 1068,
            MANIFESTACAO_TOCARANDO = 1069,
            PASSADO_IRREGULAR = 1070,
            QUADRUPLO_REVERSO = 1071,
            SAIDA = 1072,
            SAIDA_CARTAO_ABORTADA = 1073,
            TIPO_CARTAO_INVALIDO = 1074,
            TRIPLO_MAIS_20_SEG = 1075,
            TRIPLO_MAIS_20s = 1076,
            TRIPLO_REVERSO = 1077,
            UNI_MAIS_15_SEG = 1078,
            UNI_REVERSO = 1079,
        }
        /// <summary>
        /// Encryption of the credentials written to devices (Condominio.qr_code_cript).
        /// </summary>
        public enum CryptoTipo
        {
            AES = 1,
            GOST = 2,
            XOR = 3,
        }

        /// <summary>
        /// Credential types under the names some screens and controllers use; the numbers are
        /// those of TipoDispositivo (Dispositivo.tipo_id).
        /// </summary>
        public enum DispTipo
        {
            CARTAO = TipoDispositivo.CARTAO,
            SENHA_NUMERICA = TipoDispositivo.SENHA,
            QRCODE = TipoDispositivo.QR_CODE,
        }

        public enum TiposCredenciais
        {
            TagCartao = TipoDispositivo.CARTAO,
            Fingerprint = TipoDispositivo.BIOMETRIA,
            Senha = TipoDispositivo.SENHA,
        }

        /// <summary>
        /// Credential types of the device write errors screen, numbered as TipoDispositivo.
        /// </summary>
        public enum TipoResolverEnum
        {
            CONTROLTX = TipoDispositivo.CONTROLE,
            TAG_ATIVO = TipoDispositivo.TAG_ATIVO,
            CARTAO = TipoDispositivo.CARTAO,
            TAG_PASSIVA = TipoDispositivo.TAG_PASSIVA,
            BIOMETRIA = TipoDispositivo.BIOMETRIA,
            PINPAD = TipoDispositivo.SENHA,
            QRCODE = TipoDispositivo.QR_CODE,
            PLACA = TipoDispositivo.PLACA,
            ACIONAMENTO_ESPECIAL = TipoDispositivo.ATALHO,
            FACE = TipoDispositivo.FACIAL,
            CARTAO_HID = TipoDispositivo.SECURPASS,
        }

        /// <summary>
        /// Module types of the device write errors screen, numbered as ModuloTipo.
        /// </summary>
        public enum ModuloTipoResolverEnum
        {
            Face_Hikvision_ = ModuloTipo.HIKVISION_FACIAL,
            ZK_DVR_Hikvision = ModuloTipo.INTELBRAS_CONTROLADORA,
            ZK_Catra = ModuloTipo.ZKTECO,
        }

        /// <summary>
        /// Area.periodo_tipo of a common area run as events (guests admitted without a booking).
        /// </summary>
        public enum AreaPeriodoTipo
        {
            EVENTOS = 3,
        }

        /// <summary>
        /// Models of the device kinds (ModuloTipo from 1001) that the screens name and this
        /// integrator has no module of.
        /// </summary>
        public enum DispositivoTipoModelo
        {
            BIOMETRICO_20 = 1,
            BIOMETRICO_25 = 2,
            BIOMETRICO_50 = 3,
            BIOMETRICO_80 = 4,
            BIOMETRICO_90 = 5,
            FACIAL_PRO = 6,
            FACIAL_ORI_ACE = 7,
            WIEGAND = 8,
            RS485 = 9,
            VEICULAR = 10,
        }

        public enum ControladoraModelo
        {
            CT_2_Linear = 1,
            RCT_1_Linear = 2,
            RCT_4_Linear = 3,
            DISPOSITIVO_SEM_NIVEL = 4,
        }

        public enum CatracaModelo
        {
            Xpand = 1,
            XpandBio = 2,
            XpandBioXS = 3,
            XpandBiofaceQS = 4,
            XpandFace = 5,
            XpandHibrido = 6,
            XpandHibridoAlpha = 7,
            XpandMf = 8,
            XpandPlacas = 9,
            XpandPlus = 10,
        }

        /// <summary>
        /// Receptor types (Receptor.receptor_tipo) by the kind of reader they stand for.
        /// </summary>
        public struct ModuloReceptorTipo
        {
            public const string CONTROLE = "TX";
            public const string TAG = "TA";
            public const string TAG_ALARME = "TP";
            public const string CARTAO = "CTW";
            public const string QRCODE = "QR";
            public const string CAMERA = "CAM";
            public const string FACIAL = "FC";
            public const string SEM_RECONHECIMENTO = "STR";
            public const string BIOMETRICO = "BIO";
            public const string FECHADURA = "FEC";
            public const string EQUIPAMENTO_INTEGRADOR = "INT";
            public const string SEM_COMPLETEMENTO = "";
        }
        /// <summary>
        /// Grupo.equipamento_fabricante under the names some controllers and screens use.
        /// </summary>
        public enum FabricanteEquipamento
        {
            Guarita = EquipamentoFabricante.LINEAR,
            ControlId = EquipamentoFabricante.CONTROL_ID,
        }

        public static class Equipamento
        {
            public enum Fabricante
            {
                LINEAR = EquipamentoFabricante.LINEAR,
                SAMSUNG = EquipamentoFabricante.SAMSUNG,
                ORBITA = EquipamentoFabricante.ORBITA,
            }
        }

        /// <summary>
        /// Receptor.receptor_tipo codes compared by their name.
        /// </summary>
        public enum ReceptorTipo
        {
            GPS,
        }

        /// <summary>
        /// General event types (EventoTipoGeral) under the names some controllers give them.
        /// </summary>
        public enum EventoStatus
        {
            ACESSO_AUTORIZADO = EventoTipoGeral.PASSAGEM,
            ACESSO_NAO_AUTORIZADO = EventoTipoGeral.ACESSO_NEGADO,
        }

        public enum TiposEvento
        {
            Botao = EventoTipoGeral.BOTOEIRA,
        }

        public enum TipoEvento
        {
            EsperaDeLiberacao = EventoTipoGeral.AGUARDANDO_LIBERACAO,
        }

        /// <summary>
        /// Event type of an access refused for the unit's unpaid dues, kept apart from the other
        /// general types.
        /// </summary>
        public enum EventoArniFinanceiro
        {
            Inadiplencia = 172,
        }

        /// <summary>
        /// EventoController.Add arguments of an output driven by a credential from the credential
        /// screen: a passage, through the output itself (as AcionamentoController records it).
        /// </summary>
        public enum TipoAcesso
        {
            CREDENCIAL = EventoTipoGeral.PASSAGEM,
        }

        public enum EventoCodigo
        {
            ENTRADA_LIBERADA_SAIDA_CREDENCIAL = TipoDispositivo.SAIDA,
        }

        /// <summary>
        /// The integrator itself as the module of a write (ModuloTipo.PC).
        /// </summary>
        public enum TipoModuloSistema
        {
            ModuloIntegrador = ModuloTipo.PC,
        }

        /// <summary>
        /// EncomendaPublica.status of a delivery the locker confirmed.
        /// </summary>
        public enum postEncomendaPublicaStatus
        {
            COMPLETO = StatusEncomendaPublica.CONFIRMA_ENTREGA,
        }

        /// <summary>
        /// Release of a visit: through the intercom (VisitanteDestino.liberacao_status), or a totem
        /// mode that keeps the visit but activates no credential.
        /// </summary>
        public enum ModoLiberacao
        {
            Interfone = TotemLiberacaoModo.INTERFONAR,
            SemBiometria = 3,
        }

        public enum VisitanteTipoCustomizado
        {
            LISTA_NEGRA = 214,
        }

        /// <summary>
        /// Partner condominiums that get extra handling. Their ids are not known to this
        /// integrator: the values are negative, so no condominium matches them until the real ids
        /// are set here.
        /// </summary>
        public enum CondominioParceiro
        {
            FENBETRA_MINUTO_UNO = -1,
            INTEGRACAO_TESTAR_RALNORA = -2,
            JOSE_BELVOTO = -3,
            RALNORA_PRODUCAO = -4,
            INTEGRACAO_TESTAR_CUSTOMER = -5,
            RSGIPINHAIS = -6,
            CONDOMINIO_TESTE_PARCEIRO = -7,
            CONDOMINIO_SYSTEM = -8,
        }

        public enum StatusModuloTipo
        {
            Online = ModuloStatus.CONECTADO,
        }

        /// <summary>
        /// LED panel functions that the virtual buttons screen compares with the module type; like
        /// the module types from 1001 on, no module of this integrator has them.
        /// </summary>
        public enum LedFunctionTipo
        {
            BotoeiraVia = 1101,
            BotoeiraViaCategoriaTipo = 1102,
        }
}
