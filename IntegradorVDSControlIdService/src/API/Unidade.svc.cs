/*
 * Declares a WCF data contract with four serialized members: an integer Id, a string Nome, an
 * integer BlocoId and an integer ModoLiberacao.
 */
using Integrador.Controller;
using IntegradorVDSControlIdService.Support;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Support;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web.UI;
using static MiveMex.GlobalVariables;

namespace IntegradorVDSControlIdService.API
{
    [DataContract]
    public class Unidade
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public int BlocoId { get; set; }

        [DataMember]
        public int ModoLiberacao { get; set; }
    }
}
