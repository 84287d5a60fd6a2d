using System.Runtime.Serialization;

namespace IntegradorVDSControlIdService.API
{
    /// <summary>
    /// One row of the visit queue shown by the kiosk; times travel as "HH:mm".
    /// </summary>
    [DataContract]
    public class VisitaFila
    {
        [DataMember]
        public int VisitanteDestinoId { get; set; }

        [DataMember]
        public int VisitanteId { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public string Foto { get; set; }

        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public string StatusNome { get; set; }

        [DataMember]
        public string Destino { get; set; }

        [DataMember]
        public string DtHora { get; set; }

        [DataMember]
        public string LiberacaoData { get; set; }
    }
}
