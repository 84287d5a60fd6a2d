using System.IO.Ports;

namespace MiveMex.Support.Config
{
    /// <summary>
    /// A serial-port device (GPS, QR code or RFID reader) as stored in server_com_devices.json.
    /// </summary>
    public class COMDevice
    {
        public enum COMType
        {
            GPS,
            QR_CODE,
            QRD_CPV,
            RFID,
        }

        public COMType Type { get; set; }
        public string Port { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public int Databits { get; set; }
        public StopBits Stopbits { get; set; }
    }
}
