/*
 * Defines the classes that XmlSerializer fills from a repository statistics report, with
 * RepoStatistics as the root element. The root carries project-wide counts and the reporting
 * period as attributes. Its child elements hold the project, the developers, the directories, the
 * commits and the file statistics, and each commit lists the files it touched. Several values are
 * kept as raw text rather than numbers, such as ExtensionType.Files and Loc and
 * Summary.AvgFileSize. StatSvnTreeImportParser splits and parses that text itself, so a change to
 * the text format is handled there and not here.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.StatSvn
{
	using System;
	using System.Collections.Generic;
	using System.Xml.Serialization;

	public class Commit
	{
		[XmlAttribute("date")] public string Date { get; set; }
		[XmlAttribute("author")] public string Author { get; set; }
		/// <summary>
		/// The parser adds this up per author, both as a total and as an integer average.
		/// </summary>
		[XmlAttribute("loc_change")] public int LocChange { get; set; }
		[XmlAttribute("revision")] public int Revision { get; set; }
		[XmlElement("Comment")] public string Comment { get; set; }

		[XmlArray("FilesAffected")]
		[XmlArrayItem("File")]
		public List<File> FilesAffected { get; set; }
	}

	/// <summary>
	/// This is the item type of RepoStatistics.Commits, so each Commit element inside the Commits
	/// array becomes one entry of this list.
	/// </summary>
	public class Commits : List<Commit>
	{
		[XmlAttribute("no_of_commits")] public int NoOfCommits { get; set; }
		[XmlAttribute("active_developers")] public int ActiveDevelopers { get; set; }
	}

	public class Project
	{
		[XmlAttribute("path")] public string Path { get; set; }
	}

	public class ExtensionType
	{
		[XmlAttribute("ext")]
		public string Extension { get; set; }

		/// <summary>
		/// This text is expected in the form "count (percent%)", for example "12 (30.5%)", and the
		/// parser splits it at the space.
		/// </summary>
		[XmlElement("Files")]
		public string Files { get; set; }

		[XmlElement("Loc")]
		public string Loc { get; set; }

		/// <summary>
		/// Unlike Files and Loc, this value is deserialized directly as a number.
		/// </summary>
		[XmlElement("LocPerFile")]
		public double LocPerFile { get; set; }
	}

	public class File
	{
		/// <summary>
		/// Only the Path, LocAdd and LocRem child elements and this attribute are read; the parser
		/// only uses the list count of these per commit.
		/// </summary>
		[XmlAttribute("action")] public string Action { get; set; }

		[XmlElement("LocAdd")]
		public int LocAdd { get; set; }

		[XmlElement("LocRem")]
		public int LocRem { get; set; }

		[XmlElement("Path")]
		public string Path { get; set; }
	}

	public class FileStat
	{
		[XmlAttribute("linesofcode")]
		public int LinesOfCode { get; set; }

		[XmlAttribute("revisions")]
		public int Revisions { get; set; }

		/// <summary>
		/// The file name comes from the element's text content, while the two counts come from its
		/// attributes.
		/// </summary>
		[XmlText]
		public string Name { get; set; }
	}

	public class FileStats
	{
		[XmlElement("Summary")]
		public Summary Summary { get; set; }

		[XmlArray("Extensions")]
		[XmlArrayItem("Type")]
		public List<ExtensionType> Extensions { get; set; }

		[XmlArray("LargestFiles")]
		[XmlArrayItem("File")]
		public List<FileStat> LargestFiles { get; set; }

		[XmlArray("MostRevisions")]
		[XmlArrayItem("File")]
		public List<FileStat> MostRevisions { get; set; }
	}


	public class Directory
	{
		[XmlAttribute("status")]
		public string Status { get; set; }

		[XmlElement("Path")]
		public string Path { get; set; }

		[XmlElement("Files")]
		public int Files { get; set; }

		[XmlElement("LinesChanged")]
		public int LinesChanged { get; set; }
	}

	/// <summary>
	/// The root element of the input stream must be named RepoStatistics for deserialization to
	/// succeed.
	/// </summary>
	[XmlRoot("RepoStatistics")]
	public class RepoStatistics
	{
		[XmlAttribute("numberdevelopers")]
		public int NumberOfDevelopers { get; set; }

		[XmlAttribute("numberfiles")]
		public int Numberfiles { get; set; }

		[XmlAttribute("totalloc")]
		public int Totalloc { get; set; }

		[XmlAttribute("date")]
		public string Date { get; set; }

		/// <summary>
		/// The parser takes the text after the first "to" in this value as the measurement time.
		/// </summary>
		[XmlAttribute("period")]
		public string Period { get; set; }

		[XmlElement("Project")]
		public Project Project { get; set; }

		[XmlElement("CheckedOutDirectory")]
		public CheckedOutDirectory CheckedOutDirectory { get; set; }

		[XmlElement("BugTracker")]
		public BugTracker BugTracker { get; set; }

		[XmlArray("Developers")]
		[XmlArrayItem("Author")]
		public List<Author> Developers { get; set; }

		[XmlArray("Directories")]
		[XmlArrayItem("Directory")]
		public List<Directory> Directories { get; set; }

		[XmlArray("Commits")]
		[XmlArrayItem("Commit")]
		public Commits Commits { get; set; }

		[XmlElement("FileStats")]
		public FileStats FileStats { get; set; }
	}
}
