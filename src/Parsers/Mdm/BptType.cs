/*
 * Maps the BPT element of the MDM export XML onto objects for XmlSerializer. BptBaseType holds the
 * element's attributes, and BptType, the class bound to the BPT root name, adds the nested VARTAB
 * children. Vector-valued attributes are read into double arrays. Each optional scalar attribute
 * is paired with a Specified flag that records whether the attribute was present.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BptType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    public class BptBaseType {
        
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
        /// An array bound to an XML attribute is handled as one whitespace-separated list of
        /// numbers; "10 20 5" becomes three elements. An absent attribute leaves the property null,
        /// and the number of elements is not checked here.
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
        public double[] edgenormal {
            get;
            set;
        }
        
        /// <summary>
        /// 0 here is ambiguous: it is both the value read from diameter="0" and what an absent
        /// attribute leaves behind, so diameterSpecified tells the two apart.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double diameter {
            get;
            set;
        }
        
        /// <summary>
        /// The serializer sets this to true when it reads the diameter attribute and writes the
        /// attribute only while the flag is true; code building a BptType must set it, or diameter
        /// is silently dropped.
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
    [System.Xml.Serialization.XmlRootAttribute("BPT", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class BptType: BptBaseType {
        
        /// <summary>
        /// VARTAB children sit directly under BPT with no wrapper element and fill this array in
        /// document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("VARTAB")]
        public VarTabType[] Items {
            get;
            set;
        }
    }
}
