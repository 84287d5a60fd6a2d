/*
 * VisitantePost bundles a Request, a Visitante and an IcaModulo; VisitanteTipo describes a visitor
 * type with grouping, resource, timestamp and flag fields.
 */
using Integrador.Sincronismo.Models.Integra;
using System;

namespace Integrador.Sincronismo.Models
{
    public class VisitantePost
    {
        public Request request { get; set; }
        public Visitante visitante { get; set; }
        public IcaModulo modulo { get; set; }
    }

    public class VisitanteTipo
    {
        public int visitante_tipo_id { get; set; }
        public int visitante_tipo { get; set; }
        public string nome { get; set; }
        public Nullable<int> ica_grupo { get; set; }
        public string id_integracao { get; set; }
        public Nullable<System.DateTime> dt_update { get; set; }
        /// <summary>
        /// cofre starts false and ativo starts true unless a caller or deserializer overwrites
        /// them; either can still be set to null.
        /// </summary>
        public Nullable<bool> cofre { get; set; } = false;
        public Nullable<bool> ativo { get; set; } = true;
        public string validade_n { get; set; }
        public string perfil { get; set; }
        public Nullable<int> recurso { get; set; }
        public string recursos { get; set; }
        public int oco_tipo_condominio_id { get; set; }
        public int cond { get; set; }
    }
}
