/*
 * Binds the OPR and CSVIMP elements of the MDM export XML to classes for XmlSerializer. OprType
 * has no base class and keeps its attributes and VARTAB children together in one type. It also
 * names other items through featurelist. CsvimpType holds a line number and its content as two
 * attributes.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("OPR", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class OprType {
        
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
        public OperationVList operation {
            get;
            set;
        }
        
        /// <summary>
        /// A list-valued attribute: the text is split on whitespace into separate strings, so one
        /// entry cannot itself contain a space.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string[] featurelist {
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
        
        /// <summary>
        /// Read as a space-separated sequence of doubles, the same way as position.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] planenormal {
            get;
            set;
        }
        
        /// <summary>
        /// VARTAB elements nested directly in OPR, collected in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("VARTAB")]
        public VarTabType[] Items {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("CSVIMP", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class CsvimpType {
        
        /// <summary>
        /// The attribute is typed as xs:integer in the XML but kept in a string, so callers must
        /// parse it themselves before doing arithmetic.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string linenumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string content {
            get;
            set;
        }
    }
}
