/*
 * Finds the first entry in _controllers whose module's ModuloId equals the requested id, or
 * returns null.
 */
using MiveMex.Model.Modulo;
using System.Linq;
using ImoduloController = Integrador.Model.ImoduloController;

namespace Integrador.Controller
{
    public static partial class ModuloController
    {
        private static ImoduloController GetImoduloController(int moduloId)
        {
            // Any exception during the search is caught, so callers see null both when nothing
            // matches and when the lookup throws.
            try { return _controllers.FirstOrDefault(x => x.GetIModulo().ModuloId == moduloId); }
            catch { return null; }

        }
    }
}
