/*
 * Reads transfer-format files into an inspection plan tree and then runs the shared
 * post-processing steps over it. DoParse feeds every accepted source, in extension order, through
 * a field lexer into one shared tree builder. It converts the built tree to a plan root and,
 * depending on the options, regroups characteristics by their last character and drops a single
 * root part. File properties and global variables are then added, and the tree passes in turn
 * through template attribute mapping, cleanup of empty measurement values, mandatory field checks
 * and path rules. When enabled, it is finally adapted to the structure held in the quality
 * database opened through the injected factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.Qdb.Import.Common;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer
{
	public class WeldetroTransferTreeImportParser : TreeImportParserBase
	{
		private readonly DatabaseConnection _DatabaseConnection;
		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
		/// <summary>
		/// Entity roles this parser can assign; the regrouping step in DoParse gives out the last
		/// two.
		/// </summary>
		public static readonly string[] SupportedEntityRoles = { "Group", "CharacteristicGroup", "CharacteristicLeaf" };

		/// <summary>
		/// Being empty, this adds nothing to SuggestedMappingValues, which therefore holds only the
		/// file property names.
		/// </summary>
		public static readonly string[] SupportedTemplateAttributeIdentifiers = { };

		/// <summary>
		/// Builds a new set on every read, with each name passed through ImportParserHelper.SysExp;
		/// duplicate results collapse in the set.
		/// </summary>
		public static HashSet<string> SuggestedMappingValues
		{
			get
			{
				var set = new HashSet<string>();
				foreach (var typeName in SupportedTemplateAttributeIdentifiers)
				{
					set.Add(ImportParserHelper.SysExp(typeName));
				}

				foreach (var typeName in AttributeTemplateHelper.FileProperties)
				{
					set.Add(ImportParserHelper.SysExp(typeName));
				}

				return set;
			}
		}

		public WeldetroTransferTreeImportParser(IReadOnlyList<IInputSource> inputSource, Configuration referenceConfiguration, CatalogCollection referenceCatalogs, DatabaseConnection databaseConnection, IQualityDatabaseFactory qualityDatabaseFactory, WeldetroTransferParserOptions options = null)
			: base(inputSource, referenceConfiguration, referenceCatalogs)
		{
			_DatabaseConnection = databaseConnection;
			// The factory is required, but the connection is stored unchecked and is only used
			// when the structure is adapted at the end of DoParse.
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
			WeldetroTransferParserOptions = options ?? new WeldetroTransferParserOptions();
		}

		private WeldetroTransferParserOptions WeldetroTransferParserOptions { get; }
		protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, PiWeb.Common.ProgressNotification.INotifier notifier = null)
		{
			// Null arguments are replaced with defaults so the rest of the method can log and
			// check cancellation without null checks.
			importLog = importLog ?? new ImportLog(ImportLogType.JobLoaded, string.Empty);
			e = e ?? new CancelEventArgs();

			var sortedSources = new List<IInputSource>();
			// Sources are ordered .dfq, then .dfd, then .dfx, and all feed the same tree builder;
			// a source with any other extension is never read.
			sortedSources.AddRange(sources.Where(s => HasExtension(s, ".dfq")));
			sortedSources.AddRange(sources.Where(s => HasExtension(s, ".dfd")));
			sortedSources.AddRange(sources.Where(s => HasExtension(s, ".dfx")));

			// One token provider is shared by the builder and every lexer; its intern cache is
			// cleared once the result tree exists.
			var tokenProvider = CreateTokenProvider(true);
			var sourceEncoding = WeldetroTransferParserOptions.EncodingFragment.GetEncodingOrDefault(importLog);
			var treeBuilder = new WeldetroTreeBuilder(WeldetroTransferParserOptions.WeldetroFragment, tokenProvider, importLog);

			foreach (var inputSource in sortedSources)
			{
				using (var inputStream = inputSource.GetInputAsStream())
				{
					var fieldLexer = new FieldLexer(new LineCountingReader(new StreamReader(inputStream, sourceEncoding), tokenProvider), importLog);
					IWeldetroField weldetroField;
					while ((weldetroField = fieldLexer.GetNextField()) != null)
					{
						treeBuilder.ApplyWeldetroField(weldetroField);
						// Cancellation is checked after each field, but the break only leaves the
						// loop for the current file, so the outer loop goes on to the next source.
						if (e.Cancel)
							break;
					}
				}
			}

			var rootItem = WeldetroTreeConverter.ConvertToImportInspectionPlan(treeBuilder.GetWeldetroTree(), WeldetroTransferParserOptions.WeldetroFragment, importLog);
			if (WeldetroTransferParserOptions.WeldetroFragment.ModifyCharacteristicStructure)
			{
				// Regrouping takes the first child of the converted root as the plan and moves its
				// direct children. If the root has no children, plan is null and nothing is regrouped.
				var plan = rootItem.GetChildren().FirstOrDefault();
				// The children are copied into a new list first because the loop reparents them
				// while iterating.
				foreach (var child in new List<InspectionPlanTreeItem>(plan?.GetChildren() ?? Enumerable.Empty<InspectionPlanTreeItem>()))
				{
					var trimmedName = child.Name.Trim();
					// The underscore rule turns "Bore_3" into "Bore3", which then splits into
					// group "Bore" and leaf "Bore.3".
					if (trimmedName.Length > 1 && trimmedName.LastIndexOf('_') == trimmedName.Length - 2)
					{
						// remove an underscore directly in front of the last character
						trimmedName = trimmedName.Remove(trimmedName.LastIndexOf('_'), 1);
					}
					if (trimmedName.Length < 2)
					{
						continue;
					}
					// The last character becomes the leaf suffix and the rest becomes the group
					// name. For example "Bore3" gives group "Bore" and leaf "Bore.3". A name of
					// fewer than two characters is left where it is.
					var newGroupName = trimmedName.Substring(0, trimmedName.Length - 1);
					var leafSuffix = trimmedName.Substring(trimmedName.Length - 1);
					// Groups are looked up by name, so siblings "Bore1" and "Bore2" end up in one
					// "Bore" group, created with the file positions of whichever child came first.
					if (!plan.TryGetChild(newGroupName, out var nextChild))
					{
						nextChild = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, newGroupName, child.FilePositionInfos);
						nextChild.AddEntityRole("CharacteristicGroup");
						nextChild.SetParent(plan);
					}
					child.SetParent(nextChild);
					child.Name = newGroupName + "." + leafSuffix;
					child.AddEntityRole("CharacteristicLeaf");
				}
			}

			// The root is replaced only when it has exactly one part; with several parts a warning
			// is logged and the root is kept.
			if (WeldetroTransferParserOptions.WeldetroFragment.EliminateSingleRootPart && rootItem.ChildCount >= 1)
			{
				if (rootItem.ChildCount == 1)
				{
					rootItem = rootItem.GetChildren().First();
				}
				else if (rootItem.ChildCount > 1)
				{
					importLog.AppendStandardFormatedLogItem(LogState.Warning,
						$"Unable to remove root part: The file contains {rootItem.ChildCount} parts. Removing all parts but the first part would result in data loss.");
				}
			}

			if (sortedSources.Count > 0)
			{
				// File properties come from the last source in sorted order, so a .dfx file wins
				// over .dfd and .dfq files.
				AttributeTemplateHelper.AddFileProperties(rootItem, sortedSources[sortedSources.Count - 1]);
			}

			AttributeTemplateHelper.AddGlobalVariables(rootItem, context.GetGlobalVariables());

			var result = new TreeDataImage { InspectionPlanTreeRoot = rootItem };

			tokenProvider.ClearInternStringCache();

			// Mapping reads the options' mappings and automap flag, parses with the invariant
			// culture and stops early if e is cancelled.
			var templateAttributeMapper = new TemplateAttributeMapper(result, WeldetroTransferParserOptions.MappingFragment.Mappings, ReferenceConfiguration, ReferenceCatalogs, WeldetroTransferParserOptions.MappingFragment.Automap, CultureInfo.InvariantCulture, importLog);
			templateAttributeMapper.Run(e);
			// Runs after mapping; the option also removes measurement values equal to zero.
			TreeCleaner.RemoveEmptyMeasurementValues(rootItem, WeldetroTransferParserOptions.WeldetroFragment.IgnoreMeasurementValuesWithZeroValue);

			var mandatoryFieldsHandler = new MandatoryFieldsHandler(WeldetroTransferParserOptions.MandatoryFieldFragment.MandatoryFields, result.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, importLog);
			mandatoryFieldsHandler.CheckMandatoryFields();

			var pathRuleHandler = new PathRuleHandler(
				context.GetTargetPath(),
				PathRuleFragmentHelper.GetParentPartPolicy(WeldetroTransferParserOptions.PathRuleFragment),
				WeldetroTransferParserOptions.PathRuleFragment.Rules,
				WeldetroTransferParserOptions.PathRuleFragment.MoveRootCharacteristics,
				CultureInfo.InvariantCulture, importLog);
			// ApplyPathRules returns the root to use from here on, so the result is reassigned
			// rather than assumed unchanged.
			result.InspectionPlanTreeRoot = pathRuleHandler.ApplyPathRules(result.InspectionPlanTreeRoot);

			if (WeldetroTransferParserOptions.WeldetroFragment.AdaptCharacteristicStructure)
			{
				// The database is opened only for this step with an empty login handler and is
				// disposed right after the structure is applied.
				using (var qualityDatabase = _QualityDatabaseFactory.CreateQualityDatabase(_DatabaseConnection, EmptyLoginRequestHandler.Instance))
				{
					FitImportStructureHandler.ApplyStructure(result.InspectionPlanTreeRoot, qualityDatabase.DataServiceRest, importLog);
				}
			}

			return result;
		}

		private static bool HasExtension(IInputSource inputSource, string extension)
		{
			var currentExtension = Path.GetExtension(inputSource.GetSourceName());
			// The comparison ignores case, so "PLAN.DFQ" matches ".dfq"; a null extension never
			// matches.
			return currentExtension != null && currentExtension.Equals(extension, StringComparison.OrdinalIgnoreCase);
		}
	}
}
