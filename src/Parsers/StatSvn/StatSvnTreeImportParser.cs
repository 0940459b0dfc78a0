/*
 * Turns one repository statistics XML document into a PiWeb inspection plan tree with a single
 * measurement. DoParse deserializes the stream into RepoStatistics and creates one part named
 * after the project. It then adds characteristic groups for commits, developers, files, extensions
 * and directories, including per-author and per-extension subgroups. Every numeric value is stored
 * in the same MeasurementTreeItem, keyed by the characteristic that the AddCharacteristic overload
 * with a value creates. The value-less overload only adds grouping nodes.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.StatSvn
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Collections.Generic;
	using PiWeb.Common.Logging.Import;
	using PiWeb.Common.ProgressNotification;
	using PiWeb.Api.DataService.Rest;
	using PiWeb.Serialization.Xml;
	using Qdb.Import.Common.ImportData;
	using Qdb.Import.Common.ImportSources;
	using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

	/// <summary>
	/// StatSvn tree import parser
	/// </summary>
	public class StatSvnTreeImportParser : TreeImportParserBase
	{
		/// <summary>
		/// Attribute key under which the measurement time is stored on the single measurement.
		/// </summary>
		private const ushort MeasurementTimeKey = 4;

		/// <summary>
		/// Gets the StatSvn parser options.
		/// </summary>
		/// <value>
		/// The StatSvn parser options.
		/// </value>
		private StatSvnParserOptions StatSvnParserOptions { get; }


		public static StatSvnParserOptions GetDefaultOptions()
		{
			return new StatSvnParserOptions();
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="StatSvnTreeImportParser" /> class.
		/// </summary>
		/// <param name="inputSource">The input source.</param>
		/// <param name="referenceConfiguration">The reference configuration.</param>
		/// <param name="referenceCatalogs">The reference catalogs.</param>
		/// <param name="options">The StatSvn parser options.</param>
		public StatSvnTreeImportParser(IInputSource inputSource, Configuration referenceConfiguration, CatalogCollection referenceCatalogs, StatSvnParserOptions options = null) : base(inputSource, referenceConfiguration, referenceCatalogs)
		{
			// When no options are passed, a fresh default instance is used, so
			// StatSvnParserOptions is never null afterwards.
			StatSvnParserOptions = options ?? GetDefaultOptions();
		}

		/// <summary>
		/// Does the parse.
		/// </summary>
		/// <param name="context">The import context.</param>
		/// <param name="sources">The import sources.</param>
		/// <param name="importLog">The import log.</param>
		/// <param name="e">The cancel event arguments.</param>
		/// <param name="generateHighlightInformation">Indicates whether to generate syntax highlighting information.</param>
		/// <param name="notifier">The progress notifier.</param>
		/// <returns>
		/// The import data.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">importLog</exception>
		/// <exception cref="System.ArgumentException">there must be exactly one source - sources</exception>
		protected override TreeDataImage DoParse(Zenlelio.WELVIREL.Qdb.Import.ImportModels.IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null)
		{
			if (importLog == null)
			{
				throw new ArgumentNullException("importLog");
			}

			// Both a missing source and several sources are rejected, because the whole tree is
			// built from one document.
			if (sources.Count != 1)
			{
				throw new ArgumentException("there must be exactly one source", "sources");
			}

			IInputSource inputFile = sources.First();
			TreeDataImage importResult = new TreeDataImage();
			using (Stream input = inputFile.GetInputAsStream())
			{
				// XmlSerializerRepository supplies the serializer for RepoStatistics; the cast
				// works because that is the requested root type.
				RepoStatistics parsedFile = (RepoStatistics)XmlSerializerRepository.GetXmlSerializer(typeof(RepoStatistics)).Deserialize(input);

				// The part name is the last path segment without extension, so a project path
				// "/svn/myproj" gives the name "myproj".
				InspectionPlanTreeItem ipTreeItem = new InspectionPlanTreeItem(InspectionPlanItemType.Part, "") { Name = Path.GetFileNameWithoutExtension(parsedFile.Project.Path) };
				importResult.InspectionPlanTreeRoot.AddChild(ipTreeItem);

				MeasurementTreeItem messages = new MeasurementTreeItem();
				// The period is split on "to" and element [1] is parsed with DateTime.Parse in the
				// current culture. A period without "to" throws IndexOutOfRangeException.
				messages.Attributes[MeasurementTimeKey] = DateTime.Parse(parsedFile.Period.Split(new string[] { "to" }, StringSplitOptions.None)[1]);
				ipTreeItem.AddMeasurement(messages);

				AddCharacteristic(ipTreeItem, "NumberOfDevelopers", messages, parsedFile.NumberOfDevelopers);
				AddCharacteristic(ipTreeItem, "NumberOfFiles", messages, parsedFile.Numberfiles);
				AddCharacteristic(ipTreeItem, "TotalLinesOfCode", messages, parsedFile.Totalloc);
				// The Commits node holds the total commit count and becomes the parent of one
				// subgroup per author.
				var commits = AddCharacteristic(ipTreeItem, "Commits", messages, parsedFile.Commits.Count);
				// Commits are grouped by author. Both averages use integer division, so comment
				// lengths 10 and 15 over 2 commits give 25 / 2 = 12. A commit with a null Comment
				// or FilesAffected throws during enumeration.
				var commitStats = parsedFile.Commits.GroupBy(commit => commit.Author)
					.Select(authors => new
					{
						Author = authors.Key,
						TotalCommits = authors.Count(),
						TotalLinesOfCodeChange = authors.Select(c => c.LocChange).Sum(),
						TotalFilesAffected = authors.Select(c => c.FilesAffected.Count).Sum(),
						AverageCommentLength = authors.Select(c => c.Comment.Length).Sum() / authors.Count(),
						AverageLinesOfCodeChange = authors.Select(c => c.LocChange).Sum() / authors.Count()
					});
				foreach (var commitStat in commitStats)
				{
					// Each author subgroup is a value-less node named after the author, and the
					// five statistics hang below it.
					var authorCommits = AddCharacteristic(commits, commitStat.Author);
					AddCharacteristic(authorCommits, "TotalCommits", messages, commitStat.TotalCommits);
					AddCharacteristic(authorCommits, "TotalLinesOfCodeChange", messages, commitStat.TotalLinesOfCodeChange);
					AddCharacteristic(authorCommits, "TotalFilesAffected", messages, commitStat.TotalFilesAffected);
					AddCharacteristic(authorCommits, "AverageCommentLength", messages, commitStat.AverageCommentLength);
					AddCharacteristic(authorCommits, "AverageLinesOfCodeChange", messages, commitStat.AverageLinesOfCodeChange);
				}

				// The Developers node stores the number of developers and gets one value-less
				// child per developer, named by AuthorId.
				var developers = AddCharacteristic(ipTreeItem, "Developers", messages, parsedFile.Developers.Count);
				foreach (Author dev in parsedFile.Developers)
				{
					var developer = AddCharacteristic(developers, dev.AuthorId);
					// Changes and LinesOfCode are text of the form "count (percent%)"; e.g. "12
					// (30.5%)" gives 12 and 30.5. Percentages are parsed with the invariant culture.
					AddCharacteristic(developer, "Changes", messages, int.Parse(dev.Changes.Split(' ')[0]));
					AddCharacteristic(developer, "ChangesPercent", messages, double.Parse(dev.Changes.Split(' ')[1].Trim('(', ')', '%'), CultureInfo.InvariantCulture));
					AddCharacteristic(developer, "LinesOfCode", messages, int.Parse(dev.LinesOfCode.Split(' ')[0]));
					AddCharacteristic(developer, "LinesOfCodePercent", messages, double.Parse(dev.LinesOfCode.Split(' ')[1].Trim('(', ')', '%'), CultureInfo.InvariantCulture));
					AddCharacteristic(developer, "LinesPerChange", messages, dev.LinesPerChange);
				}

				// Files is only a grouping node; its values sit on the children below it.
				var files = AddCharacteristic(ipTreeItem, "Files");
				// AvgFileSize is text whose first space-separated token is the number; only that
				// token is parsed, with the invariant culture.
				AddCharacteristic(files, "AvgFileSize", messages, double.Parse(parsedFile.FileStats.Summary.AvgFileSize.Split(' ')[0], CultureInfo.InvariantCulture));
				AddCharacteristic(files, "AvgRevisionPerFile", messages, parsedFile.FileStats.Summary.AvgRevisionsPerFile);
				AddCharacteristic(files, "TotalFiles", messages, parsedFile.FileStats.Summary.TotalFiles);
				// Both lists must be non-empty, because Max on an empty sequence throws
				// InvalidOperationException.
				AddCharacteristic(files, "FileWithMostRevisions", messages, parsedFile.FileStats.MostRevisions.Select(f => f.Revisions).Max());
				AddCharacteristic(files, "LargestFileLinesOfCode", messages, parsedFile.FileStats.LargestFiles.Select(f => f.LinesOfCode).Max());

				// The Extensions node is placed under Files and stores how many extension types
				// were reported.
				var checkInType = AddCharacteristic(files, "Extensions", messages, parsedFile.FileStats.Extensions.Count);
				foreach (ExtensionType commitType in parsedFile.FileStats.Extensions)
				{
					var extension = AddCharacteristic(checkInType, commitType.Extension);
					AddCharacteristic(extension, "LinesOfCodePerFile", messages, commitType.LocPerFile);
					// Loc and Files are "count (percent%)" text. The counts are parsed with the
					// current culture and the percentages with the invariant culture.
					AddCharacteristic(extension, "LinesOfCode", messages, double.Parse(commitType.Loc.Split(' ')[0]));
					AddCharacteristic(extension, "LinesOfCodePercent", messages, double.Parse(commitType.Loc.Split(' ')[1].Trim('(', ')', '%'), CultureInfo.InvariantCulture));
					AddCharacteristic(extension, "Files", messages, double.Parse(commitType.Files.Split(' ')[0]));
					AddCharacteristic(extension, "FilesPercent", messages, double.Parse(commitType.Files.Split(' ')[1].Trim('(', ')', '%'), CultureInfo.InvariantCulture));
				}

				var directories = AddCharacteristic(ipTreeItem, "Directories");
				AddCharacteristic(directories, "TotalDirectories", messages, parsedFile.Directories.Count);
				// With no directories, Max throws before either average is computed. The casts to
				// double keep the averages fractional, so 3 directories with 10 files in total
				// give 3.33.
				AddCharacteristic(directories, "MaxFilesInDirectory", messages, parsedFile.Directories.Select(d => d.Files).Max());
				AddCharacteristic(directories, "AvgFilesInDirectory", messages, parsedFile.Directories.Select(d => d.Files).Sum() / (double)parsedFile.Directories.Count);
				AddCharacteristic(directories, "MaxLinesChangedInDirectory", messages, parsedFile.Directories.Select(d => d.LinesChanged).Max());
				AddCharacteristic(directories, "AvgLinesChangedInDirectory", messages, parsedFile.Directories.Select(d => d.LinesChanged).Sum() / (double)parsedFile.Directories.Count);
			}

			return importResult;
		}


		/// <summary>
		/// Adds a value-less characteristic, used as a grouping node, and returns it so that
		/// children can be attached.
		/// </summary>
		private InspectionPlanTreeItem AddCharacteristic(InspectionPlanTreeItem parent, string name)
		{
			var meas = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, string.Empty) { Name = name };
			parent.AddChild(meas);
			return meas;
		}

		/// <summary>
		/// Adds a characteristic and records its value in the shared measurement, keyed by the new
		/// item. Integer counts widen to double here.
		/// </summary>
		private InspectionPlanTreeItem AddCharacteristic(InspectionPlanTreeItem parent, string name, MeasurementTreeItem measurement, double measValue)
		{
			var meas = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, string.Empty) { Name = name };
			parent.AddChild(meas);
			measurement.MeasurementValues.Add(meas, new MeasurementValueTreeItem(measValue));
			return meas;
		}
	}
}
