/*
 * Wraps an array of access log entries. Each AccessLogs entry holds ids, a time, an event,
 * credential values and scores as flat settable fields.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseAccessLogs
    {
        public AccessLogs[] access_logs { get; set; }

        public ResponseAccessLogs() { }
    }

    public class AccessLogs
    {
        public long id { get; set; }
        public int time { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword event serve as the property name event.
        /// </summary>
        public int @event { get; set; }
        public long device_id { get; set; }
        public int identifier_id { get; set; }
        public int user_id { get; set; }
        public int portal_id { get; set; }
        public int identification_rule_id { get; set; }
        public string qrcode_value { get; set; }
        public string pin_value { get; set; }
        public long card_value { get; set; }
        public long confidence { get; set; }
        public long mask { get; set; }
        public long log_type_id { get; set; }

        public AccessLogs() { }

    }
}
