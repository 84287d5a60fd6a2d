/*
 * Codes for commands sent to ZKteco devices, with writes numbered 0 to 9 and reads numbered 10 to
 * 12.
 */
namespace IntegradorVDSControlIdService
{
    public enum ComandoZkteco
    {

        // EXECUTA UM COMANDO PARA ESCRITA
        ESCREVER_BIOMETRIA = 0,
        ESCREVER_USUARIO = 1,
        ESCREVER_TIMEZONE = 2,
        ESCREVER_FACIAL = 3,
        ESCREVER_ICONE_FOTO_USUARIO = 4,
        ESCREVER_CARTAO = 5,
        /// <summary>
        /// These two values form a pair that switches the device's remote validation on or off.
        /// </summary>
        CONFIGURAR_VALICAO_REMOTA_ATIVA= 6,
        CONFIGURAR_VALICAO_REMOTA_INATIVA = 7,
        ACIONAR_SAIDA = 8,
        NUMERO_REGISTROS = 9,

        // EXECUTA UM COMANDO PARA LEITURA
        LER_CARTOES = 10,
        LER_BIOPHOTOS= 11,
        LER_BIOMETRIAS = 12
    }
}
