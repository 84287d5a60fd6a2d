using System.Runtime.Serialization;

namespace IntegradorVDSControlIdService.API
{
    /// <summary>
    /// Kiosk visitor lookup: the document and its kind ("cpf" when left empty).
    /// </summary>
    [DataContract]
    public class VisitanteBusca
    {
        [DataMember]
        public string Documento { get; set; }

        [DataMember]
        public string DocumentoTipo { get; set; }
    }
}
