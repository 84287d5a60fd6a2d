/*
 * Links one access rule id to one time zone id, both stored as 64-bit longs.
 */
namespace MiveMex.Model.ControlId
{
    public class AccessRuleTimeZones
    {
        public long access_rule_id { get; set; }
        public long time_zone_id { get; set; }

        public AccessRuleTimeZones()
        {

        }
    }
}
