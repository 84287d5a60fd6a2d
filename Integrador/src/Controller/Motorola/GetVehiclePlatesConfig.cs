using System.Xml;
using System.Xml.Serialization;

namespace Integrador.Controller.Motorola
{
    /// <summary>
    /// The type declarations of the camera's plate list answer; kept as they come.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.ipc.com/ver10")]
    public class configTypes
    {
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    /// <summary>
    /// The camera's list of fields it masks as sensitive; kept as they come.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.ipc.com/ver10")]
    public class configDataSensitive
    {
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    /// <summary>
    /// The plates of the answer, one item each.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.ipc.com/ver10")]
    public class configVehiclePlates
    {
        [XmlElement("item")]
        public ItemPlaca[] item { get; set; }

        [XmlAttribute]
        public string type { get; set; }

        [XmlAttribute]
        public int count { get; set; }
    }
}
