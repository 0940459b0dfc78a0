/*
 * Imports CSV files into an inspection plan, either by a legacy route that sniffs each file's
 * dialect or by a configurable custom importer. DoImport picks the route from the parser options.
 * The legacy route reads all inputs, groups them as Solnedor, PiWeb or Lorenz CSV, and converts
 * each group into plan entities under the import target path, with measurements for Lorenz files;
 * it runs once per Restart. The custom route passes through the base class, and DoParse builds a
 * tree from a single file and then runs attribute mapping, mandatory-field checks and path rules
 * on it. Separators and number and date formats follow the current (UI) culture throughout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.Qdb.Import.Common.GuidHandling;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv
{
	public class CsvImportParser : TreeImportParserBase, IContextProvider
	{
		public static readonly string[] SupportedEntityRoles = { "Characteristic", "Feature", "ParentCharacteristic", "FeatureCharacteristic", "CharacteristicLeaf" };

		private readonly PiWeb.Api.DataService.Rest.Configuration _SourceConfiguration;
		private readonly CsvSettings _Settings;
		/// <summary>
		/// Set once the legacy import has run, so that further DoImport calls return an empty image
		/// until Restart clears it.
		/// </summary>
		private bool _ImportFinished = false;
		private readonly CsvParserOptions _CsvParserOptions;

		// This will provide a HashSet ready for autocompletion.
		public static HashSet<string> SuggestedMappingValues
		{
			// Builds a new set on every read, passing each file property name through
			// ImportParserHelper.SysExp; names that end up equal after that step collapse into one
			// entry.
			get
			{
				var values = new HashSet<string>();
				foreach (string value in AttributeTemplateHelper.FileProperties)
				{
					values.Add(ImportParserHelper.SysExp(value));
				}
				return values;
			}
		}

		public CsvImportParser(
			IReadOnlyList<IInputSource> importSources,
			PiWeb.Api.DataService.Rest.Configuration configuration,
			CatalogCollection catalogs,
			CsvSettings settings,
			CsvParserOptions csvParserOptions) :
			base(importSources, configuration, catalogs)
		{
			// The base constructor has already received the same configuration before this check
			// runs; settings and csvParserOptions are stored as given, without checks.
			if (configuration == null)
			{
				throw new ArgumentNullException(nameof(configuration));
			}

			_SourceConfiguration = configuration;
			_Settings = settings;
			_CsvParserOptions = csvParserOptions;
		}

		/// <summary>
		/// Legacy import: every input is read, grouped by dialect, and each group is converted into
		/// plan entities under the context's target path, all merged into one collection. Only the
		/// Lorenz branch fills the measurement list. guidMapping is passed to every merge and to
		/// the PiWeb result and is then applied to the measurements, so one mapping covers all
		/// groups.
		/// </summary>
		private DataService.Rest.InspectionPlanCollection ImportCsv(IImportContext context, out List<DataMeasurement> measurements, CancelEventArgs e, ImportLog importLog)
		{
			PathInformation importTargetPath = context.GetTargetPath();
			var collection = new DataService.Rest.InspectionPlanCollection();
			var returnMeasurements = new List<DataMeasurement>();
			var guidMapping = new Dictionary<Guid, Guid>();
			// Only the local parameter is replaced, so a caller that passes null gets no log back.
			importLog = importLog ?? new ImportLog(ImportLogType.InspectionPlan, string.Empty);
			foreach (var groupedFile in GetGroupedFiles(_InputSources, importLog))
			{
				switch (groupedFile.Key)
				{
					case CsvDialect.SolnedorCsv:
						// All files grouped as Solnedor CSV are handed to the importer together as
						// one batch.
						var solnedorCsvResult = new SolnedorCsvImporter(_Settings.SolnedorCsvImporterDialect, _Settings.MirrorSolnedorCharacteristics, _Settings.NotMirrorableSolnedorChars).ImportCsv(groupedFile.ToArray());
						var treeDataImageSolnedorCsv = CreateTreeDataImage(solnedorCsvResult.InspectionPlan, solnedorCsvResult.HeaderVariables);
						// File properties come from the first of all input sources, which need not
						// be a Solnedor file.
						var newTreeDataImage = BuildInspectionPlanForSolnedorCsv(importTargetPath, treeDataImageSolnedorCsv, _InputSources.FirstOrDefault(), context.GetGlobalVariables(), importLog);
						var converter = new TreeDataImageConverter(ReferenceConfiguration, ReferenceCatalogs);
						var dataImage = converter.Convert(newTreeDataImage, true);
						dataImage.InspectionPlan.Remove(importTargetPath);
						importLog.AddAll(converter.GetLogEntries());
						collection.AddRange(dataImage.InspectionPlan, guidMapping);
						break;
					case CsvDialect.PiWebCsv:
						// All PiWeb files in the group add to this one local collection, and the
						// target path is prepended once, after every file has been read.
						var localCollection = new DataService.Rest.InspectionPlanCollection();
						var importResult = new PiWebCscImportResult(_SourceConfiguration, localCollection, guidMapping);
						foreach (var rawCsvSource in groupedFile)
						{
							ImportPiWebCsvFile(rawCsvSource, importResult);
						}
						localCollection.PrependPath(importTargetPath);
						collection.AddRange(localCollection);
						break;
					case CsvDialect.LorenzCsv:
						foreach (var element in groupedFile)
						{
							// Each Lorenz file is parsed on its own into a string array and then a
							// DataTable; the cancel args e go to the parser.
							DataTable data = Zenlelio.WELVIREL.PiWeb.Common.Strings.CsvParser.StringArrayToDataTable(Zenlelio.WELVIREL.PiWeb.Common.Strings.CsvParser.ParseAsStringArray(element, e), true);
							// Columns for measurement attributes that the configuration lacks are
							// dropped and logged before the rows are imported.
							DeleteUndefinedVariableColumns(data, _SourceConfiguration, importLog);
							List<InspectionPlanBase> tempInspectionPlan;
							DataTableImport.ImportMeasurements(data.CreateDataReader(), _SourceConfiguration, out tempInspectionPlan, returnMeasurements);
							var tempCollection = new DataService.Rest.InspectionPlanCollection(tempInspectionPlan);
							tempCollection.PrependPath(importTargetPath);
							collection.AddRange(tempCollection, guidMapping);
						}
						break;
				}
			}

			// Measurement characteristic paths are still relative at this point; the prefix makes
			// them match the plan entities, which got the same prefix through PrependPath.
			foreach (DataMeasurement measurement in returnMeasurements)
			{
				foreach (DataCharacteristic dataCharacteristic in measurement.Characteristics)
				{
					dataCharacteristic.Path = importTargetPath + dataCharacteristic.Path;
				}
			}

			while (GuidSubstitution.ApplyInspectionPlanGuidMapping(guidMapping, returnMeasurements)) ;
			measurements = returnMeasurements;

			return collection;
		}

		/// <summary>
		/// Turns the flat Solnedor collection into a tree under a part root. Sorting by path length
		/// puts each parent into pathElementToNodeMap before its children; an entity whose parent
		/// path is missing makes the lookup throw KeyNotFoundException, and a repeated path makes
		/// Add throw. Header variables for a path become attribute templates, and plain attributes
		/// are copied as they are.
		/// </summary>
		private InspectionPlanTreeItem CreateTreeDataImage(DataService.Rest.InspectionPlanCollection collection, Dictionary<PathInformation, Dictionary<string, string>> headerVariables)
		{
			var root = new InspectionPlanTreeItem(InspectionPlanItemType.Part, PathInformation.Root.Name);
			var pathElementToNodeMap = new Dictionary<PathInformation, InspectionPlanTreeItem> { { PathInformation.Root, root } };

			foreach (var current in collection.OrderBy(c => c.Path.Count))
			{
				var path = current.Path;
				InspectionPlanTreeItem parentItem = pathElementToNodeMap[path.ParentPath];
				var node = new InspectionPlanTreeItem(current.Path.Type == InspectionPlanEntity.Part ? InspectionPlanItemType.Part : InspectionPlanItemType.Characteristic, path.Name);
				foreach (KeyValuePair<string, string> header in headerVariables.GetValue(current.Path).AllowNull())
				{
					node.AttributeTemplates.Add(header.Key, new BasicPositionalString(header.Value));
				}
				foreach (PiWeb.Api.DataService.Rest.Attribute attribute in current.Attributes)
				{
					node.Attributes.Add(attribute.Key, attribute.Value);
				}
				parentItem.AddChild(node);
				pathElementToNodeMap.Add(path, node);
			}

			return root;
		}

		/// <summary>
		/// Group the inputs by csv dialect
		/// </summary>
		private IEnumerable<IGrouping<CsvDialect, string>> GetGroupedFiles(IEnumerable<IInputSource> sources, ImportLog importLog)
		{
			// Every source is read fully into memory with the configured encoding before grouping.
			// GroupBy keeps input order within each group, and groups come out in the order of
			// their first file; detection runs only when the result is enumerated.
			var listOfCsvs = new List<string>();

			var usedEncoding = _CsvParserOptions.EncodingFragment.GetEncodingOrDefault(importLog);
			foreach (IInputSource source in sources)
			{
				using (var sr = new StreamReader(source.GetInputAsStream(), usedEncoding))
				{
					listOfCsvs.Add(sr.ReadToEnd());
				}
			}

			// Group the inputs by csv dialect
			return listOfCsvs.GroupBy(GetCsvDialect);
		}

		/// <summary>
		/// Row 0 is the header, and a file without a "Path" column adds nothing. Each later row is
		/// passed with its index, so that row 1 can be tested as a second header line.
		/// </summary>
		private void ImportPiWebCsvFile(string text, PiWebCscImportResult importResult)
		{
			Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser.Settings parserSettings = GetPiWebCsvParserSettings();
			CsvTable table = new Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser.CsvParser(text, parserSettings).Parse();
			ReadPiWebCsvHeader(table.GetRow(0), importResult);
			if (importResult.PathIndex < 0)
			{
				return;
			}

			for (int i = 1; i < table.TableHeight; i++)
			{
				ReadPiWebCsvLine(table.GetRow(i), i, importResult);
			}
		}

		private static Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser.Settings GetPiWebCsvParserSettings()
		{
			// Only the first character of the UI culture's list separator is used, for example ';'
			// under a German culture and ',' under US English.
			char separator = CultureInfo.CurrentUICulture.TextInfo.ListSeparator.ToCharArray().First();
			return new Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser.Settings(new List<char> { separator });
		}

		/// <summary>
		/// Maps each header cell position to its role: the Path and CharPathIndex columns are
		/// remembered by index, and every other column may get an attribute key in KeyTable.
		/// </summary>
		private void ReadPiWebCsvHeader(List<CsvCell> headerLine, PiWebCscImportResult importResult)
		{
			int keyIndex = 0;
			foreach (CsvCell cell in headerLine)
			{
				switch (cell.Value)
				{
					case "Path":
						importResult.PathIndex = keyIndex;
						break;
					case "CharPathIndex":
						importResult.CharPathColumnIndex = keyIndex;
						break;
					default:
						TryAddKeyToResult(cell.Value, keyIndex, importResult);
						break;
				}
				keyIndex++;
			}
		}

		/// <summary>
		/// A title that parses as a K-number or a plain number takes that key outright, and any
		/// caption after it is ignored. Otherwise, if importResult.ContainsKey shows no key for the
		/// column yet, the caption is compared case-insensitively with the descriptions of the
		/// characteristic attributes, and the last match wins. A title that matches nothing leaves
		/// the column unmapped, so its values are skipped in the data rows.
		/// </summary>
		private void TryAddKeyToResult(string key, int keyIndex, PiWebCscImportResult importResult)
		{
			KValueCaption keyValueCaption = ParseKeyValueCaption(key);
			if (keyValueCaption.KValue.HasValue)
			{
				importResult.KeyTable[keyIndex] = keyValueCaption.KValue.Value;
				return;
			}

			if (keyValueCaption.Caption != null && !importResult.ContainsKey(keyIndex))
			{
				foreach (AbstractAttributeDefinition attributeDefinition in importResult.Configuration.CharacteristicAttributes)
				{
					if (attributeDefinition.Description.Equals(keyValueCaption.Caption, StringComparison.OrdinalIgnoreCase))
					{
						importResult.KeyTable[keyIndex] = attributeDefinition.Key;
					}
				}
			}
		}

		/// <summary>
		/// Builds one characteristic with a fresh Uuid from a data row. keyIndex counts rejoined
		/// values, not raw cells, so a quoted value that was split at the separator still takes one
		/// column position. Empty values and lone "\r" or "\n" are not stored, and a non-numeric
		/// CharPathIndex value makes int.Parse throw.
		/// </summary>
		private void ReadPiWebCsvLine(List<CsvCell> line, int i, PiWebCscImportResult importResult)
		{
			int charPathIndex = -1;
			string path = "";
			if (line.Count == 0)
			{
				return;
			}

			// Solnedor Feldkontrollsystem CSV exports two header lines.
			// The second header line contains the QDB attribute keys.
			if (i == 1 && IsSecondHeaderLine(line))
			{
				return;
			}

			var characteristic = new InspectionPlanCharacteristic
			{
				Uuid = Guid.NewGuid()
			};

			int keyIndex = 0;
			string concatValue = null;
			foreach (CsvCell cell in line)
			{
				// True only once a value is complete; until then concatValue holds the partial
				// text and keyIndex does not advance.
				if (ReadPiWebCsvDataValue(cell.Value, ref concatValue))
				{
					if (keyIndex == importResult.CharPathColumnIndex)
					{
						charPathIndex = int.Parse(concatValue, CultureInfo.CurrentCulture);
					}
					else if (keyIndex == importResult.PathIndex)
					{
						path = concatValue;
					}
					else if (importResult.ContainsKey(keyIndex) && concatValue.Length > 0 && concatValue != "\r" && concatValue != "\n")
					{
						ReadAttributeForCharacteristic(characteristic, importResult.Configuration, importResult.GetValue(keyIndex), concatValue);
					}

					keyIndex++;
					concatValue = null;
				}
			}

			ReadPath(path, characteristic, charPathIndex, importResult);
		}

		/// <summary>
		/// Counts the row as a header unless its first cell is a plain unsigned number that fits a
		/// ushort: "12" is data, while "K1", "-1" or "70000" make it a header.
		/// </summary>
		private bool IsSecondHeaderLine(List<CsvCell> firstDataLine)
		{
			if (!ushort.TryParse(firstDataLine[0].Value, NumberStyles.None, NumberFormatInfo.InvariantInfo, out ushort _))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Rejoins a quoted value that was split at the list separator and turns doubled quotes
		/// back into single ones. With separator ';', the cells "\"a" and "b\"" first give
		/// concatValue "a" and false, then "a;b" and true. A cell without a leading quote is
		/// complete at once.
		/// </summary>
		private bool ReadPiWebCsvDataValue(string dataValue, ref string concatValue)
		{
			// new cell always starts with a quote
			if (dataValue.Length > 0 && dataValue[0] == '"' && concatValue == null)
			{
				return IsNewLine(dataValue, out concatValue);
			}

			if (concatValue != null)
			{
				return IsContinuedLine(dataValue, ref concatValue);
			}

			concatValue = dataValue.Replace("\"\"", "\"");
			return true;
		}

		/// <summary>
		/// Handles the first piece of a quoted value. With a closing quote the value is complete;
		/// otherwise its text is kept and the next pieces are awaited. A lone quote character
		/// counts as an open value with empty text.
		/// </summary>
		private bool IsNewLine(string dataValue, out string concatValue)
		{
			// no cell is completed
			if (dataValue[dataValue.Length - 1] == '"')
			{
				if (dataValue.Length == 1)
				{
					concatValue = string.Empty;
					return false;
				}

				// remove both quotes
				concatValue = dataValue.Substring(1, dataValue.Length - 2).Replace("\"\"", "\"");
			}
			else
			{
				// remove leading quote get next pieces
				concatValue = dataValue.Substring(1).Replace("\"\"", "\"");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Appends a further piece of an open quoted value and restores the separator that the
		/// split removed; the piece that ends in a quote closes the value.
		/// </summary>
		private bool IsContinuedLine(string dataValue, ref string concatValue)
		{
			// end of the current cell reached
			if (dataValue.Length > 0 && dataValue[dataValue.Length - 1] == '"')
			{
				concatValue = concatValue + CultureInfo.CurrentUICulture.TextInfo.ListSeparator.ToCharArray().First() + dataValue.Substring(0, dataValue.Length - 1).Replace("\"\"", "\"");
			}
			else
			{
				// get rest of the cell
				concatValue = concatValue + CultureInfo.CurrentUICulture.TextInfo.ListSeparator.ToCharArray().First() + dataValue.Replace("\"\"", "\"");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Without an AttributeDefinition for the key, the value is kept as a string. Other types
		/// are parsed in the UI culture and written back in the invariant culture: "1,5" under a
		/// German culture becomes the double 1.5 and is stored as "1.5".
		/// </summary>
		private void ReadAttributeForCharacteristic(InspectionPlanCharacteristic characteristic, PiWeb.Api.DataService.Rest.Configuration configuration, ushort kValue, string concatValue)
		{
			AttributeDefinition attributeDefinition = configuration.GetDefinition(kValue) as AttributeDefinition;
			AttributeType type = AttributeType.String;
			if (attributeDefinition != null)
			{
				type = attributeDefinition.Type;
			}

			object value = ConvertAttributeValue(concatValue, type);

			string stringValue;
			if (value is float floatVal)
			{
				stringValue = floatVal.ToString("R", CultureInfo.InvariantCulture);
				characteristic[kValue] = stringValue;
				return;
			}

			stringValue = Convert.ToString(value, CultureInfo.InvariantCulture);
			characteristic[kValue] = stringValue;
		}

		/// <summary>
		/// The path text is turned into a characteristic path. Without a CharPathIndex
		/// (charPathIndex -1), the characteristic's own parent path is combined with the last name
		/// of the text path. An index from 0 up to the path length selects SubPath(charPathIndex),
		/// and a larger index leaves the path unchanged. A characteristic whose path is still the
		/// root is not added.
		/// </summary>
		private void ReadPath(string path, InspectionPlanCharacteristic characteristic, int charPathIndex, PiWebCscImportResult importResult)
		{
			PathInformation fullPath = PathHelper.String2CharPathInformation(path);
			if (charPathIndex < 0)
			{
				characteristic.Path = PathInformation.Combine(characteristic.Path.ParentPath, new PathElement(InspectionPlanEntity.Characteristic, fullPath.Name));
			}
			else if (charPathIndex <= fullPath.Count)
			{
				characteristic.Path = fullPath.SubPath(charPathIndex);
			}

			if (!characteristic.Path.IsRoot)
			{
				importResult.Result.Add(characteristic, importResult.GuidMapping);
			}
		}

		/// <summary>
		/// At most ten lines are collected. The Solnedor test needs all ten, while the PiWeb test
		/// needs only a header and at least one more line.
		/// </summary>
		private static CsvDialect GetCsvDialect(string csv)
		{
			CsvDialect retval = CsvDialect.LorenzCsv;

			using (StringReader sr = new StringReader(csv))
			{
				string line;
				List<string> firstLines = new List<string>();

				while ((line = sr.ReadLine()) != null && firstLines.Count < 10)
				{
					firstLines.Add(line);
				}

				// A Solnedor CSV file needs at least ten lines, the first starting with "MAP" and
				// the second with "MODEL", both case-insensitive. Anything shorter is never
				// treated as Solnedor.
				var matchesSolnedorCsv = firstLines.Count >= 10;
				if (matchesSolnedorCsv)
				{
					matchesSolnedorCsv &= firstLines[0].StartsWith("MAP", StringComparison.OrdinalIgnoreCase);
					matchesSolnedorCsv &= firstLines[1].StartsWith("MODEL", StringComparison.OrdinalIgnoreCase);
				}

				if (matchesSolnedorCsv)
				{
					return CsvDialect.SolnedorCsv;
				}

				var matchesPiCSV = true;
				matchesPiCSV &= firstLines.Count > 1;
				var headers = firstLines[0].Split(new[] { CultureInfo.CurrentUICulture.TextInfo.ListSeparator }, StringSplitOptions.None);
				// A PiWeb CSV header needs more than two columns, with "CharPathIndex" first and
				// "Path" second, split by the UI culture's list separator. Every file that is
				// neither Solnedor nor PiWeb falls back to the Lorenz layout.
				matchesPiCSV &= headers.Length > 2 && headers[0] == "CharPathIndex";
				matchesPiCSV &= headers.Length > 2 && headers[1] == "Path";

				retval = matchesPiCSV ? CsvDialect.PiWebCsv : CsvDialect.LorenzCsv;

			}

			return retval;
		}

		/// <summary>
		/// Splits a column title into a key number and a caption. "K1001 Part no" gives KValue 1001
		/// and caption "Part no"; "2004" gives KValue 2004 and no caption. "K12x", "K" and "70000"
		/// (too large for a ushort) fall through, so the whole trimmed title becomes the caption. A
		/// blank title gives neither.
		/// </summary>
		private static KValueCaption ParseKeyValueCaption(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			var result = new KValueCaption();
			key = key.Trim();
			if (key.Length == 0)
			{
				return result;
			}

			if (key[0] == 'K')
			{
				int digits = 1;
				for (; digits < key.Length; digits++)
				{
					if (!char.IsDigit(key[digits]))
					{
						break;
					}
				}
				if ((digits > 1) && (digits == key.Length || char.IsWhiteSpace(key[digits])))
				{
					if (ushort.TryParse(key.Substring(1, digits - 1), NumberStyles.None, NumberFormatInfo.InvariantInfo, out ushort kValue))
					{
						result.KValue = kValue;
						string caption = key.Substring(digits, key.Length - digits).Trim();
						if (!string.IsNullOrEmpty(caption))
						{
							result.Caption = caption.Trim();
						}
						return result;
					}
				}
			}
			else
			{
				string strippedKey = key.Trim();
				int digits = 0;
				for (; digits < strippedKey.Length; digits++)
				{
					if (!char.IsDigit(strippedKey[digits]))
					{
						break;
					}
				}
				if (digits == strippedKey.Length)
				{
					if (ushort.TryParse(strippedKey, NumberStyles.None, NumberFormatInfo.InvariantInfo, out ushort numericValue))
					{
						result.KValue = numericValue;
						return result;
					}
				}
			}

			result.Caption = key.Trim();
			return result;
		}

		/// <summary>
		/// Parses with the UI culture, and parse errors surface as exceptions. Long values are
		/// parsed into an int, so numbers outside the int range throw. Any attribute type without a
		/// case here throws InvalidOperationException.
		/// </summary>
		private static object ConvertAttributeValue(string value, AttributeType type)
		{
			if (value == null)
			{
				return null;
			}

			switch (type)
			{
				case AttributeType.String:
					return value;

				case AttributeType.Time:
					return DateTime.Parse(value, CultureInfo.CurrentUICulture);

				case AttributeType.Float:
					return double.Parse(value, CultureInfo.CurrentUICulture);

				case AttributeType.Long:
					return int.Parse(value, CultureInfo.CurrentUICulture);

				default:
					throw new InvalidOperationException($"cannot convert {value} to {type}");
			}
		}

		/// <summary>
		/// Removes each column whose caption is K followed by a number that is not the key of any
		/// measurement attribute, and logs each removal; a caption whose rest does not parse is
		/// kept. Names are collected first and removed afterwards, so the column collection is not
		/// changed while it is being enumerated.
		/// </summary>
		private static void DeleteUndefinedVariableColumns(DataTable dt, PiWeb.Api.DataService.Rest.Configuration configuration, ImportLog importLog)
		{
			var deletableColumns = new List<string>();

			foreach (DataColumn column in dt.Columns)
			{
				if (column.Caption.StartsWith("K"))
				{
					int attributeKey = column.Caption.Substring(1).ParseInt(-1);
					if (attributeKey > -1 && configuration.MeasurementAttributes.All(attribute => attribute.Key != attributeKey))
					{
						deletableColumns.Add(column.Caption);
					}
				}
			}

			foreach (var deletableColumn in deletableColumns)
			{
				importLog.AppendStandardFormatedLogItem(
					LogState.InvalidValueSkipped,
					$"Values from csv column {(dt.Columns.IndexOf(deletableColumn) + 1)} are ignored since no measurement attribute with key {deletableColumn.Substring(1)} exists in the database.");
				dt.Columns.Remove(deletableColumn);
			}
		}

		/// <summary>
		/// Clears import state
		/// </summary>
		public override void Restart()
		{
			base.Restart();
			// Lets the legacy route import again on the next DoImport call.
			_ImportFinished = false;
		}

		public CustomCsv.Data.Context GetContext(IInputSource source, ImportLog importLog)
		{
			// Returns null for every source.
			return null;
		}

		protected override DataImage DoImport(IImportContext context, ImportRequestHints requestHints, ImportLog importLog, CancelEventArgs e = null, INotifier notifier = null)
		{
			// The option chooses between the custom importer, reached through the base class, and
			// the legacy dialect-sniffing import.
			if (_CsvParserOptions.GeneralCsvFragment.UseCustomCsvImporter)
			{
				return base.DoImport(context, requestHints, importLog, e, notifier);
			}
			return DoImportLegacyCsv(context, importLog, e);
		}

		private DataImage DoImportLegacyCsv(IImportContext context, ImportLog importLog, CancelEventArgs e = null)
		{
			var retval = DataImage.Empty;
			// Runs at most once per Restart; later calls return DataImage.Empty.
			if (!_ImportFinished)
			{
				retval = new DataImage
				{
					InspectionPlan = ImportCsv(context, out var returnMeasurements, e, importLog),
				};
				if (returnMeasurements != null)
					retval.Measurements = returnMeasurements;

				_ImportFinished = true;
			}
			return retval;
		}

		/// <summary>
		/// Only the first source is read and tested for its dialect. On the custom route that same
		/// text is reused, and source supplies only the name and the file properties.
		/// </summary>
		protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null)
		{
			if (sources.IsNullOrEmpty())
			{
				throw new ArgumentException("No import file was defined!", nameof(sources));
			}

			var csv = ReadAsString(sources.First(), importLog);
			// The Solnedor check comes before the single-file check. Solnedor inputs, even several of
			// them, only produce a warning and an empty image, never an exception.
			if (GetCsvDialect(csv) == CsvDialect.SolnedorCsv)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Warning, "The following Solnedor CSV files can not be imported with the active custom csv import: " + string.Join(", ", sources.Select(inputSource => inputSource.GetSourceName())));
				return new TreeDataImage();
			}

			if (sources.Count != 1)
			{
				throw new ArgumentException("There must be exactly one import file!", nameof(sources));
			}

			var source = sources.First();

			var csvImporter = new CustomCsvImporter(csv, source.GetSourceName(), _CsvParserOptions, ReferenceConfiguration, importLog);
			var root = csvImporter.BuildInspectionPlan();
			return BuildInspectionPlanForCustomCsv(context.GetTargetPath(), root, source, context.GetGlobalVariables(), importLog);
		}

		private string ReadAsString(IInputSource source, ImportLog importLog)
		{
			var usedEncoding = _CsvParserOptions.EncodingFragment.GetEncodingOrDefault(importLog);
			using (var mr = source.GetInputAsStream())
			using (System.IO.StreamReader streamReader = new System.IO.StreamReader(mr, usedEncoding))
			{
				return streamReader.ReadToEnd();
			}
		}


		/// <summary>
		/// Post-processes the custom tree in a fixed order: file properties and global variables
		/// are put on the root, templates are mapped to attributes, empty measurement values are
		/// removed, mandatory fields are checked, and path rules run last. The root returned by the
		/// path rule handler replaces the old one in the image.
		/// </summary>
		private TreeDataImage BuildInspectionPlanForCustomCsv(IEnumerable<PiWeb.Api.DataService.Rest.PathElement> importTargetPath, InspectionPlanTreeItem root, IInputSource source, IReadOnlyDictionary<string, string> globalVariables, ImportLog importLog = null)
		{
			if (importTargetPath == null)
			{
				throw new ArgumentNullException(nameof(importTargetPath));
			}

			if (root == null)
			{
				throw new ArgumentNullException(nameof(root));
			}

			// Add file and form properties
			AttributeTemplateHelper.AddFileProperties(root, source);
			AttributeTemplateHelper.AddGlobalVariables(root, globalVariables);

			var dataImage = new TreeDataImage { InspectionPlanTreeRoot = root };
			var templateAttributeMapper = new TemplateAttributeMapper(
				dataImage,
				_CsvParserOptions.MappingFragment.Mappings,
				ReferenceConfiguration,
				ReferenceCatalogs,
				_CsvParserOptions.MappingFragment.Automap,
				System.Globalization.CultureInfo.InvariantCulture,
				importLog);
			templateAttributeMapper.Run();
			TreeCleaner.RemoveEmptyMeasurementValues(root);

			var mandatoryFieldsHandler = new MandatoryFieldsHandler(
				_CsvParserOptions.MandatoryFieldFragment.MandatoryFields,
				dataImage.InspectionPlanTreeRoot,
				System.Globalization.CultureInfo.InvariantCulture,
				importLog);
			mandatoryFieldsHandler.CheckMandatoryFields();

			var parentPartPolicy = PathRuleFragmentHelper.GetParentPartPolicy(_CsvParserOptions.PathRuleFragment);

			var pathRuleHandler = new PathRuleHandler(
				importTargetPath,
				parentPartPolicy,
				_CsvParserOptions.PathRuleFragment.Rules,
				_CsvParserOptions.PathRuleFragment.MoveRootCharacteristics,
				System.Globalization.CultureInfo.InvariantCulture,
				importLog);

			dataImage.InspectionPlanTreeRoot = pathRuleHandler.ApplyPathRules(dataImage.InspectionPlanTreeRoot);
			return dataImage;
		}


		/// <summary>
		/// Follows the same steps as the custom route up to the template mapping and uses the
		/// configured mappings, but not the configured path rules.
		/// </summary>
		private TreeDataImage BuildInspectionPlanForSolnedorCsv(IEnumerable<PiWeb.Api.DataService.Rest.PathElement> importTargetPath, InspectionPlanTreeItem root, IInputSource source, IReadOnlyDictionary<string, string> globalVariables, ImportLog importLog = null)
		{
			if (importTargetPath == null)
			{
				throw new ArgumentNullException(nameof(importTargetPath));
			}

			if (root == null)
			{
				throw new ArgumentNullException(nameof(root));
			}

			// Add file and form properties
			AttributeTemplateHelper.AddFileProperties(root, source);
			AttributeTemplateHelper.AddGlobalVariables(root, globalVariables);

			var dataImage = new TreeDataImage { InspectionPlanTreeRoot = root };
			var templateAttributeMapper = new TemplateAttributeMapper(
				dataImage,
				_CsvParserOptions.MappingFragment.Mappings,
				ReferenceConfiguration,
				ReferenceCatalogs,
				_CsvParserOptions.MappingFragment.Automap,
				System.Globalization.CultureInfo.InvariantCulture,
				importLog);
			templateAttributeMapper.Run();

			// Solnedor imports use a default path rule fragment rather than the configured rules. No
			// mandatory-field check or empty-value cleanup is run here.
			var pathRuleFragment = new PathRuleFragment();
			var parentPartPolicy = PathRuleFragmentHelper.GetParentPartPolicy(pathRuleFragment);
			var pathRuleHandler = new PathRuleHandler(
				importTargetPath,
				parentPartPolicy,
				pathRuleFragment.Rules,
				pathRuleFragment.MoveRootCharacteristics,
				System.Globalization.CultureInfo.InvariantCulture,
				importLog);

			dataImage.InspectionPlanTreeRoot = pathRuleHandler.ApplyPathRules(dataImage.InspectionPlanTreeRoot);
			return dataImage;
		}
	}
}
