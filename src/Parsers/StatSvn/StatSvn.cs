/*
 * Plain data classes for XmlSerializer: path, name and baseurl are read from XML attributes, the
 * other values from child elements, and each class keeps a public parameterless constructor so the
 * serializer can create it.
 */
using System.Xml.Serialization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.StatSvn
{
	public class CheckedOutDirectory
	{
		[XmlAttribute("path")]
		public string Path { get; set; }

		public CheckedOutDirectory()
		{
		}
	}

	public class Author
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlElement("AuthorId")]
		public string AuthorId { get; set; }

		[XmlElement("LinesOfCode")]
		public string LinesOfCode { get; set; }

		[XmlElement("Changes")]
		public string Changes { get; set; }

		/// <summary>
		/// Unlike the string members, this is a double, so its element text must be a valid XML
		/// number for deserialization to succeed.
		/// </summary>
		[XmlElement("LinesPerChange")]
		public double LinesPerChange { get; set; }

		public Author()
		{
		}
	}

	public class BugTracker
	{
		[XmlAttribute("baseurl")]
		public string BaseUrl { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		public BugTracker()
		{
		}
	}
}
