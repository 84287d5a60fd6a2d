/*
 * Flat record for one visitante: identity, documents and contacts, details of the latest visit,
 * and address fields, all settable and mostly nullable so absent values stay distinct from
 * defaults.
 */
using System;

namespace Integrador.Sincronismo.Models
{
    public class Visitante
    {
        // Propriedades principais
        public int visitante { get; set; }
        /// <summary>
        /// Nullable, unlike the integer visitante key above, so a record can exist with no cond
        /// assigned.
        /// </summary>
        public Nullable<int> cond { get; set; }
        public string nome { get; set; }
        public string foto { get; set; }
        public string documento { get; set; }
        public string documento_tipo { get; set; }
        public string documento_uf { get; set; }
        public string documento_pais { get; set; }
        public string telefone1 { get; set; }
        public string telefone2 { get; set; }
        public Nullable<int> tipo { get; set; }
        public string email { get; set; }
        public string obs_morador { get; set; }
        public string obs_portaria { get; set; }
        /// <summary>
        /// These Nullable&lt;bool&gt; flags start as null, not false, so false and unset must be
        /// checked as separate cases.
        /// </summary>
        public Nullable<bool> ativo { get; set; }
        public Nullable<bool> autorizaVeiculo { get; set; }
        public Nullable<bool> dentroCondominio { get; set; }
        public string empresa { get; set; }

        // Última visita
        public Nullable<int> ultima_unidade_visitada { get; set; }
        /// <summary>
        /// Kept apart from cond, so it can hold a different value than the visitor's own cond.
        /// </summary>
        public Nullable<int> ult_visita_cond { get; set; }
        public string ultimo_veiculo_marcamodelo { get; set; }
        public string ultimo_veiculo_cor { get; set; }
        public string ultimo_veiculo_placa { get; set; }
        /// <summary>
        /// These three timestamps are independent fields; nothing here ties ult_visita_dt_ini to
        /// ult_visita_dt_fim or enforces their order.
        /// </summary>
        public Nullable<System.DateTime> dthora_ultima_visita { get; set; }
        public Nullable<System.DateTime> ult_visita_dt_ini { get; set; }
        public Nullable<System.DateTime> ult_visita_dt_fim { get; set; }
        public Nullable<bool> ult_visita_finalizada { get; set; }
        public Nullable<bool> interfonar { get; set; }

        // Dados pessoais
        public Nullable<System.DateTime> dt_nascimento { get; set; }
        public string endereco { get; set; }
        public string end_numero { get; set; }
        public string end_bairro { get; set; }
        public string end_cep { get; set; }
        public string end_estado { get; set; }
        public string end_cidade { get; set; }
        public string end_obs1 { get; set; }
        public string end_obs2 { get; set; }
        public string  end_complemento { get; set; }
        /// <summary>
        /// Starts as null here, while Request.usuario starts at 2.
        /// </summary>
        public Nullable<int> usuario { get; set; }
    }
}
