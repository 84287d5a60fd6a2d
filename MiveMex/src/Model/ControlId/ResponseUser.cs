/*
 * Holds an array of User records, null until it is assigned.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseUser
    {
        public User[] users { get; set; }

        public ResponseUser() { }
    }
}
