/*
 * Builds a request carrying one setting; JsonProperty maps its dotted JSON key, which is not a
 * legal C# identifier, onto a plain property.
 */
using Newtonsoft.Json;

namespace Integrador.Controller.Intelbras
{
    public class EventosData
    {
        [JsonProperty("Config.Features.ACTIONURL.DoorLog")]
        public string ConfigFeaturesACTIONURLDoorLog { get; set; }
    }
    
    public class RequestEventos
    {
        public string target { get; set; }
        public string action { get; set; }
        [JsonProperty("data")]  public EventosData data { get; set; }
    }
}
