/*
 * Wraps the UCBioBSP fingerprint SDK through both its COM objects and its .NET API to capture
 * fingerprints and read RF card serials. The constructor creates the COM object and exposes its
 * sub-interfaces. ConnectDevice then builds the .NET API with its smart-card and export helpers
 * and opens the device. It must run before CapturaCartao, which uses the smart-card helper it
 * creates, and before FingerPrintCapture, which closes the device when done. Errors are read from
 * ucBioBSP.ErrorCode after SDK calls and logged with no module attached.
 */
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.IO.Ports;
using UCBioBSPCOMLib;
using UNIONCOMM.SDK.UCBioBSP;

namespace Integrador.Controller.Virdi
{
    public class VirdiFOH02SCController
    {
        private UCBioAPI m_UCBioAPI;
        private UCBioAPI.SmartCard m_SmartCard;
        private UCBioAPI.Export export;

        public UCBioBSP ucBioBSP;
        public IFPData fpData;
        public IDevice device;
        public IExtraction extraction;
        public IFastSearch fastSearch;
        public IMatching matching;

        // Captura
        public string szTextEnrolledFIR;
        public byte[] binaryEnrolledFIR;

        public VirdiFOH02SCController()
        {
            // Coloca as variaveis a disposicao
            ucBioBSP = new UCBioBSP();
            fpData = ucBioBSP.FPData as IFPData;
            device = ucBioBSP.Device as IDevice;
            extraction = ucBioBSP.Extraction as IExtraction;
            fastSearch = ucBioBSP.FastSearch as IFastSearch;
            matching = ucBioBSP.Matching as IMatching;
        }

        /// <summary>
        /// Returns normally even when opening fails; the error is only logged, and the nonzero
        /// ErrorCode it leaves makes a later CapturaCartao return null.
        /// </summary>
        public void ConnectDevice()
        {
            m_UCBioAPI = new UCBioAPI();
            m_SmartCard = new UCBioAPI.SmartCard(m_UCBioAPI);
            export = new UCBioAPI.Export(m_UCBioAPI);

            // A relative path, resolved against the process's current working directory.
            ucBioBSP.SetSkinResource(@"..\Lib\UCBioBSPSkin_Portuguese.dll");
            // Abre o dispositivo para captura
            device.Open(255);

            if (ucBioBSP.ErrorCode != 0)
            {
                LogManager.Add(null, LogTipo.Erro, "Erro ao iniciar leitor biométrico: " + ucBioBSP.ErrorCode.ToString() + " - " + ucBioBSP.ErrorDescription);
                return;
            }
        }

        public void Disconnect()
        {
            device.Close(255);

        }

        /// <summary>
        /// Enrolls fingerprints and closes the device whether or not the enrollment succeeded, so
        /// the device has to be opened again before another capture. On success, the enrolled text
        /// FIR is stored in szTextEnrolledFIR.
        /// </summary>
        public void FingerPrintCapture()
        {
            ucBioBSP.MaxFingersForEnroll = 10;

            // Captura
            extraction.Enroll("1004", szTextEnrolledFIR);

            if (ucBioBSP.ErrorCode != 0)
            {
                LogManager.Add(null, LogTipo.Erro, "Erro ao iniciar captura de digitais: " + ucBioBSP.ErrorCode.ToString() + " - " + ucBioBSP.ErrorDescription);
            }

            if (ucBioBSP.ErrorCode == 0)
            {
                szTextEnrolledFIR = extraction.TextFIR;

                fpData.Export(szTextEnrolledFIR, 1);
            }

            device.Close(255);
        }

        /// <summary>
        /// Returns the card serial read, or null when the card could not be read. ErrorCode still
        /// holds the result of the last SDK call, so an earlier failure blocks card reading.
        /// </summary>
        public string CapturaCartao()
        {
            if (ucBioBSP.ErrorCode != 0)
            {
                LogManager.Add(null, LogTipo.Erro, "Erro ao capturar cartão: " + ucBioBSP.ErrorCode.ToString());
                return null;
            }

            if (ucBioBSP.ErrorCode == 0)
            {
                uint nRet = m_SmartCard.RFPowerOn();

                if (nRet != 0)
                {
                    LogManager.Add(null, LogTipo.Erro, "Failed to RFPowerOn! " + nRet.ToString());
                    return null;

                }

                // ReadSerial replaces this array through its out parameter, so the loop below uses
                // the length the SDK returns, not 4.
                Byte[] aSerial = new Byte[4];
                nRet = m_SmartCard.ReadSerial(out aSerial, UCBioAPI.SmartCard.LED_MODE.RED_ON);

                if (nRet != 0)
                {
                    LogManager.Add(null, LogTipo.Erro, "Failed to execute! " + nRet.ToString());
                    m_SmartCard.RFPowerOff();
                    return null;
                }

                // Monta o serial:
                string strSerial = null;
                // Each byte becomes two uppercase hex digits and a space, e.g. 0A FF 01 2B gives
                // "0A FF 01 2B " with a trailing space. Starting from null works because
                // concatenating null with a string yields the string. An empty array leaves it
                // null.
                for (int i = 0; i < aSerial.Length; i++)
                {
                    string strHex = String.Format("{0:X2} ", aSerial[i]);
                    strSerial += strHex;
                }

                // RF is powered off here after a successful read; a failed read powers it off
                // before returning.
                m_SmartCard.RFPowerOff();
                return strSerial;
            }

            return null;
        }
    }
}
