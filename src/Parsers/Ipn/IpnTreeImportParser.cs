/*
 * Imports one tab-separated measurement file made of a header line and a single data line, and
 * turns it into an inspection plan tree with one measurement. DoParse drives the flow:
 * CreateParsingResult splits both lines into columns, then three passes that share one column
 * cursor read the control data, the measured values and the calculated values in that order.
 * IpnSynthesis builds a root part with features, characteristics and measurement values from those
 * results and fills in missing limits, allowances, actual values and deviations. The data type
 * check sets a per-parse flag that keeps the measurement off the tree. Template mapping, mandatory
 * field checks and path rules then run on the finished tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using static Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.AttributeTemplateHelper;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Ipn
{
    /// <summary>
    /// Each instance keeps the allowed and ignored data type sets and the extension mapping built
    /// from its options. DoParse resets the ignore flag at the start of every run, so the same
    /// instance can parse one file after another.
    /// </summary>
    public class IpnTreeImportParser : TreeImportParserBase
    {
        #region Constants

        #region Control data keys

        /// <summary>
        /// Attribute keys under which control data is stored on the measurement. Most of them are
        /// reached through _FixedIpnControlDataMapping, which maps the raw header text to these
        /// names. MeasuringDate is built from the date and time columns and is not read from a
        /// column of its own.
        /// </summary>
        public const string GaugeId = "GAUGEID";
        public const string WskNr = "WSKNr";
        public const string ComponentNumber = "Bauteilnummer";
        public const string Jsn = "JSN";
        public const string Month = "MO";
        public const string Day = "DAY";
        public const string Year = "YR";
        public const string Hour = "HR";
        public const string Minute = "MIN";
        public const string Seconds = "SEC";
        public const string MeasuringDate = "Messdatum";
        public const string Model = "MODEL";
        public const string Id1 = "ID1";
        public const string AuxId1 = "AuxID1";
        public const string MeasuringType = "MessArt";
        public const string Id2 = "ID2";
        public const string AuxId2 = "AuxID2";
        public const string Aux1 = "AUX1";
        public const string Aux2 = "AUX2";
        public const string Aux3 = "AUX3";
        public const string Aux4 = "AUX4";
        public const string ColorCode = "Farbcode";
        public const string Spoiler = "Spoiler";
        public const string Roof = "Dach";
        public const string Type = "Typ";
        public const string Rob = "Rob";
        public const string Quality = "QUAL";
        public const string Shift = "SHIFT";
        public const string DataType = "DATATYPE";
        public const string Fixture = "FIXTURE";
        public const string User = "USER";
        public const string Code = "CODE";
        public const string Action = "ACTION";

        #endregion

        #region Measurement value keys

        /// <summary>
        /// Attribute keys for characteristic and measurement value data. Function and FName are
        /// filled only from calculated value headers, as the two halves of a name split at '.'.
        /// </summary>
        public const string Deviation = "Deviation";
        public const string TargetValue = "TargetValue";
        public const string ActualValue = "ActualValue";
        public const string UpperLimitValue = "UpperLimitValue";
        public const string LowerLimitValue = "LowerLimitValue";
        public const string UpperRejectLimit = "UpperRejectLimit";
        public const string LowerRejectLimit = "LowerRejectLimit";
        public const string UpperAllowance = "UpperAllowance";
        public const string LowerAllowance = "LowerAllowance";
        public const string Offset = "Offset";
        public const string Function = "Funktion";
        public const string FName = "FName";

        #endregion

        // ReSharper disable once InconsistentNaming
        private static readonly Dictionary<string, string> _FixedIpnControlDataMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"GAUGE ID", GaugeId},
            {"WSK-Nr.", WskNr},
            {"Bauteilnummer", ComponentNumber},
            {"JSN", Jsn},
            {"MO", Month},
            {"DAY", Day},
            {"YR", Year},
            {"HR", Hour},
            {"MIN", Minute},
            {"SEC", Seconds},
            {"MODEL", Model},
            {"ID1", Id1},
            {"Aux_ID_1", AuxId1},
            {"MessArt", MeasuringType},
            {"ID2", Id2},
            {"Aux_ID_2", AuxId2},
            {"AUX 1", Aux1},
            {"AUX 2", Aux2},
            {"AUX 3", Aux3},
            {"AUX 4", Aux4},
            {"Farb code", ColorCode},
            {"Spoiler", Spoiler},
            {"Dach", Roof},
            {"Typ", Type},
            {"Rob", Rob},
            {"QUAL", Quality},
            {"SHIFT", Shift},
            {"DATA TYPE", DataType},
            {"FIXTURE", Fixture},
            {"USER", User},
            {"CODE", Code},
            {"ACTION", Action},
        };

        /// <summary>
        /// Maps the first space-separated part of a measured or calculated value header to an
        /// attribute key, ignoring case. ParseControlData also uses its keys to find where control
        /// data ends: the first header whose first part is one of these keys, for example "D" in "D
        /// P1 X", starts the measured section.
        /// </summary>
        private static readonly Dictionary<string, string> FixedIpnMeasuredValuesKeyMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"D", Deviation},
            {"B", TargetValue},
            {"A", ActualValue},
            {"US", UpperLimitValue},
            {"LS", LowerLimitValue},
            {"UR", UpperRejectLimit},
            {"LR", LowerRejectLimit},
            {"UT", UpperAllowance},
            {"LT", LowerAllowance},
            {"Offset", Offset},
        };

        #endregion

        #region Data

        /// <summary>
        /// One column from the measured section. Key holds the raw first header part,
        /// MeasuringPointName and Extension hold the second and third parts, and Value holds the
        /// data cell after ',' has been replaced by '.'.
        /// </summary>
        private struct MeasuredValue
        {
            public string Key;
            public GeneralToken<string> MeasuringPointName;
            public GeneralToken<string> Extension;
            public GeneralToken<string> Value;
        }

        /// <summary>
        /// One column from the calculated section. CalcName is the whole name part of the header,
        /// and CalcFunction and CalcFName are its pieces before and after the first '.'. CalcFName
        /// stays null when the name has no '.'.
        /// </summary>
        private struct CalculatedValue
        {
            public string CalcType;
            public GeneralToken<string> CalcName;
            public GeneralToken<string> CalcFunction;
            public GeneralToken<string> CalcFName;
            public GeneralToken<string> CalcValue;
        }

        /// <summary>
        /// Results of the three column passes. ColumnIndex is the cursor they share: each pass
        /// starts where the previous one stopped, so the passes must run in the order control data,
        /// measured values, calculated values.
        /// </summary>
        private class ParsingResult
        {
            /// <summary>
            /// Keyed by the raw header text and using the default case-sensitive comparer.
            /// TryCreateMeasuringDate can still find "DAY", "MO" and the other date headers through
            /// the constants because those raw headers are spelled exactly like the constants.
            /// </summary>
            public Dictionary<string, GeneralToken<string>> ControlDates;
            public List<MeasuredValue> MeasuredValues;
            public List<CalculatedValue> CalculatedValues;
            /// <summary>
            /// Index of the next unread column in both the header list and the data list. The two
            /// lists are read in step at the same index.
            /// </summary>
            public int ColumnIndex;
        }

        #endregion

        /// <summary>
        ///  Only use the data types which are returned by <see cref="SuggestedMappingValues" />
        /// </summary>
        public static HashSet<string> SuggestedMappingValues
        {
            // Builds a new set on every call. It wraps each supported identifier and each file
            // property name with ImportParserHelper.SysExp, so callers get the mapping sources in
            // the same form the template mapping expects.
            get
            {
                var result = new HashSet<string>();
                foreach (var templateAttribute in SupportedTemplateAttributeIdentifiers)
                {
                    result.Add(ImportParserHelper.SysExp(templateAttribute));
                }

                foreach (string definedSymbol in AttributeTemplateHelper.FileProperties)
                {
                    result.Add(ImportParserHelper.SysExp(definedSymbol));
                }

                return result;
            }
        }

        /// <summary>
        /// The only two entity roles this parser assigns: measured value items get one of them, and
        /// calculated value items get both.
        /// </summary>
        public static string[] SupportedEntityRoles { get; } = { "Feature", "FeatureCharacteristic"};

        // ReSharper disable once InconsistentNaming
        private static string[] SupportedTemplateAttributeIdentifiers { get; } =
        {
            GaugeId,
            WskNr,
            ComponentNumber,
            Jsn,
            Month,
            Day,
            Year,
            Hour,
            Minute,
            Seconds,
            MeasuringDate,
            Model,
            Id1,
            AuxId1,
            MeasuringType,
            Id2,
            AuxId2,
            Aux1,
            Aux2,
            Aux3,
            Aux4,
            ColorCode,
            Spoiler,
            Roof,
            Type,
            Rob,
            Quality,
            Shift,
            DataType,
            Fixture,
            User,
            Code,
            Action,
            Deviation,
            TargetValue,
            ActualValue,
            UpperLimitValue,
            LowerLimitValue,
            UpperRejectLimit,
            LowerRejectLimit,
            UpperAllowance,
            LowerAllowance,
            Offset,
            Function,
            FName
        };

        /// <summary>
        /// Filled once in the constructor from the options and compared without regard to case.
        /// CheckDataType uses both sets. When a type is in both sets, the ignored set wins.
        /// </summary>
        private readonly ISet<string> _AllowedTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly ISet<string> _IgnoredTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set to true only by CheckDataType. IpnSynthesis reads it to decide whether the
        /// measurement is attached to the root part. DoParse clears it first, so a value from an
        /// earlier file does not carry over.
        /// </summary>
        private bool _IgnoreMeasurement;
        /// <summary>
        /// Maps an extension from a header, such as "X" in "D P1 X", to the name used in the
        /// characteristic name. GetExtensionName falls back to the raw extension when there is no
        /// entry.
        /// </summary>
        private Dictionary<string, string> _CustomExtensionMapping;

        public IpnTreeImportParser(IInputSource inputSource, Configuration referenceConfiguration, CatalogCollection referenceCatalogs, IpnParserOptions options = null)
            : base(inputSource, referenceConfiguration, referenceCatalogs)
        {
            // A missing options object is replaced by defaults, so every later access to
            // IpnParserOptions and its fragments goes through a non-null instance.
            IpnParserOptions = options ?? new IpnParserOptions();
            // Built before parsing starts because MeasuredValuesSynthesis looks up every extension
            // here.
            _CustomExtensionMapping = IpnFragmentHelper.GetCustomExtensionMapping(IpnParserOptions.IpnFragment);

            // Null lists of data types to import or ignore leave the matching set empty. With both
            // sets empty and the check enabled, every data type counts as unknown.
            if (IpnParserOptions.IpnFragment.DataTypesToImport != null)
            {
                foreach (string allowedType in IpnParserOptions.IpnFragment.DataTypesToImport)
                {
                    _AllowedTypes.Add(allowedType);
                }
            }

            if (IpnParserOptions.IpnFragment.DataTypesToIgnore != null)
            {
                foreach (string ignoredType in IpnParserOptions.IpnFragment.DataTypesToIgnore)
                {
                    _IgnoredTypes.Add(ignoredType);
                }
            }
        }

        private IpnParserOptions IpnParserOptions { get; }

        protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null)
        {
            var resultDataImage = new TreeDataImage();

            // Reset state
            _IgnoreMeasurement = false;

            // Without a log passed in, messages go to a fresh log that the caller never sees, so
            // parsing goes on the same way with or without a log.
            importLog = importLog ?? new ImportLog(ImportLogType.NonPostprocessed, string.Empty);

            // A call with zero sources or with more than one source fails with an exception,
            // because the tree is built from exactly one file and one root part.
            if (sources.Count != 1)
            {
                throw new ArgumentException("There must be exactly one source!", nameof(sources));
            }

            IInputSource firstSource = sources.First();
            // Returns null when the file has no non-empty header line or no non-empty data line.
            // In that case the root part keeps the file name as its name and gets no features.
            ParsingResult parsingResult = CreateParsingResult(firstSource, importLog);
            // The file name without its extension is the root's name until ControlDatesSynthesis
            // replaces it with the GAUGE ID value, if that value is present.
            var rootPart = new InspectionPlanTreeItem(InspectionPlanItemType.Part, Path.GetFileNameWithoutExtension(firstSource.GetSourceFullName()));

            // A null result skips synthesis but still attaches file properties and runs the later
            // steps on the bare root part.
            if (parsingResult != null)
            {
                // Returns an image without a tree root. The mapping, mandatory field and path rule
                // steps below are then not run at all.
                if (parsingResult.ControlDates.Count == 0)
                {
                    importLog.AppendStandardFormatedLogItem(LogState.Error, "The ipn file contains no header elements", null, null, null);
                    return resultDataImage;
                }

                if (parsingResult.MeasuredValues.Count == 0)
                {
                    importLog.AppendStandardFormatedLogItem(LogState.Error, "The ipn file contains no characteristics", null, null, null);
                    return resultDataImage;
                }

                // Builds features, characteristics and the measurement on rootPart. It has to run
                // before file properties and global variables are added, so that it sees only the
                // items made from the file's columns.
                IpnSynthesis(parsingResult, rootPart, importLog);
            }

            // File properties and global variables are added before template mapping so the
            // mappings can use them as sources.
            AttributeTemplateHelper.AddFileProperties(rootPart, firstSource);
            AttributeTemplateHelper.AddGlobalVariables(rootPart, context.GetGlobalVariables());
            resultDataImage.InspectionPlanTreeRoot = rootPart;

            // Runs with the invariant culture, matching the '.' decimal separator that the column
            // passes produce by replacing ','.
            new TemplateAttributeMapper(
                    resultDataImage,
                    IpnParserOptions.MappingFragment.Mappings,
                    ReferenceConfiguration,
                    ReferenceCatalogs,
                    IpnParserOptions.MappingFragment.Automap,
                    CultureInfo.InvariantCulture,
                    importLog)
                .Run();

            // Checks the mandatory fields on the tree the mapping just produced and reports its
            // results to the import log.
            new MandatoryFieldsHandler(
                    IpnParserOptions.MandatoryFieldFragment.MandatoryFields,
                    resultDataImage.InspectionPlanTreeRoot,
                    CultureInfo.InvariantCulture,
                    importLog)
                .CheckMandatoryFields();

            // Path rules can return a different root, so the result is written back into the image
            // rather than only changing the old root.
            resultDataImage.InspectionPlanTreeRoot = new PathRuleHandler(
                    context.GetTargetPath(),
                    PathRuleFragmentHelper.GetParentPartPolicy(IpnParserOptions.PathRuleFragment),
                    IpnParserOptions.PathRuleFragment.Rules,
                    IpnParserOptions.PathRuleFragment.MoveRootCharacteristics,
                    CultureInfo.InvariantCulture,
                    importLog)
                .ApplyPathRules(resultDataImage.InspectionPlanTreeRoot);

            return resultDataImage;
        }

        /// <summary>
        /// Opens the stream, reads the first two non-empty lines as header and data columns, and
        /// closes the stream. The column checks and the three parsing passes then work only on the
        /// lists in memory.
        /// </summary>
        private ParsingResult CreateParsingResult(IInputSource source, ImportLog importLog)
        {
            var parsingResult = new ParsingResult();
            List<GeneralToken<string>> headerColumns;
            List<GeneralToken<string>> dataColumns;
            GeneralTokenProvider tokenProvider = CreateTokenProvider(true);
            // When the fragment gives no usable encoding, a default encoding is used. The helper
            // receives the import log as well.
            Encoding encoding = EncodingFragmentExtension.GetEncodingOrDefault(IpnParserOptions.EncodingFragment, importLog);

            using (Stream stream = source.GetInputAsStream())
            {
                // The reader keeps line numbers and positions, so each column token can later
                // point back to its place in the file for log messages and file position
                // information.
                using (var reader = new LineCountingReader(new StreamReader(stream, encoding), tokenProvider))
                {
                    // Get control data
                    headerColumns = GetLineColumns(reader, importLog);

                    //Sample file has no characters
                    if (headerColumns == null)
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Error, "The ipn file contains no control data", null, null, null);
                        return null;
                    }

                    // Get actual data
                    dataColumns = GetLineColumns(reader, importLog);

                    //Sample file has no measurements
                    if (dataColumns == null)
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Warning, "The ipn file contains no data", null, null, null);
                        return null;
                    }
                }
            }

            // More header columns than data columns is only a warning. Each parsing pass stops as
            // soon as the cursor reaches the data column count, so the extra headers are never
            // read.
            if (headerColumns.Count > dataColumns.Count && dataColumns.Count > 0)
            {
                importLog.AppendStandardFormatedLogItem(LogState.Warning, "Mismatch: Number of header columns is greater than provided number of data columns");
            }

            // More data columns than header columns is logged as an error, but parsing still goes
            // on. Every pass is bounded by the header count, so the extra data cells are never
            // read.
            if (headerColumns.Count < dataColumns.Count)
            {
                importLog.AppendStandardFormatedLogItem(LogState.Error, "Mismatch: Number of data columns is greater than provided number of header columns");
            }

            // These three passes all move parsingResult.ColumnIndex forward, which is why their
            // order is fixed.
            ParseControlData(headerColumns, dataColumns, parsingResult, importLog);
            ParseMeasuredValues(headerColumns, dataColumns, parsingResult, importLog);
            ParseCalculatedValues(headerColumns, dataColumns, parsingResult, importLog);

            return parsingResult;
        }

        /// <summary>
        /// Skips blank or whitespace-only lines and logs one warning if any were skipped. It then
        /// splits the next line at tabs into tokens that keep their file positions. It returns null
        /// at the end of the stream. For example, "a\t\tb" gives "a", "", "b", while a trailing tab
        /// as in "a\t" gives only "a".
        /// </summary>
        private static List<GeneralToken<string>> GetLineColumns(LineCountingReader reader, ImportLog importLog)
        {
            var result = new List<GeneralToken<string>>();
            // Ignore empty lines at the beginning
            bool emptyLinesDropped = false;
            GeneralToken<string> line;
            // A whitespace-only line never reaches the splitting step, so a returned line always
            // has at least one character and the result has at least one column.
            while (true)
            {
                line = reader.ReadLineToken();
                if (line == null || !string.IsNullOrWhiteSpace(line.Value))
                {
                    break;
                }

                emptyLinesDropped = true;
            }

            // The warning covers skipped lines before both the header line and the data line,
            // because this method is called once for each.
            if (emptyLinesDropped)
            {
                importLog.AppendStandardFormatedLogItem(LogState.Warning, "Ipn file contains empty lines!");
            }

            if (line == null)
            {
                return null;
            }

            // Each turn of the loop takes one field up to the next tab and then steps over that
            // tab. The loop ends when nothing is left, so nothing is produced after a final tab.
            LineLexingContext context = line.ToLineLexingContext();
            while (context.GetLength() != 0)
            {
                GeneralToken<string> val = ConsumeStringToTab(context);

                // Skips the tab that ended the field. At the end of the line there is no tab to
                // skip, so the start index is not moved.
                if (!context.IsEmpty())
                {
                    context.MoveStartIndex(1);
                }

                result.Add(val);
            }

            return result;
        }

        /// <summary>
        /// Returns the text from the current start up to the next tab, or up to the end of the
        /// line, and moves the start to that tab without consuming it. An immediate tab gives an
        /// empty token of length 0.
        /// </summary>
        private static GeneralToken<string> ConsumeStringToTab(LineLexingContext context)
        {
            int length;

            for (length = 0; length < context.GetLength(); length++)
            {
                if (context[length] == '\t')
                {
                    break;
                }
            }

            // The positions are read before MoveStartIndex, so the token points to where the field
            // starts and not to where it ends.
            int absFileStartPosition = context.GetAbsolutePosition();
            int fileStartPosition = context.GetLinePosition();
            string data = context.Substring(0, length);
            context.MoveStartIndex(length);

            return context.TokenProvider.Create(absFileStartPosition, context.GetLineNumber(), length, fileStartPosition, data);
        }

        /// <summary>
        /// Stores each header column and its data cell as control data until it reaches a header
        /// whose first space-separated part is a measured value key. It notes the DATA TYPE value
        /// on the way and then runs the data type check on that value, even when no DATA TYPE
        /// column exists.
        /// </summary>
        private void ParseControlData(List<GeneralToken<string>> headerColumns, List<GeneralToken<string>> dataColumns, ParsingResult parsingResult, ImportLog importLog)
        {
            parsingResult.ControlDates = new Dictionary<string, GeneralToken<string>>();
            parsingResult.ColumnIndex = 0;
            string dataType = null;

            while (parsingResult.ColumnIndex < headerColumns.Count)
            {
                // Only the first part matters here. For example, "DAY" and "Dach" stay control
                // data, while "D P1 X" or a bare "A" ends the section.
                string[] headerParts = headerColumns[parsingResult.ColumnIndex].Value.Split(' ');

                if (FixedIpnMeasuredValuesKeyMapping.Keys.Contains(headerParts[0]))
                {
                    break;
                }

                // Later columns with the same header text replace earlier ones. The index is known
                // to be valid for dataColumns because the check at the end of each turn stops the
                // loop once all data columns are used.
                parsingResult.ControlDates[headerColumns[parsingResult.ColumnIndex].Value] = dataColumns[parsingResult.ColumnIndex];
                parsingResult.ColumnIndex++;

                // Looks one column ahead of the one just stored. When the next header is exactly
                // "DATA TYPE" (case-sensitive here), its data cell becomes the type to check. The
                // DATA TYPE column itself is still stored as control data in the next turn.
                if (headerColumns.Count > parsingResult.ColumnIndex && // is there an data type column 
                    dataColumns.Count > parsingResult.ColumnIndex && // has the data line a value for it
                    headerColumns[parsingResult.ColumnIndex].Value == "DATA TYPE") // is the current header field data type
                {
                    dataType = dataColumns[parsingResult.ColumnIndex].Value;
                }

                // When the data line is shorter than the header line, this stops the loop at the
                // last data column and leaves ColumnIndex there. The later passes then see no data
                // and add nothing.
                if (headerColumns.Count > dataColumns.Count && parsingResult.ColumnIndex == dataColumns.Count)
                {
                    // If columns count mismatch: if all columns are read, break the control data loop.
                    break;
                }
            }

            // Runs after all control columns are read, so a DATA TYPE column anywhere in the
            // control section is taken into account. A null type counts as undefined.
            CheckDataType(IpnParserOptions.IpnFragment, dataType, importLog);
        }

        /// <summary>
        /// Decides whether the measurement is imported and logs why not. A null or blank type
        /// becomes the empty string and is looked up like any other type. A type that is in the
        /// ignored set is always dropped. A type in neither set is dropped only when
        /// ImportOtherDataTypes is off.
        /// </summary>
        private void CheckDataType(IpnFragment ipnSettings, string dataType, ImportLog importLog)
        {
            if (!ipnSettings.EnableDataTypeCheck)
            {
                return;
            }

            // Trimming lets a cell such as " Final " match a configured "Final". The set comparer
            // already ignores case.
            dataType = string.IsNullOrWhiteSpace(dataType) ? string.Empty : dataType.Trim();

            var isAllowedType = _AllowedTypes.Contains(dataType);
            var isIgnoredType = _IgnoredTypes.Contains(dataType);

            // This is checked apart from the allowed set, so listing a type in both sets still
            // ignores the measurement.
            if (isIgnoredType)
            {
                CreateImportLogMessageForIgnoredDataType(ipnSettings, dataType, importLog);
                _IgnoreMeasurement = true;
            }

            // An allowed type leaves the flag alone and logs nothing.
            if (!isAllowedType && !isIgnoredType)
            {
                // With ImportOtherDataTypes on, unknown and undefined types are still imported,
                // and only the log message below records them.
                if (!ipnSettings.ImportOtherDataTypes)
                {
                    _IgnoreMeasurement = true;
                }

                // The Ignore severity silences the message only. The import decision made above
                // still stands.
                if (IpnFragmentHelper.GetOnOtherDataTypeSeverity(ipnSettings) != DataTypeSeverity.Ignore)
                {
                    CreateImportLogMessageForUnknownOrUndefinedDataType(ipnSettings, dataType, importLog);
                }
            }
        }

        /// <summary>
        /// Logs, at the configured severity, that a measurement was dropped because of its type.
        /// The Ignore severity writes nothing.
        /// </summary>
        private void CreateImportLogMessageForIgnoredDataType(IpnFragment ipnSettings, string dataType, ImportLog importLog)
        {
            var severity = IpnFragmentHelper.GetOnIgnoredDataTypeSeverity(ipnSettings);
            if (severity == DataTypeSeverity.Ignore)
            {
                return;
            }

            string message = $"The measurement is not imported because its data type '{dataType}' is configured to be ignored.";
            importLog.AppendStandardFormatedLogItem(DataTypeSeverityToLogState(severity), message);
        }

        /// <summary>
        /// Picks one of four messages: an undefined (empty) type or an unknown named type, each
        /// phrased for whether the measurement is imported or not, depending on
        /// ImportOtherDataTypes. It is called only when the severity is not Ignore.
        /// </summary>
        private void CreateImportLogMessageForUnknownOrUndefinedDataType(IpnFragment ipnSettings, string dataType, ImportLog importLog)
        {
            var severity = IpnFragmentHelper.GetOnOtherDataTypeSeverity(ipnSettings);

            // CheckDataType has already turned a null or blank type into the empty string, so an
            // undefined type takes this branch.
            if (dataType.IsEmpty())
            {
                string message = ipnSettings.ImportOtherDataTypes
                    ? "Data type is undefined. The measurement will be imported."
                    : "The measurement is not imported because its data type is undefined.";
                importLog.AppendStandardFormatedLogItem(DataTypeSeverityToLogState(severity), message);
            }
            else
            {
                string message = ipnSettings.ImportOtherDataTypes
                    ? $"Data type '{dataType}' is unknown. The measurement will be imported."
                    : $"The measurement is not imported because its data type '{dataType}' is unknown.";
                importLog.AppendStandardFormatedLogItem(DataTypeSeverityToLogState(severity), message);
            }
        }

        /// <summary>
        /// Converts a configured severity to a log level. Callers return early on Ignore, but
        /// Ignore is still mapped to Info here so the switch covers that value too. Any other value
        /// throws.
        /// </summary>
        private LogState DataTypeSeverityToLogState(DataTypeSeverity severity)
        {
            switch (severity)
            {
                case DataTypeSeverity.Ignore:
                case DataTypeSeverity.Info:
                    return LogState.Info;
                case DataTypeSeverity.Warning:
                    return LogState.Warning;
                case DataTypeSeverity.Error:
                    return LogState.Error;
                default:
                    throw new ArgumentOutOfRangeException(nameof(severity), severity, null);
            }
        }

        /// <summary>
        /// Consumes columns while the header has at least three space-separated parts and the data
        /// line has a value for it. The first shorter header starts the calculated-value section.
        /// The third part takes everything after the second space, so "D P1 X Y" yields "D", "P1",
        /// "X Y".
        /// </summary>
        private void ParseMeasuredValues(IList<GeneralToken<string>> headerColumns, List<GeneralToken<string>> dataColumns, ParsingResult parsingResult, ImportLog importLog)
        {
            parsingResult.MeasuredValues = new List<MeasuredValue>();

            // Stops at the end of either list. The doc comment above covers the three-part rule
            // for headers.
            while (parsingResult.ColumnIndex < headerColumns.Count && parsingResult.ColumnIndex < dataColumns.Count)
            {
                List<GeneralToken<string>> headerParts = SplitGeneralTokenString(headerColumns[parsingResult.ColumnIndex], ' ', 3);

                if (headerParts.Count < 3)
                {
                    break;
                }

                // Replacing ',' with '.' turns "0,25" into "0.25", which is how the invariant
                // culture used later reads decimals.
                var data = GeneralTokenStringReplace(dataColumns[parsingResult.ColumnIndex], ",", ".");

                // With the option on, a cell such as "#12" becomes empty. The synthesis step then
                // skips it, so no value or attribute is stored, but the feature and characteristic
                // are still created.
                if (IpnParserOptions.IpnFragment.IsDataWithHashPrefixIgnored && data.Value.StartsWith("#"))
                {
                    data = data.CreateWithNewValueFrom("");
                }

                var measuredValue = new MeasuredValue
                {
                    Key = headerParts[0].Value,
                    MeasuringPointName = headerParts[1],
                    Extension = headerParts[2],
                    Value = data
                };

                parsingResult.MeasuredValues.Add(measuredValue);
                parsingResult.ColumnIndex++;

                // Same stopping rule as in the control pass. Once all data columns are used, the
                // cursor stays put and the calculated pass finds nothing to read.
                if (headerColumns.Count > dataColumns.Count && parsingResult.ColumnIndex == dataColumns.Count)
                {
                    // If columns count mismatch: if all measured columns are read, break the measured loop
                    break;
                }
            }
        }

        /// <summary>
        /// Consumes all remaining columns. A header "&lt;type&gt; &lt;name&gt;" uses the given
        /// type, and a bare "&lt;name&gt;" is treated as a deviation ("D"). The name is split on
        /// '.' into function and FName; a name without '.' has no FName.
        /// </summary>
        private void ParseCalculatedValues(IList<GeneralToken<string>> headerColumns, List<GeneralToken<string>> dataColumns, ParsingResult parsingResult, ImportLog importLog)
        {
            // Runs over every column still left after the measured pass. The calculated section
            // therefore starts at the first header with fewer than three space-separated parts.
            parsingResult.CalculatedValues = new List<CalculatedValue>();

            while (parsingResult.ColumnIndex < headerColumns.Count && parsingResult.ColumnIndex < dataColumns.Count)
            {
                // The header is split at every space without a limit, so the part count can be
                // checked. With more than two parts, only the first two are used.
                List<GeneralToken<string>> headerParts = SplitGeneralTokenString(headerColumns[parsingResult.ColumnIndex], ' ');
                var data = GeneralTokenStringReplace(dataColumns[parsingResult.ColumnIndex], ",", ".");

                // The warning gives a 1-based column number and the line and column of the header
                // in the file. For example, "B F1 extra" in the fifth column reports column 5 and
                // one ignored part.
                if (headerParts.Count > 2)
                {
                    importLog.AppendStandardFormatedLogItem(LogState.Warning,
                                                            string.Format(
                                                                "The header '{0}' in column {1} for a calculated value contains too many parts (max: 2, the last {2} parts are ignored).",
                                                                headerColumns[parsingResult.ColumnIndex].Value,
                                                                parsingResult.ColumnIndex + 1,
                                                                headerParts.Count - 2),
                                                            headerColumns[parsingResult.ColumnIndex].GetAbsoluteFilePositions()[0].LineNumber,
                                                            headerColumns[parsingResult.ColumnIndex].GetAbsoluteFilePositions()[0].Start + 1);
                }

                string calculatedValueType;
                GeneralToken<string> calculatedValueName;

                // A header without a space, such as "F1.N", is a deviation with the name "F1.N".
                // "B F1.N" gives type "B" and the same name.
                if (headerParts.Count == 1)
                {
                    calculatedValueType = "D";
                    calculatedValueName = headerParts[0];
                }
                else
                {
                    calculatedValueType = headerParts[0].Value;
                    calculatedValueName = headerParts[1];
                }

                // Split at every '.', so "F.N.M" gives "F", "N", "M". Only the first two pieces
                // are stored as CalcFunction and CalcFName.
                List<GeneralToken<string>> calculatedValueParts = SplitGeneralTokenString(calculatedValueName, '.');

                // Applies the same '#' rule as the measured pass, so an emptied cell makes the
                // synthesis step skip the value.
                if (IpnParserOptions.IpnFragment.IsDataWithHashPrefixIgnored && data.Value.StartsWith("#"))
                {
                    data = data.CreateWithNewValueFrom("");
                }

                var calculatedValue = new CalculatedValue
                {
                    CalcType = calculatedValueType,
                    CalcName = calculatedValueName,
                    CalcFunction = calculatedValueParts[0],
                    CalcFName = calculatedValueParts.Count > 1 ? calculatedValueParts[1] : null,
                    CalcValue = data
                };

                parsingResult.CalculatedValues.Add(calculatedValue);
                parsingResult.ColumnIndex++;

                // Stops at the last data column when the header line is longer than the data line.
                // Otherwise the loop ends at the end of the header list.
                if (headerColumns.Count > dataColumns.Count && parsingResult.ColumnIndex == dataColumns.Count)
                {
                    // If the columns don't match, we break when all columns are read.
                    break;
                }
            }
        }

        /// <summary>
        /// Splits a token at splitChar into tokens that keep their file positions. With a
        /// non-negative maxSplitCount, the separator that reaches that count is not split, and
        /// everything from the last split onward stays in the final part, so at most maxSplitCount
        /// parts come out. The default of -1 splits at every separator. Input without a separator
        /// gives one token holding the whole text.
        /// </summary>
        private static List<GeneralToken<string>> SplitGeneralTokenString(GeneralToken<string> token, char splitChar, int maxSplitCount = -1)
        {
            var result = new List<GeneralToken<string>>();
            int splitCount = 0;

            LineLexingContext context = token.ToLineLexingContext();

            int i;
            for (i = 0; i < context.GetLength(); i++)
            {
                if (context[i] == splitChar)
                {
                    splitCount++;

                    // Setting i to the full length makes the final substring below take the rest
                    // of the text, separators included.
                    if (maxSplitCount >= 0 && splitCount == maxSplitCount)
                    {
                        i = context.GetLength();
                        break;
                    }

                    // The part is cut before the context is moved past the separator, and the new
                    // start becomes position 0 for the next part.
                    result.Add(context.CreateSubstringToken(0, i));
                    context.MoveStartIndex(i + 1);
                    i = 0;
                }
            }

            // Adds the text after the last split. A text ending in the separator, or an empty
            // text, gives an empty last part.
            result.Add(context.CreateSubstringToken(0, i));

            return result;
        }

        /// <summary>
        /// Returns a copy of the token with the replaced text, so its file position information is
        /// kept for log messages and position info later.
        /// </summary>
        private static GeneralToken<string> GeneralTokenStringReplace(GeneralToken<string> token, string oldString, string newString)
        {
            string replaced = token.Value.Replace(oldString, newString);

            return token.CreateWithNewValueFrom(replaced);
        }

        /// <summary>
        /// Always builds the items on rootPart. The measurement is only attached when the data type
        /// check kept it, but it is still filled, so the code below runs the same way in both
        /// cases. After synthesis, missing limits and allowances are derived on the
        /// characteristics, and then the missing actual value or deviation is derived on each
        /// measurement value.
        /// </summary>
        private void IpnSynthesis(ParsingResult parsingResult, InspectionPlanTreeItem rootPart, ImportLog importLog)
        {
            var measurement = new MeasurementTreeItem();
            if (!_IgnoreMeasurement)
            {
                rootPart.AddMeasurement(measurement);
            }

            // Control data goes first because it also renames the root part. The measured values
            // go before the calculated values, so a calculated name that matches a measured
            // feature reuses that feature.
            ControlDatesSynthesis(parsingResult.ControlDates, rootPart, measurement, importLog);
            MeasuredValuesSynthesis(parsingResult.MeasuredValues, rootPart, measurement);
            CalculatedValuesSynthesis(parsingResult.CalculatedValues, rootPart, measurement);

            // Only items two levels below the root are supplemented. These are the characteristics
            // made from measured values. Calculated value items are direct children without
            // children of their own, so they are skipped.
            foreach (InspectionPlanTreeItem feature in rootPart.GetChildren())
            {
                foreach (InspectionPlanTreeItem featureCharacteristic in feature.GetChildren())
                {
                    SupplementCharacteristic(featureCharacteristic);
                }
            }

            // Runs after SupplementCharacteristic, so a target value can be used to derive the
            // missing actual value or deviation of a measurement value.
            foreach (var measurementValuePair in measurement.MeasurementValues)
            {
                SupplementValue(measurementValuePair);
            }
        }

        /// <summary>
        /// Copies each non-blank control cell onto the measurement under its mapped key, or under
        /// the raw header when no mapping exists. It renames the root part from the "GAUGE ID" cell
        /// and adds the measuring date. Each of the last two logs a warning when it can't be done.
        /// </summary>
        private static void ControlDatesSynthesis(Dictionary<string, GeneralToken<string>> controlDates, InspectionPlanTreeItem rootPart, MeasurementTreeItem measurement, ImportLog importLog)
        {
            foreach (KeyValuePair<string, GeneralToken<string>> item in controlDates)
            {
                // Keep non empty control data for header
                if (!string.IsNullOrWhiteSpace(item.Value.Value))
                {
                    // The mapping lookup ignores case, so "Gauge Id" is stored as GAUGEID. Replace
                    // means that two headers mapping to the same key leave only the value that
                    // comes later in dictionary order.
                    measurement.AttributeTemplates.Replace(_FixedIpnControlDataMapping.ContainsKey(item.Key) ? _FixedIpnControlDataMapping[item.Key] : item.Key, item.Value);
                }
            }

            // This lookup uses the raw header text, and the control dictionary is case-sensitive,
            // so only the exact header "GAUGE ID" renames the part. The value is trimmed, so "
            // 4711 " gives the name "4711".
            if (controlDates.TryGetValue("GAUGE ID", out GeneralToken<string> gaugeId) &&
                !string.IsNullOrEmpty(gaugeId.Value))
            {
                rootPart.Name = gaugeId.Value.Trim();
            }
            else
            {
                importLog.AppendStandardFormatedLogItem(LogState.Warning, "Did not find the name of the parent part in the measurement file!");
            }

            // On failure, no MeasuringDate attribute is added and only a warning is logged. The
            // "o" format writes the date and time in ISO 8601 round-trip form.
            if (TryCreateMeasuringDate(controlDates, out DateTime measuringDate))
            {
                measurement.AttributeTemplates.Replace(MeasuringDate, new BasicPositionalString(measuringDate.ToString("o")));
            }
            else
            {
                importLog.AppendStandardFormatedLogItem(LogState.Warning, "Could not create a valid measuring date!");
            }
        }

        /// <summary>
        /// Makes one feature per measuring point under the root and one characteristic per point
        /// and extension under that feature, reusing existing items by name. A non-blank value then
        /// becomes either a measurement value (deviation key) or an attribute of the
        /// characteristic. For example, "D P1 X" makes feature "P1" with characteristic "P1.X" and
        /// a deviation value, and "B P1 X" sets TargetValue on the same characteristic.
        /// </summary>
        private void MeasuredValuesSynthesis(List<MeasuredValue> measuredValues, InspectionPlanTreeItem rootPart, MeasurementTreeItem measurement)
        {
            foreach (MeasuredValue measuredValue in measuredValues)
            {
                // A point that is already present only gets the file positions of this header
                // added, so several columns for "P1" share one feature.
                if (rootPart.TryGetChild(measuredValue.MeasuringPointName.Value, out InspectionPlanTreeItem feature))
                {
                    feature.FilePositionInfos.AddRange(measuredValue.MeasuringPointName.GetAbsoluteFilePositions());
                }
                else
                {
                    feature = new InspectionPlanTreeItem(
                        InspectionPlanItemType.Characteristic,
                        measuredValue.MeasuringPointName);
                    feature.AddEntityRole("Feature");

                    rootPart.AddChild(feature);
                }

                // The characteristic's name joins the point name and the mapped extension. With a
                // custom mapping from "X" to "XPos", "D P1 X" gives "P1.XPos".
                string featureCharacteristicName = measuredValue.MeasuringPointName.Value + "." +
                                                   GetExtensionName(measuredValue.Extension.Value);

                // The lookup uses the name after mapping, so two raw extensions mapped to the same
                // name end up on one characteristic.
                if (feature.TryGetChild(featureCharacteristicName, out InspectionPlanTreeItem featureCharacteristic))
                {
                    featureCharacteristic.FilePositionInfos.AddRange(measuredValue.Extension.GetAbsoluteFilePositions());
                }
                else
                {
                    featureCharacteristic = new InspectionPlanTreeItem(
                        InspectionPlanItemType.Characteristic,
                        measuredValue.Extension)
                    {
                        Name = featureCharacteristicName
                    };
                    featureCharacteristic.AddEntityRole("FeatureCharacteristic");

                    feature.AddChild(featureCharacteristic);
                }

                // Runs for both new and existing characteristics, so every column that touches a
                // characteristic adds the point's file positions to it.
                featureCharacteristic.FilePositionInfos.AddRange(measuredValue.MeasuringPointName.GetAbsoluteFilePositions());

                // A blank or emptied cell still leaves the feature and characteristic in the tree,
                // but adds no value.
                if (!string.IsNullOrWhiteSpace(measuredValue.Value.Value))
                {
                    // The key lookup ignores case, so "d P1 X" is also a deviation. Only the
                    // deviation becomes a measurement value, tied to the characteristic with the
                    // cell's first file position.
                    if (FixedIpnMeasuredValuesKeyMapping.TryGetValue(measuredValue.Key, out string attributeTemplate) &&
                        attributeTemplate == Deviation)
                    {
                        var measurementValue = new MeasurementValueTreeItem();
                        measurementValue.FilePositionInfos.Add(measuredValue.Value.GetAbsoluteFilePositions().FirstOrDefault());
                        measurementValue.AttributeTemplates.Replace(Deviation, measuredValue.Value);
                        measurement.MeasurementValues.Add(featureCharacteristic, measurementValue);
                    }
                    else
                    {
                        // Known keys such as "US" become UpperLimitValue. Unknown keys are stored
                        // under the raw key text.
                        featureCharacteristic.AttributeTemplates.Replace(
                            FixedIpnMeasuredValuesKeyMapping.ContainsKey(measuredValue.Key)
                                ? FixedIpnMeasuredValuesKeyMapping[measuredValue.Key]
                                : measuredValue.Key,
                            measuredValue.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Makes one item per calculated name directly under the root, with both the feature role
        /// and the characteristic role, and reuses any child with that exact name. A deviation type
        /// becomes a measurement value. Any other type becomes an attribute, together with Function
        /// and FName.
        /// </summary>
        private static void CalculatedValuesSynthesis(List<CalculatedValue> calculatedValues, InspectionPlanTreeItem rootPart, MeasurementTreeItem measurement)
        {
            foreach (CalculatedValue calculatedValue in calculatedValues)
            {
                // This also matches features made by the measured pass, because the lookup goes
                // only by name. Such a reused item then keeps the roles it had.
                if (rootPart.TryGetChild(calculatedValue.CalcName.Value, out InspectionPlanTreeItem feature))
                {
                    feature.FilePositionInfos.AddRange(calculatedValue.CalcName.GetAbsoluteFilePositions());
                }
                else
                {
                    // The token keeps the full name, such as "F.N". It is not split into function
                    // and FName.
                    feature = new InspectionPlanTreeItem(
                        InspectionPlanItemType.Characteristic,
                        calculatedValue.CalcName);
                    feature.AddEntityRole("Feature");
                    feature.AddEntityRole("FeatureCharacteristic");
                    rootPart.AddChild(feature);
                }

                // Blank or emptied cells leave the item in the tree without a value or Function
                // and FName attributes.
                if (!string.IsNullOrWhiteSpace(calculatedValue.CalcValue.Value))
                {
                    // A bare header such as "F1.N" was typed as "D" when the columns were parsed,
                    // so it lands here as a deviation value.
                    if (FixedIpnMeasuredValuesKeyMapping.TryGetValue(calculatedValue.CalcType, out string attributeTemplate) &&
                        attributeTemplate == Deviation)
                    {
                        var measurementValue = new MeasurementValueTreeItem();
                        measurementValue.FilePositionInfos.Add(calculatedValue.CalcValue.GetAbsoluteFilePositions().FirstOrDefault());
                        measurementValue.AttributeTemplates.Replace(Deviation, calculatedValue.CalcValue);
                        measurement.MeasurementValues.Add(feature, measurementValue);
                    }
                    else
                    {
                        // Function and FName are stored only in this branch. For example, "B F1.N"
                        // with data "3.5" gives TargetValue "3.5", Function "F1" and FName "N",
                        // while a deviation column gets neither.
                        feature.AttributeTemplates.Replace(FixedIpnMeasuredValuesKeyMapping.ContainsKey(calculatedValue.CalcType)
                                                               ? FixedIpnMeasuredValuesKeyMapping[calculatedValue.CalcType]
                                                               : calculatedValue.CalcType,
                                                           calculatedValue.CalcValue);
                        feature.AttributeTemplates.Replace(Function, calculatedValue.CalcFunction);
                        if (calculatedValue.CalcFName != null)
                        {
                            feature.AttributeTemplates.Replace(FName, calculatedValue.CalcFName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the date from the DAY, MO, YR, HR, MIN and SEC control cells. Any cell that is
        /// missing falls back to the same part of the current local time. It returns false when any
        /// present cell isn't an integer, and then the output keeps the current time it was first
        /// set to.
        /// </summary>
        private static bool TryCreateMeasuringDate(Dictionary<string, GeneralToken<string>> controlDates, out DateTime measuringDate)
        {
            var allControlDatesParsed = true;
            // These current-time parts are the fallbacks, and their ToString results are parsed
            // like real cells.
            int day = DateTime.Now.Day;
            int month = DateTime.Now.Month;
            int year = DateTime.Now.Year;
            int hour = DateTime.Now.Hour;
            int minute = DateTime.Now.Minute;
            int seconds = DateTime.Now.Second;

            // Set first so the out parameter holds a value even when parsing fails and the later
            // assignment is skipped.
            measuringDate = new DateTime(year, month, day, hour, minute, seconds);

            allControlDatesParsed &= int.TryParse(
                controlDates.ContainsKey(Day) ? controlDates[Day].Value : day.ToString(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out day);
            allControlDatesParsed &= int.TryParse(
                controlDates.ContainsKey(Month) ? controlDates[Month].Value : month.ToString(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out month);
            // The year is handled apart from the other parts because a parsed value may still need
            // the century added.
            if (int.TryParse(
                controlDates.ContainsKey(Year) ? controlDates[Year].Value : year.ToString(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out year))
            {

                // A value below 100 gets 2000 added, so a two-digit year is read as a year in the
                // 2000s. A value of 100 or more is used as it stands.
                if (year < 100)
                {
                    year += 2000;
                }
            }
            else
            {
                allControlDatesParsed = false;
            }

            allControlDatesParsed &= int.TryParse(
                controlDates.ContainsKey(Hour) ? controlDates[Hour].Value : hour.ToString(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out hour);
            allControlDatesParsed &= int.TryParse(
                controlDates.ContainsKey(Minute) ? controlDates[Minute].Value : minute.ToString(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out minute);
            allControlDatesParsed &= int.TryParse(
                controlDates.ContainsKey(Seconds) ? controlDates[Seconds].Value : seconds.ToString(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out seconds);

            // Only when all six parts parsed is the date rebuilt from the file's values. The
            // DateTime constructor then checks that the parts form a real date and time.
            if (allControlDatesParsed)
            {
                measuringDate = new DateTime(year, month, day, hour, minute, seconds);
            }

            return allControlDatesParsed;
        }

        /// <summary>
        /// Falls back to the extension as written when the custom mapping has no entry for it.
        /// </summary>
        private string GetExtensionName(string extension)
        {
            if (_CustomExtensionMapping.TryGetValue(extension, out string customExtenstionName))
            {
                return customExtenstionName;
            }

            return extension;
        }

        /// <summary>
        /// Fills only missing attributes. Allowances are derived from limits first, and limits are
        /// then derived from allowances, so whichever pair is given completes the other. Example:
        /// target 10 and upper limit 10.5 give an upper allowance of 0.5. Target 10 and lower limit
        /// 9.8 give a lower allowance of -0.2.
        /// </summary>
        private static void SupplementCharacteristic(InspectionPlanTreeItem featureCharacteristic)
        {
            #region Allowance

            // Each step runs only when its target attribute is missing, so values from the file
            // are never overwritten. When an operand is missing or not usable, the helper yields
            // null and nothing is set.
            if (!featureCharacteristic.AttributeTemplates.Contains(UpperAllowance))
            {
                IPositionalString upperAllowance = ImportParserHelper.PositionalStringMappingDecimalOperation(
                    featureCharacteristic.AttributeTemplates,
                    UpperLimitValue,
                    featureCharacteristic.AttributeTemplates,
                    TargetValue,
                    (x, y) => x - y);
                if (upperAllowance != null)
                {
                    featureCharacteristic.AttributeTemplates.Initialize(UpperAllowance, upperAllowance);
                }
            }

            if (!featureCharacteristic.AttributeTemplates.Contains(LowerAllowance))
            {
                IPositionalString lowerAllowance = ImportParserHelper.PositionalStringMappingDecimalOperation(
                    featureCharacteristic.AttributeTemplates,
                    TargetValue,
                    featureCharacteristic.AttributeTemplates,
                    LowerLimitValue,
                    (x, y) => y - x);
                if (lowerAllowance != null)
                {
                    featureCharacteristic.AttributeTemplates.Initialize(LowerAllowance, lowerAllowance);
                }
            }

            // Runs after the allowance steps. For example, a target of 5 with an upper allowance
            // of 0.3 and no limits gives an upper limit of 5.3, and a lower allowance of -0.2
            // gives a lower limit of 4.8.
            if (!featureCharacteristic.AttributeTemplates.Contains(UpperLimitValue))
            {
                IPositionalString upperLimitValue = ImportParserHelper.PositionalStringMappingDecimalOperation(
                    featureCharacteristic.AttributeTemplates,
                    UpperAllowance,
                    featureCharacteristic.AttributeTemplates,
                    TargetValue,
                    (x, y) => x + y);
                if (upperLimitValue != null)
                {
                    featureCharacteristic.AttributeTemplates.Initialize(UpperLimitValue, upperLimitValue);
                }
            }

            if (!featureCharacteristic.AttributeTemplates.Contains(LowerLimitValue))
            {
                IPositionalString lowerLimitValue = ImportParserHelper.PositionalStringMappingDecimalOperation(
                    featureCharacteristic.AttributeTemplates,
                    LowerAllowance,
                    featureCharacteristic.AttributeTemplates,
                    TargetValue,
                    (x, y) => x + y);
                if (lowerLimitValue != null)
                {
                    featureCharacteristic.AttributeTemplates.Initialize(LowerLimitValue, lowerLimitValue);
                }
            }

            #endregion
        }

        /// <summary>
        /// Derives whichever of actual value and deviation is missing from the other one and the
        /// characteristic's target. The values built in this file carry only Deviation, so the
        /// first branch is the one that applies to them. Nothing happens when both or neither are
        /// present.
        /// </summary>
        private static void SupplementValue(KeyValuePair<InspectionPlanTreeItem, MeasurementValueTreeItem> measurementValuePair)
        {
            InspectionPlanTreeItem featureCharacteristic = measurementValuePair.Key;
            MeasurementValueTreeItem measurementValue = measurementValuePair.Value;

            // Actual value is target plus deviation. For example, a target of 20 and a deviation
            // of -0.1 give 19.9. Without a target on the characteristic, the helper yields null
            // and no actual value is added.
            if (!measurementValue.AttributeTemplates.Contains(ActualValue) && measurementValue.AttributeTemplates.Contains(Deviation))
            {
                IPositionalString actualValue = ImportParserHelper.PositionalStringMappingDecimalOperation(
                    featureCharacteristic.AttributeTemplates,
                    TargetValue,
                    measurementValue.AttributeTemplates,
                    Deviation,
                    (x, y) => x + y);
                if (actualValue != null)
                {
                    measurementValue.AttributeTemplates.Add(ActualValue, actualValue);
                }
            }
            else if (measurementValue.AttributeTemplates.Contains(ActualValue) && !measurementValue.AttributeTemplates.Contains(Deviation))
            {
                // The lambda gets the target first and the actual value second, so y - x is actual
                // minus target. For example, an actual value of 20.3 and a target of 20 give a
                // deviation of 0.3.
                IPositionalString deviation = ImportParserHelper.PositionalStringMappingDecimalOperation(
                    featureCharacteristic.AttributeTemplates,
                    TargetValue,
                    measurementValue.AttributeTemplates,
                    ActualValue,
                    (x, y) => y - x);
                if (deviation != null)
                {
                    measurementValue.AttributeTemplates.Add(Deviation, deviation);
                }
            }
        }
    }
}
