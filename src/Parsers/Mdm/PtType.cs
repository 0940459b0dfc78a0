/*
 * Maps the PT element of the MDM export XML for XmlSerializer. PtBaseType holds the attributes and
 * PtType, bound to the PT root, adds VARTAB children. It has position and surfacenormal vectors
 * but no diameter or edge normal. Optional scalars each have a Specified flag that decides whether
 * they are written.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PtType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    public class PtBaseType {
        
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
        /// One attribute of whitespace-separated doubles, such as "1.5 0 -2" giving three elements;
        /// an absent attribute yields null.
        /// </summary>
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double thickness {
            get;
            set;
        }
        
        /// <summary>
        /// When false on write, thickness is left out of the XML. After a read, false means the
        /// attribute was missing and thickness holds only the default 0.
        /// </summary>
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
        
        /// <summary>
        /// Needed because the TrueFalseVList value alone cannot record absence; it governs whether
        /// invdirection is serialized.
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
        
        /// <summary>
        /// Same convention as the other Specified flags: it must be set true for lockdirection to
        /// appear in the output.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lockdirectionSpecified {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("PT", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class PtType: PtBaseType {
        
        /// <summary>
        /// VARTAB elements placed directly inside PT, without a wrapper, kept in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("VARTAB")]
        public VarTabType[] Items {
            get;
            set;
        }
    }
}
