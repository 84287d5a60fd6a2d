/*
 * Holds one door log entry as a data contract of settable properties. Each property is serialized
 * under its own name, so spellings such as Event_type, MAC_ADDR and UseId are part of the wire
 * format and can't be renamed freely.
 */
using System.Runtime.Serialization;

namespace IntegradorVDSControlIdService
{
    [DataContract]
    public class DoorLog
    {
        [DataMember]
        public string Event_type { get; set; }
        [DataMember]
        public int EventID { get; set; }
        [DataMember]
        public string MAC_ADDR { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public int Status { get; set; }
        [DataMember]
        public string Code { get; set; }
        /// <summary>
        /// Date and Time are kept as separate strings and nothing here parses or checks them, so
        /// any format passes through unchanged.
        /// </summary>
        [DataMember]
        public string Date { get; set; }
        [DataMember]
        public string Time { get; set; }
        [DataMember]
        public string Picture { get; set; }
        [DataMember]
        public string UseId { get; set; }
        [DataMember]
        public string Relay { get; set; }


    }
}
