/*
 * Carries one access-control event as a data contract with public fields. Only members marked
 * DataMember are serialized, and each is keyed by its field name as written, so renaming a field
 * changes the serialized shape.
 */
using System.Runtime.Serialization;

namespace IntegradorVDSControlIdService
{
    [DataContract]
    public class DataAccessControl
    {
        [DataMember]
        public string CardNo;
        [DataMember]
        public int CardStatus;
        [DataMember]
        public int CardType;
        [DataMember]
        public int Door;
        [DataMember]
        public int DoorIndex;
        [DataMember]
        public int ErrorCode;
        [DataMember]
        public int EventGroupID;
        [DataMember]
        public int Method;
        [DataMember]
        public string ReadID;
        [DataMember]
        public int Status;
        [DataMember]
        public string Type;
        [DataMember]
        public long UTC;
        [DataMember]
        public string UserID;
        [DataMember]
        public int UserType;

    }
}
