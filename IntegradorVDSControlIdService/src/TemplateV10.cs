/*
 * Plain holder for one template record: size, uid, pin, finger id, a validity flag, and template,
 * reserved and end-tag strings. It has no behavior.
 */
using System;

namespace IntegradorVDSControlIdService
{
    public class TemplateV10
    {

        public int Size { get; set; }
        public int Uid { get; set; }
        public String Pin { get; set; }

        public int FingerId { get; set; }
        public bool Valid { get; set; }
        public String Template { get; set; }
        public String Reserved {get; set; }
        public String EndTag { get; set; }

        public TemplateV10()
        {

        }


    }
}
