/*
 * Defines a WCF data-contract type with an integer Id and a string Nome, both serialized because
 * the class and each property carry the data-contract attributes.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Support;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web.UI;
using IntegradorVDSControlIdService.Support;
using static MiveMex.GlobalVariables;
using Wcf = System.ServiceModel.Web;

using Integrador.Controller;

namespace IntegradorVDSControlIdService.API
{
    [DataContract]
    public class Bloco
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Nome { get; set; }
    }
}
