/*
 * Maps the PHE element of the MDM export XML to XmlSerializer classes. PheBaseType declares the
 * attributes and PheType, registered as the PHE root, adds VARTAB children. Numeric vectors are
 * parsed into double arrays. Optional scalar attributes come with Specified flags so that a
 * missing value can be told apart from zero.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PheType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    public class PheBaseType {
        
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
        public double[] position {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] surfacenormal {
            get;
            set;
        }
        
        /// <summary>
        /// Same list format as position and surfacenormal, several doubles in a single attribute;
        /// null if the element lacks it.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] edgenormal {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double diameter {
            get;
            set;
        }
        
        /// <summary>
        /// Follows the XmlSerializer Specified pattern: filled in on read when diameter is present,
        /// and consulted on write, where false suppresses the attribute regardless of diameter's
        /// value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool diameterSpecified {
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
        
        /// <summary>
        /// Paired with offset; leave false to omit the attribute, set true to emit even a 0 offset.
        /// </summary>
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
    [System.Xml.Serialization.XmlRootAttribute("PHE", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class PheType: PheBaseType {
        
        /// <summary>
        /// Unwrapped VARTAB children of PHE, stored in the order they appear.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("VARTAB")]
        public VarTabType[] Items {
            get;
            set;
        }
    }
}
