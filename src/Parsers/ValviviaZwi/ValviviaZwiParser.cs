/*
 * Parses a line-based text format into an inspection plan tree plus measurements. Lines starting
 * with 't' open a measurement and fill its attributes, lines starting with 'd' add a
 * characteristic per named point and value column, and any other line is logged and skipped.
 * DoParse drives everything: it may convert the single input through external tools, reads it line
 * by line, and hands each line's tokens to the header or data helpers. It then runs template
 * attribute mapping, mandatory field checks and path rules over the finished tree. The only
 * instance state is the options, which SynthesizeData reads through GetExtensionName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Common;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using System.ComponentModel;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using static Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments.ExternalToolsFragment;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.ValviviaZwi
{
    /// <summary>
    /// Parser for a simple character separated text file with measurement data in the ValviviaZwi format.
    /// </summary>
    public class ValviviaZwiParser : TreeImportParserBase
    {
        #region Attribute template identifiers

        /// <summary>
        /// Key for the leading token of a header line at index 0 of HeaderLineEntries; it is never
        /// stored as an attribute because SynthesizeHeader starts at index 1.
        /// </summary>
        public const string MeasurementIdentifier = "Messungsschluesselwort"; // t...
        public const string Batch = "Identnummer";
        public const string Date = "DATE";
        public const string Time = "TIME";
        public const string Line = "Linie";
        public const string ToolNumber = "Werkzeugnummer";
        public const string Shift = "Schicht";
        public const string Subgroup1 = "Untergruppe1";
        public const string Subgroup2 = "Untergruppe2";
        public const string Subgroup3 = "Untergruppe3";
        public const string Subgroup4 = "Untergruppe4";
        public const string VariantCoding = "Variantencodierung";
        /// <summary>
        /// Position 12 of a header line; ParseHeaderLine keeps the fields from here on only when
        /// the token at that position is exactly "p".
        /// </summary>
        public const string OptionalParameterIdentifier = "OptionaleParameterSchluesselwort"; // p
        public const string Batch2 = "Identnummer2";
        public const string Line2 = "Linie2";
        /// <summary>
        /// Leading token of a data line; SynthesizeData skips it and uses index 1, the point name,
        /// to find or create the feature.
        /// </summary>
        public const string MeasuringPointIdentifier = "MesspunktSchluesselwort"; // d...
        public const string MeasuringPointName = "Messpunktbezeichnung";
        public const string X = "X";
        public const string Y = "Y";
        public const string Z = "Z";
        public const string Pos = "POS";
        public const string Ang = "ANG";
        public const string Dia = "Dia";
        public const string Dmin = "Dmin";
        public const string Dmax = "Dmax";
        public const string Dist = "Dist";
        public const string Win = "Win";
        public const string F = "F";
        /// <summary>
        /// Attribute key under which SynthesizeData stores each value token on a measurement value;
        /// it is not a column of either line kind.
        /// </summary>
        public const string Deviation = "Deviation";

        #endregion

        /// <summary>
        /// SynthesizeData tags points with the first role and their value children with the second.
        /// </summary>
        public static readonly String[] SupportedEntityRoles = { "Feature", "FeatureCharacteristic" };

        /// <summary>
        /// The header fields after the identifier, minus the "p" marker, plus Deviation: the
        /// attribute keys this parser writes, which feed SuggestedMappingValues.
        /// </summary>
        public static readonly string[] SupportedTemplateAttributeIdentifiers = 
                                        { 
                                            Batch, Date, Time, Line, ToolNumber, Shift,
                                            Subgroup1, Subgroup2, Subgroup3, Subgroup4, VariantCoding,
                                            Batch2, Line2, Deviation
                                        };

        /// <summary>
        /// Builds a new set on every read from the supported identifiers and the file properties,
        /// each passed through ImportParserHelper.SysExp; the set drops any repeats.
        /// </summary>
        public static HashSet<String> SuggestedMappingValues
        {
            get
            {
                HashSet<String> sourceValues = new HashSet<String>();
                foreach (string attributeName in SupportedTemplateAttributeIdentifiers)
                {
                    sourceValues.Add(ImportParserHelper.SysExp(attributeName));
                }

                foreach (string fileAttribute in AttributeTemplateHelper.FileProperties)
                {
                    sourceValues.Add(ImportParserHelper.SysExp(fileAttribute));
                }

                return sourceValues;
            }
        }

        /// <summary>
        /// Header fields by position: SynthesizeHeader stores the token at index i under the entry
        /// at index i, and ParseHeaderLine caps a line at these fifteen entries.
        /// </summary>
        public static readonly List<string> HeaderLineEntries = new List<string> 
                                        { 
                                            MeasurementIdentifier,
                                            // According to the user book the entries after the measurement identifier are optional.
                                            Batch, Date, Time, Line, ToolNumber, Shift,
                                            Subgroup1, Subgroup2, Subgroup3, Subgroup4, VariantCoding,
                                            OptionalParameterIdentifier, Batch2, Line2
                                        };

        /// <summary>
        /// Data fields by position: index 1 names the point and indexes 2 to 12 become
        /// characteristics, so a line keeps at most thirteen tokens.
        /// </summary>
        public static readonly List<string> DataLineEntries = new List<string> 
                                        {
                                            MeasuringPointIdentifier,
                                            MeasuringPointName, X, Y, Z, Pos,
                                            Ang, Dia, Dmin, Dmax, Dist,
                                            Win, F
                                        };


        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger("ValviviaZwiParser");

        /// <summary>
        /// Built-in extension names matched ignoring case; each key maps to itself, so a lookup of
        /// "pos" returns "POS".
        /// </summary>
        private static readonly Dictionary<string, string> ValviviaZwiExtensionMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "X", "X" },
            { "Y", "Y" },
            { "Z", "Z" },
            { "POS", "POS" },
            { "ANG", "ANG" },
            { "Dia", "Dia" },
            { "Dmin", "Dmin" },
            { "Dmax", "Dmax" },
            { "Dist", "Dist" },
            { "Win", "Win" },
            { "F", "F" }
        };


        public ValviviaZwiParser(
            IInputSource inputSource,
            Configuration referenceConfiguration,
            CatalogCollection referenceCatalogs,
            ValviviaZwiParserOptions options = null)
            : base(inputSource, referenceConfiguration, referenceCatalogs)
        {
            // A null options argument falls back to a fresh default instance, so
            // ValviviaZwiParserOptions is never null afterwards.
            ValviviaZwiParserOptions = options ?? GetDefaultOptions();
        }

        /// <summary>
        /// Set once in the constructor and never null; supplies the external tools, encoding,
        /// mappings, mandatory fields, path rules and custom extension names.
        /// </summary>
        private ValviviaZwiParserOptions ValviviaZwiParserOptions { get; }

        /// <summary>
        /// Returns a default-configured option that can be modified
        /// </summary>
        /// <returns></returns>
        public static ValviviaZwiParserOptions GetDefaultOptions()
        {
            return new ValviviaZwiParserOptions();
        }

        /// <summary>
        /// Returns an empty image without parsing when an external tool conversion fails. Otherwise
        /// the image root is whatever ApplyPathRules returns, which need not be the part built
        /// here.
        /// </summary>
        protected override TreeDataImage DoParse(
            IImportContext context,
            IReadOnlyCollection<IInputSource> sources,
            ImportLog importLog,
            CancelEventArgs e = null,
            bool generateHighlightInformation = false,
            INotifier notifier = null)
        {
            TreeDataImage image = new TreeDataImage();
            // The passed value is overwritten, so highlight information is produced unless an
            // external tool converted the input further down.
            generateHighlightInformation = true;

            // Use a file log if no log is given.
            if (importLog == null)
            {
                importLog = new ImportLog(ImportLogType.File);
            }

            // Only ONE input source is allowed:
            if (sources.Count != 1)
            {
                throw new ArgumentException("There must be exactly one source.", nameof(sources));
            }
            // Safe after the count check, which guarantees exactly one element.
            IInputSource parsedInputSource = sources.First();

            // Try to convert the input source using the configured external tools
            List<ExternalToolConfiguration> externalToolConfiguration = ValviviaZwiParserOptions.ExternalToolsFragment.ExternalToolConfigurations;
            List<IInputSource> externalSource = null;
            // Conversion runs only when at least one tool is configured; otherwise externalSource
            // stays null, which later skips the temporary file deletion.
            if (!externalToolConfiguration.IsNullOrEmpty())
            {
                InputSourceConverter inputSourceConverter = new InputSourceConverter();
                if (!inputSourceConverter.ConvertInputSource(
                    parsedInputSource,
                    externalToolConfiguration,
                    importLog,
                    out externalSource))
                {
                    _Log.Error("The conversion of the input source into the ValviviaZwi format failed.");
                    // A failed conversion ends the parse with an empty image; the failure goes to
                    // the class logger, while the converter itself received importLog.
                    return new TreeDataImage(); // Return empty list
                }

                if (!externalSource.IsNullOrEmpty())
                {
                    // Only the first converted source is parsed, but every converted file is
                    // deleted after reading. Highlight generation is switched off for converted
                    // input.
                    parsedInputSource = externalSource[0];
                    importLog.AppendStandardFormatedLogItem(LogState.Information, "The input source was converted to ValviviaZwi format.");
                    generateHighlightInformation = false;
                }
            }

            // Define the name for the part or component
            InspectionPlanTreeItem rootPart = new InspectionPlanTreeItem(
                                         InspectionPlanItemType.Part,
                                         Path.GetFileNameWithoutExtension(parsedInputSource.GetSourceFullName()));

            // Created after the conversion decision, so the flag it receives already reflects it.
            GeneralTokenProvider tokenProvider = CreateTokenProvider(generateHighlightInformation);
            System.Text.Encoding usedEncoding = ValviviaZwiParserOptions.EncodingFragment.GetEncodingOrDefault(importLog);

            using (Stream dataStream = parsedInputSource.GetInputAsStream())
            using (LineCountingReader f = new LineCountingReader(new StreamReader(dataStream, usedEncoding), tokenProvider))
            {
                // Data lines that precede the first header line add values to this initial
                // measurement, which the first header then fills rather than replacing.
                MeasurementTreeItem measurement = new MeasurementTreeItem();

                // -1 means no number has been read yet, so the first header's number is accepted
                // without a sequence check.
                int measurementNumber = -1;
                while (true)
                {
                    // Quit, if the file is empty, or the last line was read.
                    GeneralToken<string> lineToken = f.ReadLineToken();
                    if (lineToken == null)
                    {
                        break;
                    }

                    // The context is used to split all lines into single tokens.
                    LineLexingContext lineContext = LineLexingHelper.ToLineLexingContext(lineToken);

                    // Only the leading character decides the line kind, and the test is
                    // case-sensitive, so a line starting with 'T' falls into the warning branch.
                    if (lineToken.Value.StartsWith("t")) // Info header line
                    {
                        // Create new measurement, if the current measurement contains previous written header information and data
                        if (!measurement.AttributeTemplates.IsNullOrEmpty())
                        {
                            // A header closes the current measurement only if it already holds
                            // attributes. A header with no fields after its identifier leaves the
                            // templates empty, so the next header fills that same measurement.
                            rootPart.AddMeasurement(measurement);
                            measurement = new MeasurementTreeItem();
                        }

                        // Split the string of all attributes in the recently read line
                        List<GeneralToken<string>> headerParts = ParseHeaderLine(lineContext, importLog);
                        SynthesizeHeader(headerParts, measurement);

                        // Check prefixed measurement number for consecutive order
                        int actualNumber;
                        // headerParts[0] is the token starting with 't', and the rest of it is the
                        // number: "t7" gives 7, while "tx" or a bare "t" fails and logs a warning.
                        if (int.TryParse(headerParts[0].Value.Substring(1), out actualNumber))
                        {
                            if (measurementNumber >= 0)
                            {
                                // Example: after t3, t4 passes silently while t6 warns;
                                // measurementNumber then becomes 6, so t7 is expected next.
                                if (actualNumber != (measurementNumber + 1))
                                {
                                    importLog.AppendStandardFormatedLogItem(LogState.Warning,
                                        "No consecutive number is used for the measurement number!", lineToken.Line + 1);
                                }
                            }
                            measurementNumber = actualNumber;
                        }
                        else
                        {
                            importLog.AppendStandardFormatedLogItem(LogState.Warning,
                                "The measurement number (after 't') is missed!", lineToken.Line + 1);
                        }
                    }
                    else if (lineToken.Value.StartsWith("d")) // Measurement data line
                    {
                        List<GeneralToken<string>> dataParts = ParseDataLine(lineContext, importLog);
                        // Values go into whichever measurement is current, so each data line
                        // attaches to the most recent header.
                        SynthesizeData(dataParts, rootPart, measurement);
                    }
                    else
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Warning,
                            "This line is no header line (starts with 't') or data line (starts with 'd') and is ignored!", lineToken.Line + 1);
                    }
                }

                // Add the measurement value
                if (!measurement.AttributeTemplates.IsNullOrEmpty())
                {
                    // The last measurement has no following header to close it, so it is added
                    // here, again only when it has attributes.
                    rootPart.AddMeasurement(measurement);
                }
            }

            // Delete the file of the TEMP directory
            if (externalSource != null)
                foreach (var inputSource in externalSource)
                {
                    // Runs after the using block has disposed the reader and stream over the
                    // converted file.
                    File.Delete(inputSource.GetSourceFullName());
                }

            // Added before the mapping step, so these values are on the tree when
            // TemplateAttributeMapper reads it.
            AttributeTemplateHelper.AddFileProperties(rootPart, parsedInputSource);
            AttributeTemplateHelper.AddGlobalVariables(rootPart, context.GetGlobalVariables());
            image.InspectionPlanTreeRoot = rootPart;

            // Post-processing runs in a fixed order: mapping, then the mandatory field check on
            // the mapped root, then path rules.
            TemplateAttributeMapper templateAttributeMapper = new TemplateAttributeMapper(
                image,
                ValviviaZwiParserOptions.MappingFragment.Mappings,
                ReferenceConfiguration,
                ReferenceCatalogs,
                ValviviaZwiParserOptions.MappingFragment.Automap,
                CultureInfo.InvariantCulture,
                importLog);
            templateAttributeMapper.Run(e);

            MandatoryFieldsHandler mandatoryFieldsHandler =
            new
                MandatoryFieldsHandler(
                    ValviviaZwiParserOptions.MandatoryFieldFragment.MandatoryFields,
                    image.InspectionPlanTreeRoot,
                    CultureInfo.InvariantCulture,
                    importLog);

            mandatoryFieldsHandler.CheckMandatoryFields();

            PathRuleHandler pathRuleHandler =
            new
            PathRuleHandler(
                    context.GetTargetPath(),
                    PathRuleFragmentHelper.GetParentPartPolicy(ValviviaZwiParserOptions.PathRuleFragment),
                    ValviviaZwiParserOptions.PathRuleFragment.Rules,
                    ValviviaZwiParserOptions.PathRuleFragment.MoveRootCharacteristics,
                    CultureInfo.InvariantCulture,
                    importLog);

            // The root is replaced by the result of ApplyPathRules, so callers must read the tree
            // from the image, not from rootPart.
            image.InspectionPlanTreeRoot = pathRuleHandler.ApplyPathRules(image.InspectionPlanTreeRoot);

            return image;
        }

        /// <summary>
        /// Splits a header line at whitespace, except that '#' starts a fixed-width variant coding
        /// field: '#' plus the next nine characters become one token of those nine characters,
        /// spaces included. The token list is then trimmed to the layout of HeaderLineEntries.
        /// </summary>
        private static List<GeneralToken<string>> ParseHeaderLine(LineLexingContext lineContext, ImportLog importLog)
        {
            List<GeneralToken<string>> headerParts = new List<GeneralToken<string>>();

            while (lineContext.GetLength() != 0)
            {
                if (lineContext[0] == '#')
                {
                    // Needs '#' plus nine characters: "#ABC DEF12 rest" yields the token "ABC
                    // DEF12", and after trimming, parsing resumes at "rest".
                    if (lineContext.GetLength() >= 10)
                    {
                        headerParts.Add(lineContext.TokenProvider.Create(
                            lineContext.GetAbsolutePosition(),
                            lineContext.GetLineNumber(),
                            9,
                            lineContext.GetLinePosition(),
                            lineContext.Substring(1, 9)));

                        lineContext.MoveStartIndex(10);
                        lineContext.TrimLeft();
                        continue;
                    }

                    importLog.AppendStandardFormatedLogItem(LogState.Warning,
                        string.Format("The string for the variant coding (string prefix: #) contains less than 10 characters and is ignored!"),
                        lineContext.GetLineNumber() + 1, lineContext.GetLinePosition() + 1);

                    // A short '#' field swallows the rest of the line without adding a token, so
                    // any fields after it are lost.
                    LineLexingHelper.ConsumeStringToEnd(lineContext);
                    // continue to the next iteration, we are at the end of the context
                    continue;
                }

                GeneralToken<string> partToken = LineLexingHelper.ConsumeStringToWhitespace(lineContext);

                headerParts.Add(partToken);
                lineContext.TrimLeft();
            }

            // Delete all unspecified header parameters
            if ((headerParts.Count >= 13) && !(headerParts[12].Value.Equals("p")))
            {
                headerParts.RemoveRange(12, headerParts.Count - 12);
                importLog.AppendStandardFormatedLogItem(LogState.Warning, string.Format("All optional parameters for this measurement are ignored, because the identifier 'p' is missed!"), lineContext.GetLineNumber() + 1);
            }

            // Delete all additional header parameters
            if (headerParts.Count > HeaderLineEntries.Count)
            {
                headerParts.RemoveRange(HeaderLineEntries.Count, headerParts.Count - HeaderLineEntries.Count);
                importLog.AppendStandardFormatedLogItem(LogState.Warning, string.Format("The line contains more measurement parameters than specified for this format (additional parameters are ignored)!"), lineContext.GetLineNumber() + 1);
            }

            return headerParts;
        }

        /// <summary>
        /// Fields are matched by position only, so an omitted middle field shifts every later token
        /// into the next field's key.
        /// </summary>
        private static void SynthesizeHeader(List<GeneralToken<string>> headerParts, MeasurementTreeItem measurement)
        {
            for (int i = 1; i < headerParts.Count && i < ValviviaZwiParser.HeaderLineEntries.Count; i++)
            {
                measurement.AttributeTemplates.Replace(ValviviaZwiParser.HeaderLineEntries[i], headerParts[i]);
            }
        }

        /// <summary>
        /// Splits a data line at whitespace and rewrites any token containing ':' through
        /// PreProcessingDataPart before storing it. Tokens beyond thirteen are dropped with a
        /// warning.
        /// </summary>
        private static List<GeneralToken<string>> ParseDataLine(LineLexingContext lineContext, ImportLog importLog)
        {
            List<GeneralToken<string>> dataParts = new List<GeneralToken<string>>();

            while (lineContext.GetLength() != 0)
            {
                GeneralToken<string> partToken = LineLexingHelper.ConsumeStringToWhitespace(lineContext);
                if (partToken.Value.Contains(":"))
                {
                    partToken = PreProcessingDataPart(partToken);
                }
                dataParts.Add(partToken);
                lineContext.TrimLeft();
            }

            // Delete all additional data parameters.
            if (dataParts.Count > DataLineEntries.Count)
            {
                dataParts.RemoveRange(DataLineEntries.Count, dataParts.Count - DataLineEntries.Count);
                importLog.AppendStandardFormatedLogItem(LogState.Warning, string.Format("The line contains more measurement values than specified for this format (additional values are ignored)!"), lineContext.GetLineNumber() + 1);
            }

            return dataParts;
        }

        /// <summary>
        /// Turns a "deviation:value" token into a token holding only the deviation text, which is
        /// kept only when the part after the first colon is exactly "0". For example, "0.25:0"
        /// gives "0.25", while "0.25:1" gives an empty string that SynthesizeData later skips. The
        /// new token keeps the original start position and spans the text before the colon.
        /// </summary>
        private static GeneralToken<string> PreProcessingDataPart(GeneralToken<string> partToken)
        {
            LineLexingContext lineContext = LineLexingHelper.ToLineLexingContext(partToken);

            // --- Find the offset for the deviation (beginning)
            int colonIndex = 0;
            // Stops at the first colon; the caller passes only tokens that contain one, so the
            // loop always finds it.
            for (; colonIndex < lineContext.GetLength(); ++colonIndex)
            {
                if (lineContext[colonIndex] == ':')
                {
                    break;
                }
            }
            // --- Find the offset for the deviation (end)

            // Save the deviation part of the string for later
            int startIndex = lineContext.GetAbsolutePosition();
            int linePosition = lineContext.GetLinePosition();

            string deviation = lineContext.Substring(0, colonIndex);
            // Cut off the deviation section
            lineContext.MoveStartIndex(colonIndex + 1);

            // Assumes all characteristics are "on target"
            GeneralToken<string> manufacturingValue = LineLexingHelper.ConsumeStringToEnd(lineContext);

            // An exact string comparison, so "0.0" or "00" after the colon also clear the
            // deviation.
            if (!manufacturingValue.Value.Equals("0"))
            {
                deviation = string.Empty;
            }

            // Create a new string like a token and return
            return lineContext.TokenProvider.Create(
                startIndex,
                lineContext.GetLineNumber(),
                colonIndex,
                linePosition,
                deviation);
        }

        /// <summary>
        /// Needs at least the identifier and the point name. The point name at index 1 finds or
        /// creates a Feature under the root. Each non-empty value from index 2 on finds or creates
        /// a child named "&lt;point&gt;.&lt;extension&gt;", so point P1 with a value in the X
        /// column gives "P1.X". Repeated points add file positions to the existing items instead of
        /// creating new ones.
        /// </summary>
        private void SynthesizeData(List<GeneralToken<string>> dataParts, InspectionPlanTreeItem rootPart, MeasurementTreeItem measurement)
        {
            InspectionPlanTreeItem featureItem;

            if (dataParts.Count < 2)
            {
                return;
            }

            // Points are looked up by name directly under the root, so the same name in any
            // measurement reuses one feature.
            if (!rootPart.TryGetChild(dataParts[1].Value, out featureItem))
            {
                featureItem = new InspectionPlanTreeItem(
                    InspectionPlanItemType.Characteristic,
                    dataParts[1]);
                featureItem.AddEntityRole("Feature");
                rootPart.AddChild(featureItem);
            }
            else
            {
                featureItem.FilePositionInfos.AddRange(dataParts[1].GetAbsoluteFilePositions());
            }

            for (int i = 2; i < dataParts.Count && i < DataLineEntries.Count; i++)
            {
                // Empty values, such as a deviation token whose value part was not "0", create
                // neither a characteristic nor a measurement value.
                if (dataParts[i].Value.IsNullOrEmpty())
                {
                    continue;
                }

                // Set the feature characteristic
                InspectionPlanTreeItem featureCharacteristicItem;
                // Index i selects the column name from DataLineEntries, which GetExtensionName may
                // rename through the options.
                string extensionName = dataParts[1].Value + "." + GetExtensionName(DataLineEntries[i]);

                if (featureItem.TryGetChild(extensionName, out featureCharacteristicItem))
                {
                    featureCharacteristicItem.FilePositionInfos.AddRange(dataParts[i].GetAbsoluteFilePositions());
                }
                else
                {
                    // Created from the value token but named by extensionName, so the name depends
                    // on the point and column, not on the value.
                    featureCharacteristicItem = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, dataParts[i]) { Name = extensionName };
                    featureCharacteristicItem.AddEntityRole("FeatureCharacteristic");
                    featureItem.AddChild(featureCharacteristicItem);
                }

                // Add the new measurement value
                if (!string.IsNullOrEmpty(dataParts[i].Value))
                {
                    MeasurementValueTreeItem measurementValueTreeItem = new MeasurementValueTreeItem();
                    // Only the first file position of the value token is recorded on the
                    // measurement value.
                    measurementValueTreeItem.FilePositionInfos.Add(dataParts[i].GetAbsoluteFilePositions().FirstOrDefault());

                    // The raw value token is stored under the Deviation attribute; no number
                    // conversion happens here.
                    measurementValueTreeItem.AttributeTemplates.Replace(Deviation, dataParts[i]);
                    measurement.MeasurementValues.Add(featureCharacteristicItem, measurementValueTreeItem);
                }
            }
        }

        /// <summary>
        /// Resolves a column name in three steps: a custom mapping from the options wins, then the
        /// built-in table, and otherwise the name is returned unchanged.
        /// </summary>
        private string GetExtensionName(string extension)
        {
            String mappedName;

            // Check if the extension is already customized.
            // Otherwise try to replace it with default values from ValviviaZwiParser
            // By default we want to use the same extension as in the text file.

            if (ValviviaZwiParserOptions.ValviviaZwiFragment.CustomExtensionMapping.TryGetValue(extension, out mappedName))
            {
                return mappedName;
            }
            else if (ValviviaZwiExtensionMapping.TryGetValue(extension, out mappedName))
            {
                return mappedName;
            }
            else
            {
                return extension;
            }
        }
    }
}
