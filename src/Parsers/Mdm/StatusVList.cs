namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm
{
	/// <summary>
	/// Status values whose XML texts keep their mixed case; j0LcsEng begins lower case in XML but
	/// maps to the member J0LcsEng.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mdmexport.example/Schemas/MDMExport")]
	[System.SerializableAttribute()]
	public enum StatusVList
	{
		
		[System.Xml.Serialization.XmlEnumAttribute("LcsWorking")]
		LcsWorking,
		
		[System.Xml.Serialization.XmlEnumAttribute("j0LcsEng")]
		J0LcsEng,
		
		[System.Xml.Serialization.XmlEnumAttribute("LcsReleased")]
		LcsReleased,
	}
}
