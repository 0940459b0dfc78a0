/*
 * Reads a QDB archive in a series of DoImport calls, each returning one DataImage slice: first the
 * inspection plan, then measurement batches, then raw-data batches. Stage, cached configuration
 * and catalogs, open enumerators, per-stage done flags and GUID maps persist between calls, so
 * each call resumes where the last one stopped. Restart clears all of it so the next call begins
 * again with the plan. Every slice gets substituted GUIDs and has its paths rebased onto the
 * context's target path.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.Qdb.Import.Common.GuidHandling;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

#endregion

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.QdbImage
{
	public class QdbImageImportParser : AbstractImportParser
	{
		/// <summary>
		/// These maps persist across calls so an original GUID gets the same replacement in every
		/// batch of one run.
		/// </summary>
		private readonly Dictionary<Guid, Guid> _EntityGuidMappings = new Dictionary<Guid, Guid>();
		private readonly Dictionary<Guid, Guid> _MeasurementGuidMappings = new Dictionary<Guid, Guid>();
		private readonly QdbImageParserOptions _ParserOptions;
		private bool _HasImportedInspectionPlan;
		private bool _HasImportedMeasurements;
		private bool _HasImportedRawData;
		/// <summary>
		/// Kept open between calls so each call continues from the previous measurement batch.
		/// </summary>
		private IEnumerator<DataMeasurement[]> _MeasurementEnumerator;
		private Configuration _ImportConfiguration;
		private CatalogCollection _ImportCatalogs;

		private ImportProgress _Progress = ImportProgress.ImportInspectionPlan;
		private IEnumerator<RawData> _RawDataEnumerator;

		public QdbImageImportParser(IInputSource inputSource, QdbImageParserOptions parserOptions) : base(new ReadOnlyList<IInputSource>(inputSource))
		{
			if (parserOptions == null)
			{
				throw new ArgumentNullException(nameof(parserOptions));
			}

			_ParserOptions = parserOptions;
		}

		public override void Restart()
		{
			base.Restart();

			// Without clearing the flags and enumerators, the next call would resume exhausted
			// sequences instead of reloading the archive.
			_Progress = ImportProgress.ImportInspectionPlan;
			_EntityGuidMappings.Clear();
			_MeasurementGuidMappings.Clear();
			_ImportConfiguration = null;
			_ImportCatalogs = null;
			_RawDataEnumerator = null;
			_MeasurementEnumerator = null;
			_HasImportedInspectionPlan = false;
			_HasImportedMeasurements = false;
			_HasImportedRawData = false;
		}

		protected override DataImage DoImport( IImportContext context, ImportRequestHints requestHints, ImportLog importLog, CancelEventArgs e = null, INotifier notifier = null )
		{
			string source = _InputSources[0].GetSourceFullName();

			// Loaded once per run and attached to every returned slice.
			_ImportConfiguration = _ImportConfiguration ?? DataService.Tools.QdbArchive.LoadConfiguration( source );
			_ImportCatalogs = _ImportCatalogs ?? DataService.Tools.QdbArchive.LoadCatalogues( source );

			var result = DataImage.Empty;
			result.Configuration = _ImportConfiguration;
			result.Catalogs = _ImportCatalogs;
			// newProgress is the stage for the next call, while _Progress decides which blocks run
			// now; setting both lets one call fall through into the next stage.
			var newProgress = _Progress;

			if ( _Progress == ImportProgress.ImportInspectionPlan )
			{
				if ( !_HasImportedInspectionPlan )
				{
					var inspectionPlans = DataService.Tools.QdbArchive.LoadInspectionPlans( source, e, new NotifierAdapter( notifier ) );
					result.InspectionPlan = inspectionPlans ?? new DataService.Rest.InspectionPlanCollection();
					// Only newProgress advances here, so this call returns the plan alone and
					// measurements start on the next call.
					newProgress = ImportProgress.ImportMeasurements;
					_HasImportedInspectionPlan = true;
				}
				else
				{
					// The plan was already delivered, so both stages advance and this same call
					// goes on to measurements.
					_Progress = newProgress = ImportProgress.ImportMeasurements;
				}
			}

			if ( _Progress == ImportProgress.ImportMeasurements )
			{
				// Measurements are loaded only when the hints request them and do not limit the
				// import to preview data; otherwise the call skips to raw data.
				if ( ( ( requestHints & ImportRequestHints.LimitToInitialPreviewData ) != ImportRequestHints.LimitToInitialPreviewData ) &&
					 ( ( requestHints & ImportRequestHints.Measurements ) == ImportRequestHints.Measurements ) &&
					 !_HasImportedMeasurements )
				{
					if ( _MeasurementEnumerator == null )
					{
						_MeasurementEnumerator =
							DataService.Tools.QdbArchive.LoadMeasurements( source, e, new NotifierAdapter( notifier ) ).GetEnumerator();
					}

					if ( _MeasurementEnumerator.MoveNext() )
					{
						// One archive batch is returned per call.
						result.Measurements = _MeasurementEnumerator.Current.ToList();
					}
					else
					{
						// Once measurements are exhausted, an empty list is returned and the call
						// continues into raw data.
						result.Measurements = new List<DataMeasurement>();
						_Progress = newProgress = ImportProgress.ImportAdditionalData;
						_HasImportedMeasurements = true;
					}
				}
				else
				{
					_Progress = newProgress = ImportProgress.ImportAdditionalData;
				}
			}

			if ( _Progress == ImportProgress.ImportAdditionalData )
			{
				if ( ( ( requestHints & ImportRequestHints.LimitToInitialPreviewData ) != ImportRequestHints.LimitToInitialPreviewData ) &&
					 ( ( requestHints & ImportRequestHints.RawData ) == ImportRequestHints.RawData ) &&
					 !_HasImportedRawData )
				{
					if ( _RawDataEnumerator == null )
					{
						_RawDataEnumerator =
							DataService.Tools.QdbArchive.LoadRawData( source, RawDataTargetTypes.All, e ).GetEnumerator();
					}

					result.RawDataList = new List<RawData>();
					// The limit is checked before each add, so a batch holds at most 200 entries
					// and may pass the size limit by its last entry.
					while ( newProgress == ImportProgress.ImportAdditionalData && CheckRawDataBatchSize( result.RawDataList ) )
					{
						if ( _RawDataEnumerator.MoveNext() )
						{
							result.RawDataList.Add( _RawDataEnumerator.Current );
						}
						else
						{
							// After raw data runs out, the next call starts at the plan stage
							// again. Because all done flags are set, later calls pass through
							// every stage and return only configuration and catalogs until
							// Restart.
							newProgress = ImportProgress.ImportInspectionPlan;

							if ( result.RawDataList.IsEmpty() )
							{
								_Progress = newProgress;
							}

							_HasImportedRawData = true;
						}
					}
				}
				else
				{
					_Progress = newProgress = ImportProgress.ImportInspectionPlan;
				}
			}

			_Progress = newProgress;

			// The original GUIDs may not be valid for all sub parts so instead of trying to look them up,
			// each creation or replacement delivers a managed list of new GUIDs to make sure, that identical GUIDs are only generated once
			GuidSubstitution.RefreshInspectionPlanGuids( result, _EntityGuidMappings );
			GuidSubstitution.RefreshMeasurementGuids( result, _MeasurementGuidMappings );

			// When there are mystic fragment connectors, the characteristics are directly attached to the root.
			// So in order to work with the global option all, the root has to be configured as subpart if there are characteristics in the root
			bool isCreateRootAsSubpart = _ParserOptions.QdbImageFragment.CreateRootAsSubpart;
			var targetPath = context.GetTargetPath();
			// The root counts as holding characteristics when any characteristic path has at most
			// two entries.
			bool isRootValid = result.InspectionPlan.Characteristics.Any( characteristic => characteristic.Path.Count <= 2 );
			if ( !isCreateRootAsSubpart && targetPath.IsRoot && isRootValid )
			{
				isCreateRootAsSubpart = true;
			}

			if ( result.InspectionPlan != null )
			{
				if ( isCreateRootAsSubpart )
				{
					// Prepending keeps the archive root as a part beneath the target path, while
					// replacing puts the target path in place of the archive root.
					result.InspectionPlan.PrependPath( targetPath );
				}
				else
				{
					result.InspectionPlan.ReplaceRootPath( targetPath );
				}
			}

			if ( result.Measurements?.Count > 0 )
			{
				// When the root is kept as a subpart and the target is the root, measurement paths
				// already match the plan and are left unchanged.
				if ( !isCreateRootAsSubpart || !targetPath.IsRoot )
				{
					foreach ( DataCharacteristic dataCharacteristic in result.Measurements.SelectMany( measurement => measurement.Characteristics ) )
					{
						// The last argument follows the plan choice: 0 when the root is kept as a
						// subpart, 1 when it is replaced.
						dataCharacteristic.Path = DataService.Rest.PathInformationExtension.Combine( targetPath, dataCharacteristic.Path, isCreateRootAsSubpart ? 0 : 1 );
					}
				}
			}

			return result;
		}

		private bool CheckRawDataBatchSize( List<RawData> rawDataList )
		{
			// True while the list has fewer than 200 entries and their summed Size is below
			// 10485760.
			return rawDataList.Count < 200 && rawDataList.Sum( d => d.Size ) < 10485760;
		}

		#region Nested Types

		/// <summary>
		/// The stages run in this order, and the raw-data stage leads back to the first.
		/// </summary>
		private enum ImportProgress
		{
			ImportInspectionPlan,
			ImportMeasurements,
			ImportAdditionalData
		}

		#endregion
	}
}
