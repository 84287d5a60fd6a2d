/*
 * Models an XML root element for XmlSerializer, with types, sensitive-data and vehicle-plate
 * sections as child elements and a decimal version attribute. Each property only stores and
 * returns its backing field, with no validation or defaults.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Integrador.Controller.Motorola
{
    /// <summary>
    /// The type and root share one namespace, so the serializer matches a GetVehiclePlates root
    /// element only in that namespace and rejects a document whose root is in another.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.ipc.com/ver10")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.ipc.com/ver10", IsNullable = false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    public class GetVehiclePlates
    {

        private configTypes typesField;

        private configDataSensitive dataSensitiveField;

        private configVehiclePlates vehiclePlatesField;

        private decimal versionField;

        /// <summary>
        /// With no element attribute, each section serializes as a child element named after its
        /// property, and a null section is left out.
        /// </summary>
        public configTypes types
        {
            get
            {
                return this.typesField;
            }
            set
            {
                this.typesField = value;
            }
        }

        public configDataSensitive dataSensitive
        {
            get
            {
                return this.dataSensitiveField;
            }
            set
            {
                this.dataSensitiveField = value;
            }
        }

        public configVehiclePlates vehiclePlates
        {
            get
            {
                return this.vehiclePlatesField;
            }
            set
            {
                this.vehiclePlatesField = value;
            }
        }

        /// <summary>
        /// Written on the root element as an attribute rather than as a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }
}
