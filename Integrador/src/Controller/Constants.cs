using MiveMex.Enumeration;

namespace Integrador.Controller
{
    /// <summary>
    /// Values the credential writers compare with the stored rows: credential types (Dispositivo.tipo_id),
    /// write operations (DispositivoModulo.ultima_operacao) and the error status of a write.
    /// </summary>
    public static class Constants
    {
        public const int DISPOSITIVO_TIPO_RFID = (int)TipoDispositivo.CARTAO;
        public const int DISPOSITIVO_TIPO_BIOMETRIA = (int)TipoDispositivo.BIOMETRIA;
        public const int DISPOSITIVO_TIPO_PROX = (int)TipoDispositivo.TAG;
        public const int DISPOSITIVO_TIPO_FACIAL = (int)TipoDispositivo.FACIAL;
        /// <summary>
        /// Vehicle plates: kept on the cameras, never on the facial terminals.
        /// </summary>
        public const int DISPOSITIVO_TIPO_LOCACAO = (int)TipoDispositivo.PLACA;

        public const string ESCRITA_DISPOSITIVO_INSERIR = "I";
        public const string ESCRITA_DISPOSITIVO_ATUALIZAR = "U";
        public const string ESCRITA_DISPOSITIVO_DELETAR = "D";
        public const int ESCRITA_DISPOSITIVO_STATUS_ERRO = 3;

        public const ModuloTipo MODULO_HIKVISION_FACIAL = ModuloTipo.HIKVISION_FACIAL;
    }
}
