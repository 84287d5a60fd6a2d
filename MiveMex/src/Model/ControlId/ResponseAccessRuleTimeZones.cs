/*
 * Holds an array of AccessRuleTimeZones records, null until it is assigned.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseAccessRuleTimeZones
    {
        public AccessRuleTimeZones[] access_rule_time_zones { get; set; }

        public ResponseAccessRuleTimeZones() { }
    }
}
