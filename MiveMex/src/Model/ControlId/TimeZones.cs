/*
 * Time zone record holding a 64-bit id and a name.
 */
namespace MiveMex.Model.ControlId
{
    public class TimeZones
    {
        public long id { get; set; }
        public string name { get; set; }

        public TimeZones() { }
    }
}
