/*
 * Reads Holos ASCII measurement data, at most one nominal ".nom" file and one actual ".act" file,
 * and builds an inspection plan tree from it. DoParse sorts the sources by extension and feeds the
 * nominal file and then the actual file into one shared TreeBuilder, switching its ArgumentMode
 * between them. For each file, ParseAndSynthesiseSource lexes the whole input into statements,
 * collects them in a filter and only then passes the filtered statements to the builder. The
 * resulting root gets file properties and global variables, is wrapped in a TreeDataImage, and
 * then goes through attribute mapping, the mandatory field check and the path rules, in that
 * order. The token provider and import log are fields set at the start of each DoParse call and
 * read by ParseAndSynthesiseSource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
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
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos
{
    /// <summary>
    /// Tree-based import parser for the Holos ASCII format; the base class receives the input
    /// sources and the reference configuration and catalogs used later by attribute mapping.
    /// </summary>
    public class HolosAsciiImportParser : TreeImportParserBase
    {
        #region supported holos entities

        /// <summary>
        /// Names of the Holos entity roles this parser declares as supported.
        /// </summary>
        public static readonly string[] SupportedEntityRoles = 
            {
                "Part",
                "Measurement",
                "Feature",
                "FeatureCharacteristic"
            };

        #endregion

        #region supported attributes

        /// <summary>
        /// Holds all 35 attribute identifier constants declared below, in a different order;
        /// because they are compile-time constants, the array is filled with their values
        /// regardless of field declaration order.
        /// </summary>
        public static readonly string[] SupportedTemplateAttributeIdentifiers =
        {
            HolosAsciiImportParser.WName,
            HolosAsciiImportParser.PartNr,
            HolosAsciiImportParser.OrderNr,
            HolosAsciiImportParser.Customer,
            HolosAsciiImportParser.User,
            HolosAsciiImportParser.Remark,
            HolosAsciiImportParser.Date,
            HolosAsciiImportParser.DrawNo,
            HolosAsciiImportParser.Serial,
            HolosAsciiImportParser.MeasuringProcess, 
            HolosAsciiImportParser.MeasuringSubProcess, 
            HolosAsciiImportParser.Var0, 
            HolosAsciiImportParser.Var1, 
            HolosAsciiImportParser.Deviation,
            HolosAsciiImportParser.Actual,
            HolosAsciiImportParser.XPosition,
            HolosAsciiImportParser.YPosition,
            HolosAsciiImportParser.ZPosition,
            HolosAsciiImportParser.XDirection,
            HolosAsciiImportParser.YDirection,
            HolosAsciiImportParser.ZDirection,
            HolosAsciiImportParser.Radius,
            HolosAsciiImportParser.Angle,
            HolosAsciiImportParser.Length,
            HolosAsciiImportParser.Length2,
            HolosAsciiImportParser.TargetValue,
            HolosAsciiImportParser.LowerAllowance,
            HolosAsciiImportParser.UpperAllowance,
            HolosAsciiImportParser.LowerLimitValue,
            HolosAsciiImportParser.UpperLimitValue,
            HolosAsciiImportParser.BaseName,
            HolosAsciiImportParser.Direction,
            HolosAsciiImportParser.Extension,
            HolosAsciiImportParser.HolosName,
            HolosAsciiImportParser.Diameter
        };

        #endregion

        #region attributes

        /// <summary>
        /// Upper-case identifiers from here up to VAR1; the string value, not the constant's name,
        /// is what reaches the suggested mapping values.
        /// </summary>
        public const string WName = "WNAME";
        public const string PartNr = "PARTNR";
        public const string OrderNr = "ORDERNR";
        public const string Customer = "COSTUMER";
        public const string User = "USER";
        public const string Remark = "REMARK";
        public const string Date = "DATE";
        public const string DrawNo = "DRAWNO";
        public const string Serial = "SERIAL";
        public const string Var0 = "VAR0";
        public const string Var1 = "VAR1";
        /// <summary>
        /// Identifiers from here on are mixed-case, so they differ in case from the upper-case
        /// group above.
        /// </summary>
        public const string Deviation = "Deviation";
        public const string Actual = "Actual";
        public const string XPosition = "XPosition";
        public const string YPosition = "YPosition";
        public const string ZPosition = "ZPosition";
        public const string XDirection = "XDirection";
        public const string YDirection = "YDirection";
        public const string ZDirection = "ZDirection";
        public const string Radius = "Radius";
        public const string Diameter = "Diameter";
        public const string Angle = "Angle";
        public const string Length = "Length";
        public const string Length2 = "Length2";
        public const string TargetValue = "TargetValue";
        public const string LowerAllowance = "LowerAllowance";
        public const string UpperAllowance = "UpperAllowance";
        public const string LowerLimitValue = "LowerLimitValue";
        public const string UpperLimitValue = "UpperLimitValue";
        public const string BaseName = "BaseName";
        public const string Extension = "Extension";
        public const string Direction = "Direction";
        public const string HolosName = "HolosName";
        public const string MeasuringProcess = "MeasuringProcess";
        public const string MeasuringSubProcess = "MeasuringSubProcess";

        #endregion

        #region Suggested MappingValues

        /// <summary>
        /// Builds a new set on every access, so a caller that changes the returned set does not
        /// affect later calls.
        /// </summary>
        public static HashSet<string> SuggestedMappingValues
        {
            get
            {
                var combinedMapping = new HashSet<string>();

                foreach (var identifier in HolosAsciiImportParser.SupportedTemplateAttributeIdentifiers)
                {
                    // Each identifier is wrapped by SysExp before being added, so the set holds
                    // the wrapped form, not the raw identifier.
                    combinedMapping.Add(ImportParserHelper.SysExp(identifier));
                }

                foreach (var identifier in AttributeTemplateHelper.FileProperties)
                {
                    // File property identifiers are added the same way; the HashSet drops any
                    // entry that both lists produce.
                    combinedMapping.Add(ImportParserHelper.SysExp(identifier));
                }

                return combinedMapping;
            }
        }

        #endregion

        /// <summary>
        /// Created anew by each DoParse call and used by the line readers of both files; its intern
        /// string cache is cleared once both files are parsed.
        /// </summary>
        private GeneralTokenProvider _TokenProvider;

        /// <summary>
        /// Overwritten by each DoParse call, so ParseAndSynthesiseSource relies on DoParse having
        /// set it first.
        /// </summary>
        private ImportLog _ImportLog;

        #region constructor

        public HolosAsciiImportParser(IReadOnlyList<IInputSource> inputSource, 
            Configuration referenceConfiguration, 
            CatalogCollection referenceCatalogs, 
            HolosAsciiParserOptions options = null) :
        base(inputSource, referenceConfiguration, referenceCatalogs)
        {
            // A null options argument falls back to default options, so later code can read the
            // fragments without a null check on the options object.
            HolosAsciiParserOptions = options ?? new HolosAsciiParserOptions();
        }

        #endregion

        #region properties

        private HolosAsciiParserOptions HolosAsciiParserOptions { get; }

        #endregion

        #region DoParse

        /// <summary>
        /// Returns the tree after mapping, mandatory field checks and path rules; the root comes
        /// from the path rule handler, which may differ from the builder's root.
        /// </summary>
        protected override TreeDataImage DoParse(IImportContext context,
            IReadOnlyCollection<IInputSource> sources,
            ImportLog importLog,
            CancelEventArgs e = null,
            bool generateHighlightInformation = false,
            INotifier notifier = null)
        {
            // initializing log
            _ImportLog = importLog;
            // Guarantees a log for every later step when the caller passes none.
            _ImportLog = _ImportLog ?? new ImportLog(ImportLogType.Source, String.Empty, null);

            IInputSource actInput = null;
            IInputSource nomInput = null;

            // Each source must end in ".nom" or ".act" (case-insensitive), with at most one of
            // each. For example, a.nom plus b.nom throws on the second file, and a source without
            // an extension throws because its extension is empty. An empty collection leaves both
            // inputs null.
            foreach (IInputSource source in sources)
            {
                string fileExtension = Path.GetExtension(source.GetSourceName());
                if (fileExtension != null && fileExtension.Equals(".nom", StringComparison.OrdinalIgnoreCase)
                    && nomInput == null)
                {
                    nomInput = source;
                }
                else if (fileExtension != null && fileExtension.Equals(".act", StringComparison.OrdinalIgnoreCase) 
                    && actInput == null)
                {
                    actInput = source;
                }
                else
                {
                    throw new Exception( "File extension must be either \".act\" or \".nom\" and there may only be one of each");
                }
            }

            // The actual file is preferred for naming and file properties. For example, part1.nom
            // with part2.act gives the root the name "part2".
            var sourceFile = actInput ?? nomInput;

            string baseName = Path.GetFileNameWithoutExtension(sourceFile?.GetSourceName());

            // Covers the case with no sources, where the name is null, and names without usable
            // characters; the root is then called "Root".
            if (string.IsNullOrWhiteSpace(baseName))
            {
                baseName = "Root";
            }

            // initializing cache/token provider
            _TokenProvider = CreateTokenProvider(generateHighlightInformation);

            var treeBuilder = new TreeBuilder(HolosAsciiParserOptions.HolosAsciiFragment, _ImportLog)
            {
                RootPart = { Name = baseName }
            };
            // The nominal file is always processed before the actual file, whatever their order in
            // the sources, and both go into the same builder.
            if (nomInput != null)
            {
                treeBuilder.ArgumentMode = HolosArgumentMode.NominalData;
                ParseAndSynthesiseSource(nomInput, treeBuilder);
            }

            if (actInput != null)
            {
                // The mode is switched before the second file is processed, so the builder treats
                // that file's statements as actual data.
                treeBuilder.ArgumentMode = HolosArgumentMode.ActualData;
                ParseAndSynthesiseSource(actInput, treeBuilder);
            }

            // clearing intern string cache
            _TokenProvider.ClearInternStringCache();

            var inspectionPlanTreeRoot = treeBuilder.RootPart;
            // File properties describe the same file that gave the root its name.
            AttributeTemplateHelper.AddFileProperties(inspectionPlanTreeRoot, sourceFile);
            AttributeTemplateHelper.AddGlobalVariables(inspectionPlanTreeRoot, context.GetGlobalVariables());

            // converting the tree to a plan image
            TreeDataImage treeDataImage = new TreeDataImage {InspectionPlanTreeRoot = inspectionPlanTreeRoot};

            // attribute mapping
            new TemplateAttributeMapper(treeDataImage,
                    HolosAsciiParserOptions.MappingFragment.Mappings,
                    ReferenceConfiguration,
                    ReferenceCatalogs,
                    HolosAsciiParserOptions.MappingFragment.Automap,
                    CultureInfo.InvariantCulture,
                    _ImportLog)
                .Run(null);

            // checking of mandatory fields
            new MandatoryFieldsHandler(HolosAsciiParserOptions.MandatoryFieldFragment.MandatoryFields, treeDataImage.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, _ImportLog).CheckMandatoryFields();

            // handling the path rule(nodes are moved at this point)
            treeDataImage.InspectionPlanTreeRoot = new PathRuleHandler(
                    context.GetTargetPath(),
                    PathRuleFragmentHelper.GetParentPartPolicy(HolosAsciiParserOptions.PathRuleFragment),
                    HolosAsciiParserOptions.PathRuleFragment.Rules,
                    HolosAsciiParserOptions.PathRuleFragment.MoveRootCharacteristics,
                    CultureInfo.InvariantCulture,
                    _ImportLog)
                .ApplyPathRules(treeDataImage.InspectionPlanTreeRoot);

            return treeDataImage;
        }

        #endregion

        #region ParseAndSynthesiseSource

        private void ParseAndSynthesiseSource(IInputSource source, TreeBuilder treeBuilder)
        {
            // Resolved once per file from the encoding fragment.
            Encoding encoding = EncodingFragmentExtension.GetEncodingOrDefault(HolosAsciiParserOptions.EncodingFragment, _ImportLog);

            using (var stream = source.GetInputAsStream())
            {
                // The shared token provider lets both files reuse the intern string cache.
                var lineReader = new LineCountingReader(new StreamReader(stream, encoding), _TokenProvider);

                var lexer = new HolosAsciiStatementLexer(lineReader, _ImportLog);
                var statementFilter = new HolosAsciiStatementFilter();
                IHolosAsciiStatement statement;
                // Reads the entire file before any statement reaches the builder, so the filter
                // has seen every statement before it yields results; the lexer returning null ends
                // the input.
                while ((statement = lexer.GetNextStatement()) != null)
                {
                    statementFilter.AddStatement(statement);
                }

                // Only the statements the filter yields reach the tree builder, in the order it
                // produces them.
                foreach (var statementEntry in statementFilter.FilteredHolosAsciiStatements)
                {
                    treeBuilder.ProcessStatement(statementEntry);
                }
            }
        }
        #endregion
    }
}
