/*
 * A three-field data contract reporting a door status string alongside two integer timestamps.
 */
using System.Runtime.Serialization;
namespace IntegradorVDSControlIdService
{
    [DataContract]
    public class DataDoorStatus
    {
        [DataMember]
        public int RealUTC;
        [DataMember]
        public string Status;
        [DataMember]
        public int UTC;
    }
}
