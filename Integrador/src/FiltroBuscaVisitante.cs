/*
 * Holds two nullable boolean flags that start false, not null.
 */
namespace Integrador
{
    public class FiltroBuscaVisitante
    {
        public bool? iniciaComVisitantasAtivas { get; set; } = false;
        public bool? iniciaComVisitantasExpiradas { get; set; } = false;
    }
}
