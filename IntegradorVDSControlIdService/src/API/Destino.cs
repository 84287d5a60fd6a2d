using System.Runtime.Serialization;
using Integrador.View;

namespace IntegradorVDSControlIdService.API
{
    /// <summary>
    /// A visit destination found by the kiosk search; Tipo travels as the number of BuscaTipo.
    /// </summary>
    [DataContract]
    public class Destino
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public VisitanteHelper.BuscaTipo Tipo { get; set; }

        [DataMember]
        public string AreaNome { get; set; }

        [DataMember]
        public string CondominioNome { get; set; }

        [DataMember]
        public string BlocoNome { get; set; }

        [DataMember]
        public string UnidadeNome { get; set; }

        [DataMember]
        public string PessoaNome { get; set; }

        [DataMember]
        public int ModoLiberacao { get; set; }
    }
}
