using System.Runtime.Serialization;

namespace IntegradorVDSControlIdService.API
{
    /// <summary>
    /// A visit registered at the kiosk: who comes and where to.
    /// </summary>
    [DataContract]
    public class Visita
    {
        [DataMember]
        public Visitante Visitante { get; set; }

        [DataMember]
        public Destino Destino { get; set; }
    }
}
