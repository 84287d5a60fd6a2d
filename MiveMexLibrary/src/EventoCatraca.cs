namespace MiveMexLibrary
{
    /// <summary>
    /// A credential read by a turnstile controller: its type (TipoDispositivo value), serial and
    /// counter. The registration screens fill their fields with it when the credential is not
    /// registered yet.
    /// </summary>
    public class EventoCatraca
    {
        public byte TipoDispositivo { get; set; }
        public string Serial { get; set; }
        public string Contador { get; set; }
    }
}
