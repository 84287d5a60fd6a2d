/*
 * Drives a biometric reader and smart-card reader through the UCBioBSP SDK, using controls on the
 * form passed to ConnectDevice. ConnectDevice must run first, because it stores that form and
 * creates the smart-card object that the other methods use. FingerPrintCapture enrolls fingers
 * into the form's text FIR, exports it and closes the device. CapturaCartao reads a card serial as
 * hex text. SDK error codes are logged rather than thrown.
 */
using MiveMex.Support;
using MiveMex.View;
using System.Windows.Forms;
using UNIONCOMM.SDK.UCBioBSP;

namespace MiveMex.Controller.Virdi
{
    public class VirdiFOH02SCController
    {
        UCBioAPI m_UCBioAPI;
        UCBioAPI.SmartCard m_SmartCard;
        UCBioAPI.Export export;
        DispositivoCadastro _frm;
        public void ConnectDevice(DispositivoCadastro frm)
        {
            m_UCBioAPI = new UCBioAPI();
            m_SmartCard = new UCBioAPI.SmartCard(m_UCBioAPI);
            export = new UCBioAPI.Export(m_UCBioAPI);
            _frm = frm;
            _frm.ucBioBSP.SetSkinResource("..\\Lib\\UCBioBSPSkin_Portuguese.dll");
            _frm.device.Open(255);
            // The open error is only logged, so callers carry on with a device that may not be
            // open.
            if (_frm.ucBioBSP.ErrorCode != 0)
            {
                LogManager.Add(null, Enumeration.LogTipo.ERRO, "Erro ao iniciar leitor biométrico: " + _frm.ucBioBSP.ErrorCode);
            }
        }

        public void Disconnect()
        {
            _frm.device.Close(255);
        }

        /// <summary>
        /// Captura de digitais
        /// </summary>
        public void FingerPrintCapture()
        {
            _frm.ucBioBSP.MaxFingersForEnroll = 10;
            // Enrolls against the form's current FIR text, with up to 10 fingers allowed by the
            // line above.
            _frm.extraction.Enroll("1004", _frm.szTextEnrolledFIR);
            if (_frm.ucBioBSP.ErrorCode != 0)
            {
                LogManager.Add(null, Enumeration.LogTipo.ERRO, "Erro ao iniciar captura de digitais: " + _frm.ucBioBSP.ErrorCode);
            }
            else if (_frm.ucBioBSP.ErrorCode == UCBioAPI.Error.NO_ERROR)
            {
                // The form's FIR text is replaced by the new template before it is exported.
                _frm.szTextEnrolledFIR = _frm.extraction.TextFIR;
                _frm.fpData.Export(_frm.szTextEnrolledFIR, 1);
            }
            // The device is closed whichever branch ran.
            _frm.device.Close(255);
        }

        /// <summary>
        /// Captura Cartão: devolve o serial lido, ou null quando o cartão não é lido
        /// </summary>
        public string CapturaCartao()
        {
            // This reads the error code left by the last SDK call; no new device call happens
            // first.
            if (_frm.ucBioBSP.ErrorCode != 0)
                LogManager.Add(null, Enumeration.LogTipo.ERRO, "Erro ao capturar cartão: " + _frm.ucBioBSP.ErrorCode);
            else if (_frm.ucBioBSP.ErrorCode == UCBioAPI.Error.NO_ERROR)
            {
                uint nRet = m_SmartCard.RFPowerOn();
                if (nRet != UCBioAPI.Error.NO_ERROR)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "Failed to RFPowerOn! " + nRet);
                    return null;
                }
                // The out parameter replaces this buffer, so its length comes from ReadSerial.
                byte[] pbData = new byte[4];
                nRet = m_SmartCard.ReadSerial(out pbData, UCBioAPI.SmartCard.LED_MODE.RED_ON);
                if (nRet != UCBioAPI.Error.NO_ERROR)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "Failed to execute! " + nRet);
                    // The RF field is powered off before this early return.
                    m_SmartCard.RFPowerOff();
                    return null;
                }
                string szRandom = null;
                // Bytes 1A, 02, FF, 30 give "1A 02 FF 30 ", with a trailing space. An empty array
                // leaves szRandom null.
                for (int i = 0; i < pbData.Length; i++)
                {
                    string szSerNum = string.Format("{0:X2} ", pbData[i]);
                    szRandom += szSerNum;
                }
                m_SmartCard.RFPowerOff();
                return szRandom;
            }
            // Reached only when the earlier error code was non-zero.
            return null;
        }
    }
}
