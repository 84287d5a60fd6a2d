/*
 * Receives a reply whose retcode, action and message wrap a data object of version, MAC and model
 * strings; without attributes, JSON keys bind by property name.
 */
using Newtonsoft.Json;

namespace Integrador.Controller.Intelbras
{
    public class FirmwareData
    {
        public string FirmwareVersion{ get; set; }
        public string HardwareVersion{ get; set; }
        public string MAC{ get; set; }
        public string Model{ get; set; }
    }
    
    public class FirmwareRoot
    {  
        public int retcode { get; set; }
        public string action { get; set; }
        public string message { get; set; }
        public FirmwareData data { get; set; }
    }
    
    
}
