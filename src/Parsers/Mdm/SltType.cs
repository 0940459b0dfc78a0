/*
 * Maps the SLT element of the MDM export XML for XmlSerializer. SltBaseType carries the attributes
 * and SltType, bound to the SLT root, adds VARTAB children. Besides the midpoint, surfacenormal
 * and punchdirection vectors, it adds width, length and slotorientation. Every scalar attribute is
 * optional and paired with a Specified flag. Vectors are null when their attribute is absent.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SltType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    public class SltBaseType {
        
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
        
        /// <summary>
        /// Space-separated doubles in one attribute; the element count is not enforced by this
        /// class.
        /// </summary>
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] punchdirection {
            get;
            set;
        }
        
        /// <summary>
        /// Holds 0 when the attribute is absent, so read widthSpecified before using the value.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double width {
            get;
            set;
        }
        
        /// <summary>
        /// The serializer sets this when width is present on read. On write, width is emitted only
        /// if this is true.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool widthSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Like width, an optional scalar whose presence is reported by lengthSpecified rather than
        /// by its value.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double length {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lengthSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// A separate direction vector in the same list format as punchdirection; null when the
        /// element does not carry it.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] slotorientation {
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
        /// Governs flangeradius on write and reports its presence on read; unset means the XML had
        /// no such attribute.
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
        
        /// <summary>
        /// Without this set to true, lockdirection is skipped on serialization even when it holds a
        /// value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lockdirectionSpecified {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("SLT", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class SltType: SltBaseType {
        
        /// <summary>
        /// Unwrapped VARTAB children of SLT, stored in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("VARTAB")]
        public VarTabType[] Items {
            get;
            set;
        }
    }
}
