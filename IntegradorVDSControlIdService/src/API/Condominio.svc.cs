/*
 * Declares a WCF data contract with Id, Nome, NomeCurto, Foto and Cor. Every property carries
 * DataMember, so all five are serialized.
 */
using MiveMex.DB;
using MiveMex.Support;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web.UI;
using IntegradorVDSControlIdService.Support;
using static MiveMex.GlobalVariables;
using Integrador.Controller;

namespace IntegradorVDSControlIdService.API
{
    [DataContract]
    public class Condominio
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Nome { get; set; }
        [DataMember]
        public string NomeCurto { get; set; }
        [DataMember]
        public string Foto { get; set; }
        [DataMember]
        public string Cor { get; set; }

        /// <summary>
        /// Sets nothing, so Id starts at 0 and every string property stays null until assigned.
        /// </summary>
        public Condominio() { }

    }
}
