/*
 * Holds an array of UserAccessRules records, null until it is assigned.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseUserAccessRules
    {
        public UserAccessRules[] user_access_rules { get; set; }

        public ResponseUserAccessRules() { }
    }
}
