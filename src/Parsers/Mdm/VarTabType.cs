/*
 * Maps VARTAB and VARDEF elements of the MDM export XML for XmlSerializer; the feature classes
 * hold VARTAB lists. A VARTAB carries a coderule attribute and a sequence of VARDEF children. Each
 * VARDEF lists alignments and tolerance values as whitespace-separated attributes.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VarTabType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    public class VarTabBaseType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string coderule {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("VARTAB", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class VarTabType: VarTabBaseType {
        
        /// <summary>
        /// VARDEF elements appear directly inside VARTAB without a wrapper and are stored in
        /// document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("VARDEF")]
        public VardefType[] Items {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("VARDEF", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class VardefType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string zbelement {
            get;
            set;
        }
        
        /// <summary>
        /// Split on whitespace into separate strings, so an alignment name containing a space
        /// cannot be represented.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string[] alignments {
            get;
            set;
        }
        
        /// <summary>
        /// Parsed from one attribute of whitespace-separated numbers; "-0.5 0.5" gives two
        /// elements. The count is not checked here.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] tolerance {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string strategy {
            get;
            set;
        }
    }
}
