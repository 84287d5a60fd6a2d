/*
 * Holds an array of AccessRules records, null until it is assigned.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseAccessRules
    {
        public AccessRules[] access_rules { get; set; }

        public ResponseAccessRules() { }
    }
}
