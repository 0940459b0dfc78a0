namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm
{
	/// <summary>
	/// Two-member enum read from the XML texts TRUE and FALSE via XmlEnumAttribute; True is zero.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mdmexport.example/Schemas/MDMExport")]
	[System.SerializableAttribute()]
	public enum TrueFalseVList
	{
		
		[System.Xml.Serialization.XmlEnumAttribute("TRUE")]
		True,
		
		[System.Xml.Serialization.XmlEnumAttribute("FALSE")]
		False,
	}
}
