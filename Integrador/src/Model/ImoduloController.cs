using MiveMex.Model.Modulo;

namespace Integrador.Model
{
    /// <summary>
    /// A device controller that receives its events on a host address of this machine. The periodic
    /// check in ModuloController finds the controller of a module by its id, compares the host the
    /// device reports events to with the current local address and registers it again when they differ.
    /// </summary>
    public interface ImoduloController
    {
        IModulo GetIModulo();
        string GetIpHostEvento();
        void SetUpHostEvento();
    }
}
