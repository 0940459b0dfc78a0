using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using PositionalString = Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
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
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog.Analysis;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog.Lexing;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog.Synthesis;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog
{
    public class MetrologParser : TreeImportParserBase
    {
        #region Constructors

        /// <summary>
        /// Initialize a new instance of the MetrologParser class.
        /// </summary>
        /// <param name="inputSource">The input source.</param>
        /// <param name="referenceConfiguration">The reference configuration.</param>
        /// <param name="referenceCatalogs">The reference catalogs.</param>
        /// <param name="options">The options.</param>
        public MetrologParser(IInputSource inputSource, Configuration referenceConfiguration, CatalogCollection referenceCatalogs, MetrologParserOptions options = null)
            : base(inputSource, referenceConfiguration, referenceCatalogs)
        {
            MetrologParserOptions = options ?? new MetrologParserOptions();          
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets SuggestedMappingValues
        /// </summary>
        public static HashSet<string> SuggestedMappingValues
        {
            // A new set is built on every access, so callers may modify the result without
            // affecting later calls.
            get
            {
                var result = new HashSet<string>();
                foreach (var value in SupportedTemplateAttributeIdentifiers)
                {
                    // Each identifier is passed through SysExp, covering the supported template
                    // attributes, the file properties and the current time.
                    result.Add(ImportParserHelper.SysExp(value));
                }
                foreach (var value in AttributeTemplateHelper.FileProperties)
                {
                    result.Add(ImportParserHelper.SysExp(value));
                }
                result.Add(ImportParserHelper.SysExp("CurrentTime"));
                return result;
            }
        }

        /// <summary>
        /// Gets the parser options.
        /// </summary>
        private MetrologParserOptions MetrologParserOptions { get; }

        #endregion

        #region Parse stuff

        /// <summary>
        /// Parse given input sources.
        /// </summary>
        /// <param name="context">Import context for parsing</param>
        /// <param name="sources">Input sources which should be parsed</param>
        /// <param name="generateHighlightInformation">Generate the highlight information during the parsing process</param>
        /// <param name="e">The e<see cref="CancelEventArgs"/></param>
        /// <param name="notifier">Notification for observing progress</param>
        /// <returns>Returns the imported tree</returns>
        protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null)
        {
            // This parser handles exactly one input; zero or several sources are rejected before
            // any stream is opened.
            if (sources.Count != 1)
            {
                throw new ArgumentException("There must be exactly one source!", nameof(sources));
            }

            var source = sources.First();
            using (var fileStream = source.GetInputAsStream())
            {
                // Create tree item root
                var root = GetInitializedRootPart(source);
                var measurement = GetInitializedMeasurement(source);
                root.AddMeasurement(measurement);

                // The literal true always requests highlight information, whatever the caller
                // passed to DoParse. An empty file still yields an inspection plan with the root
                // part, the measurement and the file properties, and the error is logged.
                if (!TryReadFileLineTokens(fileStream, true, importLog, out var lineTokens))
                {
                    return BuildInspectionPlan(context.GetTargetPath(), root, source, context.GetGlobalVariables(), importLog);
                }

                // Analysis runs over all line tokens first; its result steers the lexer, which
                // then turns the lines into the structure used to fill the tree.
                var analysisResult = MetrologFileAnalyser.GetAnalysisResult(lineTokens, MetrologParserOptions.MetrologFragment);
                var lexingResult = MetrologLexer.GetLexingResult(lineTokens, analysisResult, MetrologParserOptions.MetrologFragment.AllowEmptyDirectionColumn, importLog);

                MetrologTreeBuilder.BuildTree(root, lexingResult, MetrologParserOptions, importLog);
                return BuildInspectionPlan(context.GetTargetPath(), root, source, context.GetGlobalVariables(), importLog);
            }
        }

        /// <summary>
        /// Generate a root item with initializer values.
        /// </summary>
        /// <param name="source">The input source</param>
        /// <returns>A <see cref="InspectionPlanTreeItem"/> as root item.</returns>
        private static InspectionPlanTreeItem GetInitializedRootPart(IInputSource source)
        {
            // A source whose name has no usable file name still gets a root part, named "Root".
            var text = Path.GetFileNameWithoutExtension(source.GetSourceName());
            if (string.IsNullOrWhiteSpace(text))
            {
                text = "Root";
            }
            return new InspectionPlanTreeItem(InspectionPlanItemType.Part, new PositionalString.BasicPositionalString(text));
        }

        /// <summary>
        /// Generate a measurement with initializer values.
        /// </summary>
        /// <param name="source">The input source</param>
        /// <returns>A <see cref="MeasurementTreeItem"/> instance.</returns>
        private static MeasurementTreeItem GetInitializedMeasurement(IInputSource source)
        {
            var measurement = new MeasurementTreeItem();
            // Timestamps use the round-trip format "o", so the template mapping receives
            // culture-independent date and time text.
            measurement.AttributeTemplates.Replace(MeasCreationTime, new PositionalString.BasicPositionalString(source.GetSourceCreationTime().ToString("o")));
            measurement.AttributeTemplates.Replace(MeasModificationTime, new PositionalString.BasicPositionalString(source.GetSourceLastWriteTime().ToString("o")));
            return measurement;
        }

        /// <summary>
        /// Get a list of line tokens.
        /// </summary>
        /// <param name="inputStream">Input stream</param>
        /// <param name="generateHighlightInformation">If true we generate highlighting information</param>
        /// <param name="importLog">The import log</param>
        /// <param name="lineTokens">Tokens we get from the input</param>
        /// <returns>True if we can get tokens, false otherwise.</returns>
        private bool TryReadFileLineTokens(Stream inputStream, bool generateHighlightInformation, ImportLog importLog, out List<GeneralToken<string>> lineTokens)
        {
            var result = true;
            lineTokens = new List<GeneralToken<string>>();

            var tokenProvider = CreateTokenProvider(generateHighlightInformation);

            // avoid dispose because 'inputStream' is still needed and it will be disposed by caller
            var encoding = MetrologParserOptions.EncodingFragment.GetEncodingOrDefault(importLog);
            // The reader is deliberately not wrapped in using: disposing a StreamReader closes the
            // underlying stream, which the caller still owns.
            var reader = new LineCountingReader(new StreamReader(inputStream, encoding), tokenProvider);

            var line = reader.ReadLineToken();
            // Only an empty file returns false. All lines are read in either case, so an empty
            // file yields an empty list rather than null.
            if (line == null)
            {
                result = false;
                importLog.AppendStandardFormatedLogItem(LogState.Error, "Import file is empty");
            }

            while (line != null)
            {
                lineTokens.Add(line);
                line = reader.ReadLineToken();
            }

            // Interned strings are kept only while reading; clearing the cache afterward releases
            // them once all tokens are collected.
            tokenProvider.ClearInternStringCache();

            return result;
        }

        /// <summary>
        /// Build the inspection plan based on the given root item.
        /// </summary>
        /// <param name="importTargetPath">Import target path</param>
        /// <param name="root">Root item of the inspection plan</param>
        /// <param name="source">The current source</param>
        /// <param name="globalVariables">The global variables</param>
        /// <param name="importLog">The import log</param>
        /// <returns>Returns a treeDataImage</returns>
        private TreeDataImage BuildInspectionPlan(IEnumerable<PathElement> importTargetPath, InspectionPlanTreeItem root, IInputSource source, IReadOnlyDictionary<string, string> globalVariables, ImportLog importLog = null)
        {
            if (importTargetPath == null)
            {
                throw new ArgumentNullException(nameof(importTargetPath));
            }
            if (root == null)
            {
                throw new ArgumentNullException(nameof(root));
            }

            // File properties and global variables are added before mapping so that mappings may
            // refer to them.
            AttributeTemplateHelper.AddFileProperties(root, source);
            AttributeTemplateHelper.AddGlobalVariables(root, globalVariables);

            var newTree = new TreeDataImage
            {
                InspectionPlanTreeRoot = root
            };

            // The order matters: templates are mapped to attributes first, empty measurement
            // values are then removed, mandatory fields are checked on the cleaned tree, and path
            // rules run last because they may move or re-parent items.
            new TemplateAttributeMapper(newTree, MetrologParserOptions.MappingFragment.Mappings, ReferenceConfiguration, ReferenceCatalogs, MetrologParserOptions.MappingFragment.Automap, log: importLog).Run();

            TreeCleaner.RemoveEmptyMeasurementValues(root);

            new MandatoryFieldsHandler(MetrologParserOptions.MandatoryFieldFragment.MandatoryFields, newTree.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, importLog: importLog).CheckMandatoryFields();

            var createParentPartPolicy = MetrologParserOptions.PathRuleFragment.GetParentPartPolicy();

            // The root may be replaced by the path rule result, so the tree root is reassigned
            // rather than modified in place.
            newTree.InspectionPlanTreeRoot = new PathRuleHandler(importTargetPath, createParentPartPolicy, MetrologParserOptions.PathRuleFragment.Rules, MetrologParserOptions.PathRuleFragment.MoveRootCharacteristics, CultureInfo.InvariantCulture, importLog: importLog).ApplyPathRules(newTree.InspectionPlanTreeRoot);

            return newTree;
        }

        #endregion

        #region Constant stuff

        /// <summary>
        /// Template attribute identifier for the feature type
        /// </summary>
        public const string CharFeatureType = "FeatureType";

        /// <summary>
        /// Template attribute identifier for the characteristic name
        /// </summary>
        public const string CharFeatureName = "FeatureName";

        /// <summary>
        /// Template attribute identifier for the direction
        /// </summary>
        public const string CharDirection = "Direction";

        /// <summary>
        /// Template attribute identifier for the characteristic value
        /// </summary>
        public const string ValActual = "Actual";
        /// <summary>
        /// Template attribute identifier for the nominal value
        /// </summary>
        public const string CharNominal = "Nominal";

        /// <summary>
        /// Template attribute identifier for the deviation
        /// </summary>
        public const string ValDeviation = "Deviation";

        /// <summary>
        /// Template attribute identifier for the characteristic min tolerance
        /// </summary>
        public const string CharLowerAllowance = "LowerAllowance";

        /// <summary>
        /// Template attribute identifier for the characteristic max tolerance
        /// </summary>
        public const string CharUpperAllowance = "UpperAllowance";

        /// <summary>
        /// Specification min attr. identifier
        /// </summary>
        public const string CharLowerLimit = "LowerLimit";

        /// <summary>
        /// Specification max attr. identifier  
        /// <value>UpperLimit</value>
        /// </summary>
        public const string CharUpperLimit = "UpperLimit";

        /// <summary>
        /// Out-of-tol attr. indetifier
        /// </summary>
        public const string ValOutOfTolerance = "OutOfTolerance";

        /// <summary>
        /// Template attribute identifier for the characteristic comment
        /// </summary>
        public const string ValComment = "Comment";

        /// <summary>
        /// XPos
        /// </summary>
        public const string CharXPosition = "XPosition";

        /// <summary>
        /// YPos
        /// </summary>
        public const string CharYPosition = "YPosition";

        /// <summary>
        /// ZPos
        /// </summary>
        public const string CharZPosition = "ZPosition";

        /// <summary>
        /// Length
        /// </summary>
        public const string CharLength = "Length";

        /// <summary>
        /// Width
        /// </summary>
        public const string CharWidth = "Width";

        /// <summary>
        /// Diameter
        /// </summary>
        public const string CharDiameter = "Diameter";

        /// <summary>
        /// Creationdate attr. identifier
        /// </summary>
        public const string MeasCreationTime = "CreationTime";

        /// <summary>
        /// ModificationDate attr. indetifier
        /// </summary>
        public const string MeasModificationTime = "ModificationTime";

        /// <summary>
        /// Prefix for unnamed columns
        /// </summary>
        public const string ColumnAttributeTemplatePrefix = "Column";

        /// <summary>
        /// The index of the feature name column in the metrolog format.
        /// </summary>
        public const int FeatureNameColumnIndex = 1;

        /// <summary>
        /// The index of the direction column in the metrolog format.
        /// </summary>
        public const int DirectionNameColumnIndex = 2;

        /// <summary>
        /// The feature and feature characteristic entity roles in an exchange format.
        /// </summary>
        public static readonly string[] SupportedEntityRoles = { "Feature", "FeatureCharacteristic" };
        /// <summary>
        /// Supported variables for mapping.
        /// </summary>
        public static readonly string[] SupportedTemplateAttributeIdentifiers = { CharFeatureType, CharFeatureName, CharDirection, ValActual, CharNominal, ValDeviation, CharLowerAllowance, CharUpperAllowance, CharLowerLimit, CharUpperLimit, ValOutOfTolerance, ValComment, CharXPosition, CharYPosition, CharZPosition, CharLength, CharWidth, CharDiameter, MeasCreationTime, MeasModificationTime, ColumnAttributeTemplatePrefix + FeatureNameColumnIndex, ColumnAttributeTemplatePrefix + DirectionNameColumnIndex, ColumnAttributeTemplatePrefix + 3, };
        /// <summary>
        /// A mapping between attribute template names and the expected header names.
        /// </summary>
        public static readonly Dictionary<string, string> VariableNamesForFixedTableHeaderNames = new Dictionary<string, string>
        {
            {"Feat. Type", CharFeatureType},
            {"Feat. Name", CharFeatureName},
            {"Value", CharDirection},
            {"Actual", ValActual},
            {"Nominal", CharNominal},
            {"Dev.", ValDeviation},
            {"Tol-", CharLowerAllowance},
            {"Tol+", CharUpperAllowance},
            { "Out of Tol.", ValOutOfTolerance},
            {"Comment", ValComment}
        };

        #endregion

    }
}
