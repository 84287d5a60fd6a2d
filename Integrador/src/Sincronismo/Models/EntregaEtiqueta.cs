/*
 * EntregaEtiqueta holds bloco, unidade and pessoa names, a dthora, an optional dthora_impressao
 * and an ica_modulo id. EntregaEtiquetaPost sends one entry with a Request, and
 * ResponseEntregaEtiqueta returns sucesso, a numeroRegistro and a list of entries.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class EntregaEtiqueta
    {
        public int entregas_etiqueta { get; set; }
        public string bloco_nome { get; set; }
        public string unidade_nome { get; set; }
        public string pessoa_nome { get; set; }
        public DateTime dthora { get; set; }
        /// <summary>
        /// dthora_impressao stays null until a value is assigned, unlike the non-nullable dthora.
        /// </summary>
        public DateTime? dthora_impressao { get; set; }        
        public int ica_modulo { get; set; }
    }


    public class EntregaEtiquetaPost
    {
        public Request request { get; set; }
        public EntregaEtiqueta entregaEtiqueta { get; set; }        
    }

    public class ResponseEntregaEtiqueta
    {
        public bool sucesso { get; set; }
        public int numeroRegistro { get; set; }
        public List<EntregaEtiqueta> listaEntregaEtiqueta { get; set; }  
    }
}
