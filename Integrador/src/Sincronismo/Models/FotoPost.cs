namespace Integrador.Sincronismo.Models
{
    /// <summary>
    /// Photo for a resident, sent as a Base64 string.
    /// </summary>
    public class Foto
    {
        public int morador { get; set; }
        public string fotoBase64 { get; set; }
    }

    public class FotoPost
    {
        public Request request { get; set; }
        public Foto foto { get; set; }
        public IcaModulo modulo { get; set; }

    }
}
