namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm {
    using System.Xml.Serialization;

    /// <summary>
    /// Root of an MDM export (element MDMExport); its MODEL holds the top ZBELEMENT.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("MDMExport", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class MdmExportType {
        
        [System.Xml.Serialization.XmlElementAttribute("MODEL")]
        public ModelType Item {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("MODEL", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class ModelType {
        
        /// <summary>
        /// The top element of the model; null when the model is empty.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ZBELEMENT", typeof(ZbelementType))]
        public object Item {
            get;
            set;
        }
    }
}
