namespace MiveMex.Model.Modulo
{
    /// <summary>
    /// A device module connected to the integrator: its type, address, connection status and
    /// the local endpoint of the server it reports to.
    /// </summary>
    public interface IModulo
    {
        Enumeration.ModuloTipo Tipo { get; }
        string Ip { get; set; }
        string Porta { get; set; }
        Enumeration.ModuloStatus Status { get; set; }
        bool ValidacaoOnline { get; set; }
        int ModuloId { get; set; }
        string ServidorIp { get; set; }
        int? ServidorPorta { get; set; }
    }
}
