/*
 * Holds one log entry keyed by ica_log_controle_vaga. It records a unit, a receptor output, an
 * integer acao, a boolean acesso_autorizado and optional occupant and device ids.
 */
using System;

namespace Integrador.Sincronismo.Models
{
    public class LogControleVaga
    {
        public int ica_log_controle_vaga { get; set; }
        public int unidade { get; set; }
        public int? vaga_utilizada { get; set; }
        public int? ocupante { get; set; }
        public int? ica_dispositivo { get; set; }
        public int ica_receptor_saida { get; set; }
        public int acao { get; set; }
        public bool acesso_autorizado { get; set; }
        public string descricao { get; set; }
        public int? ocupante_uso { get; set; }
        /// <summary>
        /// Both stamps are non-nullable DateTime, so each is DateTime.MinValue when unset. Nothing
        /// links one value to the other.
        /// </summary>
        public DateTime dt_registro { get; set; }
        public DateTime dthora { get; set; }
        public int? ocupante_visitante { get; set; }
        public int? ocupante_uso_visitante { get; set; }
    }

}
