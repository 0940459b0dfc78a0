/*
 * XML-serialized enum; XmlEnumAttribute maps Complete and Delta to the upper-case texts COMPLETE
 * and DELTA.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm
{
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mdmexport.example/Schemas/MDMExport")]
	[System.SerializableAttribute()]
	public enum ModeVList
	{
		
		[System.Xml.Serialization.XmlEnumAttribute("COMPLETE")]
		Complete,
		
		[System.Xml.Serialization.XmlEnumAttribute("DELTA")]
		Delta,
	}
}
