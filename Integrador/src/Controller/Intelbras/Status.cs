/*
 * SystemStatus is a bare target-and-action request with no data; StatusResponse receives the
 * reply, whose data holds SystemTime and UpTime as int values.
 */
using Newtonsoft.Json;

namespace Integrador.Controller.Intelbras
{
    public class StatusData
    {
        public int SystemTime { get; set; }
        public int UpTime { get; set; }
    }

    public class StatusResponse
    {
        public int retcode { get; set; }
        public string action { get; set; }
        public string message { get; set; }
        [JsonProperty("data")] public StatusData data { get; set; }
    }
    
    public class SystemStatus
    {
        public string target { get; set; }
        public string action { get; set; }
    }
}
