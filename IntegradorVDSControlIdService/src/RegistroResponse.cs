/*
 * A one-field data contract; RegistryCode gets a fixed code only when created with new, because
 * DataContractSerializer skips constructors.
 */
using System.Runtime.Serialization;

namespace IntegradorVDSControlIdService
{
    [DataContract]
    public class RegistroResponse
    {
        [DataMember]
        public string RegistryCode { get; set; }
        public RegistroResponse()
        {
            RegistryCode = "CQUG230266666";
        }

    }
}
