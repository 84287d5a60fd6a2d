/*
 * Bundles a Request with a list of (id_web, aceito) pairs.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class DispositivoPreCadastroPost
    {
        public Request request { get; set; }
        /// <summary>
        /// The element names are compile-time labels only; at runtime each element is a
        /// ValueTuple&lt;int, bool&gt; with fields Item1 and Item2.
        /// </summary>
        public List< (int id_web, bool aceito) > dispositivos_pre_cadastrados { get; set; }
    }
}
