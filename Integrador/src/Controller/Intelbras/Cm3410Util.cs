/*
 * Turns calls on Cm3410 into bool results and maps the reader's ushort status codes to Portuguese
 * messages. A command counts as successful only when the call returns 1 and, where a status is
 * reported, that status equals CMD_RT_OK. Status out parameters start at 0xFFFF, so a status the
 * call leaves unwritten is never read as success. The static helpers sort codes so the controller
 * can tell a reader still waiting for a finger from a real failure. The three small classes carry
 * the controller's result, progress and error data.
 */
using System;
using System.Runtime.InteropServices;

namespace Integrador.Controller.Intelbras
{
    /// <summary>
    /// Wrapper sobre as chamadas nativas do leitor CM3410.
    /// </summary>
    internal sealed class Cm3410Util
    {
        // Códigos de retorno dos comandos do CM3410.
        internal const ushort CMD_RT_OK = 0x00;
        /// <summary>
        /// These named codes are the ones the classifiers below and the controller test by name.
        /// Other codes appear only as literals in ObterDescricaoErro.
        /// </summary>
        internal const ushort CMD_RT_NO_FINGER = 0x04;
        internal const ushort CMD_RT_GET_IMAGE_FAILE = 0x05;
        internal const ushort CMD_RT_GEN_CHAR_ERR = 0x06;
        internal const ushort CMD_RT_MERGE_TEMPLET_FAILE = 0x09;
        internal const ushort CMD_RT_FINGER_NOT_MOVE = 0x10;

        public bool Open()
        {
            // Opening reports no status code, so only the return value decides the result.
            return Cm3410.ConfigCommParameterUDisk(uint.MaxValue, uint.MaxValue) == 1;
        }

        public bool Close()
        {
            ushort erro = 0xFFFF;
            // True only when the reset returns 1 and its status is CMD_RT_OK. The controller
            // ignores this result when it closes the reader.
            return Cm3410.CmdDeviceReset(ref erro) == 1 && erro == CMD_RT_OK;
        }
        public bool GetRedressImage(out ushort erro)
        {
            erro = 0xFFFF;

            return Cm3410.CmdGetRedressImage(0, ref erro) == 1 && erro == CMD_RT_OK;
        }
        /// <summary>
        /// The caller sizes the buffer; the controller passes 256 * 360 bytes. No status code is
        /// read for this command.
        /// </summary>
        public bool UploadImage([Out] byte[] imagem)
        {
            if (imagem == null)
                throw new ArgumentNullException(nameof(imagem));

            return Cm3410.CmdUpLoadRedressImage(imagem) == 1;
        }

        public bool GenChar(uint numeroBuffer, out ushort erro)
        {
            erro = 0xFFFF;
            return Cm3410.CmdGenChar(numeroBuffer, ref erro) == 1 && erro == CMD_RT_OK;
        }

        public bool MergeChar(out ushort score, out ushort erro)
        {
            erro = 0xFFFF;
            score = 0;
            // A merge passes only with a score of exactly 100. For example, a return of 1, status
            // 0x00 and score 95 still gives false, and the controller then puts that score in its
            // error message.
            return Cm3410.CmdMergeChar(ref score, ref erro) == 1 && erro == CMD_RT_OK && score == 100;
        }

        public bool GetTemplate(uint numeroBuffer, [Out] byte[] template, out ushort erro)
        {
            if (template == null)
                throw new ArgumentNullException(nameof(template));

            erro = 0xFFFF;
            return Cm3410.CmdGetChar_xAlg(numeroBuffer, template, ref erro) == 1 && erro == CMD_RT_OK;
        }
        /// <summary>
        /// These codes mean "try again": no finger, image not obtained, or finger not lifted. The
        /// capture loop keeps polling on them and throws on any other code.
        /// </summary>
        public static bool ErroIndicaEsperaPeloDedo(ushort erro)
        {
            return erro == CMD_RT_NO_FINGER ||
                   erro == CMD_RT_GET_IMAGE_FAILE ||
                   erro == CMD_RT_FINGER_NOT_MOVE;
        }

        /// <summary>
        /// Narrower than ErroIndicaEsperaPeloDedo because it leaves out CMD_RT_FINGER_NOT_MOVE.
        /// While waiting for removal, that code therefore keeps the loop polling instead of
        /// counting as an empty reader.
        /// </summary>
        public static bool ErroIndicaAusenciaDoDedo(ushort erro)
        {
            return erro == CMD_RT_NO_FINGER ||
                   erro == CMD_RT_GET_IMAGE_FAILE;
        }
        /// <summary>
        /// Any code not listed maps to "Erro não identificado". This includes the 0xFFFF start
        /// value of a status the call never wrote.
        /// </summary>
        public static string ObterDescricaoErro(ushort erro)
        {
            switch (erro)
            {
                case CMD_RT_OK:
                    return "Operação concluída";

                case 0x01:
                    return "Erro no pacote recebido";

                case 0x02:
                    return "Endereço do dispositivo inválido";

                case 0x03:
                    return "Senha de comunicação inválida";

                case CMD_RT_NO_FINGER:
                    return "Nenhum dedo detectado";

                case CMD_RT_GET_IMAGE_FAILE:
                    return "Falha ao obter a imagem";

                case CMD_RT_GEN_CHAR_ERR:
                    return "Falha ao gerar as características";

                case 0x07:
                    return "A impressão digital não corresponde";

                case 0x08:
                    return "Impressão digital não encontrada";

                case CMD_RT_MERGE_TEMPLET_FAILE:
                    return "Falha ao unificar as capturas";

                case 0x0C:
                    return "Falha ao transferir o template";

                case CMD_RT_FINGER_NOT_MOVE:
                    return "O dedo não foi retirado";

                case 0x12:
                    return "Impressão digital já cadastrada";

                case 0x18:
                    return "Erro de operação na memória FLASH";

                case 0x19:
                    return "Parâmetro inválido";

                default:
                    return "Erro não identificado";
            }
        }
    }

    public sealed class IntelbrasCM3410Resultado
    {
        public byte[] TemplateBytes { get; set; }
        public string TemplateBase64 { get; set; }
        public ushort Score { get; set; }
    }
    public sealed class IntelbrasCM3410ProgressoEventArgs : EventArgs
    {
        public IntelbrasCM3410Etapa Etapa { get; set; }
        public int NumeroCaptura { get; set; }
        public int TotalCapturas { get; set; }
        public string Mensagem { get; set; }
    }
    public sealed class IntelbrasCM3410Exception : Exception
    {
        /// <summary>
        /// Stays 0 when the message-only constructor is used. The controller uses that constructor
        /// when a call gives no status code, as for a failed connect or image upload.
        /// </summary>
        public ushort CodigoErro { get; }

        public IntelbrasCM3410Exception(string mensagem)
            : base(mensagem)
        {
        }

        public IntelbrasCM3410Exception(string mensagem, ushort codigoErro)
            : base(mensagem)
        {
            CodigoErro = codigoErro;
        }
    }
}
