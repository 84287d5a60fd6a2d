using System;
using Integrador.Sincronismo.Models;

namespace Integrador.Model
{
    /// <summary>
    /// Outcome of a module command run on a device: the command, its result text and an optional object
    /// that is appended to the result as JSON.
    /// </summary>
    public class ExecuteCommandEventArgs : EventArgs
    {
        public ComandoModulo comando { get; set; }
        public string result { get; set; }
        public object obj { get; set; }
    }
}
