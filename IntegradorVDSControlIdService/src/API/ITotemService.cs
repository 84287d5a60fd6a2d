/*
 * Declares a WCF web contract that answers JSON to a client, with GET reads for the condominium,
 * its blocks, the units of one block and the visit queue, and POST calls for visitor lookup,
 * destination search and visit registration.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;

namespace IntegradorVDSControlIdService.API
{
    [ServiceContract]
    public interface ITotemService
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "/Condominio",
        Method = "GET",
        ResponseFormat = WebMessageFormat.Json)]
        Condominio GetCondominio();


        [OperationContract]
        [WebInvoke(UriTemplate = "/Bloco",
        Method = "GET",
        ResponseFormat = WebMessageFormat.Json)]
        List<Bloco> GetBloco();

        /// <summary>
        /// The block id comes from the last path segment as a string, so any conversion to a number
        /// happens in the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Unidade/{blocoId}",
        Method = "GET",
        ResponseFormat = WebMessageFormat.Json)]
        List<Unidade> GetUnidade(String blocoId);

        /// <summary>
        /// This is a POST despite its Get name, because the search criteria arrive as a
        /// VisitanteBusca body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Visitante",
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        Visitante GetVisitante(VisitanteBusca busca);

        [OperationContract]
        [WebInvoke(UriTemplate = "/Destino",
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        List<Destino> GetDestino(String busca);


        [OperationContract]
        [WebInvoke(UriTemplate = "/Visita",
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        Boolean PostVisita(Visita visita);


        /// <summary>
        /// All three query values bind as strings, leaving parsing of counts and ids to the
        /// implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/VisitaFila?status={status}&num_registros={numRegistros}&visitante_id={visitanteIdLocal}",
        Method = "GET",
        ResponseFormat = WebMessageFormat.Json)]
        List<VisitaFila> GetVisitaFila(string status, string numRegistros, string visitanteIdLocal);


        /// <summary>
        /// Method OPTIONS with UriTemplate "*" matches any path, so one handler answers browser
        /// CORS preflight requests for every endpoint.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "OPTIONS", UriTemplate = "*")]
        void HandlePreflight();
    }
}
