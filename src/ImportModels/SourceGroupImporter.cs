/*
 * Imports a group of source descriptions into a writable inspection plan model in two phases. In
 * the preview phase, each description's data is loaded and the results are layered over the target
 * model. In the write phase, the loaded data is written into that model. The constructor turns
 * descriptions into ImportState objects, merging batched Dmo descriptions whose option trees are
 * identical. GetPreview loads states in order, and each resumed state's plan model becomes the
 * base for the next load; the import strategy decides after every step whether to resume, pretend,
 * ignore or abort. WriteImport then writes each state that is neither ignored nor pretend,
 * repeating load, validate and write rounds until the state finishes or is dropped, and can
 * finally apply an overlay that marks characteristics the import did not deliver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.QdbImage;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Models;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	/// Import of a group of files that contain data for a single control.
	/// Sequence:
	/// 1. Construct.
	/// 2. GetPreview.
	/// 3. WriteImport.
	/// (2. and 3. are repeatable after Reset)
	/// 4. Dispose
	/// </summary>
	public sealed class SourceGroupImporter : IDisposable
	{
		#region Fields

		/// <summary>
		/// Base of every preview merge and target of every WriteData call; the preview code only
		/// wraps it, while WriteImport writes into it.
		/// </summary>
		private readonly WritableInspectionPlanModel _ImportModel;

		private readonly ImportContext _Context;

		private readonly ImportParserFactory _ImportParserFactory;

		/// <summary>
		/// Falls back to ImportStrategyBase; consulted after every load or write error and every
		/// validation step to decide how to continue.
		/// </summary>
		private readonly IImportStrategy _ImportStrategy;
		/// <summary>
		/// Collects reservation failures raised while states are created; the constructor flushes
		/// them once all descriptions have been processed.
		/// </summary>
		private readonly IInputReservationErrorHandler _ReservationErrorHandler;

		/// <summary>
		/// Cached model holding one placeholder characteristic per unmeasured path; owned by this
		/// instance and disposed by Reset and Dispose.
		/// </summary>
		private InspectionPlanModel _UnmeasuredOverlay;

		/// <summary>
		/// Cache filled by FindDroppedCharacteristics; null means not computed yet or the needed
		/// attribute is undefined, while an empty list means none were found.
		/// </summary>
		private List<PathInformation> _UnmeasuredPaths;

		/// <summary>
		/// One state per processed description, in processing order; the order matters because
		/// preview loads chain models from earlier states and the overlay code scans from the end.
		/// </summary>
		private readonly List<ImportState> _ImportStates = new List<ImportState>();

		/// <summary>
		/// Makes Dispose idempotent so states and the overlay are disposed at most once.
		/// </summary>
		private bool _Disposed;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SourceGroupImporter"/> class.
		/// </summary>
		/// <param name="importModel">The model to merge the imported content into. This model's details will not be changed.</param>
		/// <param name="context">The context containing additional information about this import.</param>
		/// <param name="importParserFactory">The <see cref="ImportParserFactory"/> to use.</param>
		/// <param name="imports">The list of descriptions detailing which file should be imported and how to interpret them.</param>
		/// <param name="importStrategy">Strategy to configure how and when to resume execution and when to continue with other import steps.</param>
		/// <param name="reservationErrorHandler">Handler which is called when a file can not be reserved for exclusive access.</param>
		public SourceGroupImporter(WritableInspectionPlanModel importModel, ImportContext context, ImportParserFactory importParserFactory, IEnumerable<ImportDescription> imports, IImportStrategy importStrategy = null, IInputReservationErrorHandler reservationErrorHandler = null)
		{
			if (imports == null)
			{
				throw new ArgumentNullException(nameof(imports));
			}

			// Missing strategy or handler is replaced by a default, so later code never checks
			// them for null.
			_ImportStrategy = importStrategy ?? new ImportStrategyBase();
			_ReservationErrorHandler = reservationErrorHandler ?? new InputReservationErrorHandlerBase();

			_ImportModel = importModel ?? throw new ArgumentNullException(nameof(importModel));
			_Context = context ?? throw new ArgumentNullException(nameof(context));
			_ImportParserFactory = importParserFactory ?? throw new ArgumentNullException(nameof(importParserFactory));

			// Descriptions whose sources fail reservation get no state at all; their errors are
			// reported together right after.
			AddStates(imports);
			_ReservationErrorHandler.FlushErrors();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Logs the exception using the states import log info and determines the continuation based on the strategy.
		/// </summary>
		/// <param name="importState">State of the import.</param>
		/// <param name="e">The exception.</param>
		/// <returns>The instruction for the continuation.</returns>
		private ImportErrorResumeInstruction LogException(ImportState importState, Exception e)
		{
			// The exception text goes only into the state's Import log; if that log is absent the
			// error is just passed to the strategy.
			if (importState.LogInfo.ImportLogs.TryGetValue(ImportLogType.Import, out ImportLog log))
			{
				log.AppendStandardFormatedLogItem(LogState.Error, $"Import was aborted unexpectedly: {Environment.NewLine}{e}");
			}

			return _ImportStrategy.DecideImportErrorContinuation(importState, e);
		}

		/// <summary>
		/// Executes steps necessary after receiving the resume instruction.
		/// </summary>
		/// <param name="importState">State of the import.</param>
		/// <param name="resumeInstruction">The resume instruction.</param>
		private void HandleResumeInstruction(ImportState importState, ImportErrorResumeInstruction resumeInstruction)
		{
			// IgnoreDescription finishes only the failing state so processing can continue with
			// the next one.
			if (resumeInstruction == ImportErrorResumeInstruction.IgnoreDescription)
			{
				FinishState(importState, ImportResultFlags.CausedFailure);
			}
			else
			{
				// Any instruction other than IgnoreDescription finishes all remaining states.
				FinishStateAndAbortAllOthers(importState, ImportResultFlags.CausedFailure);
			}
		}

		/// <summary>
		/// Creating an ImportState can throw SourceGroupReservationFailedException; that
		/// description is then skipped and the handler receives the group, the source that failed
		/// to lock and the message.
		/// </summary>
		private void AddStates(IEnumerable<ImportDescription> imports)
		{
			foreach (var description in ProcessDescriptions(imports))
			{
				try
				{
					_ImportStates.Add(new ImportState(description, _ImportParserFactory, _Context));
				}
				catch (SourceGroupReservationFailedException reservationException)
				{
					_ReservationErrorHandler.HandleReservationError(reservationException.SourceGroup, reservationException.SourceFailedToLock, reservationException.Message,
						reservationException);
				}
			}
		}

		/// <summary>
		/// Lazy iterator: non-Dmo and non-batch Dmo descriptions are yielded at once in input
		/// order, while batch Dmo descriptions are held back and yielded after all others, one
		/// merged description per distinct options tree. Example: batch descriptions A, B, C where
		/// A and C have equal trees yield a merged A+C and a single B after the non-batch ones.
		/// </summary>
		private static IEnumerable<ImportDescription> ProcessDescriptions(IEnumerable<ImportDescription> imports)
		{
			MultiDictionary<JToken, ImportDescription> dmoBatches = new MultiDictionary<JToken, ImportDescription>(new JTokenEqualityComparer());

			foreach (ImportDescription description in imports)
			{
				if (description.ImportOptionsSource.GetConfigurationFormat().FormatIdentifier != "Dmo")
				{
					yield return description;
					continue;
				}

				// Dmo descriptions carry DmoParserOptions, whose fragment setting decides whether
				// the description is batched.
				ImportOptions<DmoParserOptions> options = (ImportOptions<DmoParserOptions>)description.ImportOptionsSource.CopyImportOptions();
				bool isBatch = options.ParserOptions.DmoFragment.BatchImport;

				if (!isBatch)
				{
					yield return description;
				}
				else
				{
					// The copied options tree is the batch key; JTokenEqualityComparer compares
					// tokens by value, so descriptions with identical settings share a batch.
					JToken tree = description.ImportOptionsSource.CopyTree();
					dmoBatches.Add(tree, description);
				}
			}

			foreach (KeyValuePair<JToken, List<ImportDescription>> batch in dmoBatches.KeyValues)
			{
				ImportDescription description = MergeDescriptions(batch.Value);

				if (description != null)
				{
					yield return description;
				}
			}
		}

		/// <summary>
		/// Concatenates the input sources and control file descriptors of every description in list
		/// order, taking the import format and options source from the first; an empty list gives
		/// null.
		/// </summary>
		private static ImportDescription MergeDescriptions(IReadOnlyList<ImportDescription> value)
		{
			if (value.Count < 1)
			{
				return null;
			}

			ImportDescription firstDescription = value[0];

			IEnumerable<IInputSource> readers = value.SelectMany(descr => descr.InputGroup.InputSources);
			IEnumerable<SealedControlFileDescriptor> mdFiles = value.SelectMany(descr => descr.InputGroup.ControlFileDescriptors);

			return new ImportDescription(new SealedInputGroup(firstDescription.InputGroup.ImportFormat, readers, mdFiles), firstDescription.ImportOptionsSource);
		}

		/// <summary>
		/// Each state is disposed before the list is emptied so its resources are released even
		/// though the states are replaced.
		/// </summary>
		private void ClearStates()
		{
			foreach (var state in _ImportStates)
			{
				state.Dispose();
			}
			_ImportStates.Clear();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Rebuilds fresh states without loaded data from the current descriptions, so GetPreview
		/// and WriteImport can run again; descriptions dropped earlier by reservation failures stay
		/// dropped, and new failures go to the handler again.
		/// </summary>
		public void Reset()
		{
			// Descriptions are captured before ClearStates disposes the states that hold them.
			var descriptions = _ImportStates.Select(state => state.ImportDescription).ToList();

			// Already merged batch descriptions pass through ProcessDescriptions again; each forms
			// its own batch and is rebuilt as a single merged description.
			ClearStates();
			AddStates(descriptions);

			// Cached unmeasured data depends on the old states' models, so it is discarded to be
			// recomputed on the next preview.
			if (_UnmeasuredOverlay != null)
			{
				_UnmeasuredOverlay.Dispose();
				_UnmeasuredOverlay = null;
			}

			_UnmeasuredPaths = null;
		}

		/// <summary>
		/// Returns null when loading was cancelled or aborted; an exception while building the
		/// preview finishes every remaining state without flags and is rethrown.
		/// </summary>
		public ImportPreview GetPreview(PreviewConfiguration configuration = null, INotifier notifier = null, bool generateHighlightInfo = false, CancelEventArgs e = null)
		{
			if (e == null)
			{
				e = new CancelEventArgs();
			}

			if (!LoadPreviewData(notifier, generateHighlightInfo, e))
			{
				return null;
			}

			try
			{
				if (configuration == null)
				{
					configuration = new PreviewConfiguration();
				}

				bool previewIsIncomplete = false;
				// One active state whose format reports an incomplete preview is enough to flag
				// the whole preview.
				foreach (ImportState activeState in _ImportStates.Where(state => state.IsActive))
				{
					if (activeState.ImportDescription.ImportOptionsSource.GetConfigurationFormat().FormatInformation.HasIncompletePreview)
					{
						previewIsIncomplete = true;
						break;
					}
				}

				List<PathInformation> unmeasuredPaths = new List<PathInformation>();
				if (configuration.IncludeListOfUnmeasuredPaths)
				{
					// FindDroppedCharacteristics can leave the cache null when the attribute is
					// undefined, hence the fallback to an empty list.
					FindDroppedCharacteristics();
					unmeasuredPaths = _UnmeasuredPaths ?? new List<PathInformation>();
				}

				// The unmeasured list is copied so the caller cannot modify the cached one.
				ImportPreview retPreview = new ImportPreview(
					GetInspectionPlanModelPreview(configuration.IncludeEntitesNotBelowTargetPath, configuration.MarkUnmeasuredEntites),
					GetMeasurementsPreview(),
					new List<PathInformation>(unmeasuredPaths),
					new List<PathInformation>(),
					_ImportStates.Select(state => state.LogInfo))
				{
					MayHaveMeasurementsNotInPreview = previewIsIncomplete,
					PathsOfInterest = new List<PathInformation>()
				};

				// fills in the preview paths of interest for the merge checks
				foreach (var state in _ImportStates)
				{
					if (state.IsActive)
					{
						var model = state.InspectionPlanModel;
						if (model == null)
						{
							break;
						}

						PathInformation path = PathInformation.Root;
						// Walks down from the root while the current node has exactly one child,
						// giving the deepest unbranched path. Example: Root holding only part A,
						// which holds only part B with two characteristics, yields A/B; an empty
						// model yields Root.
						while (true)
						{
							var children = model.GetChildren(path).ToArray();
							if (!children.Any() || children.Length > 1)
							{
								break;
							}

							var child = children[0];
							path = PathInformation.Combine(path, new PathElement(child.Type, child.Name));
						}

						retPreview.PathsOfInterest.Add(path);
					}
				}

				return retPreview;
			}
			catch (Exception)
			{
				// A null state means no single culprit: every state not yet finished is reported
				// with no result flags.
				FinishStateAndAbortAllOthers(null, ImportResultFlags.AllUnset);
				throw;
			}
		}

		/// <summary>
		/// Returns false when cancelled or aborted; states that already have data are skipped, so
		/// repeated calls load only the rest.
		/// </summary>
		private bool LoadPreviewData(INotifier notifier = null, bool generateHighlightInfo = false, CancelEventArgs e = null)
		{
			if (notifier == null)
			{
				notifier = new Notifier();
			}

			if (e == null)
			{
				e = new CancelEventArgs();
			}

			// Starts at the target model; after each resumed state with a plan model, the next
			// state loads against that model and so sees the earlier results.
			AbstractInspectionPlanModel importModel = _ImportModel;

			using (notifier.PushScope(100, 1, _ImportStates.Count))
			{
				int fileCounter = 0;
				foreach (var importState in _ImportStates)
				{
					if (importState.HasData)
					{
						continue;
					}

					string inputFiles = importState.ImportDescription.InputGroup.InputSources.Count > 0
						? importState.ImportDescription.InputGroup.InputSources.ListInputFiles("; ")
						: "";

					// The counter counts only states loaded in this call, while the total counts
					// all states. Example: with three states where the first already has data, the
					// messages read 1 of 3 and 2 of 3.
					fileCounter++;
					notifier.SendMessage(_ImportStates.Count == 1
						? ResourceHelper.Format<SourceGroupImporter>("PreparePreviewMessageOneFile", inputFiles)
						: ResourceHelper.Format<SourceGroupImporter>("PreparePreviewMessage", fileCounter, _ImportStates.Count, inputFiles));

					// Cancellation is checked between states, after the message, so states already
					// loaded keep their data.
					if (e.Cancel)
					{
						return false;
					}

					try
					{
						// The same LoadData is used by WriteImport, which passes false and the
						// unchained target model instead.
						importState.LoadData(importModel, true, generateHighlightInfo, e, notifier);
					}
					catch (Exception exception)
					{
						// The log gets a fixed unsupported-format message rather than the
						// exception text used by LogException.
						if (importState.LogInfo.ImportLogs.TryGetValue(ImportLogType.Import, out ImportLog log))
						{
							log.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Format<SourceGroupImporter>("FileFormatUnsupported"));
						}

						ImportErrorResumeInstruction resumeInstructions = _ImportStrategy.DecideImportErrorContinuation(importState, exception);

						if (resumeInstructions == ImportErrorResumeInstruction.IgnoreDescription)
						{
							FinishState(importState, ImportResultFlags.CausedFailure);
							// Skipping here also skips SetProgress for this state.
							continue;
						}

						FinishStateAndAbortAllOthers(importState, ImportResultFlags.CausedFailure);
						return false;
					}

					// PretendOnly keeps the state active but marks it pretend; IgnoreDescription
					// finishes only this state; Abort finishes all states and stops the load.
					switch (_ImportStrategy.ValidateImportStep(importState))
					{
						case ImportValidationResult.Resume:
						{
							// Only resumed states pass their model on; a pretend or ignored
							// state's model is not used as a base for later loads.
							if (importState.InspectionPlanModel != null)
							{
								importModel = importState.InspectionPlanModel;
							}

							break;
						}
						case ImportValidationResult.PretendOnly:
						{
							importState.SetToPretend();
							break;
						}
						case ImportValidationResult.IgnoreDescription:
						{
							FinishState(importState, ImportResultFlags.CausedFailure | ImportResultFlags.FailedValidation);
							break;
						}
						case ImportValidationResult.Abort:
						{
							FinishStateAndAbortAllOthers(importState, ImportResultFlags.CausedFailure | ImportResultFlags.FailedValidation);
							return false;
						}
					}

					notifier.SetProgress();
				}
			}
			return true;
		}

		/// <summary>
		/// Stacks merging models: the target, optionally filtered to the context's target path,
		/// then each active state's model over the previous layer, so later states overlay earlier
		/// ones, and finally the unmeasured overlay if requested. Layers whose base is an
		/// intermediate model own it, so disposing the top disposes the chain without touching the
		/// target model.
		/// </summary>
		private MergingInspectionPlanModel GetInspectionPlanModelPreview(bool includeEntitesNotBelowTargetPath = false, bool markUnmeasuredEntites = false)
		{
			MergingInspectionPlanModel mergingModel = null;
			AbstractInspectionPlanModel modelPreview = _ImportModel;

			if (!includeEntitesNotBelowTargetPath)
			{
				modelPreview = new FilteringInspectionPlanModel(_ImportModel, new Filter { Root = _Context.GetTargetPath() });
			}

			foreach (ImportState state in _ImportStates.Where(state => state.IsActive))
			{
				// Taken before modelPreview is replaced, so it tells whether the base of the layer
				// being built is an intermediate model rather than the target model.
				bool needsCleanup = !ReferenceEquals(modelPreview, _ImportModel);
				if (state.InspectionPlanModel != null)
				{
					modelPreview = mergingModel = new MergingInspectionPlanModel(modelPreview, state.InspectionPlanModel, state.GetMergingModelOptions());
				}

				if (needsCleanup && mergingModel != null)
				{
					mergingModel.OwnsBaseModel = true;
				}
			}

			if (markUnmeasuredEntites)
			{
				// The overlay stays cached in the field; only the new top layer's base is owned,
				// not the overlay itself.
				CreateDroppedCharacteristicsOverlay();

				if (_UnmeasuredOverlay != null)
				{
					mergingModel = new MergingInspectionPlanModel(modelPreview, _UnmeasuredOverlay)
					{
						OwnsBaseModel = !ReferenceEquals(modelPreview, _ImportModel)
					};
				}
			}

			// ReSharper disable once ConvertIfStatementToNullCoalescingExpression
			if (mergingModel == null)
			{
				// With no state layer and no overlay, an empty model with the target's
				// configuration and catalogs is merged over the unfiltered target, so the result
				// is never null.
				var empty = new InspectionPlanModel(_ImportModel.QualityDatabaseFactory) { AutoFetch = false };
				empty.Initialize(null, _ImportModel.Configuration, _ImportModel.Catalogs, new InspectionPlanBase[0]);
				return new MergingInspectionPlanModel(_ImportModel, empty);
			}

			return mergingModel;
		}

		private List<DataMeasurement> GetMeasurementsPreview()
		{
			// Measurements of active states are concatenated in state order, only where the state
			// has measurements and its merge options enable parsing them.
			return _ImportStates.Where(importState => importState.IsActive && importState.Measurements != null &&
				importState.ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().ParseMeasurements)
				.SelectMany(state => state.Measurements).ToList();
		}

		/// <summary>
		/// Cached and computed at most once until Reset. Collects the attribute-13010 values and
		/// parent paths of characteristics from all active state models, then marks target
		/// characteristics under those parents whose value matches any collected one but whose path
		/// no active state model contains. Example: target part P has C1 and C2, both with value
		/// "a"; a state delivering P/C1 with "a" makes only P/C2 unmeasured.
		/// </summary>
		private void FindDroppedCharacteristics()
		{
			if (_UnmeasuredPaths != null)
			{
				return;
			}

			if (_ImportModel.Configuration.GetDefinition(Entity.Characteristic, 13010) == null)
			{
				return;
			}

			HashSet<PathInformation> charParentCollection = new HashSet<PathInformation>();
			HashSet<string> charNameCollection = new HashSet<string>();

			foreach (WritableInspectionPlanModel model in _ImportStates.Where(state => state.IsActive).Select(importState => importState.InspectionPlanModel))
			{
				// ReSharper disable once UseNullPropagation
				if (model != null)
				{
					foreach (IInspectionPlanEntity node in model.EnumerateDescendants(PathInformation.Root, EnumerationMode.StartAndStopAtResultCharacteristic, false))
					{
						string name = node.GetString(13010);
						// Empty or missing values are skipped so they can never match a target
						// characteristic.
						if (!string.IsNullOrEmpty(name))
						{
							charNameCollection.Add(name);
							charParentCollection.Add(node.Path.ParentPartPath);
						}
					}
				}
			}

			_UnmeasuredPaths = new List<PathInformation>();

			foreach (PathInformation contextPath in charParentCollection)
			{
				foreach (IInspectionPlanEntity node in InspectionPlanModelExtensions.FindAllOwnedCharacteristics(_ImportModel, contextPath))
				{
					string name = node.GetString(13010);
					// The value set spans all parents, so a value seen under one part matches
					// characteristics under any collected parent.
					if (charNameCollection.Contains(name))
					{
						bool addPath = true;

						foreach (WritableInspectionPlanModel model in _ImportStates.Where(state => state.IsActive).Select(importState => importState.InspectionPlanModel))
						{
							// ReSharper disable once UseNullPropagation
							if (model?[node.Path] != null)
							{
								addPath = false;
								break;
							}
						}

						if (addPath)
						{
							_UnmeasuredPaths.Add(node.Path);
						}
					}
				}
			}
		}

		/// <summary>
		/// Built at most once until Reset and only when unmeasured paths exist. The configuration
		/// and catalogs come from the last state that is neither ignored nor pretend and has a
		/// model, else from the target. Each placeholder gets a new Guid and the same attributes;
		/// if neither attribute can be resolved, no overlay is created.
		/// </summary>
		private void CreateDroppedCharacteristicsOverlay()
		{
			if (_UnmeasuredOverlay != null)
			{
				return;
			}

			FindDroppedCharacteristics();

			if (_UnmeasuredPaths == null || _UnmeasuredPaths.Count == 0)
			{
				return;
			}

			if (_ImportModel.Configuration.GetDefinition(Entity.Characteristic, 13010) == null)
			{
				return;
			}

			AbstractInspectionPlanModel targetModel = null;
			// inverseIndex 1 through Count visits the states from last to first; with three
			// states, indices 2, 1, 0.
			for (int inverseIndex = 1; inverseIndex <= _ImportStates.Count; inverseIndex++)
			{
				ImportState importState = _ImportStates[_ImportStates.Count - inverseIndex];
				if (!importState.IsIgnored && !importState.IsPretendOnly)
				{
					targetModel = importState.InspectionPlanModel;
				}

				if (targetModel != null)
				{
					break;
				}
			}

			if (targetModel == null)
			{
				targetModel = _ImportModel;
			}

			var srcConf = targetModel.Configuration;
			var srcCatalogs = targetModel.Catalogs;

			Dictionary<ushort, Attribute> attributes = new Dictionary<ushort, Attribute>();

			// Each call adds its attribute only when the catalogue entry exists in the chosen
			// source, so one, both or neither may be present.
			CreateCatalogueAttributeByEntryKey(2570, 99, srcConf, srcCatalogs, attributes);
			CreateCatalogueAttributeByEntryKey(2006, 2, srcConf, srcCatalogs, attributes);

			if (attributes.Count == 0)
			{
				return;
			}

			var dummyImage = new DataImage { Catalogs = srcCatalogs, Configuration = srcConf };

			foreach (var unmeasuredPath in _UnmeasuredPaths)
			{
				InspectionPlanCharacteristic dummyChar = new InspectionPlanCharacteristic();
				dummyChar.Path = unmeasuredPath;
				dummyChar.Uuid = Guid.NewGuid();
				dummyChar.Attributes = attributes.Values.ToArray();
				dummyImage.InspectionPlan.Add(dummyChar);
			}

			InspectionPlanImportHelper.FillGaps(dummyImage.InspectionPlan.Paths.ToArray(), dummyImage.InspectionPlan);

			// The overlay uses the target's database factory but the configuration and catalogs of
			// the model chosen above.
			_UnmeasuredOverlay = new InspectionPlanModel(_ImportModel.QualityDatabaseFactory);
			_UnmeasuredOverlay.Initialize(null, dummyImage.Configuration, dummyImage.Catalogs, dummyImage.InspectionPlan);
		}

		/// <summary>
		/// Adds an attribute whose value is the catalogue entry key as an invariant string, only if
		/// the definition is a catalogue attribute, its catalogue exists and holds that key; an
		/// existing key is kept. Example: entry key 99 gives the value "99".
		/// </summary>
		private static void CreateCatalogueAttributeByEntryKey(ushort attributeKey, int catalogueEntryKey, Configuration srcConf, CatalogCollection srcCatalogs, Dictionary<ushort, Attribute> attributes)
		{
			if (srcConf.GetDefinition(Entity.Characteristic, attributeKey) is CatalogAttributeDefinition attributeDefinitionStatus)
			{
				Catalog catalogue = srcCatalogs[attributeDefinitionStatus.Catalog];
				CatalogEntry catalogEntry = catalogue?.CatalogEntries.FirstOrDefault(currentEntry => currentEntry.Key == catalogueEntryKey);
				if (catalogEntry != null)
				{
					if (attributes.ContainsKey(attributeKey))
					{
						return;
					}

					attributes.Add(attributeKey, new Attribute(attributeKey, catalogueEntryKey.ToString(CultureInfo.InvariantCulture)));
				}
			}
		}

		public void WriteImport(IList<PathInformation> pathsToWrite = null, bool markUmeasuredCharacteristics = false, Func<IEnumerable<IInputSource>, MergingInspectionPlanModel, VersionInfo> computeVersionInfo = null, INotifier notifier = null, CancelEventArgs e = null)
		{
			if (e != null && e.Cancel)
			{
				return;
			}

			if (notifier == null)
			{
				notifier = new Notifier();
			}

			using (notifier.PushScope(100, 0, _ImportStates.Count))
			{
				try
				{
					if (_ImportStates.Count > 0)
					{
						// Only the last state's catalogues are pushed into the target, only if it
						// has data, and before any state writes.
						ImportState lastState = _ImportStates[_ImportStates.Count - 1];
						if (lastState.HasData)
						{
							ImageProvider.UpdateCatalogueValues(_ImportModel, lastState.InspectionPlanModel.Catalogs);
						}
					}

					// The filter is evaluated lazily, so states finished earlier in this loop are
					// skipped when reached.
					foreach (ImportState importState in _ImportStates.Where(state => !state.IsIgnored && !state.IsPretendOnly))
					{
						if (e != null && e.Cancel)
						{
							return;
						}

						// Comparison runs before every write, here and again after each reload in
						// the loop below.
						importState.CompareInspectionPlanData(_ImportModel, pathsToWrite);

						if (importState.HasData)
						{
							try
							{
								importState.WriteData(_ImportModel, notifier, pathsToWrite, e, computeVersionInfo);
							}
							catch (Exception ex)
							{
								// GetBaseException yields the innermost exception, so the log and
								// strategy see the root cause.
								Exception aggregate = ex.GetBaseException();
								var instruction = LogException(importState, aggregate);
								HandleResumeInstruction(importState, instruction);
								if (instruction == ImportErrorResumeInstruction.IgnoreDescription)
								{
									continue;
								}

								return;
							}
						}

						// Each round validates, reloads, compares, validates again and writes; it
						// repeats until LoadData reports the state finished, the state is dropped,
						// or the import is aborted. retryIsActive marks a drop during a round and
						// ends the loop.
						bool retryIsActive = false;
						while (true)
						{
							if (e != null && e.Cancel)
							{
								return;
							}

							ImportValidationResult validation = _ImportStrategy.ValidateImportStep(importState);
							switch (validation)
							{
								case ImportValidationResult.PretendOnly:
								{
									importState.SetToPretend();
									// Jumps into the Resume branch, so a state turned pretend
									// still loads in this round.
									goto default;
								}
								case ImportValidationResult.IgnoreDescription:
								{
									FinishState(importState, ImportResultFlags.CausedFailure | ImportResultFlags.FailedValidation);
									// Leaves the switch; the break after it then ends the loop for
									// this state.
									break;
								}
								case ImportValidationResult.Abort:
								{
									FinishStateAndAbortAllOthers(importState, ImportResultFlags.CausedFailure | ImportResultFlags.FailedValidation);
									return;
								}
								case ImportValidationResult.Resume:
								default:
								{
									try
									{
										importState.LoadData(_ImportModel, false, false, e, notifier);
										if (importState.HasFinished)
										{
											// The Success flag is combined with Pretended by
											// FinishState when the state was marked pretend.
											FinishState(importState, ImportResultFlags.Success);
											break;
										}
									}
									catch (Exception ex)
									{
										Exception aggregate = ex.GetBaseException();
										var instruction = LogException(importState, aggregate);

										HandleResumeInstruction(importState, instruction);
										if (instruction == ImportErrorResumeInstruction.IgnoreDescription)
										{
											// The state was finished by HandleResumeInstruction;
											// leaving the switch ends its loop.
											break;
										}

										return;
									}

									importState.CompareInspectionPlanData(_ImportModel, pathsToWrite);

									switch (_ImportStrategy.ValidateImportStep(importState))
									{
										case ImportValidationResult.Resume:
										{
											try
											{
												importState.WriteData(_ImportModel, notifier, pathsToWrite, e, computeVersionInfo);
											}
											catch (Exception ex)
											{
												Exception aggregate = ex.GetBaseException();
												var instruction = LogException(importState, aggregate);
												HandleResumeInstruction(importState, instruction);
												if (instruction == ImportErrorResumeInstruction.IgnoreDescription)
												{
													retryIsActive = true;
												}
												else
												{
													return;
												}
											}

											break;
										}
										case ImportValidationResult.PretendOnly:
										{
											// Leaves retryIsActive unset, so the loop continues
											// and the next round validates again.
											importState.SetToPretend();
											break;
										}
										case ImportValidationResult.IgnoreDescription:
										{
											FinishState(importState, ImportResultFlags.CausedFailure | ImportResultFlags.FailedValidation);
											retryIsActive = true;
											break;
										}
										case ImportValidationResult.Abort:
										{
											FinishStateAndAbortAllOthers(importState, ImportResultFlags.CausedFailure | ImportResultFlags.FailedValidation);
											return;
										}
									}

									if (retryIsActive)
									{
										break;
									}

									// Starts the next load round for the same state.
									continue;
								}
							}

							break;
						}

						// Progress advances once per state handled; states skipped with continue
						// above do not advance it.
						notifier.SetProgress();
					}
				}
				catch (Exception)
				{
					// Runs before the notifier scope is disposed; any unexpected exception
					// finishes all remaining states without flags and is rethrown.
					FinishStateAndAbortAllOthers(null, ImportResultFlags.AllUnset);
					throw;
				}
			} // using notifier scope

			// Catches cancellation requested after the last state so the overlay is not applied.
			if (e != null && e.Cancel)
			{
				return;
			}

			// WriteImport never builds the overlay itself; it exists only if an earlier preview
			// created it.
			if (markUmeasuredCharacteristics && _UnmeasuredOverlay != null)
			{
				MergingInspectionPlanModel model = new MergingInspectionPlanModel(_ImportModel, _UnmeasuredOverlay);
				if (model.OverlayModel != null)
				{
					const string dirtyString = "Marked dropped characteristics.";
					// Pushes the placeholders at the unmeasured paths into the target with a fixed
					// version comment.
					model.ApplyChangesToBaseModel(pathsToWrite, null, new VersionInfo(dirtyString, null));
				}

				model.Dispose();
			}
		}

		/// <summary>
		/// Adds Pretended for pretend states, marks the state ignored so later loops skip it, and
		/// reports the flags to the strategy.
		/// </summary>
		private void FinishState(ImportState state, ImportResultFlags flags)
		{
			if (state.IsPretendOnly)
			{
				flags |= ImportResultFlags.Pretended;
			}

			state.SetToIgnore();

			_ImportStrategy.FinishedImportDescription(state, flags);
		}

		/// <summary>
		/// Already ignored states are not reported again. Example: with A ignored, B pretend and C
		/// active, a null state reports B with Pretended and C with no flags.
		/// </summary>
		private void FinishStateAndAbortAllOthers(ImportState state, ImportResultFlags flags)
		{
			if (state != null)
			{
				FinishState(state, flags);
			}

			foreach (ImportState importState in _ImportStates)
			{
				if (!importState.IsIgnored)
				{
					ImportResultFlags retFlags = ImportResultFlags.AllUnset;
					if (importState.IsPretendOnly)
					{
						retFlags |= ImportResultFlags.Pretended;
					}

					importState.SetToIgnore();
					_ImportStrategy.FinishedImportDescription(importState, retFlags);
				}
			}
		}
		#endregion

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Acts only when disposing is true; the finalizer path releases nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing && !_Disposed)
			{
				_Disposed = true;
				foreach (var state in _ImportStates)
				{
					state.Dispose();
				}

				if (_UnmeasuredOverlay != null)
				{
					_UnmeasuredOverlay.Dispose();
					_UnmeasuredOverlay = null;
				}

				_UnmeasuredPaths = null;
			}
		}

		/// <summary>
		/// Calls Dispose(false), which changes nothing; Dispose suppresses this finalizer after a
		/// normal cleanup.
		/// </summary>
		~SourceGroupImporter()
		{
			Dispose(false);
		}

		#endregion
	}
}
