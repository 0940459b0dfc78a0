/*
 * Turns a single text export into an inspection plan tree with one measurement. The source is read
 * twice, first for the header block and then for the data tables. The tables are merged into one
 * row list, and each row becomes a characteristic with an optional sub characteristic, carrying
 * cell values as attribute templates. Header values become attribute templates on the measurement.
 * After that, the tree goes through template attribute mapping, removal of empty measurement
 * values, the mandatory field check and the path rules, in that order.
 */
using Newtonsoft.Json;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt.FileHeader;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt.FileTable;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt
{
    /// <summary>
    /// Tree import parser whose settings, including the extension mapping, come from one options
    /// object that is fixed at construction.
    /// </summary>
    public class FaroTxtParser : TreeImportParserBase
    {
        #region Variables
        /// <summary>
        /// Maps raw sub characteristic names to replacement names. It is taken from the options
        /// once, in the constructor, and GetExtensionName reads it.
        /// </summary>
        private readonly InsertionOrderedDictionary<string, string> _CustomExtensionMapping;


        #region Strings

        /// <summary>
        /// The begin and end markers are the same string.
        /// </summary>
        public const string TableBeginMarker = "+--";
        public const string TableEndMarker = "+--";

        public const string Ident = "Ident";
        public const string Derivat = "Derivat";
        public const string Drive = "Antrieb";
        public const string Abortion = "Abtrieb";
        public const string Model = "Ausfuehrung";
        public const string PartNum = "Teilenummer";
        public const string ChangeState = "Aenderungsstand";
        public const string Naming = "Benennung";
        public const string PrototypeNum = "Prototypennummer";
        public const string ProductionNum = "Produktionsnnummer";
        public const string CurrentNumber = "laufende_Nummer";
        public const string Supplier = "Lieferant";
        public const string Customer = "Kunde";
        public const string Usage = "Verwendung";
        public const string Date = "Datum";
        public const string Time = "Uhrzeit";
        public const string CalendarWeek = "KW";
        public const string Location = "Standort";
        public const string MeasureMachine = "Messmaschine";
        public const string Flow = "Ablauf";
        public const string Inspector = "Pruefer";
        public const string Note = "Bemerkung";

        public const string Name = "Name";
        public const string Setting = "Einstellung";
        public const string DeviationValue = "Abw";
        public const string DesiredValue = "Soll";
        public const string ActualValue = "Ist";
        public const string UpperLimitValue = "ObTol";
        public const string LowerLimitValue = "UntTol";

        /// <summary>
        /// Mapping expression that combines the date and time header values. SuggestedMappingValues
        /// adds it as it stands, without passing it through SysExp.
        /// </summary>
        public const string MeasurementDate = "${ Combine( DateTime(Datum), DateTime(Uhrzeit) ) }";

        public const string TableColumnTemplateName = "Column";

        public static string[] SupportedHeaderVariables { get; } =
            {
                Ident,
                Derivat,
                Drive,
                Abortion,
                Model,
                PartNum,
                ChangeState,
                Naming,
                PrototypeNum,
                ProductionNum,
                CurrentNumber,
                Supplier,
                Customer,
                Usage,
                Date,
                Time,
                CalendarWeek,
                Location,
                MeasureMachine,
                Flow,
                Inspector,
                Inspector,
                Note
            };

        /// <summary>
        /// Seven names, so SuggestedMappingValues offers Column1 through Column7 as positional
        /// aliases.
        /// </summary>
        public static List<string> TableColumnNameMapping { get; } = new List<string>
                                                         {
                                                             Name,
                                                             Setting,
                                                             DeviationValue,
                                                             ActualValue,
                                                             DesiredValue,
                                                             UpperLimitValue,
                                                             LowerLimitValue
                                                         };

        /// <summary>
        /// Lists the two roles this parser assigns: "Feature" on characteristic nodes and
        /// "FeatureCharacteristic" on sub characteristic nodes.
        /// </summary>
        public static string[] SupportedEntityRoles { get; } =
            {
                "Feature",
                "FeatureCharacteristic"
            };
        #endregion
        #endregion
        #region Constructors

        public FaroTxtParser(IReadOnlyList<IInputSource> inputSources,
                             Configuration referenceConfiguration,
                             CatalogCollection referenceCatalogs,
                             FaroTxtParserOptions options = null)
            : base(inputSources, referenceConfiguration, referenceCatalogs)
        {
            // A null options argument falls back to default options, so the following line and
            // every later options read never see null.
            FaroTxtParserOptions = options ?? new FaroTxtParserOptions();
            _CustomExtensionMapping = FaroTxtParserOptions.FaroTxtFragment.CustomExtensionMapping;
        }
        #endregion

        #region Properties

        public FaroTxtParserOptions FaroTxtParserOptions { get; }
        /// <summary>
        /// Built anew on each read. Header variables, column names, positional Column aliases and
        /// file properties all go through SysExp, and the HashSet drops repeated entries.
        /// </summary>
        public static HashSet<string> SuggestedMappingValues
                    {
                        get
                        {
                            var suggestedValues = new HashSet<string>();

                            foreach (string columnName in SupportedHeaderVariables)
                                suggestedValues.Add(ImportParserHelper.SysExp(columnName));

                            foreach (string columnName in TableColumnNameMapping)
                                suggestedValues.Add(ImportParserHelper.SysExp(columnName));

                            // Loop is 1-based to match TryToAddAttributeTemplates, which stores
                            // cell index i under Column(i+1).
                            for (int i = 1; i <= TableColumnNameMapping.Count; i++)
                                suggestedValues.Add(ImportParserHelper.SysExp($"{TableColumnTemplateName}{i}"));

                            foreach (string fileProperty in AttributeTemplateHelper.FileProperties)
                                suggestedValues.Add(ImportParserHelper.SysExp(fileProperty));

                            suggestedValues.Add(MeasurementDate);

                            return suggestedValues;
                        }
                    }

        #endregion
        #region Parse

        protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null)
        {
            var treeDataToImport = new TreeDataImage();

            importLog = importLog ?? new ImportLog(ImportLogType.LogAll);

            // Any other count throws, including zero sources.
            if (sources.Count != 1)
                throw new ArgumentException("There must be exactly one source!", "sources");

            var source = sources.First();

            var parsingResult = CreateParsingResult(source, importLog);

            // The root part is named after the source file without its extension, so "part.txt"
            // gives "part".
            var rootPart = new InspectionPlanTreeItem(InspectionPlanItemType.Part, Path.GetFileNameWithoutExtension(source.GetSourceFullName()));

            // CreateParsingResult as shown always returns an object. An empty file still reaches
            // synthesis, which adds an empty measurement.
            if (parsingResult != null)
            {
                if (parsingResult.RowCount == 0)
                    importLog.AppendStandardFormatedLogItem(LogState.Warning, "The txt file contains no characteristic attributes or measured values.");

                FaroTxtSynthesis(parsingResult, rootPart, importLog);
            }

            // File properties and global variables are attached to the root before mapping runs,
            // so the mapper sees them along with the parsed attributes.
            AttributeTemplateHelper.AddFileProperties(rootPart, source);
            AttributeTemplateHelper.AddGlobalVariables(rootPart, context.GetGlobalVariables());

            treeDataToImport.InspectionPlanTreeRoot = rootPart;

            new TemplateAttributeMapper(treeDataToImport,
                                        FaroTxtParserOptions.MappingFragment.Mappings,
                                        ReferenceConfiguration,
                                        ReferenceCatalogs,
                                        FaroTxtParserOptions.MappingFragment.Automap,
                                        CultureInfo.InvariantCulture,
                                        importLog)
                .Run(null);

            // Runs after mapping, so it acts on the measurement values as the mapper left them,
            // including the placeholders added in DataSynthesis.
            TreeCleaner.RemoveEmptyMeasurementValues(rootPart, false);

            new MandatoryFieldsHandler(FaroTxtParserOptions.MandatoryFieldFragment.MandatoryFields, treeDataToImport.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, importLog)
                .CheckMandatoryFields();


            // The path rule handler returns a tree, and that tree replaces the root, so later code
            // must read InspectionPlanTreeRoot again rather than hold on to rootPart.
            treeDataToImport.InspectionPlanTreeRoot = new PathRuleHandler(context.GetTargetPath(), 
                                                                          PathRuleFragmentHelper.GetParentPartPolicy(FaroTxtParserOptions.PathRuleFragment),
                                                                          FaroTxtParserOptions.PathRuleFragment.Rules,
                                                                          FaroTxtParserOptions.PathRuleFragment.MoveRootCharacteristics,
                                                                          CultureInfo.InvariantCulture, importLog)
                .ApplyPathRules(treeDataToImport.InspectionPlanTreeRoot);
            return treeDataToImport;
        }

        /// <summary>
        /// Order matters: the header is read first and the tables second, each from a newly opened
        /// stream that shares one token provider. The tables are then joined under the header.
        /// </summary>
        private FaroTxtParsingResult CreateParsingResult(IInputSource source, ImportLog importLog)
        {
            var provider = CreateTokenProvider(true);

            var header = ReadHeaderVariables(source, importLog, provider);

            var tables = ReadData(source, importLog, provider);

            var result = new FaroTxtParsingResult(header);

            result.JoinTables(tables, importLog);

            return result;
        }

        /// <summary>
        /// Opens the source's stream again and hands it to the table reader, which also receives
        /// the option for allowing empty sub characteristics. An empty result only logs a warning,
        /// and the empty list is still returned.
        /// </summary>
        private List<FaroTxtTable> ReadData(IInputSource source, ImportLog importLog, GeneralTokenProvider provider)
        {
            var encoding = FaroTxtParserOptions.EncodingFragment.GetEncodingOrDefault(importLog);

            using (var stream = source.GetInputAsStream())
            {
                using (var reader = new LineCountingReader(new StreamReader(stream, encoding), provider))
                {
                    var tableReader = new FaroTxtTableReader(reader, importLog, FaroTxtParserOptions.FaroTxtFragment.AllowEmptySubCharacteristics);
                    var tables = tableReader.Read();

                    if (tables.Count == 0)
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Warning, "The txt file contains no data");
                        return tables;
                    }

                    return tables;
                }
            }
        }

        /// <summary>
        /// Reads the header block with the configured delimiter. An empty header is logged as an
        /// error, but parsing goes on with the empty header.
        /// </summary>
        private FaroTxtFileHeader ReadHeaderVariables(IInputSource source, ImportLog importLog, GeneralTokenProvider provider)
        {
            var encoding = FaroTxtParserOptions.EncodingFragment.GetEncodingOrDefault(importLog);

            using (var stream = source.GetInputAsStream())
            {
                using (var reader = new LineCountingReader(new StreamReader(stream, encoding), provider))
                {
                    var hreader = new FaroTxtHeaderReader(reader, FaroTxtParserOptions.FaroTxtFragment.FileHeaderDelimeter);
                    var header = hreader.Read();

                    if (header.Count == 0)
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Error, "The txt file contains no control data");
                        return header;
                    }

                    return header;
                }
            }
        }

        /// <summary>
        /// Creates the single measurement and attaches it to the root before filling it, so
        /// DataSynthesis can key values on nodes within this measurement.
        /// </summary>
        private void FaroTxtSynthesis(FaroTxtParsingResult parsingResult, InspectionPlanTreeItem rootPart, ImportLog importLog)
        {
            var measurement = new MeasurementTreeItem();

            rootPart.AddMeasurement(measurement);

            HeaderVariablesSynthesis(parsingResult.Header, measurement);

            DataSynthesis(parsingResult.ColumnNames, parsingResult.Data, rootPart, measurement, importLog);
        }

        private void HeaderVariablesSynthesis(FaroTxtFileHeader header, MeasurementTreeItem measurement)
        {
            foreach (var row in header)
            {
                // Rows with blank values are skipped, so they never replace an existing template
                // of the same name.
                if (string.IsNullOrWhiteSpace(row.Value.Value))
                    continue;

                measurement.AttributeTemplates.Replace(row.Name.Value, row.Value);
            }
        }

        /// <summary>
        /// Rows that share a characteristic name are grouped under one characteristic node. A row
        /// with a usable sub characteristic name adds a child node. With no sub name, the row
        /// either puts its cells on the characteristic itself, if empty sub characteristics are
        /// allowed, or is logged as a warning and dropped.
        /// </summary>
        private void DataSynthesis(FaroTxtTableColumnNames columnNames, List<FaroTxtTableRow> rows, InspectionPlanTreeItem rootPart, MeasurementTreeItem measurement, ImportLog log)
        {
            foreach (var row in rows)
            {
                var charName = row.CharacteristicColumn;

                var characteristic = CreateAndAddCharacteristic(rootPart, charName);

                var subCharacteristic = CreateSubCharacteristic(columnNames, log, row, charName, characteristic);

                if (subCharacteristic != null)
                {
                    characteristic.AddChild(subCharacteristic);

                    CreateAndAddEmptyMeasurementValue(subCharacteristic, measurement);

                    // Source positions of the characteristic token are copied to the sub node, so
                    // highlighting can trace it back to the row.
                    subCharacteristic.FilePositionInfos.AddRange(charName.GetAbsoluteFilePositions());
                }
                else if (FaroTxtParserOptions.FaroTxtFragment.AllowEmptySubCharacteristics)
                {
                    CreateAttributeTemplates(characteristic, columnNames, row);
                    CreateAndAddEmptyMeasurementValue(characteristic, measurement);
                }
                else
                    log.AppendStandardFormatedLogItem(LogState.Warning, "Cannot import row with empty sub characteristic name.", charName.Line + 1, 2);
            }
        }

        /// <summary>
        /// Returns null when the mapped sub name is empty or whitespace, and the caller treats null
        /// as the signal to choose a branch. The returned node is not attached here; DataSynthesis
        /// adds it as a child.
        /// </summary>
        private InspectionPlanTreeItem CreateSubCharacteristic(FaroTxtTableColumnNames columnNames, ImportLog log, FaroTxtTableRow row, GeneralToken<string> name, InspectionPlanTreeItem characteristicNode)
        {
            InspectionPlanTreeItem subCharNode;

            var subCharNameStart = row.SubCharacteristicColumn;

            // The raw name is first passed through the custom mapping, and the blank check after
            // it applies to the mapped result.
            var subCharName = GetExtensionName(subCharNameStart.Value);

            if (subCharName.IsNullOrEmpty() || string.IsNullOrWhiteSpace(subCharName))
                return null;

            if (FaroTxtParserOptions.FaroTxtFragment.PrependParentCharacteristicNameOnChildren)
                subCharName = $"{name}.{subCharName}";

            // A child with the same name only causes a warning. A new node is built either way and
            // added by the caller.
            if (characteristicNode.TryGetChild(subCharName, out subCharNode))
                log.AppendStandardFormatedLogItem(LogState.Warning, $"Sub characteristic '{subCharName}' already exists. It is going to replaced.");

            subCharNode = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, subCharNameStart) {Name = subCharName};
            subCharNode.AddEntityRole("FeatureCharacteristic");


            CreateAttributeTemplates(subCharNode, columnNames, row);
            return subCharNode;
        }

        /// <summary>
        /// Looks up an existing child by the token's value. A repeated name reuses that node and
        /// appends the new token's file positions, and a new name creates a "Feature"
        /// characteristic under the root.
        /// </summary>
        private static InspectionPlanTreeItem CreateAndAddCharacteristic(InspectionPlanTreeItem rootPart, GeneralToken<string> name)
        {
            InspectionPlanTreeItem charNode;

            if (rootPart.TryGetChild(name.Value, out charNode))
            {
                charNode.FilePositionInfos.AddRange(name.GetAbsoluteFilePositions());
            }
            else
            {
                charNode = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, name);
                charNode.AddEntityRole("Feature");
                rootPart.AddChild(charNode);
            }

            return charNode;
        }

        /// <summary>
        /// Starts at index 2, so cells 0 and 1 never become attribute templates.
        /// </summary>
        private void CreateAttributeTemplates(InspectionPlanTreeItem node, FaroTxtTableColumnNames columnNames, FaroTxtTableRow row)
        {
            for (int i = 2; i < row.Count; i++)
                TryToAddAttributeTemplates(columnNames, row, node.AttributeTemplates, i);
        }

        /// <summary>
        /// Empty cells are skipped. Any other cell is stored twice: under its column header name
        /// and under a positional alias, so cell index 2 also becomes "Column3". Replace means a
        /// later row that maps to the same node overwrites earlier values.
        /// </summary>
        private void TryToAddAttributeTemplates(FaroTxtTableColumnNames columnNames, FaroTxtTableRow row, AttributeTemplates templates, int columnIndex)
        {
            var name = columnNames[columnIndex];
            var token = row.GetColumn(columnIndex);

            if (token.Value.IsNullOrEmpty())
                return;

            templates.Replace(name.Value, token);

            templates.Replace($"{TableColumnTemplateName}{columnIndex + 1}", token);
        }

        /// <summary>
        /// Returns the mapped name if the raw name is a key in the custom mapping, and the raw name
        /// otherwise.
        /// </summary>
        private string GetExtensionName(string extension)
        {
            string mappedName;

            return _CustomExtensionMapping.TryGetValue(extension, out mappedName)
                   ? mappedName
                   : extension;
        }

        /// <summary>
        /// The ContainsKey guard makes this method add at most one placeholder value per node, even
        /// when several rows fall back to the same characteristic.
        /// </summary>
        private void CreateAndAddEmptyMeasurementValue(InspectionPlanTreeItem node, MeasurementTreeItem measurement)
        {
            if (measurement.MeasurementValues.ContainsKey(node))
                return;

            var value = new MeasurementValueTreeItem();
            measurement.MeasurementValues.Add(node, value);
        }
        #endregion
    }
}
