namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Datamyte
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;
	using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
	using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
	using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
	using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
	using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
	using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
	using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

	/// <summary> Imports a simple tab separated grid format. </summary>
	public class DatamyteParser : TreeImportParserBase
	{
		#region Constants

		public const string ValActual = "Actual";

		/// <summary>
		///     Supported attribute option names for the Datamyte parser
		/// </summary>
		public static readonly string[] SupportedEntityRoles = new string[]
		{
		};

		// target attribute templates
		public const string MeasDate = "Date";
		public const string MeasTime = "Time";
		public const string MeasCollectorID = "CollectorID";
		public const string MeasOperator = "Operator";
		public const string MeasShift = "Shift";
		public const string MeasPart = "Part";
		public const string MeasAssy = "Assy";
		public const string MeasModel = "MeasModel";

		/// <summary>
		///     Supported attribute templates for the Datamyte parser
		/// </summary>
		public static readonly string[] SupportedTemplateAttributeIdentifiers = new[] { ValActual, MeasDate, MeasTime, MeasCollectorID, MeasOperator, MeasShift, MeasPart, MeasAssy, MeasModel };

		/// <summary>
		///     This dictionary contains the mapping between Datamyte header entries and target attribute templates.
		/// </summary>
		public static readonly InsertionOrderedDictionary<string, string> FixedDatamyteHeaderMapping =
			new InsertionOrderedDictionary<string, string>(StringComparer.OrdinalIgnoreCase)
			{
				{ "Date", MeasDate },
				{ "Time", MeasTime },
				{ "Collector ID", MeasCollectorID },
				{ "OPERATOR", MeasOperator },
				{ "SHIFT", MeasShift },
				{ "PART", MeasPart },
				{ "ASSY", MeasAssy },
				{ "MODEL", MeasModel }
			};

		/// <summary>
		/// Index order here defines which data column feeds which row attribute. Reordering the
		/// mapping changes how every file is read.
		/// </summary>
		public static readonly ReadOnlyCollection<string> FixedDatamyteHeaderEntries = new ReadOnlyCollection<string>(FixedDatamyteHeaderMapping.KeysList);

		/// <summary>
		///     This list contains all mapping values which shall be presented to the user.
		/// </summary>
		public static HashSet<string> SuggestedMappingValues
		{
			get
			{
				var result = new HashSet<string>();

				var attributeTemplateNames = SupportedTemplateAttributeIdentifiers;

				foreach (var attributeTemplateName in attributeTemplateNames)
				{
					result.Add(ImportParserHelper.SysExp(attributeTemplateName));
				}

				var fileProperties = AttributeTemplateHelper.FileProperties;

				foreach (var fileProperty in fileProperties)
				{
					result.Add(ImportParserHelper.SysExp(fileProperty));
				}

				return result;
			}
		}

		#endregion

		/// <summary> Constructor </summary>
		public DatamyteParser(IInputSource inputSource,
							  Configuration referenceConfiguration,
							  CatalogCollection referenceCatalogs,
							  DatamyteParserOptions options = null)
			: base(inputSource, referenceConfiguration, referenceCatalogs)
		{
			// Missing options fall back to defaults, so the option fragments used later are read
			// from a non-null object.
			MetrologParserOptions = options ?? new DatamyteParserOptions();
		}

		private DatamyteParserOptions MetrologParserOptions { get; }

		/// <summary>
		///     Parses the given source to an inspection plan and measurement results.
		///     The attribute mapping is done by using the given mapping rules and the global variables.
		/// </summary>
		/// <param name="context"> The import context = parsed options + configuration + mapping rules + import state </param>
		/// <param name="sources"> The input source to parse in order to extract the inspection plan and measurement values from </param>
		/// <param name="importLog"> A log for storing non technical errors occurring during parsing, like missing values or unknown attribute templates. </param>
		/// <param name="e"> A switch to canceling the import. This implicitly switches to an empty tree data image. </param>
		/// <param name="generateHighlightInformation"> Generates highlight information. </param>
		/// <returns>
		///     A tree data image containing an inspection plan tree and measurement results.
		/// </returns>
		protected override TreeDataImage DoParse(IImportContext context,
												 IReadOnlyCollection<IInputSource> sources,
												 ImportLog importLog,
												 CancelEventArgs e = null,
												 bool generateHighlightInformation = false,
												 INotifier notifier = null)
		{
			// The format describes one file only. Several sources cannot be merged into one part.
			if (sources.Count != 1)
			{
				throw new ArgumentException("there must be exactly one source!", nameof(sources));
			}

			var source = sources.First();

			var tokenProvider = CreateTokenProvider(generateHighlightInformation);

			using (var textStream = source.GetInputAsStream())
			{
				var partName = Path.GetFileNameWithoutExtension(source.GetSourceName());

				// A source name with no usable file name falls back to "Root" so the part always
				// has a name.
				if (string.IsNullOrWhiteSpace(partName))
				{
					partName = "Root";
				}

				var root = new InspectionPlanTreeItem(InspectionPlanItemType.Part, new BasicPositionalString(partName));

				var encoding = MetrologParserOptions.EncodingFragment.GetEncodingOrDefault(importLog);
				var reader = new LineCountingReader(new StreamReader(textStream, encoding), tokenProvider);

				// parse datamyte header strings
				var line = reader.ReadLineToken();

				// An empty file still yields a part tree, with an information entry in place of an
				// error.
				if (line == null)
				{
					importLog.AppendStandardFormatedLogItem(LogState.Information, "Import file is empty; expected datamyte header");
					return BuildInspectionPlan(context.GetTargetPath(), root, source, context.GetGlobalVariables(), e, importLog);
				}

				var lineLexingContext = line.ToLineLexingContext();
				// The fixed entries are consumed first, so headerEntries holds only the
				// characteristic names that follow them.
				var headerEntries = GridParser.ParseValueGrid(lineLexingContext, '\t', FixedDatamyteHeaderEntries, importLog);

				// A null header grid leaves the part without characteristics or measurements. The
				// plan is still built so that file properties and mapping apply.
				if (headerEntries != null)
				{
					GridParser.TrimValueGrid(headerEntries);

					// Any empty header field stops the parse of all data rows. The part is
					// returned with no characteristics.
					if (GridParser.HasNoEmptyFields(headerEntries, importLog))
					{
						// save the complete property path for each field in order to maintain navigation to original data source
						foreach (var valueGridField in headerEntries.FieldValues)
						{
							// Children are keyed by name, so a repeated header resolves to one
							// characteristic. Later columns with that name then replace earlier
							// values in each row.
							if (root.TryGetChild(valueGridField.Value, out _))
							{
								importLog.AppendStandardFormatedLogItem(LogState.Warning, "Header '" + valueGridField.Value + "' is redefined; measurement values will be overwritten", valueGridField.Line + 1, valueGridField.LinePosition + 1);
							}

							root.AddChild(new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, valueGridField));
						}

						// parse measurement lines
						while (true)
						{
							line = reader.ReadLineToken();

							if (line == null)
							{
								break;
							}

							lineLexingContext = line.ToLineLexingContext();
							var valueRow = GridParser.ParseValueGrid(lineLexingContext, '\t', importLog);

							// Every data line adds a measurement, even one whose value cells are
							// all empty or skipped.
							var rowItem = new MeasurementTreeItem();
							root.AddMeasurement(rowItem);

							// Columns below the fixed header count fill row attributes by
							// position, not by header text. Example: with 8 fixed entries, column
							// 3 always maps to Operator, even if the header line holds another
							// name there.
							for (var columnIndex = 0; columnIndex < valueRow.FieldValues.Count; columnIndex++)
							{
								var fieldValue = valueRow.FieldValues[columnIndex];

								if (columnIndex < FixedDatamyteHeaderEntries.Count)
								{
									var headerIdentifier = FixedDatamyteHeaderEntries[columnIndex];
									var targetName = FixedDatamyteHeaderMapping[headerIdentifier];
									// Replace rather than add lets the row keep only the last
									// value for a target attribute.
									rowItem.AttributeTemplates.Replace(targetName, fieldValue);
								}
								else
								{
									// ignore empty measurements
									if (string.IsNullOrWhiteSpace(valueRow.FieldValues[columnIndex].Value))
									{
										continue;
									}

									// import error
									if (columnIndex >= headerEntries.FieldValues.Count + FixedDatamyteHeaderEntries.Count)
									{
										importLog.AppendStandardFormatedLogItem(
											LogState.Warning,
											string.Format("Too many measurement value entries in this line"),
											fieldValue.Line + 1, fieldValue.LinePosition + 1);
										break;
									}

									// Subtracts the fixed column count so that data column 8 takes
									// the first characteristic name. Example: column 10 takes
									// headerEntries.FieldValues[2].
									var headerEntry = headerEntries.FieldValues[columnIndex - FixedDatamyteHeaderEntries.Count];

									// characteristics not found will be ignored
									if (root.TryGetChild(headerEntry.Value, out var characteristic))
									{
										// store all aspects of the original token (file index position)
										var measurementValue = new MeasurementValueTreeItem();
										// Only the first absolute position of the token is kept
										// for navigation back to the file.
										measurementValue.FilePositionInfos.Add(fieldValue.GetAbsoluteFilePositions().FirstOrDefault());
										measurementValue.AttributeTemplates.Initialize(ValActual, fieldValue);
										rowItem.MeasurementValues[characteristic] = measurementValue;
									}
								}
							}
						}
					}
				}

				// Clearing the token cache here releases interned strings before post-processing.
				// The tree items keep their own tokens.
				tokenProvider.ClearInternStringCache();

				return BuildInspectionPlan(context.GetTargetPath(), root, source, context.GetGlobalVariables(), e, importLog);
			}
		}

		/// <summary>
		///     Creates the inspection plan based on the given tree root.
		/// </summary>
		/// <param name="root"> The tree root. </param>
		/// <param name="source"> The parsed input source. </param>
		/// <param name="e"> A switch to cancel the import. </param>
		/// <returns>
		///     A tree data image containing an inspection plan tree and measurement results.
		/// </returns>
		private TreeDataImage BuildInspectionPlan(IEnumerable<PathElement> importTargetPath, InspectionPlanTreeItem root, IInputSource source, IReadOnlyDictionary<string, string> globalVariables, CancelEventArgs e, ImportLog importLog = null)
		{
			if (importTargetPath == null)
			{
				throw new ArgumentNullException(nameof(importTargetPath));
			}

			if (root == null)
			{
				throw new ArgumentNullException(nameof(root));
			}

			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (globalVariables == null)
			{
				throw new ArgumentNullException(nameof(globalVariables));
			}

			// File properties and global variables must sit on the root before mapping, so that
			// mapping rules can refer to them.
			AttributeTemplateHelper.AddFileProperties(root, source);

			AttributeTemplateHelper.AddGlobalVariables(root, globalVariables);

			var image = new TreeDataImage { InspectionPlanTreeRoot = root };

			var mappingFragment = MetrologParserOptions.MappingFragment;
			// map attribute templates
			var mapper = new TemplateAttributeMapper(image, mappingFragment.Mappings, ReferenceConfiguration, ReferenceCatalogs, mappingFragment.Automap, CultureInfo.InvariantCulture, importLog);

			// Mapping runs before the mandatory check, so fields filled by the mapping count as
			// present.
			mapper.Run(e);

			// check required fields
			new MandatoryFieldsHandler(MetrologParserOptions.MandatoryFieldFragment.MandatoryFields, image.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, importLog).CheckMandatoryFields();

			// apply path rules
			var parentPartPolicy = PathRuleFragmentHelper.GetParentPartPolicy(MetrologParserOptions.PathRuleFragment);

			// Path rules run last and may replace the root, so the image takes the returned tree.
			image.InspectionPlanTreeRoot = new PathRuleHandler(importTargetPath, parentPartPolicy, MetrologParserOptions.PathRuleFragment.Rules, MetrologParserOptions.PathRuleFragment.MoveRootCharacteristics, CultureInfo.InvariantCulture, importLog).ApplyPathRules(image.InspectionPlanTreeRoot);

			return image;
		}
	}
}
