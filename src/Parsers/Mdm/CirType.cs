/*
 * Maps the CIR element of the MDM export XML for XmlSerializer: CirBaseType carries the
 * attributes, and CirType, bound to the CIR root name, adds the VARTAB children. Point and
 * direction attributes such as midpoint and punchdirection are read as space-separated lists of
 * doubles. Unlike the other optional scalars here, diameter has no Specified companion, so it is
 * handled as a required attribute.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CirType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    public class CirBaseType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oid {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string function {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] midpoint {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] surfacenormal {
            get;
            set;
        }
        
        /// <summary>
        /// Parsed like midpoint, from one attribute holding several numbers; null when the
        /// attribute is absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] punchdirection {
            get;
            set;
        }
        
        /// <summary>
        /// With no diameterSpecified flag, the serializer writes this attribute on every
        /// CirBaseType it serializes, even when the value is 0. A CIR element without the attribute
        /// deserializes to 0, indistinguishable from an explicit zero.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double diameter {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double thickness {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool thicknessSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double flangeradius {
            get;
            set;
        }
        
        /// <summary>
        /// True when flangeradius was present in the XML; it must be set by hand for flangeradius
        /// to be emitted on write.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool flangeradiusSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double flangeheight {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool flangeheightSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TrueFalseVList invdirection {
            get;
            set;
        }
        
        /// <summary>
        /// The TrueFalseVList value on its own cannot show whether the attribute was absent, so
        /// this flag carries that fact and controls whether invdirection is written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool invdirectionSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double offset {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool offsetSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TrueFalseVList lockdirection {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lockdirectionSpecified {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("CIR", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class CirType: CirBaseType {
        
        /// <summary>
        /// Repeated VARTAB child elements without an enclosing wrapper; their order in the XML is
        /// kept in the array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("VARTAB")]
        public VarTabType[] Items {
            get;
            set;
        }
    }
}
