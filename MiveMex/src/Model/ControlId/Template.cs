/*
 * Template record with a nullable id and finger type, a template string and the owning user id.
 */
using System;

namespace MiveMex.Model.ControlId
{
    public class Template
    {
        public Nullable<long> id { get; set; }
        public Nullable<int> finger_type { get; set; }
        public string template { get; set; }
        public long user_id { get; set; }

        public Template() { }
    }
}
