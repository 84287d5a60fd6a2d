/*
 * Declares a void callback that takes a device type, a serial string and a counter string.
 */
using MiveMex.Enumeration;

namespace Integrador.Controller.Nice
{
    public delegate void EventoDispositivoNaoCadastradoGuarita(TipoDispositivo tipoDispositivo, string serial, string contador);
}
