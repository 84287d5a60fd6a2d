namespace MiveMex.Model.ControlId
{
    /// <summary>
    /// A server the controller reports to (devices object): ip holds the server's URL.
    /// </summary>
    public class Device
    {
        public long id { get; set; }
        public string name { get; set; }
        public string ip { get; set; }
        public string public_key { get; set; }

        public Device() { }
    }
}
