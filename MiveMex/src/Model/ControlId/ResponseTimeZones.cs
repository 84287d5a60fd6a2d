/*
 * Holds an array of TimeZones records, null until it is assigned.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseTimeZones
    {
        public TimeZones[] time_zones { get; set; }

        public ResponseTimeZones() { }
    }
}
