/*
 * Operation codes, mapped by XmlEnumAttribute to their XML texts; the serializer reads and writes
 * those texts, not the member names.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm
{
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mdmexport.example/Schemas/MDMExport")]
	[System.SerializableAttribute()]
	public enum OperationVList
	{
		
		[System.Xml.Serialization.XmlEnumAttribute("CORN2")]
		Corn2,
		
		[System.Xml.Serialization.XmlEnumAttribute("CORN3")]
		Corn3,
		
		[System.Xml.Serialization.XmlEnumAttribute("CORN4")]
		Corn4,
		
		[System.Xml.Serialization.XmlEnumAttribute("CORN9")]
		Corn9,
		
		[System.Xml.Serialization.XmlEnumAttribute("SYM")]
		Sym,
		
		/// <summary>
		/// Underscored XML forms map to member names without the underscore, e.g. SYM1_X becomes
		/// Sym1X.
		/// </summary>
		[System.Xml.Serialization.XmlEnumAttribute("SYM1_X")]
		Sym1X,
		
		[System.Xml.Serialization.XmlEnumAttribute("SYM1_Y")]
		Sym1Y,
		
		[System.Xml.Serialization.XmlEnumAttribute("SYM1_Z")]
		Sym1Z,
		
		[System.Xml.Serialization.XmlEnumAttribute("DIST")]
		Dist,
	}
}
