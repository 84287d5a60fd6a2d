/*
 * Pairs an int user id with an int role value.
 */
namespace MiveMex.Model.ControlId
{
    public class UserRole
    {
        public int user_id { get; set; }
        public int role { get; set; }

        public UserRole() { }
    }
}
