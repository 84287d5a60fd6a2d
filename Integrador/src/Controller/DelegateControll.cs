/*
 * Declares a void callback that takes one EventoCatraca argument.
 */
using MiveMexLibrary;
using MiveMex.Enumeration;

namespace Integrador.Controller
{
    public delegate void EventoDispositivoNaoCadastrado(EventoCatraca evento);
}
