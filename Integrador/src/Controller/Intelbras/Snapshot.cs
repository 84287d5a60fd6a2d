/*
 * Receives a reply whose data object carries a single snapshot string beside the usual retcode,
 * action and message fields.
 */
using Newtonsoft.Json;

namespace Integrador.Controller.Intelbras
{
    public class SnapshotData
    {
        public string snapshot { get; set; }
     }
    
    public class SnapshotRoot
    {  
        public int retcode { get; set; }
        public string action { get; set; }
        public string message { get; set; }
        public SnapshotData data { get; set; }
    }
    
    
}
