namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm {
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// An assembly element (ZBELEMENT): nested elements, measurement plans and the names of its
    /// alignments, in document order.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("ZBELEMENT", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class ZbelementType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string oid {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string elementname {
            get;
            set;
        }
        
        /// <summary>
        /// ZBELEMENT, MPLAN and ALIGNMENT children; an empty array (not null) when there are none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ZBELEMENT", typeof(ZbelementType))]
        [System.Xml.Serialization.XmlElementAttribute("MPLAN", typeof(MplanType))]
        [System.Xml.Serialization.XmlElementAttribute("ALIGNMENT", typeof(AlignmentType))]
        public object[] Items {
            get { return _Items ?? new object[0]; }
            set { _Items = value; }
        }
        
        private object[] _Items;
        
        /// <summary>
        /// The names of the element's alignments.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public IEnumerable<string> Alignments {
            get { return Items.OfType<AlignmentType>().Select(alignment => alignment.name); }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("ALIGNMENT", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class AlignmentType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get;
            set;
        }
    }
}
