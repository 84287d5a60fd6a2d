using MiveMex.DB.Model;

namespace Integrador
{
    /// <summary>
    /// A camera offered by the photo windows (NovaFoto, RtspComponente): a USB device, an IP camera or a module's RTSP
    /// stream. IP cameras and modules keep their zoom and crop in the camera settings file.
    /// </summary>
    public class CameraItem
    {
        public string nome { get; set; }
        public CameraTipo tipo { get; set; }
        public string MonikerString { get; set; }
        public Camera cameraIp { get; set; }
        public Modulo modulo { get; set; }
        public double? scale { get; set; }
        public CropConfig crop { get; set; }

        public enum CameraTipo
        {
            NENHUM,
            USB,
            IP,
            MODULO
        }
    }

    /// <summary>
    /// The crop of a camera picture, as fractions of the video area.
    /// </summary>
    public class CropConfig
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
