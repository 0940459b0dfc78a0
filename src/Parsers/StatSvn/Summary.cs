/*
 * Holds the summary of the file statistics; AvgFileSize stays text and is split by the parser.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.StatSvn
{
	using System.Xml.Serialization;

	public class Summary
	{
		[XmlElement("TotalFiles")]
		public int TotalFiles { get; set; }

		[XmlElement("AvgFileSize")]
		public string AvgFileSize { get; set; }

		[XmlElement("AvgRevisionsPerFile")]
		public double AvgRevisionsPerFile { get; set; }
	}
}
