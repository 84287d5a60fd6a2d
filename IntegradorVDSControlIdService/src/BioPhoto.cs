/*
 * Holds a photo keyed by Pin, with a Type that defaults to 9 and a Size. ToString writes only Pin
 * and Content as one tab-separated line.
 */
using System;

namespace IntegradorVDSControlIdService
{
    public class BioPhoto
    {
        public string Pin { get; set; }

        public int Type { get; set; } = 9;

        public string Content { get; set; }

        public int Size { get; set; }

        public BioPhoto() { }

        public override string ToString()
        {
            return "PIN=" + Pin + "\t" +
                "Content=" + Content + "";
        }
    }
}
