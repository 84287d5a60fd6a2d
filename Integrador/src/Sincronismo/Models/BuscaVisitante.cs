/*
 * Bundles a Visitante with a Dispositivo, a list of DispositivoModulo, a MoradorModulo and an
 * Ocorrencia; the list stays null until it is assigned.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class BuscaVisitante
    {
        public Visitante visitante { get; set; }
        public Dispositivo dispositivo { get; set; }
        public List<DispositivoModulo> ListDispositivoModulo { get; set; }
        public MoradorModulo moradorModulo { get; set; }
        public Ocorrencia ocorrencia { get; set; }

    }
}
