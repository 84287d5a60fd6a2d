/*
 * Links a pin to an authorize-timezone id and an authorize-door id, set through either
 * constructor. ToString writes the three as tab-separated Name=value pairs. Inside this namespace
 * the name TimeZone resolves to this class rather than System.TimeZone.
 */
using System;

namespace IntegradorVDSControlIdService
{
    public class TimeZone
    {
        public string Pin { get; set; }

        public int AuthorizeTimezoneId { get; set; }

        public int AuthorizeDoorId { get; set; }

        public TimeZone() { }

        public TimeZone(string pin, int authorizeTimezoneId, int authorizeDoorId)
        {
            this.Pin = pin;
            this.AuthorizeTimezoneId = authorizeTimezoneId;
            this.AuthorizeDoorId = authorizeDoorId;
        }

        public override string ToString()
        {
            return "Pin=" + Pin + "\t" + "AuthorizeTimezoneId=" + AuthorizeTimezoneId + "\t" + "AuthorizeDoorId=" + AuthorizeDoorId;
        }
    }
}
