/*
 * Parses one Holos Evlelix input into an inspection plan tree and then runs the shared import
 * post-processing on it. DoParse reads the source as text with the configured encoding and passes
 * it through a line-counting reader into FieldLexer. TreeBuilder then turns the resulting field
 * stream into a root part. BuildInspectionPlan attaches file properties and global variables to
 * that root, maps attribute templates, checks mandatory fields and applies path rules, in that
 * order. All settings come from the HolosEvlelixParserOptions held by the parser. The constants
 * are the attribute template keys that TreeBuilder writes and that mappings can refer to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;



namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix
{
	public class HolosEvlelixParser : TreeImportParserBase
	{
		/// <summary>
		/// TreeBuilder stores Deviation and Actual on each measurement value; all four keys are
		/// listed in SupportedTemplateAttributeIdentifiers.
		/// </summary>
		public const string ValDeviation             = "Deviation";
		public const string ValActual                = "Actual";
		public const string ValExceedance            = "Exceedance";
		public const string ValTendance              = "Tendance";

		/// <summary>
		/// DoParse sets PartName on the root when it falls back to the file name; TreeBuilder
		/// overwrites LabelName with each non-empty part label, so the last label read wins.
		/// </summary>
		public const string PartPartName             = "PartName";
		public const string PartLabelName            = "LabelName";

		/// <summary>
		/// BaseName goes on measurement points, and the X/Y/Z positions go on the point from its x,
		/// y and z coordinates; the other keys go on each coordinate characteristic, with limit
		/// values computed as nominal plus the signed allowance.
		/// </summary>
		public const string CharBaseName             = "BaseName";
		public const string CharNominalValue         = "NominalValue";
		public const string CharLowerAllowance       = "LowerAllowance";
		public const string CharUpperAllowance       = "UpperAllowance";
		public const string CharXPosition            = "XPosition";
		public const string CharYPosition            = "YPosition";
		public const string CharZPosition            = "ZPosition";
		public const string CharLowerLimitValue      = "LowerLimitValue";
		public const string CharUpperLimitValue      = "UpperLimitValue";

		public static readonly string[] SupportedEntityRoles = { "Feature", "FeatureCharacteristic" };

		public static readonly string[] SupportedTemplateAttributeIdentifiers =
		{
			ValDeviation            ,
			ValActual               ,
			ValExceedance           ,
			ValTendance             ,

			PartPartName            ,
			PartLabelName           ,

			CharBaseName            ,
			CharNominalValue        ,
			CharLowerAllowance      ,
			CharUpperAllowance      ,
			CharLowerLimitValue     ,
			CharUpperLimitValue     ,
			CharXPosition           ,
			CharYPosition           ,
			CharZPosition
		};

		/// <summary>
		/// Hides the base property and builds a new set on every access, so callers may change it
		/// freely. Identifiers and file properties are wrapped by SysExp, the remaining entries are
		/// fixed expressions added verbatim, and the set drops duplicates.
		/// </summary>
		public new static HashSet<string> SuggestedMappingValues
		{
			get
			{
				var tempset = new HashSet<string>();

				// add appropriate fixed values
				foreach (var item in SupportedTemplateAttributeIdentifiers)
				{
					tempset.Add(ImportParserHelper.SysExp(item));
				}

				foreach (var item in AttributeTemplateHelper.FileProperties)
				{
					tempset.Add(ImportParserHelper.SysExp(item));
				}

				tempset.Add("0");

				// MakroDatum and MakroZeit are the header keys TreeBuilder fills from a macro run
				// field, which is what these expressions refer to.
				tempset.Add("$CurrentTime");
				tempset.Add(@"${ Combine( MakroDatum, MakroZeit ) }");
				tempset.Add("$MakroDatum");
				tempset.Add("$MakroZeit");
				tempset.Add(@"${ Match(""Werkstückname"") }");
				tempset.Add(@"${ Match(""Prod-Nr"") }");
				tempset.Add(@"${ Match(""Auftr-Nr"") }");
				tempset.Add("$Typ");
				tempset.Add(@"${ Match(""A-Stufe"") }");
				tempset.Add("$Art");
				tempset.Add("$Schicht");
				tempset.Add("$Bemerkung");
				tempset.Add(@"${ Match(""Prüfer"") }");
				tempset.Add("$Ausrichtung");
				tempset.Add("$Datum");
				tempset.Add("$Makroablauf");

				return tempset;
			}
		}



		/// <summary>
		/// Never null after construction, because a missing options object is replaced by defaults.
		/// </summary>
		private ImportConfiguration.Models.ImportOptions.ParserOptions.HolosEvlelixParserOptions HolosEvlelixParserOptions { get; }



		public HolosEvlelixParser(IInputSource inputSource, Configuration referenceConfiguration, CatalogCollection referenceCatalogs, ImportConfiguration.Models.ImportOptions.ParserOptions.HolosEvlelixParserOptions options = null) : base(inputSource, referenceConfiguration, referenceCatalogs)
		{
			HolosEvlelixParserOptions = options ?? new ImportConfiguration.Models.ImportOptions.ParserOptions.HolosEvlelixParserOptions();
		}



		/// <summary>
		/// Requires exactly one source. The stream is disposed only after parsing and
		/// post-processing finish, since BuildInspectionPlan runs inside the using block.
		/// </summary>
		protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false,
			INotifier notifier = null)
		{
			if (sources.Count != 1) throw new ArgumentException("there must be exactly one source!", nameof(sources));
			var source = sources.First();

			using (var stream = source.GetInputAsStream())
			{
				GeneralTokenProvider context1 = CreateTokenProvider(generateHighlightInformation);
				// The encoding comes from the options' encoding fragment, with a default chosen by
				// the helper, which also receives the import log.
				System.Text.Encoding encodingOrDefault = Common.ImportSources.EncodingFragmentExtension.GetEncodingOrDefault(HolosEvlelixParserOptions.EncodingFragment, importLog);
				var lexer = new FieldLexer(new LineCountingReader(new StreamReader(stream, encodingOrDefault), context1));
				HolosEvlelixFragment holosEvlelixFragment = HolosEvlelixParserOptions.HolosEvlelixFragment;
				DirectionMappingFragment directionMappingFragment = HolosEvlelixParserOptions.DirectionMappingFragment;
				// Every TreeBuilder switch comes from the Holos fragment except the direction
				// mapping, which has its own fragment; the section whitelist is resolved by
				// HolosEvlelixFragmentHelper.
				var builder = new TreeBuilder(lexer, holosEvlelixFragment.CreateSubpartPerLabel, holosEvlelixFragment.UseSpecialExtensionRule, holosEvlelixFragment.ApplySectionNameWhiteList, HolosEvlelixFragmentHelper.GetSectionNameWhiteList(holosEvlelixFragment), holosEvlelixFragment.IgnoreMeasurementPointsWithoutCharacteristics, directionMappingFragment.CustomDirectionMapping, importLog);
				InspectionPlanTreeItem inspectionPlanTreeItem = builder.BuildTree();
				// Fallback naming: a source named run1.txt gives a root named run1 with PartName
				// run1, and a source whose file name yields an empty string gets root.
				if (string.IsNullOrEmpty(inspectionPlanTreeItem.Name))
				{
					var text = Path.GetFileNameWithoutExtension(source.GetSourceFullName());
					if (string.IsNullOrEmpty(text)) text = "root";
					inspectionPlanTreeItem.Name = text;
					inspectionPlanTreeItem.AttributeTemplates.Initialize(PartPartName, new PiWeb.Common.Parsing.PositionalString.BasicPositionalString(text, null));
				}

				// The intern cache is cleared once the tree is built, before post-processing
				// starts.
				context1.ClearInternStringCache();
				return BuildInspectionPlan(context.GetTargetPath(), inspectionPlanTreeItem, source, context.GetGlobalVariables(), importLog);
			}
		}



		/// <summary>
		/// Order matters here. File properties and global variables are added first so the mapper
		/// can use them. Mandatory fields are checked on the mapped tree. Path rules run last and
		/// may replace the root that is returned.
		/// </summary>
		private TreeDataImage BuildInspectionPlan(IEnumerable<PathElement> importTargetPath, InspectionPlanTreeItem root, IInputSource source, IReadOnlyDictionary<string, string> globalVariables, ImportLog importLog = null)
		{
			if (importTargetPath == null) throw new ArgumentNullException(nameof(importTargetPath));
			if (root == null) throw new ArgumentNullException(nameof(root));

			AttributeTemplateHelper.AddFileProperties(root, source);
			AttributeTemplateHelper.AddGlobalVariables(root, globalVariables);
			
			var result = new TreeDataImage {InspectionPlanTreeRoot = root};
			// Invariant culture is used for mapping, mandatory checks and path rules alike,
			// whatever the machine culture.
			CultureInfo currentCulture = CultureInfo.InvariantCulture;

			var attributeMapper = new TemplateAttributeMapper(result, HolosEvlelixParserOptions.MappingFragment.Mappings, ReferenceConfiguration, ReferenceCatalogs, HolosEvlelixParserOptions.MappingFragment.Automap, currentCulture, importLog);
			attributeMapper.Run();

			var mandatoryHandler = new MandatoryFieldsHandler(HolosEvlelixParserOptions.MandatoryFieldFragment.MandatoryFields, result.InspectionPlanTreeRoot, currentCulture, importLog);
			mandatoryHandler.CheckMandatoryFields();

			PathRuleFragment pathRuleFragment = HolosEvlelixParserOptions.PathRuleFragment;
			CreateParentPartPolicy parentPartPolicy = PathRuleFragmentHelper.GetParentPartPolicy(pathRuleFragment);
			var ruleHandler = new PathRuleHandler(importTargetPath, parentPartPolicy, pathRuleFragment.Rules, pathRuleFragment.MoveRootCharacteristics, currentCulture, importLog);
			// ApplyPathRules returns the root to keep, which may differ from the one passed in, so
			// the result is updated with it.
			result.InspectionPlanTreeRoot = ruleHandler.ApplyPathRules(result.InspectionPlanTreeRoot);
			return result;
		}
	}
}
