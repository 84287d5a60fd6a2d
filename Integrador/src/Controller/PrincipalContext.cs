/*
 * Stores the ContextType given to its constructor in a private field, nothing else.
 */
using System.DirectoryServices.AccountManagement;

namespace Integrador.Controller
{
    class PrincipalContext
    {
        private ContextType machine;
        public PrincipalContext(ContextType machine)
        {
            this.machine = machine;
        }
    }
}
