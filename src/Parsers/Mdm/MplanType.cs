namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm {
    using System.Xml.Serialization;

    /// <summary>
    /// A measurement plan (MPLAN): its coordinate transformation (TRAFO) and its measurement
    /// elements.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("MPLAN", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class MplanType {
        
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
        
        /// <summary>
        /// The plan's transformation; a plan carries exactly one.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("TRAFO")]
        public TrafoType[] Items {
            get;
            set;
        }
        
        /// <summary>
        /// The measurement elements; null when the plan has none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("BPT", typeof(BptType))]
        [System.Xml.Serialization.XmlElementAttribute("CIR", typeof(CirType))]
        [System.Xml.Serialization.XmlElementAttribute("PHE", typeof(PheType))]
        [System.Xml.Serialization.XmlElementAttribute("PT", typeof(PtType))]
        [System.Xml.Serialization.XmlElementAttribute("SLT", typeof(SltType))]
        [System.Xml.Serialization.XmlElementAttribute("OPR", typeof(OprType))]
        [System.Xml.Serialization.XmlElementAttribute("CSVIMP", typeof(CsvimpType))]
        public object[] Items3 {
            get;
            set;
        }
    }
    
    /// <summary>
    /// A transformation from the plan's coordinates into the model's: the attribute matrix holds
    /// the 3x4 matrix row by row (rotation columns, then the translation).
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport")]
    [System.Xml.Serialization.XmlRootAttribute("TRAFO", Namespace="http://www.smaragd.evlelix.com/Schemas/MDMExport", IsNullable=false)]
    public class TrafoType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double[] matrix {
            get;
            set;
        }
        
        /// <summary>
        /// The 3x4 matrix; the identity when the attribute is missing or has not 12 values.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double[,] Matrix {
            get {
                var result = new double[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 } };
                if (matrix != null && matrix.Length == 12) {
                    for (int i = 0; i < 12; i++) {
                        result[i / 4, i % 4] = matrix[i];
                    }
                }
                return result;
            }
        }
    }
}
