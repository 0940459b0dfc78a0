/*
 * Holds the state of one import group while it is loaded from a parser and written into a target
 * inspection plan model. The constructor reserves every input and additional-data source and
 * prepares three import logs. After that, the caller alternates LoadData and WriteData: each
 * LoadData fills InspectionPlanModel, Measurements and RawData, and each WriteData merges them
 * into the target and clears them again. Once the parser yields nothing more, loading switches to
 * attaching one located additional-data file per call until HasFinished is set. The part and
 * measurement Guid mappings are shared by the plan, measurement and raw-data writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataService.Converters;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.QdbImage;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.QdbConfiguration;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	public class ImportState : IDisposable
	{
		/// <summary>
		/// Created from the import description by the factory; it is restarted on Dispose so the
		/// same state can be loaded again from the start.
		/// </summary>
		private readonly IImportParser _ImportParser;
		private readonly IImportContext _Context;
		/// <summary>
		/// Holds every source of the group at once; it is released on SetToIgnore or Dispose, and a
		/// second release does nothing because the field is nulled.
		/// </summary>
		private Reservation _ImportGroupReservation;
		/// <summary>
		/// Maps measurement Uuids from the import to the Uuids used in the target; it is passed to
		/// the measurement restore and then read by WriteRawData.
		/// </summary>
		private readonly Dictionary<Guid, Guid> _MeasurementGuidMappings = new Dictionary<Guid, Guid>();
		/// <summary>
		/// Maps part and characteristic Uuids; it is handed to ApplyChangesToBaseModel before the
		/// same dictionary is used to remap measurement parts and raw-data targets.
		/// </summary>
		private readonly Dictionary<Guid, Guid> _InspectionPlanGuidMappings = new Dictionary<Guid, Guid>();
		/// <summary>
		/// Selects the loading source; it switches from Parser to ControlFiles once a full,
		/// non-preview parser step returns an empty image.
		/// </summary>
		private LoadState _LoadState;
		/// <summary>
		/// One entry per additional-data descriptor of all control files, tracking whether a target
		/// has been found for it and whether its file has already been emitted as raw data.
		/// </summary>
		private readonly Dictionary<AdditionalDataSourceDescriptor, AdditionalDataState> _AdditionalData = new Dictionary<AdditionalDataSourceDescriptor, AdditionalDataState>();
		/// <summary>
		/// Replaced by the image's value after each successful parser load and forwarded to
		/// RestoreMeasurements when measurements are written.
		/// </summary>
		private Dictionary<ushort, string> _AttributesToBeConcatenated = new Dictionary<ushort, string>();

		public ImportState(ImportDescription importDescription, ImportParserFactory factory, ImportContext context)
		{
			if (importDescription == null)
				throw new ArgumentNullException(nameof(importDescription));

			if (factory == null)
				throw new ArgumentNullException(nameof(factory));

			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// Flattens the additional-data descriptors of every control file, so their sources can
			// be reserved together with the regular inputs below.
			List<AdditionalDataSourceDescriptor> additionalDataDescrs =
				importDescription.InputGroup.ControlFileDescriptors
					.SelectMany(descr => descr.AdditionalData)
					.ToList();

			IEnumerable<IInputSource> allInputSources =
				importDescription.InputGroup.InputSources.Concat(
					additionalDataDescrs.Select(dataDescr => dataDescr.AdditionalDataSource));

			foreach (AdditionalDataSourceDescriptor additionalDataDescr in additionalDataDescrs)
			{
				_AdditionalData.Add(additionalDataDescr, new AdditionalDataState());
			}

			// Reserves the regular input sources and the additional-data sources in one call, so
			// the whole group is held as one unit.
			_ImportGroupReservation = allInputSources.ReserveAllSources();

			ImportDescription = importDescription;
			// MergeOptions is a copy taken now and feeds GetMergingModelOptions, while loading and
			// writing read the live read-only view of the options source each time.
			MergeOptions = ImportDescription.ImportOptionsSource.CopyMergeOptions();
			_ImportParser = factory.CreateImportParser(importDescription);
			_Context = context;

			IEnumerable<string> sourceFilenames = ImportDescription.InputGroup.InputSources.Select(source => source.GetSourceFullName());
			string parserOptionsPath = importDescription.ImportOptionsSource.GetSettingsLocation().GetUploadLogDescr();
			string parserOptionsPathInvariant = importDescription.ImportOptionsSource.GetSettingsLocation().GetUploadLogDescrInv();
			var parserMessage = new ImportLog(ImportLogType.DataStreaming, ResourceHelper.Format<ImportState>("ParserMessage", ImportDescription.ImportOptionsSource.GetConfigurationFormat().FormatInformation.Description));
			var configMessage = new ImportLog(ImportLogType.Configuration, ResourceHelper.Get<ImportState>("CheckConfigurationMessage"));
			LogInfo = new Common.ImportLogging.Models.UploadLogInformation
			{
				SourceFilenames = sourceFilenames,
				ImportDescription = importDescription,
				ParserOptionsPath = parserOptionsPath,
				ParserOptionsPathInvariant = parserOptionsPathInvariant,
				ImportPath = context.GetTargetPath()
			};

			// The three entries are keyed Unspecific, DataStreaming and Configuration;
			// LoadDataFromParser and the write methods index the last two directly, so they must
			// exist before loading.
			LogInfo.ImportLogs.Add(ImportLogType.Unspecific, context.GetExternalLog());
			LogInfo.ImportLogs.Add(parserMessage.ImportLogType, parserMessage);
			LogInfo.ImportLogs.Add(configMessage.ImportLogType, configMessage);
		}

		public WritableInspectionPlanModel InspectionPlanModel { get; private set; }
		public List<DataMeasurement> Measurements { get; private set; }
		public List<RawData> RawData { get; private set; }

		public ImportDescription ImportDescription { get; }

		public MergeOptions MergeOptions { get; }
		public Common.ImportLogging.Models.UploadLogInformation LogInfo { get; }

		public bool IsPretendOnly { get; private set; }

		public bool IsIgnored { get; private set; }

		public bool HasFinished { get; private set; }

		/// <summary>
		/// Pretend mode still loads and checks data, but WriteData writes nothing unless the state
		/// is active.
		/// </summary>
		public bool IsActive => !IsPretendOnly && !IsIgnored;

		public bool HasData
		{
			get
			{
				// True while any loaded payload is still held; LoadData refuses to run in that
				// case, so WriteData (or a mode change that disposes the data) must come between
				// two loads.
				return InspectionPlanModel != null || Measurements != null || RawData != null;
			}
		}

		/// <summary>
		/// Has no effect once the state is ignored; otherwise it drops the loaded data but keeps
		/// the reservation, because pretend loads still read the sources.
		/// </summary>
		public void SetToPretend()
		{
			if (IsIgnored == false)
			{
				IsPretendOnly = true;
				DisposeData();
			}
		}

		/// <summary>
		/// Ignoring is final for this load cycle: the data is dropped, the sources are released and
		/// LoadData returns immediately afterwards.
		/// </summary>
		public void SetToIgnore()
		{
			IsIgnored = true;
			DisposeData();

			ReleaseReservation();
		}

		public override string ToString()
		{
			return ImportDescription.ToString();
		}

		/// <summary>
		/// Returns the live dictionary rather than a copy, so callers see mappings added by later
		/// writes and share them.
		/// </summary>
		public Dictionary<Guid, Guid> GetPartMappings()
		{
			return _InspectionPlanGuidMappings;
		}
		public Dictionary<Guid, Guid> GetMeasurementMappings()
		{
			return _MeasurementGuidMappings;
		}

		/// <summary>
		/// Builds the merge settings from the MergeOptions copy made at construction, so later
		/// changes to the options source do not reach the merging model.
		/// </summary>
		public MergingModelOptions GetMergingModelOptions()
		{
			return new MergingModelOptions
			{
				CharacteristicAttributeMergeBehavior = MergeOptions.CharacteristicAttributeMergeBehavior,
				CreateNewParts = MergeOptions.CreateNewParts,
				CreateNewCharacteristics = MergeOptions.CreateNewCharacteristics,
				CustomCharacteristicNonMergeAttributes = MergeOptions.CustomCharacteristicNonMergeAttributes,
				CustomPartNonMergeAttributes = MergeOptions.CustomPartNonMergeAttributes,
				ExistingItemsAction = MergeOptions.ExistingItemsAction,
				IgnoreNonExistingAttributes = MergeOptions.IgnoreNonExistingAttributes,
				ImportLeftCharacteristics = MergeOptions.ImportLeftCharacteristics,
				ImportRightCharacteristics = MergeOptions.ImportRightCharacteristics,
				NewPartsAction = MergeOptions.NewPartsAction,
				NewCharacteristicsAction = MergeOptions.NewCharacteristicsAction,
				PartAttributeMergeBehavior = MergeOptions.PartAttributeMergeBehavior,
				RespectAttributeManualToleranceInput = MergeOptions.RespectAttributeManualToleranceInput,
				UpdateExistingItems = MergeOptions.UpdateExistingItems,
				UseAttributeFilterForNewEntries = MergeOptions.UseAttributeFilterForNewEntries,
				EnableRoundingForValueComparison = MergeOptions.EnableRoundingForValueComparison,
				DecimalPlacesForValueComparison = MergeOptions.DecimalPlacesForValueComparison,
			};
		}

		/// <summary>
		/// Entry point for one load step; it dispatches on _LoadState, so repeated calls first
		/// drain the parser and then emit additional-data files one at a time.
		/// </summary>
		public void LoadData(AbstractInspectionPlanModel compatibilityModel, bool onlyPreviewData = false, bool generateHighlightInfo = true, CancelEventArgs e = null, INotifier notifier = null)
		{
			if (compatibilityModel == null)
				throw new ArgumentNullException(nameof(compatibilityModel));

			if (HasData)
				throw new InvalidOperationException("There is unwritten data. Dispose or write data first.");

			if (IsIgnored)
				return;

			// A request that has already been cancelled loads nothing and leaves the state
			// unchanged.
			if (e != null && e.Cancel)
				return;

			switch (_LoadState)
			{
				case LoadState.Parser:
					LoadDataFromParser(compatibilityModel, onlyPreviewData, generateHighlightInfo, e, notifier);
					break;
				case LoadState.ControlFiles:
					LoadDataFromControlFiles();
					break;
			}
		}

		private void LoadDataFromParser(AbstractInspectionPlanModel compatibilityModel, bool onlyPreviewData, bool generateHighlightInfo, CancelEventArgs e, INotifier notifier)
		{
			if (compatibilityModel == null)
				throw new ArgumentNullException(nameof(compatibilityModel));

			// A fresh CancelEventArgs lets the loop below read e.Cancel without null checks.
			e = e ?? new CancelEventArgs();
			// The request always includes the inspection plan; for example, with ParseMeasurements
			// on, ParseRawData off and a preview with highlighting, the hints are
			// InspectionPlanOnly | Measurements | LimitToInitialPreviewData |
			// GenerateHighlightInformation.
			var request = ImportRequestHints.InspectionPlanOnly;
			if (ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().ParseRawData)
				request |= ImportRequestHints.RawData;
			if (ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().ParseMeasurements)
				request |= ImportRequestHints.Measurements;
			if (onlyPreviewData)
				request |= ImportRequestHints.LimitToInitialPreviewData;
			if (generateHighlightInfo)
				request |= ImportRequestHints.GenerateHighlightInformation;

			DataImage importDataImage = null;

			DataImage result = _ImportParser.ImportStep(_Context, request, LogInfo.ImportLogs[ImportLogType.DataStreaming], e, notifier);
			// A full load takes exactly one parser step per call, whereas a preview keeps pulling
			// steps and merging them until the parser returns an empty image or the caller
			// cancels.
			while (result.IsEmpty() == false)
			{
				// Lists the parser produced anyway are replaced with empty ones when the options
				// disable them, so they never reach the merge or the write.
				if (ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().ParseMeasurements == false)
					result.Measurements = new List<DataMeasurement>();
				if (ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().ParseRawData == false)
					result.RawDataList = new List<RawData>();

				// With PreventRootUpdates, the root part stays in the image but loses all its
				// attributes, so merging cannot change the target root's attributes.
				if (ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().PreventRootUpdates)
				{
					var rootAttributes = result.InspectionPlan[PathInformation.Root];
					if (rootAttributes != null)
						rootAttributes.Attributes = new Attribute[0];
				}

				if (importDataImage == null)
				{
					importDataImage = result;
				}
				else
				{
					importDataImage.AddDataFromImage(result);
				}

				if (onlyPreviewData == false || e.Cancel)
					break;

				result = _ImportParser.ImportStep(_Context, request, LogInfo.ImportLogs[ImportLogType.DataStreaming], e, notifier);
			}

			// An empty result ends a preview outright; in a full load it means the parser is
			// exhausted, so the first located additional-data file is emitted in the same call
			// instead.
			if (importDataImage == null || importDataImage.IsEmpty() == true)
			{
				if (onlyPreviewData == true)
				{
					HasFinished = true;
				}
				else
				{
					_LoadState = LoadState.ControlFiles;
					LoadDataFromControlFiles();
				}
				return;
			}
			else if (notifier != null && onlyPreviewData == true)
			{
				notifier.SendMessage(ResourceHelper.Get<Resources>("CreatingInspectionPlanPreview"));
			}

			// When the image carries no catalogs, the catalog settings are derived from a copy of
			// the target catalogs, matching what CleanUpDataImage will put into the image.
			var catalogOptionsInformation = GetCatalogOptionsInformation(importDataImage,
																		 compatibilityModel.Catalogs,
																		ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().GetCatalogsOptions(),
																		ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().NewCatalogsAreExtendable);
			// The image is ported to the target configuration and catalogs before fallback values
			// are applied, so fallbacks are checked against the target's attribute definitions.
			CleanUpDataImage(importDataImage, compatibilityModel.Configuration, compatibilityModel.Catalogs, catalogOptionsInformation, LogInfo.ImportLogs[ImportLogType.Configuration]);
			ApplyFallbackValues(importDataImage,
				ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().GetAttributeFallbackValues(),
				_Context,
				catalogOptionsInformation, LogInfo.ImportLogs[ImportLogType.Configuration]);

			// Preview Data is only a Configuration Check.
			if (IsPretendOnly == true)
				return;

			// Mapping the imported root's Uuid to Guid.Empty is recorded before any write, so
			// later remapping of measurement parts and raw-data targets treats the root that way.
			var inspectionPlanRoot = importDataImage.InspectionPlan[PathInformation.Root];
			if (inspectionPlanRoot != null)
			{
				_InspectionPlanGuidMappings[inspectionPlanRoot.Uuid] = Guid.Empty;
			}
			else
			{
				// A blank part stands in when the image has no root, so the model below always
				// receives a root entity.
				inspectionPlanRoot = new InspectionPlanPart();
			}

			// The model is built in memory from the image's own configuration and catalogs, with a
			// database factory that has no backing store.
			var inspectionPlanModel = new OfflineInspectionPlanModel(new NullQualityDatabaseFactory(), importDataImage.Configuration, importDataImage.Catalogs);
			inspectionPlanModel.Add(inspectionPlanRoot.ToSimpleInspectionPlanEntity(importDataImage.Configuration, importDataImage.Catalogs));
			inspectionPlanModel.AddRange(importDataImage.InspectionPlan.Select(entity => entity.ToSimpleInspectionPlanEntity(importDataImage.Configuration, importDataImage.Catalogs)));
			InspectionPlanModel = new WritableInspectionPlanModel(inspectionPlanModel);
			Measurements = importDataImage.Measurements;
			RawData = importDataImage.RawDataList;
			_AttributesToBeConcatenated = importDataImage.AttributesToBeConcatenated; 
			// Descriptors that are still unlocated are matched against this step's measurements; a
			// descriptor found in an earlier step keeps its target.
			foreach (var additionalData in _AdditionalData)
			{
				if (!additionalData.Value.IsLocated)
				{
					foreach (var measurement in Measurements)
					{
						// A root target attaches to a measurement without a characteristic; each
						// measurement overwrites the stored Uuid, so the last one in the list is
						// kept.
						if (additionalData.Key.TargetCharacteristic == PathInformation.Root)
						{
							additionalData.Value.IsLocated = true;
							additionalData.Value.MeasurementUuid = measurement.Uuid;
						}
						else
						{
							IInspectionPlanEntity part = InspectionPlanModel[measurement.PartUuid];
							if (part != null)
							{
								// The target characteristic path is taken relative to the
								// measurement's part, and only an entity of type Characteristic
								// counts as a match.
								PathInformation pathToCharacteristic = PathInformation.Combine(part.Path, additionalData.Key.TargetCharacteristic);
								if (pathToCharacteristic != null)
								{
									IInspectionPlanEntity characteristic = InspectionPlanModel[pathToCharacteristic];
									if (characteristic != null && characteristic.Type == InspectionPlanEntity.Characteristic)
									{
										additionalData.Value.IsLocated = true;
										additionalData.Value.MeasurementUuid = measurement.Uuid;
										additionalData.Value.InspectionPlanEntityUuid = characteristic.Uuid;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Emits at most one additional-data file per call, as a single-item RawData list, and
		/// returns; HasFinished is set only when no located, unprocessed descriptor remains.
		/// </summary>
		private void LoadDataFromControlFiles()
		{
			foreach (KeyValuePair<AdditionalDataSourceDescriptor, AdditionalDataState> data in _AdditionalData)
			{
				if (data.Value.IsLocated && !data.Value.IsProcessed)
				{
					AdditionalDataState state = data.Value;
					// Without a characteristic Uuid, the file is attached to the whole
					// measurement; otherwise it is attached to the value of that characteristic in
					// that measurement. MeasurementUuid is set whenever IsLocated is true.
					RawData rawData = new RawData(
						new RawDataInformation(data.Value.InspectionPlanEntityUuid == null
							? RawDataTargetEntity.CreateForMeasurement(state.MeasurementUuid.Value)
							: RawDataTargetEntity.CreateForValue(state.MeasurementUuid.Value, state.InspectionPlanEntityUuid.Value),
							-1)
						{
							FileName = data.Key.AdditionalDataSource.GetSourceName()
						},
						data.Key.AdditionalDataSource.GetInputAsByteArray());
					RawData = new List<RawData>
					{
						rawData
					};
					data.Value.IsProcessed = true;
					return;
				}
			}
			HasFinished = true;
		}

		/// <summary>
		/// Catalogs without explicit options get a default entry: extendable, with action MergeNew,
		/// when newCatalogsAreExtendable is true, and non-extendable with MergeNewFiltered
		/// otherwise.
		/// </summary>
		public static CatalogOptionsInformation GetCatalogOptionsInformation(DataImage importDataImage, CatalogCollection targetCatalogs, ReadOnlyList<CatalogOptions> catalogsOptions, bool newCatalogsAreExtendable)
		{
			CatalogOptionsInformation returnValue = new CatalogOptionsInformation();
			// A missing image catalog collection is replaced by a deep copy of the target
			// catalogs, made by a SOAP conversion and an XML clone, so the target's own collection
			// is not touched.
			foreach (Catalog catalog in importDataImage.Catalogs ?? new CatalogCollection(targetCatalogs.ToSoap().ToArray().XmlClone().ToRest()))
			{
				ItemsAction action = newCatalogsAreExtendable ? ItemsAction.MergeNew : ItemsAction.MergeNewFiltered;
				CatalogOptions settings = catalogsOptions.FirstOrDefault(s => s.CatalogGuid == catalog.Uuid) ??
					new CatalogOptions(catalog.Uuid, newCatalogsAreExtendable, action);

				if (!settings.IsExtendable)
					returnValue.NonExtendableCatalogsGuids.Add(settings.CatalogGuid);

				returnValue.CatalogsImportMessageType.Add(settings.CatalogGuid, settings.ImportMessageType);
			}
			return returnValue;
		}

		/// <summary>
		/// Fills in a missing configuration or catalog collection from the target, ports the image
		/// onto the target definitions and then fills gaps in the inspection plan paths, which
		/// changes the image in place.
		/// </summary>
		public static void CleanUpDataImage(DataImage importDataImage, Configuration targetConfiguration, CatalogCollection targetCatalogs, CatalogOptionsInformation catalogOptionsInformation, ImportLog importLog = null)
		{
			if (importDataImage.Configuration == null)
				importDataImage.Configuration = targetConfiguration;

			if (importDataImage.Catalogs == null)
				importDataImage.Catalogs = new CatalogCollection(targetCatalogs.ToSoap().ToArray().XmlClone().ToRest());

			ModifyConfigurationAndCatalogs(importDataImage, targetConfiguration, targetCatalogs, catalogOptionsInformation, importLog);
			InspectionPlanImportHelper.FillGaps(importDataImage.InspectionPlan.Paths.ToArray(), importDataImage.InspectionPlan);
		}

		private static void ModifyConfigurationAndCatalogs(DataImage importDataImage, Configuration targetConfiguration, CatalogCollection targetCatalogs, CatalogOptionsInformation catalogOptionsInformation, ImportLog importLog, List<AttributeInformation> attributesInformation = null)
		{
			// The image's configuration and catalogs are kept from before the port, so the log
			// formatter can compare the state before and after it.
			Configuration configuration = importDataImage.Configuration;
			CatalogCollection catalogs = importDataImage.Catalogs;
			var modificationLog = new DataImageCleanUpLog();
			DataImagePortingHelper.PortDataToNewConfiguration(
				importDataImage,
				targetConfiguration,
				targetCatalogs,
				catalogOptionsInformation.NonExtendableCatalogsGuids,
				modificationLog,
				attributesInformation);

			// Without an import log, the port still happens but its changes are not reported.
			importLog?.AddAll(
				CleanUpLogFormater.FormatAllLogEntries(
					modificationLog,
					importDataImage.Configuration,
					importDataImage.Catalogs,
					configuration,
					catalogs,
					catalogOptionsInformation.CatalogsImportMessageType)
			);
		}

		/// <summary>
		/// Fallbacks from the import options are applied first, then the context's default
		/// attributes for the target path.
		/// </summary>
		public static void ApplyFallbackValues(DataImage importDataImage, ReadOnlyList<AttributeFallbackValue> attributeFallbackValues, IImportContext context, CatalogOptionsInformation catalogOptionsInformation, ImportLog importLog)
		{
			var fallbackHandler = new AttributeFallbackValuesHandler(importDataImage, importDataImage.Configuration, importDataImage.Catalogs);

			fallbackHandler.ApplyFallbackValuesFromImportOptions(attributeFallbackValues);

			fallbackHandler.ApplyFallbackValuesFromPid(context.GetDefaultAttributes(), context.GetTargetPath());

			// A second port runs only when a fallback was actually applied. It passes the
			// applied-value information and uses the image's own configuration as the target, so
			// the new values are validated and logged.
			if (!fallbackHandler.AppliedFallbackValueInformations.IsNullOrEmpty())
			{
				ModifyConfigurationAndCatalogs(importDataImage, importDataImage.Configuration, importDataImage.Catalogs, catalogOptionsInformation, importLog, fallbackHandler.AppliedFallbackValueInformations);
			}
		}

		/// <summary>
		/// Writes the plan, the measurements and the raw data in that order, because later steps
		/// read the Guid mappings the earlier ones are given. The loaded data is disposed even when
		/// the state is inactive.
		/// </summary>
		public void WriteData(WritableInspectionPlanModel importModel, INotifier notifier, IEnumerable<PathInformation> pathsToWrite, CancelEventArgs e, Func<IEnumerable<IInputSource>, MergingInspectionPlanModel, VersionInfo> computeVersionInfo)
		{
			if (IsActive)
			{
				if (InspectionPlanModel != null)
				{
					WriteInspectionPlanData(importModel, InspectionPlanModel, GetMergingModelOptions(), pathsToWrite, _InspectionPlanGuidMappings, computeVersionInfo);
				}

				// Both the ParseMeasurements option and a non-empty list are required; the
				// notifier message reports the measurement count and the total number of
				// characteristic values across them.
				if (ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().ParseMeasurements && Measurements?.Count > 0)
				{
					var numberOfCharacteristics = Measurements.Sum(m => m.Characteristics.Length);
					using (notifier.PushMessage(ResourceHelper.Format<SourceGroupImporter>("WritingMeasurementsMessage", Measurements.Count, numberOfCharacteristics)))
					{
						WriteMeasurementData(importModel, ImportDescription.InputGroup.InputSources.ListInputFiles("; "), Measurements, _MeasurementGuidMappings, _InspectionPlanGuidMappings, null, e);
					}
				}

				// Raw data emitted from additional-data files also passes through here, so it is
				// written only when ParseRawData is enabled.
				if (ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().ParseRawData &&
					RawData?.Count > 0)
				{
					var rawDataSize = RawData.Sum(d => d.Size);
					using (notifier.PushMessage(ResourceHelper.Format<SourceGroupImporter>("WritingRawDataMessage", RawData.Count, rawDataSize)))
					{
						WriteRawData(importModel, RawData, _MeasurementGuidMappings, _InspectionPlanGuidMappings, e);
					}
				}
			}
			DisposeData();
		}

		private void WriteInspectionPlanData(WritableInspectionPlanModel importModel, AbstractInspectionPlanModel newDataModel, MergingModelOptions mergingOptions, IEnumerable<PathInformation> pathsToImport, Dictionary<Guid, Guid> entityGuidMappings, Func<IEnumerable<IInputSource>, MergingInspectionPlanModel, VersionInfo> computeVersionInfo)
		{
			if (newDataModel == null)
				throw new ArgumentNullException(nameof(newDataModel));

			// this is needed, because the import model can be corrupted read images, containing plugin attributes or catalogs, which are not present in the internal model.
			// in that case the instance is overwritten by the newDataModel and the plugin information is lost
			InspectionPlanImportHelper.FillCatalogueValues(InspectionPlanModel, importModel, importModel.Configuration, importModel.Catalogs);

			var mergingModel = new MergingInspectionPlanModel(importModel, newDataModel, mergingOptions, LogInfo.ImportLogs[ImportLogType.Configuration]);

			LogInfo.UpdateInspectionPlanStatistics(mergingModel);
			LogInfo.UpdateLogDomain(mergingModel);

			// Changes are applied only when the merge produced an overlay; the version information
			// is computed only if a callback was given.
			if (mergingModel.OverlayModel != null)
			{
				mergingModel.ApplyChangesToBaseModel(pathsToImport, entityGuidMappings, computeVersionInfo?.Invoke(ImportDescription.InputGroup.InputSources, mergingModel));
			}

			mergingModel.Dispose();
		}

		private void WriteMeasurementData(WritableInspectionPlanModel importModel, string sourceName, IEnumerable<DataMeasurement> measurements, Dictionary<Guid, Guid> measurementGuidMappings,
		                                  Dictionary<Guid, Guid> inspectionPlanGuidMappings, Notifier notifier = null, CancelEventArgs e = null)
		{
			var keysToOverwrite = ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().GetExtendExistingMeasurementsKeys();
			var overwriteFlags = ImportDescription.ImportOptionsSource.GetMergeOptionsReadOnlyView().GetOverwriteExistingValuesEnum();

			// Measurements are moved to the target part Uuids before restoring; parts without a
			// mapping keep their imported Uuid.
			foreach (DataMeasurement measurement in measurements)
			{
				Guid partUuid;
				if (inspectionPlanGuidMappings.TryGetValue(measurement.PartUuid, out partUuid))
					measurement.PartUuid = partUuid;
			}
			// The database connection is opened only for the restore and closed afterwards,
			// including when the restore throws.
			using (IQualityDatabase database = importModel.QualityDatabaseFactory.CreateQualityDatabase(
				importModel.Connection,
				LoginRequestHandlerFactory.CreateWithoutContext()))
			{
				var imageProvider = new ImageProvider(importModel.QualityDatabaseFactory, importModel.Connection, database.DataServiceRest, database.RawDataServiceRest, notifier);

				imageProvider.RestoreMeasurements(importModel, measurements, importModel.Configuration, importModel.Catalogs, PathInformation.Root, keysToOverwrite, overwriteFlags, _AttributesToBeConcatenated, e, null, measurementGuidMappings, sourceName,
				measurement => InspectionPlanImportHelper.FillCatalogueValues(measurement, importModel.Configuration, importModel.Catalogs), true);

				LogInfo.UpdateMeasurementStatistics(imageProvider);
			}
		}

		/// <summary>
		/// Remaps each raw-data target through the Guid mappings and skips plan-bound items whose
		/// entity is not in the target model. All remaining items are then written in one
		/// synchronous batch.
		/// </summary>
		private void WriteRawData(WritableInspectionPlanModel importModel, ICollection<RawData> rawDataList, IDictionary<Guid, Guid> measurementGuidMappings,
		                          IDictionary<Guid, Guid> entityGuidMappings, CancelEventArgs e)
		{
			if (measurementGuidMappings == null)
				throw new ArgumentNullException(nameof(measurementGuidMappings));

			var dataToWrite = new List<RawData>();

			if (rawDataList.Count > 0 && importModel.RawDataModel != null)
			{
				foreach (var rawDataItem in rawDataList)
				{
					// Cancelling stops collecting more items, but the items already collected are
					// still written below.
					if (e != null && e.Cancel)
						break;

					// Measurement-bound raw data is always written, with or without a mapping, and
					// counted.
					if (rawDataItem.Target.Entity == RawDataEntity.Measurement)
					{
						// If Measurement GUID has received a new one, use this
						Guid mappedMeasurementGuid;
						if (measurementGuidMappings.TryGetValue(new Guid(rawDataItem.Target.Uuid), out mappedMeasurementGuid))
							rawDataItem.Target.Uuid = mappedMeasurementGuid.ToString();

						LogInfo.MeasurementRawDataCount++;
					}

					if (rawDataItem.Target.Entity == RawDataEntity.Characteristic || rawDataItem.Target.Entity == RawDataEntity.Part)
					{
						var oldEntityId = new Guid(rawDataItem.Target.Uuid);
						var entityId = oldEntityId;
						// If Part or Characteristic GUID has received a new one, use this
						Guid mappedEntityGuid;
						if (entityGuidMappings.TryGetValue(entityId, out mappedEntityGuid))
							entityId = mappedEntityGuid;

						rawDataItem.Target.Uuid = entityId.ToString();
						// Part and characteristic raw data is dropped when the remapped entity is
						// not present in the target model, for example when that part was not
						// imported.
						if (importModel[entityId] == null)
							continue;

						LogInfo.InspectionPlanRawDataCount++;
					}

					if (rawDataItem.Target.Entity == RawDataEntity.Value)
					{
						// Value targets hold a pair of measurement and characteristic Uuids in one
						// string; each half is remapped separately and the pair is rebuilt before
						// the existence check on the characteristic.
						var oldIds = rawDataItem.Target.Uuid.SplitStringUuidPair();
                        var oldMeasurementGuid = oldIds.MeasurementUuid;
                        var oldEntityGuid = oldIds.CharacteristicUuid;
                        Guid mappedMeasurementGuid;
						if (measurementGuidMappings.TryGetValue(oldMeasurementGuid, out mappedMeasurementGuid))
                            oldMeasurementGuid = mappedMeasurementGuid;

						Guid mappedEntityGuid;
						if (entityGuidMappings.TryGetValue(oldEntityGuid, out mappedEntityGuid))
                            oldEntityGuid = mappedEntityGuid;

						rawDataItem.Target.Uuid = StringUuidTools.CreateStringUuidPair(oldMeasurementGuid, oldEntityGuid);
						if (importModel[oldEntityGuid] == null)
							continue;

						LogInfo.MeasurementValueRawDataCount++;
					}

					dataToWrite.Add(rawDataItem);
				}

				// The write is awaited by blocking, so the method returns only after the server
				// call finishes.
				importModel.RawDataModel.WriteRawDataAsync(dataToWrite.ToArray()).Wait();
			}
		}

		/// <summary>
		/// Reports what a merge would add or update without writing. If the new-parts,
		/// new-characteristics and existing-items actions are all Ignore, nothing is reported.
		/// </summary>
		public void CompareInspectionPlanData(WritableInspectionPlanModel importModel, IEnumerable<PathInformation> pathsToImport)
		{
			var compareModel = InspectionPlanModel;
			var mergingOptions = GetMergingModelOptions();
			Dictionary<Guid, Guid> entityGuidMappings = _InspectionPlanGuidMappings;

			if (mergingOptions.NewPartsAction != ItemsAction.Ignore || mergingOptions.NewCharacteristicsAction != ItemsAction.Ignore || mergingOptions.ExistingItemsAction != ItemsAction.Ignore)
			{
				// Entries go to the DataStreaming log here, whereas WriteInspectionPlanData logs
				// merge results to the Configuration log.
				var mergingModel = new MergingInspectionPlanModel(importModel, compareModel, mergingOptions, LogInfo.ImportLogs[ImportLogType.DataStreaming]);
				mergingModel.CreateImportLogEntriesForAddedOrUpdatedItems(pathsToImport, entityGuidMappings);
				mergingModel.Dispose();
			}
		}

		/// <summary>
		/// Disposes the inspection plan model and clears all three payloads, so HasData becomes
		/// false and the next LoadData is allowed.
		/// </summary>
		private void DisposeData()
		{
			if (InspectionPlanModel != null)
			{
				InspectionPlanModel.Dispose();
				InspectionPlanModel = null;
			}
			RawData = null;
			Measurements = null;
		}


		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Resets the state: the parser is restarted, the mappings and logs are cleared and the
		/// mode flags are reset, and then the data and the source reservation are released.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				_ImportParser.Restart();
				_InspectionPlanGuidMappings.Clear();
				_MeasurementGuidMappings.Clear();
				foreach (ImportLog importLog in LogInfo.ImportLogs.Values)
				{
					importLog.Clear();
				}
				// Removes the log entries themselves, not just their contents; LoadDataFromParser
				// and the write methods index these entries by type.
				LogInfo.ImportLogs.Clear();

				IsIgnored = false;
				IsPretendOnly = false;
				HasFinished = false;
				DisposeData();

				ReleaseReservation();
			}
		}

		private void ReleaseReservation()
		{
			if (_ImportGroupReservation != null)
			{
				_ImportGroupReservation.Dispose();
				_ImportGroupReservation = null;
			}
		}
	}
}
