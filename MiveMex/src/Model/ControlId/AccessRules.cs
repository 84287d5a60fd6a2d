namespace MiveMex.Model.ControlId
{
    /// <summary>
    /// An access rule of the controller (access_rules object).
    /// </summary>
    public class AccessRules
    {
        public long id { get; set; }
        public string name { get; set; }
        public int type { get; set; }
        public int priority { get; set; }

        public AccessRules() { }
    }
}
