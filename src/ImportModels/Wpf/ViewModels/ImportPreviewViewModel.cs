/*
 * View model behind an import preview screen. SetPreview swaps in a new ImportPreview, or an empty
 * one for null, and wraps its inspection plan in a filtering model. It also builds a
 * path-to-measurements map and the set of unmeasured paths, and loads the upload log. The five
 * Show* flags and ShowAllItems are kept consistent through SetShowAllItemsAndUpdateDisplayMode,
 * and SetDisplayMode folds them into the filtering model's display modes. Setting CurrentPath
 * rebuilds both the attribute change list and the measurement value list for that path. The held
 * preview is disposed when it is replaced and on Cleanup or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels.Legacy;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Wpf.ViewModels;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels
{
	public class ImportPreviewViewModel : ViewModelBase, IDisposable
	{
		/// <summary>
		/// Assigned from outside. GetCheckedPaths dereferences it without a check, while
		/// ExpandPathsOfInterest and CurrentExpandedPaths tolerate null.
		/// </summary>
		private Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels.Legacy.CheckedItemsProxy _CheckedItemsProxy;
		private Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.PathInformation _CurrentPath;

		private ObservableCollection<MeasurementValueViewModel> _CurrentPathMeasurementValues =
			new ObservableCollection<MeasurementValueViewModel>();

		private ImportLogViewModel _ImportLogViewModel = new ImportLogViewModel();
		private FilteredMergingInspectionPlanModel _InspectionPlanModel;
		private bool _IsExistingItemSelected = true;

		private bool _IsUpdatedItemSelected;
		private ObservableCollection<ItemChangedViewModel> _ItemChanges = new ObservableCollection<ItemChangedViewModel>();

		/// <summary>
		/// Rebuilt from the preview's measurements on every SetPreview; UpdateMeasurementsList
		/// looks CurrentPath up here.
		/// </summary>
		private Dictionary<PathInformation, List<DataMeasurement>> _PathMeasurementValueMap;
		private ImportPreview _PreviewModel;

		/// <summary>
		/// Unmeasured paths of the current preview. They reach the filtering model as DroppedPaths
		/// only while ShowDroppedItems is on.
		/// </summary>
		private HashSet<PathInformation> _DroppedItems;

		private bool _PreviewIsInvalid;

		private bool _MayHaveMeasurementsNotInPreview;

		/// <summary>
		/// Starts false because ShowUnchangedNotInFileItems starts false, even though the other
		/// four flags start true.
		/// </summary>
		private bool _ShowAllItems;

		private bool _ShowNewItems = true;

		private bool _ShowChangedItems = true;

		private bool _ShowUnchangedNotInFileItems;

		private bool _ShowDroppedItems = true;

		private bool _ShowUnchangedInFileItems = true;

		private readonly PiWebSettings _Settings;

		/// <summary>
		/// Only read when a Show* flag is turned on, where it decides whether ShowDroppedItems
		/// counts toward ShowAllItems.
		/// </summary>
		private PreviewMode _PreviewMode;

		public ImportPreviewViewModel(PiWebSettings settings)
		{
			_Settings = settings ?? throw new ArgumentNullException(nameof(settings));

			ViewMessenger = new Messenger();
			// Runs in the constructor so that _PreviewModel and InspectionPlanModel are never
			// null; the Show* setters dereference InspectionPlanModel unconditionally.
			SetPreview(null);
		}

		public ICommand ShowAllMeasurementValuesCommand
		{
			// A new command is built on each get. Its can-execute delegate returns true only while
			// the preview is valid.
			get { return new RelayCommand(ExecuteCommandShowAllMeasurementValues, PreviewIsInvalidGetter); }
		}

		public bool ShowNewItems
		{
			get => _ShowNewItems;
			set
			{
				// Set returns true only on an actual change, so assigning the current value
				// neither recomputes ShowAllItems nor the display mode.
				if (Set(ref _ShowNewItems, value))
				{
					SetShowAllItemsAndUpdateDisplayMode(value);
				}
			}
		}

		public bool ShowChangedItems
		{
			get => _ShowChangedItems;
			set
			{
				if (Set(ref _ShowChangedItems, value))
				{
					SetShowAllItemsAndUpdateDisplayMode(value);
				}
			}
		}

		public bool ShowUnchangedInFileItems
		{
			get => _ShowUnchangedInFileItems;
			set
			{
				if (Set(ref _ShowUnchangedInFileItems, value))
				{
					SetShowAllItemsAndUpdateDisplayMode(value);
				}
			}
		}

		public bool ShowUnchangedNotInFileItems
		{
			get => _ShowUnchangedNotInFileItems;
			set
			{
				if (Set(ref _ShowUnchangedNotInFileItems, value))
				{
					SetShowAllItemsAndUpdateDisplayMode(value);
				}
			}
		}

		public bool ShowDroppedItems
		{
			get => _ShowDroppedItems;
			set
			{
				if (Set(ref _ShowDroppedItems, value))
				{
					SetShowAllItemsAndUpdateDisplayMode(value);
				}
			}
		}

		public bool ShowAllItems
		{
			get => _ShowAllItems;
			set
			{
				if (Set(ref _ShowAllItems, value))
				{
					// Writes the backing fields directly rather than through the setters, so
					// SetShowAllItemsAndUpdateDisplayMode is not re-entered five times. Change
					// notifications are then raised by hand and the display mode is recomputed
					// once.
					_ShowNewItems = value;
					_ShowChangedItems = value;
					_ShowUnchangedInFileItems = value;
					_ShowUnchangedNotInFileItems = value;
					_ShowDroppedItems = value;

					_InspectionPlanModel.ShowAllInspectionPlanEntities = value;

					RaisePropertyChanged(nameof(ShowNewItems));
					RaisePropertyChanged(nameof(ShowChangedItems));
					RaisePropertyChanged(nameof(ShowUnchangedInFileItems));
					RaisePropertyChanged(nameof(ShowUnchangedNotInFileItems));
					RaisePropertyChanged(nameof(ShowDroppedItems));

					SetDisplayMode();
				}
			}
		}

		public CheckedItemsProxy CheckedItemsProxy
		{
			get => _CheckedItemsProxy;
			set => Set(ref _CheckedItemsProxy, value);
		}

		public PathInformation CurrentPath
		{
			get => _CurrentPath;
			set
			{
				if (Set(ref _CurrentPath, value))
				{
					UpdateChangeList();
					UpdateMeasurementsList();
				}
			}
		}

		public ObservableCollection<MeasurementValueViewModel> CurrentPathMeasurementValues
		{
			get => _CurrentPathMeasurementValues;
			set => Set(ref _CurrentPathMeasurementValues, value);
		}

		public ImportLogViewModel ImportLogViewModel
		{
			get => _ImportLogViewModel;
			set => Set(ref _ImportLogViewModel, value);
		}

		public FilteredMergingInspectionPlanModel InspectionPlanModel
		{
			get => _InspectionPlanModel;
			private set => Set(ref _InspectionPlanModel, value);
		}

		public bool IsExistingItemSelected
		{
			get => _IsExistingItemSelected;
			set => Set(ref _IsExistingItemSelected, value);
		}

		public bool IsUpdatedItemSelected
		{
			get => _IsUpdatedItemSelected;
			set => Set(ref _IsUpdatedItemSelected, value);
		}

		public ObservableCollection<ItemChangedViewModel> ItemChanges
		{
			get => _ItemChanges;
			set => Set(ref _ItemChanges, value);
		}

		public HashSet<PathInformation> DroppedItems
		{
			get => _DroppedItems;
			set => Set(ref _DroppedItems, value);
		}

		public bool PreviewIsInvalid
		{
			get => _PreviewIsInvalid;
			set => Set(ref _PreviewIsInvalid, value);
		}

		public bool MayHaveMeasurementsNotInPreview
		{
			get => _MayHaveMeasurementsNotInPreview;
			set => Set(ref _MayHaveMeasurementsNotInPreview, value);
		}

		public Messenger ViewMessenger { get; private set; }

		public void SetPreviewMode(PreviewMode previewMode)
		{
			_PreviewMode = previewMode;
		}

		/// <summary>
		/// Turning any flag off clears ShowAllItems. Turning one on sets ShowAllItems only if new,
		/// changed, unchanged-in-file and unchanged-not-in-file are all on; otherwise it keeps its
		/// previous value. Example: with the first three on and the fourth just switched on,
		/// ShowAllItems becomes true. In Valvivia mode it becomes true only if ShowDroppedItems is
		/// also on.
		/// </summary>
		private void SetShowAllItemsAndUpdateDisplayMode(bool value)
		{
			if (!value)
			{
				_ShowAllItems = false;
				RaisePropertyChanged(nameof(ShowAllItems));
			}
			else
			{
				if (ShowChangedItems && ShowNewItems && ShowUnchangedInFileItems && ShowUnchangedNotInFileItems)
				{
					// In Valvivia mode the dropped flag also has to be on before everything counts
					// as shown. In other modes the dropped flag is ignored for this.
					if (_PreviewMode == PreviewMode.Valvivia)
					{
						_ShowAllItems = ShowDroppedItems;
					}
					else
					{
						_ShowAllItems = true;
					}

					RaisePropertyChanged(nameof(ShowAllItems));
				}
			}

			InspectionPlanModel.ShowAllInspectionPlanEntities = _ShowAllItems;
			SetDisplayMode();
		}

		private void ExecuteCommandShowAllMeasurementValues()
		{
			var loginRequestHandler = LoginRequestHandlerFactory.CreateFromMessenger(ViewMessenger, null);
			var settingsService = new StaticSettingsService(_Settings);
			// The login handler is built from ViewMessenger, and the values come from the current
			// preview's plan and measurements. The using block disposes the view model as soon as
			// RequestView returns.
			using (var measurementValuesViewModel = new MeasurementValuesViewModel(_PreviewModel.InspectionPlan,
				settingsService, _PreviewModel.Measurements, loginRequestHandler))
			{
				ViewMessenger.RequestView(measurementValuesViewModel, true);
			}
		}

		private bool PreviewIsInvalidGetter()
		{
			return !PreviewIsInvalid;
		}

		public void SetPreview(ImportPreview preview)
		{
			// The previous preview is disposed before it is replaced, so callers must not keep
			// using an ImportPreview once they pass a new one here.
			_PreviewModel?.Dispose();
			_PreviewModel = preview ?? ImportPreview.CreateEmptyPreview();
			PreviewIsInvalid = _PreviewModel.PreviewInvalid;
			MayHaveMeasurementsNotInPreview = _PreviewModel.MayHaveMeasurementsNotInPreview;

			// The new filtering model starts from the current ShowAllItems. The other flags reach
			// it only through SetDisplayMode at the end of this method.
			var filteringModel = new FilteredMergingInspectionPlanModel(_PreviewModel.InspectionPlan)
			{
				HideFilteredItems = true,
				ShowAllInspectionPlanEntities = ShowAllItems,
			};

			InspectionPlanModel = filteringModel;

			_PathMeasurementValueMap = DataImageHelper.GetPathMeasurementMap(_PreviewModel.Measurements);

			DroppedItems = new HashSet<PathInformation>(_PreviewModel.UnmeasuredPaths);

			ImportLogViewModel.SetLogEntries(_PreviewModel.UploadLogs);

			SetDisplayMode();
		}

		private void SetDisplayMode()
		{
			// Each enabled flag ORs in its mode bit. Example: only new and dropped on gives
			// OnlyNew | OnlyDropped. With every flag off the mode stays None.
			var displayMode = MerginModelDisplayModes.None;
			if (ShowNewItems)
			{
				displayMode |= MerginModelDisplayModes.OnlyNew;
			}

			if (ShowChangedItems)
			{
				displayMode |= MerginModelDisplayModes.OnlyModified;
			}

			if (ShowUnchangedInFileItems)
			{
				displayMode |= MerginModelDisplayModes.OnlyUnchangedInFile;
			}

			if (ShowUnchangedNotInFileItems)
			{
				displayMode |= MerginModelDisplayModes.OnlyUnchangedNotInFile;
			}

			if (ShowDroppedItems)
			{
				// DroppedPaths is assigned only when the flag is on. Turning it off leaves the
				// earlier set on the model and only removes the OnlyDropped bit.
				InspectionPlanModel.DroppedPaths = DroppedItems;
				displayMode |= MerginModelDisplayModes.OnlyDropped;
			}

			InspectionPlanModel.DisplayModes = displayMode;
		}

		private void UpdateChangeList()
		{
			ItemChanges.Clear();

			if (CurrentPath == null)
			{
				return;
			}

			var model = _PreviewModel.InspectionPlan;
			// entity is the existing (base) version and updatedEntity is the version in the merged
			// plan. With neither present the change list stays empty.
			var entity = model.GetBaseEntity(CurrentPath, true);
			var updatedEntity = model[CurrentPath];
			if (entity == null && updatedEntity == null)
			{
				return;
			}

			var baseEntity = entity ?? updatedEntity;

			// The attribute list is chosen by the type of whichever entity exists. Parts use part
			// attributes and everything else uses characteristic attributes, sorted by key.
			var attributes = baseEntity.Type == InspectionPlanEntity.Part
				? model.Configuration.PartAttributes
				: model.Configuration.CharacteristicAttributes;

			var itemsHaveChanged = false;
			foreach (var attribute in attributes.OrderBy(attr => attr.Key))
			{
				var value = baseEntity[attribute.Key];
				var oldDisplayValue = FormatDisplayValue(baseEntity, attribute.Key, model.Configuration, model.Catalogs);
				var itemChanged = new ItemChangedViewModel
				{
					Key = $"({attribute.Key}) {attribute.Description}",
				};

				// Modified needs both versions and a differing value. A missing base entity means
				// New, and the value shown comes from the updated entity because baseEntity fell
				// back to it. Every other case is Unchanged, including an existing entity with no
				// updated version.
				if (entity != null && updatedEntity != null &&
				    !model.IsEqual(new AttributeValue(attribute.Key, value), updatedEntity, false, false))
				{
					itemChanged.OldValue = oldDisplayValue;
					itemChanged.NewValue = FormatDisplayValue(updatedEntity, attribute.Key, model.Configuration,
						model.Catalogs);
					itemChanged.ChangeState = ChangeState.Modified;
					itemsHaveChanged = true;
				}
				else if (entity == null)
				{
					itemChanged.ChangeState = ChangeState.New;
					itemChanged.NewValue = oldDisplayValue;
				}
				else
				{
					itemChanged.ChangeState = ChangeState.Unchanged;
					itemChanged.OldValue = oldDisplayValue;
					itemChanged.NewValue = oldDisplayValue;
				}

				ItemChanges.Add(itemChanged);
			}

			// Both flags are true for a modified existing item. A new item sets only the updated
			// flag, and an unchanged one sets only the existing flag.
			IsUpdatedItemSelected = itemsHaveChanged || entity == null;
			IsExistingItemSelected = entity != null;
		}

		/// <summary>
		/// Returns an empty string for a null entity. When a catalog attribute has no value, it
		/// falls back to the catalog entry at index 0, formatted culture-invariantly, before the
		/// final current-culture conversion.
		/// </summary>
		private static string FormatDisplayValue(IInspectionPlanEntity entity, ushort key, Configuration configuration,
			CatalogCollection catalogs)
		{
			if (entity == null)
			{
				return string.Empty;
			}

			var value = entity[key];
			if (value == null && configuration != null && catalogs != null)
			{
				if (configuration.GetDefinition(key) is CatalogAttributeDefinition catalogAttributeDefinition)
				{
					var version = catalogs[catalogAttributeDefinition.Catalog];
					if (version != null && version[0] != null)
					{
						value = version[0].ToString(CultureInfo.InvariantCulture);
					}
				}
			}

			return Convert.ToString(value ?? "", CultureInfo.CurrentCulture);
		}

		private void UpdateMeasurementsList()
		{
			CurrentPathMeasurementValues.Clear();

			if (CurrentPath == null)
			{
				return;
			}

			// On a miss TryGetValue leaves measurements null, so paths without measurements show
			// an empty list.
			_PathMeasurementValueMap.TryGetValue(CurrentPath, out var measurements);
			if (measurements == null)
			{
				return;
			}

			// Characteristics are matched by Uuid against each collected guid in turn. A
			// characteristic therefore appears once per matching guid, grouped in guid order.
			var pathGuidList = _PreviewModel.InspectionPlan.CollectPathGuids(CurrentPath);

			foreach (var measurement in measurements)
			{
				DateTime? dateTime = null;
				var configuration = _PreviewModel.InspectionPlan.Configuration;
				var catalogs = _PreviewModel.InspectionPlan.Catalogs;
				// The measurement's own date is preferred. If it is missing, the first
				// characteristic that has a date supplies it, and that date then carries over to
				// the following characteristics of the same measurement.
				dateTime = measurement.GetRawAttributeValue(AttributeIndex.Date, configuration, catalogs) as DateTime?;

				var relevantCharacteristics = new List<DataCharacteristic>();
				foreach (var entityGuid in pathGuidList)
				{
					relevantCharacteristics.AddRange(
						measurement.Characteristics.Where(dataCharacteristic => dataCharacteristic.Uuid == entityGuid));
				}

				foreach (var characteristic in relevantCharacteristics)
				{
					var valueAttr = characteristic.Value.GetAttribute(AttributeIndex.Value);
					string displayValue = null;
					if (valueAttr != null)
					{
						// A raw value is formatted with the current culture; otherwise the
						// attribute's string value is used, and a missing Value attribute shows as
						// an empty string.
						displayValue = valueAttr.RawValue != null
							? Convert.ToString(valueAttr.RawValue, CultureInfo.CurrentCulture)
							: valueAttr.Value;
					}

					if (dateTime == null)
					{
						dateTime = characteristic.Value.GetRawAttributeValue(AttributeIndex.Date, configuration, catalogs) as
							DateTime?;
					}

					CurrentPathMeasurementValues.Add(
						new MeasurementValueViewModel
						{
							Value = displayValue ?? "",
							Date = dateTime,
						});
				}
			}
		}

		public IList<PathInformation> GetCheckedPaths()
		{
			// Covers every descendant of the root in detail order plus the root itself. A path
			// counts as checked when IsCheckedPath returns true or null, so paths the proxy has no
			// state for are included.
			return _PreviewModel.InspectionPlan
				.EnumerateDescendants(PathInformation.Root, EnumerationMode.DetailOrder)
				.Select(e => e.Path)
				.Concat(new[] { PathInformation.Root })
				.Where(path => CheckedItemsProxy.IsCheckedPath(path) ?? true)
				.ToArray();
		}

		public override void Cleanup()
		{
			base.Cleanup();
			// Dispose routes here, so both paths dispose the currently held preview.
			_PreviewModel?.Dispose();
		}

		public void ExpandPathsOfInterest(IEnumerable<PathInformation> formerExpandedPaths)
		{
			if (CheckedItemsProxy == null)
			{
				return;
			}

			// The preview's paths of interest come first, followed by the previously expanded
			// paths. Duplicates are passed through as they are.
			var pathsOfInterest = new List<PathInformation>(_PreviewModel.PathsOfInterest);
			if (formerExpandedPaths != null)
			{
				pathsOfInterest.AddRange(formerExpandedPaths);
			}

			CheckedItemsProxy.ExpandPaths(pathsOfInterest);
		}

		/// <summary>
		/// Null when no proxy has been assigned.
		/// </summary>
		public IEnumerable<PathInformation> CurrentExpandedPaths => CheckedItemsProxy?.CurrentExpandedPaths;
		
		public void Dispose()
		{
			Cleanup();
		}
	}
}
