namespace MiveMex.Model.ControlId
{
    /// <summary>
    /// A user of the access controller's REST API (users object). begin_time and end_time are
    /// Unix times that bound the user's validity; null leaves them unbounded.
    /// </summary>
    public class User
    {
        public long? id { get; set; }
        public string registration { get; set; }
        public string name { get; set; }
        public string password { get; set; }
        public string salt { get; set; }
        public long? begin_time { get; set; }
        public long? end_time { get; set; }

        public User() { }
    }
}
