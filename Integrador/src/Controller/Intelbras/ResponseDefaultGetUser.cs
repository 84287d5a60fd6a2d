/*
 * Models user records sent and received: AddUser wraps a UserData item list for sending, while
 * ResponseDefault and ResponseDefaultGetUser share an identical shape whose data type adds a num
 * count beside the items. Item is the user record on both sides.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Integrador.Controller.Intelbras
{
    public class ResponseDefaultGetUser
    {
        public int retcode { get; set; }
        public string action { get; set; }
        public string message { get; set; }
        [JsonProperty("data")]  public data data { get; set; }
    }
    
    public class UserData
    {
        public List<Item> item { get; set; }
    }

    public class Item
    {
        public string CardCode { get; set; }
        public string FaceUrl { get; set; }
        public string LiftFloorNum { get; set; }
        public string Name { get; set; }
        public string PrivatePIN { get; set; }
        public string ScheduleRelay { get; set; }
        public string UserID { get; set; }
        public string WebRelay { get; set; }
        public string Frequency { get; set; }
        public string Validity { get; set; }
        public string Relay { get; set; }
        public string FaceImage { get; set; }
        public int FaceStatus { get; set; }
        public string ID { get; set; }
        
        /// <summary>
        /// FaceID alone starts as an empty string rather than null, so it serializes as "" when
        /// never set.
        /// </summary>
        public string FaceID { get; set; } = "";
    }
    
    public class AddUser
    {
        public string target { get; set; }
        public string action { get; set; }
        [JsonProperty("data")]  public UserData data { get; set; }
    }
    
    /// <summary>
    /// The lowercase class name data matches the JSON key, and both response types deserialize into
    /// it.
    /// </summary>
    public class data
    {
        public int num { get; set; }
        [JsonProperty("item")] public List<Item> item { get; set; }
    }
    
    public class ResponseDefault
    {
        public int retcode { get; set; }
        public string action { get; set; }
        public string message { get; set; }
        [JsonProperty("data")]  public data data { get; set; }
    }
}
