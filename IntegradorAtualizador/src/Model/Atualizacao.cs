/*
 * Data class carrying one nullable flag, with no behaviour of its own.
 */
namespace IntegradorAtualizador.Model
{
    public class Atualizacao
    {
        /// <summary>
        /// Three states: true, false, or null when never assigned.
        /// </summary>
        public bool? AtualizacaoEmAndamento { get; set; }
    }
}
