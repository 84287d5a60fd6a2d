/*
 * Declares a void callback that carries a single serial string.
 */
namespace Integrador.Controller.Intelbras
{
    public delegate void EventoDispositivoNaoCadastradoMip(string serial);
}
