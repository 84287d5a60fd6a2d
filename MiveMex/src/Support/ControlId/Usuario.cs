using System.Collections.Generic;

namespace MiveMex.Support.ControlId
{
    /// <summary>
    /// A user read back from a Control iD controller with its credentials, for the audit
    /// against the local registrations.
    /// </summary>
    public class Usuario
    {
        public long? IDUsuario { get; set; }
        public string Identificador { get; set; }
        public List<Credencial> Credencial { get; set; } = new List<Credencial>();
    }

    /// <summary>
    /// One credential of a user: its type (TipoDispositivo value) and value (password, card
    /// number or template id).
    /// </summary>
    public class Credencial
    {
        public int Tipo { get; set; }
        public string Valor { get; set; }
    }
}
