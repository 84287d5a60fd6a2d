using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using System;

namespace MiveMex.Support
{
    public static partial class LogManager
    {
        /// <summary>
        /// A module's connection status changed: the integrator's module controller keeps the
        /// status, its message and history.
        /// </summary>
        public static void AddLogModuloStatus(IModulo modulo, ModuloStatus status, Exception ex = null, string erroDescricaoInicial = null)
        {
            Integrador.Controller.ModuloController.AddLogModuloStatus(modulo, status, ex, erroDescricaoInicial);
        }
    }
}
