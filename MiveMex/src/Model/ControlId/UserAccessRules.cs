/*
 * Links a user id to an access rule id, both stored as 32-bit ints.
 */
namespace MiveMex.Model.ControlId
{
    public class UserAccessRules
    {
        public int user_id { get; set; }
        public int access_rule_id { get; set; }

        public UserAccessRules() { }
    }
}
