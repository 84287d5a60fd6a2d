/*
 * Shapes a JSON request whose data holds a list of items, each carrying an ID and a UserID;
 * Newtonsoft.Json writes the lowercase property names as declared.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Integrador.Controller.Intelbras
{
    public class DeleteUserData
    {
        public List<DeleteUserItem> item { get; set; }
    }

    public class DeleteUserItem
    {
        public string ID { get; set; }
        public string UserID { get; set; }
    }
    
    public class DeleteUserRequest
    {
        public string target { get; set; }
        public string action { get; set; }
        [JsonProperty("data")]  public DeleteUserData data { get; set; }
    }
}
