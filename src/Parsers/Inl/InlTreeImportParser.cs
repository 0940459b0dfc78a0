/*
 * Reads one text source line by line and builds an inspection-plan tree from it. The tree has one
 * part root and one measurement, and each "NAME" line adds a feature characteristic with X, Y, Z
 * and N sub-characteristics plus their measured values. Lines whose key starts with "$" become
 * measurement attribute templates instead. After the read loop, DoParse adds file properties and
 * global variables, then runs template mapping, the mandatory-field check and path rules in that
 * order, and returns the resulting image. VectorLength supplies the vector lengths used for N
 * values, and the string constants name the template keys that SuggestedMappingValues offers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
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

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Inl
{
    public class InlTreeImportParser : TreeImportParserBase
    {
        #region Fields

        /// <summary>
        /// Entity roles this parser assigns: "Feature" for the characteristic built from each NAME
        /// line and "FeatureCharacteristic" for each of its four axis children.
        /// </summary>
        public static readonly string[] SupportedEntityRoles = { "Feature", "FeatureCharacteristic" };

        /// <summary>
        /// Every template key this parser can produce, each of which SuggestedMappingValues turns
        /// into a mapping expression. The upper-case entries only get values when the file has a
        /// matching "$KEY:" line, because those lines set measurement templates under the key
        /// without its "$".
        /// </summary>
        public static readonly string[] SupportedTemplateAttributeIdentifiers =
        {
            MeasModel,
            MeasTool,
            MeasRemark,
            MeasJobNum,
            PartPartNum,
            MeasProdNum,
            MeasDate,
            MeasTime,
            MeasSystem,
            MeasType,
            MeasBuildLevel,
            MeasDataType,
            CharXPosition,
            CharYPosition,
            CharZPosition,
            CharXDirection,
            CharYDirection,
            CharZDirection,
            CharTargetValue,
            CharLowerAllowance,
            CharUpperAllowance,
            CharEntryType,
            ValDeviation,
            ValActual
        };

        /// <summary>
        /// Measurement-level keys; a header line sets them only if the text after "$" is exactly
        /// this key, since the key is stored as written in the file.
        /// </summary>
        public const String MeasModel = "MODEL";
        public const String MeasTool = "TOOL";
        public const String MeasRemark = "REMARK";
        public const String MeasJobNum = "JOBNUM";
        public const String PartPartNum = "PARTNUM";
        public const String MeasProdNum = "PRODNUM";
        public const String MeasDate = "DATE";
        public const String MeasTime = "TIME";
        public const String MeasSystem = "MEASSYS";
        public const String MeasType = "TYPE";
        public const String MeasBuildLevel = "BLDLEVEL";
        public const String MeasDataType = "DATATYPE";
        /// <summary>
        /// Characteristic-level keys: positions, directions and entry type go on the feature, and
        /// target value and allowances go on its axis children.
        /// </summary>
        public const String CharXPosition = "XPosition";
        public const String CharYPosition = "YPosition";
        public const String CharZPosition = "ZPosition";
        public const String CharXDirection = "XDirection";
        public const String CharYDirection = "YDirection";
        public const String CharZDirection = "ZDirection";
        public const String CharTargetValue = "TargetValue";
        public const String CharLowerAllowance = "LowerAllowance";
        public const String CharUpperAllowance = "UpperAllowance";
        public const String CharEntryType = "CharEntryType";
        /// <summary>
        /// Value-level keys written onto each MeasurementValueTreeItem.
        /// </summary>
        public const String ValDeviation = "Deviation";
        public const String ValActual = "Actual";

        #endregion

        #region Properties

        /// <summary>
        /// Builds a new de-duplicated set on each read. It holds one system expression per
        /// supported key and per file property, plus a combined date-time expression and an
        /// entry-type text, for callers to offer as mapping sources.
        /// </summary>
        public static IEnumerable<string> SuggestedMappingValues
        {
            get
            {
                var results = new HashSet<string>();

                foreach (var attributeIdentifier in SupportedTemplateAttributeIdentifiers)
                {
                    results.Add(ImportParserHelper.SysExp(attributeIdentifier));
                }

                foreach (var fileProperties in AttributeTemplateHelper.FileProperties)
                {
                    results.Add(ImportParserHelper.SysExp(fileProperties));
                }

                // Expression that merges the DATE and TIME measurement templates into one
                // date-time.
                results.Add("${ Combine( DateTime(DATE), DateTime(TIME) ) }");
                results.Add("Entry type: $" + CharEntryType);

                return results;
            }
        }

        /// <summary>
        /// Never null after construction, because the constructor falls back to default options, so
        /// DoParse dereferences it directly.
        /// </summary>
        private InlParserOptions InlParserOptions { get; }

        #endregion

        #region Ctors

        public InlTreeImportParser(IInputSource inputSource, Configuration referenceConfiguration, CatalogCollection referenceCatalogs,
            InlParserOptions options = null)
            : base(inputSource, referenceConfiguration, referenceCatalogs)
        {
            InlParserOptions = options ?? new InlParserOptions();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Requires a non-null log and exactly one source; otherwise an ArgumentNullException or
        /// ArgumentException is thrown before anything is read.
        /// </summary>
        protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null,
            bool generateHighlightInformation = false, INotifier notifier = null)
        {
            if (importLog == null) throw new ArgumentNullException("importLog");
            if (sources.Count != 1) throw new ArgumentException("there must be exactly one source!", "sources");

            var source = sources.First();

            // The part root is named after the source file name without extension, so
            // "C:\data\run1.inl" gives "run1". Every characteristic becomes a child of it, and the
            // single measurement collects all values of the file.
            var inspectionPlanRoot = new InspectionPlanTreeItem(InspectionPlanItemType.Part, Path.GetFileNameWithoutExtension(source.GetSourceFullName()), null);
            var measurement = new MeasurementTreeItem();
            inspectionPlanRoot.AddMeasurement(measurement);

            using (var stream = source.GetInputAsStream())
            using (var reader = new StreamReader(stream))
            {
                while (true)
                {
                    var line = reader.ReadLine();
                    if (line == null)
                        break;

                    // This first split on ':' only decides how to treat the line; a line without
                    // any colon yields one element and is ignored.
                    var values = line.Split(':');
                    if (values.Length > 1)
                    {
                        var key = values[0].Trim();
                        // Case-insensitive, so "name:" and "NAME:" both start a characteristic.
                        if (String.Equals("NAME", key, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                // Re-splits on ':' and spaces and drops empty entries, so the
                                // tokens become positional fields: index 0 is the key, 1 the name
                                // and 5 the entry type, and numeric fields are read by fixed index
                                // below. A line with too few tokens throws
                                // IndexOutOfRangeException, which the catch turns into a warning.
                                values = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                var characteristicItem = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, "", null) { Name = values[1] };
                                characteristicItem.AddEntityRole("Feature");
                                // The feature joins the root before any number is parsed, so a
                                // failure further down leaves it in the tree with whatever was set
                                // up to that point.
                                inspectionPlanRoot.AddChild(characteristicItem);

                                // These same positional strings serve as the feature's position
                                // templates and as the target values of the X, Y and Z children.
                                var characteristicXPosition = new BasicPositionalString(values[07], null); // X nominal
                                var characteristicYPosition = new BasicPositionalString(values[08], null); // Y nominal
                                var characteristicZPosition = new BasicPositionalString(values[09], null); // Z nominal

                                characteristicItem.AttributeTemplates.Replace(CharXPosition, characteristicXPosition);
                                characteristicItem.AttributeTemplates.Replace(CharYPosition, characteristicYPosition);
                                characteristicItem.AttributeTemplates.Replace(CharZPosition, characteristicZPosition);


                                // Direction tokens are stored as text and never parsed, so they
                                // need not be numeric.
                                characteristicItem.AttributeTemplates.Replace(CharXDirection, new BasicPositionalString(values[15], null));
                                characteristicItem.AttributeTemplates.Replace(CharYDirection, new BasicPositionalString(values[16], null));
                                characteristicItem.AttributeTemplates.Replace(CharZDirection, new BasicPositionalString(values[17], null));

                                // All four axis children are created for every feature; the
                                // entry-type branch below removes the ones that get no values
                                // unless CreateMissingCharacteristics is set.
                                var characteristicXItem = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, "", null) { Name = characteristicItem.Name + ".X" };
                                characteristicXItem.AddEntityRole("FeatureCharacteristic");
                                var characteristicYItem = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, "", null) { Name = characteristicItem.Name + ".Y" };
                                characteristicYItem.AddEntityRole("FeatureCharacteristic");
                                var characteristicZItem = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, "", null) { Name = characteristicItem.Name + ".Z" };
                                characteristicZItem.AddEntityRole("FeatureCharacteristic");
                                var characteristicNItem = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, "", null) { Name = characteristicItem.Name + ".N" };
                                characteristicNItem.AddEntityRole("FeatureCharacteristic");

                                characteristicItem.AddChild(characteristicXItem);
                                characteristicItem.AddChild(characteristicYItem);
                                characteristicItem.AddChild(characteristicZItem);
                                characteristicItem.AddChild(characteristicNItem);

                                characteristicXItem.AttributeTemplates.Initialize(CharTargetValue, characteristicXPosition);
                                characteristicYItem.AttributeTemplates.Initialize(CharTargetValue, characteristicYPosition);
                                characteristicZItem.AttributeTemplates.Initialize(CharTargetValue, characteristicZPosition);


                                // Parsed with the invariant culture, so a decimal point is
                                // required: "1,5" fails with FormatException and the catch logs
                                // the line after the feature was already added.
                                var nominalX = Double.Parse(values[07], CultureInfo.InvariantCulture);
                                var nominalY = Double.Parse(values[08], CultureInfo.InvariantCulture);
                                var nominalZ = Double.Parse(values[09], CultureInfo.InvariantCulture);

                                var actualX = Double.Parse(values[11], CultureInfo.InvariantCulture);
                                var actualY = Double.Parse(values[12], CultureInfo.InvariantCulture);
                                var actualZ = Double.Parse(values[13], CultureInfo.InvariantCulture);


                                // The entry type decides which axes carry measured values. A
                                // letter other than N or C matches neither case, so the feature
                                // keeps all four children but gets no entry type and no values.
                                switch (values[5].ToUpperInvariant())
                                {
                                    // N: only the normal is measured. With
                                    // CreateMissingCharacteristics off, the X, Y and Z children
                                    // are removed and only N remains; with it on, those children
                                    // get values computed from the parsed coordinates.
                                    case "N":
                                        characteristicItem.AttributeTemplates.Initialize(CharEntryType, new BasicPositionalString("N", null));
                                        if (!InlParserOptions.InlFragment.CreateMissingCharacteristics)
                                        {
                                            characteristicItem.RemoveChild(characteristicXItem.Name);
                                            characteristicItem.RemoveChild(characteristicYItem.Name);
                                            characteristicItem.RemoveChild(characteristicZItem.Name);
                                        }
                                        else
                                        {
                                            var valueXItem = new MeasurementValueTreeItem();
                                            valueXItem.AttributeTemplates.Initialize(ValActual, new BasicPositionalString(values[11], null));
                                            // The deviation is actual minus nominal, rounded to
                                            // three decimals; for example, actual 10.2346 and
                                            // nominal 10.0 give "0.235".
                                            valueXItem.AttributeTemplates.Initialize(ValDeviation, new BasicPositionalString(Math.Round(actualX - nominalX, 3).ToString(CultureInfo.InvariantCulture), null));

                                            var valueYItem = new MeasurementValueTreeItem();
                                            valueYItem.AttributeTemplates.Initialize(ValActual, new BasicPositionalString(values[12], null));
                                            valueYItem.AttributeTemplates.Initialize(ValDeviation, new BasicPositionalString(Math.Round(actualY - nominalY, 3).ToString(CultureInfo.InvariantCulture), null));

                                            var valueZItem = new MeasurementValueTreeItem();
                                            valueZItem.AttributeTemplates.Initialize(ValActual, new BasicPositionalString(values[13], null));
                                            valueZItem.AttributeTemplates.Initialize(ValDeviation, new BasicPositionalString(Math.Round(actualZ - nominalZ, 3).ToString(CultureInfo.InvariantCulture), null));

                                            measurement.MeasurementValues.Add(characteristicXItem, valueXItem);
                                            measurement.MeasurementValues.Add(characteristicYItem, valueYItem);
                                            measurement.MeasurementValues.Add(characteristicZItem, valueZItem);
                                        }
                                        var valueNItem = new MeasurementValueTreeItem();
                                        // The N actual is the length of the actual point vector,
                                        // so (3, 4, 0) gives "5"; its deviation is copied from
                                        // token 19 as written.
                                        valueNItem.AttributeTemplates.Initialize(ValActual, new BasicPositionalString((Math.Round(VectorLength(actualX, actualY, actualZ), 3).ToString(CultureInfo.InvariantCulture)), null));
                                        valueNItem.AttributeTemplates.Initialize(ValDeviation, new BasicPositionalString(values[19], null));

                                        measurement.MeasurementValues.Add(characteristicNItem, valueNItem);
                                        // For N lines the lower allowance comes from token 23 and
                                        // the upper allowance from token 21.
                                        characteristicNItem.AttributeTemplates.Initialize(CharLowerAllowance, new BasicPositionalString(values[23], null));
                                        characteristicNItem.AttributeTemplates.Initialize(CharUpperAllowance, new BasicPositionalString(values[21], null));

                                        break;
                                    // C: each axis is measured. The N child is removed unless
                                    // CreateMissingCharacteristics is set, in which case its
                                    // values are derived as vector lengths.
                                    case "C":
                                        characteristicItem.AttributeTemplates.Initialize(CharEntryType, new BasicPositionalString("C", null));

                                        // These are parsed whatever the option, so a malformed
                                        // deviation token fails the line even when the N child is
                                        // later removed.
                                        var deviationX = Double.Parse(values[19], CultureInfo.InvariantCulture);
                                        var deviationY = Double.Parse(values[20], CultureInfo.InvariantCulture);
                                        var deviationZ = Double.Parse(values[21], CultureInfo.InvariantCulture);
                                        if (!InlParserOptions.InlFragment.CreateMissingCharacteristics)
                                        {
                                            characteristicItem.RemoveChild(characteristicNItem.Name);
                                        }
                                        else
                                        {
                                            var valueNItem2 = new MeasurementValueTreeItem();
                                            valueNItem2.AttributeTemplates.Initialize(ValActual, new BasicPositionalString((Math.Round(VectorLength(actualX, actualY, actualZ), 3).ToString(CultureInfo.InvariantCulture)), null));
                                            // Both N values are lengths and therefore never
                                            // negative; for example, deviations (0.3, -0.4, 0)
                                            // give "0.5".
                                            valueNItem2.AttributeTemplates.Initialize(ValDeviation, new BasicPositionalString((Math.Round(VectorLength(deviationX, deviationY, deviationZ), 3).ToString(CultureInfo.InvariantCulture)), null));
                                            measurement.MeasurementValues.Add(characteristicNItem, valueNItem2);
                                        }

                                        // Per-axis values take the actual and deviation tokens
                                        // verbatim (11–13 and 19–21), without recomputing the
                                        // difference from the nominal.
                                        var valueXItem2 = new MeasurementValueTreeItem();
                                        valueXItem2.AttributeTemplates.Initialize(ValActual, new BasicPositionalString(values[11], null));
                                        valueXItem2.AttributeTemplates.Initialize(ValDeviation, new BasicPositionalString(values[19], null));

                                        var valueYItem2 = new MeasurementValueTreeItem();
                                        valueYItem2.AttributeTemplates.Initialize(ValActual, new BasicPositionalString(values[12], null));
                                        valueYItem2.AttributeTemplates.Initialize(ValDeviation, new BasicPositionalString(values[20], null));

                                        var valueZItem2 = new MeasurementValueTreeItem();
                                        valueZItem2.AttributeTemplates.Initialize(ValActual, new BasicPositionalString(values[13], null));
                                        valueZItem2.AttributeTemplates.Initialize(ValDeviation, new BasicPositionalString(values[21], null));

                                        measurement.MeasurementValues.Add(characteristicXItem, valueXItem2);
                                        measurement.MeasurementValues.Add(characteristicYItem, valueYItem2);
                                        measurement.MeasurementValues.Add(characteristicZItem, valueZItem2);

                                        // Allowances by axis: upper from tokens 23–25, lower from
                                        // tokens 27–29.
                                        characteristicXItem.AttributeTemplates.Initialize(CharLowerAllowance, new BasicPositionalString(values[27], null));
                                        characteristicXItem.AttributeTemplates.Initialize(CharUpperAllowance, new BasicPositionalString(values[23], null));
                                        characteristicYItem.AttributeTemplates.Initialize(CharLowerAllowance, new BasicPositionalString(values[28], null));
                                        characteristicYItem.AttributeTemplates.Initialize(CharUpperAllowance, new BasicPositionalString(values[24], null));
                                        characteristicZItem.AttributeTemplates.Initialize(CharLowerAllowance, new BasicPositionalString(values[29], null));
                                        characteristicZItem.AttributeTemplates.Initialize(CharUpperAllowance, new BasicPositionalString(values[25], null));

                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure on a NAME line, such as a short line or an
                                // unparsable number, becomes a warning containing the raw line,
                                // and parsing continues with the next line.
                                importLog.AppendStandardFormatedLogItem(LogState.Warning, "Error parsing data line: '" + line + "':" + Environment.NewLine + ex.Message);
                            }
                        }
                        else
                        {
                            // Only keys with a leading "$" are used here; other non-NAME keys are
                            // ignored.
                            if (key.StartsWith("$"))
                            {
                                // Rejoins everything after the first colon so values containing
                                // colons survive; for example, "$TIME: 12:30:05" gives key "TIME"
                                // and value "12:30:05". Replace lets a later line with the same
                                // key override an earlier one.
                                var value = String.Join(":", values.Skip(1)).Trim();
                                measurement.AttributeTemplates.Replace(key.Substring(1), new BasicPositionalString(value, null));
                            }
                        }
                    }
                }
            }
            // Added after reading, so file properties and global variables are present as
            // templates on the root when mapping runs.
            AttributeTemplateHelper.AddFileProperties(inspectionPlanRoot, source);
            AttributeTemplateHelper.AddGlobalVariables(inspectionPlanRoot, context.GetGlobalVariables());

            var result = new TreeDataImage()
            {
                InspectionPlanTreeRoot = inspectionPlanRoot
            };

            // Mapping turns templates into attributes against the reference configuration and
            // catalogs; it runs before the mandatory-field check, so that check sees the mapped
            // attributes.
            var templateAttributeMapper = new TemplateAttributeMapper(result, InlParserOptions.MappingFragment.Mappings, ReferenceConfiguration, ReferenceCatalogs,
                InlParserOptions.MappingFragment.Automap, CultureInfo.InvariantCulture, importLog);
            templateAttributeMapper.Run(null);

            var mandatoryFieldsHandler =
                new MandatoryFieldsHandler(InlParserOptions.MandatoryFieldFragment.MandatoryFields, result.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, importLog);
            mandatoryFieldsHandler.CheckMandatoryFields();

            var pathRuleHandler = new PathRuleHandler(context.GetTargetPath(), PathRuleFragmentHelper.GetParentPartPolicy(InlParserOptions.PathRuleFragment),
                InlParserOptions.PathRuleFragment.Rules, InlParserOptions.PathRuleFragment.MoveRootCharacteristics, CultureInfo.InvariantCulture, importLog);
            // Path rules may return a different root node, so the result's root is reassigned
            // rather than modified in place.
            result.InspectionPlanTreeRoot = pathRuleHandler.ApplyPathRules(result.InspectionPlanTreeRoot);

            return result;
        }

        /// <summary>
        /// The length of a vector, kept out of DoParse so that only the lines that need it load
        /// PresentationCore (which Mono lacks).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static double VectorLength(double x, double y, double z)
        {
            // Euclidean length, sqrt(x² + y² + z²).
            return new System.Windows.Media.Media3D.Vector3D(x, y, z).Length;
        }

        #endregion
    }
}
