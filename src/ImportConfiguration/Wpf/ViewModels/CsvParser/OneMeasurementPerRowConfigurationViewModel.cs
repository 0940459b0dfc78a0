/*
 * Edits a one-measurement-per-row CSV configuration. Each model column definition is wrapped in a
 * ColumnDefinitionDetailsViewModel and shown through a ListCollectionView grouped and sorted by
 * SelectedColumnDefinitionType. A property-editor set is built for the selected definition.
 * Commands add or remove definitions, keeping Model.ColumnDefinitions and the wrapper collection
 * in step. Edits made in the editors return through EditorsOnEditorPropertyChanged, which
 * refreshes editors, reapplies the default header settings and refreshes the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
	public class OneMeasurementPerRowConfigurationViewModel : ViewModelBase<OneMeasurementPerRowConfiguration>
	{
		public OneMeasurementPerRowConfigurationViewModel(OneMeasurementPerRowConfiguration model, IMessenger messenger = null)
			: base(model, messenger)
		{
			// Runs before the view exists, because the view wraps ColumnDefinitions; selecting the
			// first entry here builds editors while ColumnDefinitionsList is still null.
			InitializeColumnDefinitions();

			ColumnDefinitionsList = new ListCollectionView(ColumnDefinitions);
			ColumnDefinitionsList.GroupDescriptions.Add(new PropertyGroupDescription("SelectedColumnDefinitionType"));
			ColumnDefinitionsList.SortDescriptions.Add(new SortDescription("SelectedColumnDefinitionType", ListSortDirection.Ascending));

			// The field is already false, so Set reports no change and no editor rebuild happens
			// here.
			ShowColumnDefinitionDetails = false;
		}

		/// <summary>
		/// Each read of these properties returns a new RelayCommand instance.
		/// </summary>
		public ICommand CreateAttributeValueColumnDefinitionCommand => new RelayCommand(ExecuteCreateAttributeValueColumnDefinition);

		public ICommand CreateMeasuredValueColumnDefinitionCommand => new RelayCommand(ExecuteCreateMeasuredValueColumnDefinition);

		public ICommand RemoveColumnDefinitionCommand => new RelayCommand<ColumnDefinitionDetailsViewModel>(ExecuteRemoveColumnDefinition);

		public ICommand ToggleShowColumnDefinitionDetailsCommand => new RelayCommand(ExecuteToggleShowColumnDefinitionDetails);

		public IMessenger Messenger => MessengerInstance;

		private bool _IsModifiable;
		public bool IsModifiable
		{
			get { return _IsModifiable; }
			set { Set(ref _IsModifiable, value); }
		}

		public ItemsChangedObservableCollection<ColumnDefinitionDetailsViewModel> ColumnDefinitions { get; private set; }

		private ListCollectionView _ColumnDefinitionsList;
		public ListCollectionView ColumnDefinitionsList
		{
			get { return _ColumnDefinitionsList; }
			set { Set(ref _ColumnDefinitionsList, value); }
		}

		private ColumnDefinitionDetailsViewModel _SelectedColumnDefinition;
		public ColumnDefinitionDetailsViewModel SelectedColumnDefinition
		{
			get { return _SelectedColumnDefinition; }
			set
			{
				// Editors are rebuilt only when the selection changes to a non-null value; setting
				// null keeps the current editors.
				if (Set(ref _SelectedColumnDefinition, value) && _SelectedColumnDefinition != null)
					CreateColumnDefinitionDetailsEditors();
			}
		}

		EditorSet _Editors = EditorSet.Empty;
		public EditorSet Editors
		{
			get { return _Editors; }
			private set
			{
				if (!Set(ref _Editors, value)) return;

				// EditorsView builds a new view on every read, so this notification makes bindings
				// fetch a view over the new set.
				RaisePropertyChanged(nameof(EditorsView));
			}
		}

		public ListCollectionView EditorsView => new ListCollectionView(_Editors) { GroupDescriptions = { new PropertyGroupDescription("InvariantCategory") } };

		private bool _ShowColumnDefinitionDetails;
		public bool ShowColumnDefinitionDetails
		{
			get { return _ShowColumnDefinitionDetails; }
			set
			{
				// Editors are rebuilt only when details change from shown to hidden; changing to
				// shown keeps the current set.
				if (Set(ref _ShowColumnDefinitionDetails, value) && !_ShowColumnDefinitionDetails)
				{
					CreateColumnDefinitionDetailsEditors();
				}
			}
		}

		private ColumnHeaderType _DefaultColumnHeaderType;

		public ColumnHeaderType DefaultColumnHeaderType
		{
			get { return _DefaultColumnHeaderType; }
			set
			{
				// No PropertyChanged is raised; the rebuild lets the header-row editor pick up the
				// new default through UpdateDefaultColumnHeaderInformation.
				if (_DefaultColumnHeaderType == value)
					return;
				_DefaultColumnHeaderType = value;
				CreateColumnDefinitionDetailsEditors();
			}
		}

		private int _DefaultDataHeaderRowNumber;

		public int DefaultDataHeaderRowNumber
		{
			get { return _DefaultDataHeaderRowNumber; }
			set
			{
				if (_DefaultDataHeaderRowNumber == value)
					return;
				_DefaultDataHeaderRowNumber = value;
				CreateColumnDefinitionDetailsEditors();
			}
		}

		#region CreateColumnDetailsEditors

		private void CreateColumnDefinitionDetailsEditors()
		{
			// Detaches from the outgoing set before it is replaced, so only the set attached at
			// the end, possibly EditorSet.Empty, reports edits here.
			_Editors.EditorPropertyChanged -= EditorsOnEditorPropertyChanged;

			var columnDefinitionDetailsViewModel = _SelectedColumnDefinition;
			if (columnDefinitionDetailsViewModel != null)
			{
				var editors = DefaultPropertyParser.MakeEditorsFromProperties(columnDefinitionDetailsViewModel.Model);
				Editors = new EditorSet(editors, EditorSet.Options.RemoveEmptyCategories, (model, parent) => new CsvColumnEditorViewModel(model, parent));
				// Must follow the Editors assignment, because it looks up the header-row editor in
				// _Editors.
				UpdateDefaultColumnHeaderInformation();
			}
			else
			{
				Editors = EditorSet.Empty;
			}

			_Editors.EditorPropertyChanged += EditorsOnEditorPropertyChanged;
		}

		#endregion

		private void EditorsOnEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_SelectedColumnDefinition == null)
				return;

			var editor = Editors.FindEditor(e.PropertyName);
			// Editors found by property name and not complex keep their state. A missing or
			// complex editor causes all editors to be regenerated from the model and merged into
			// the existing set.
			if (editor == null || editor.IsComplex)
			{
				var editors = DefaultPropertyParser.MakeEditorsFromProperties(_SelectedColumnDefinition.Model);
				Editors.ApplyUpdatedEditors(editors);
			}

			UpdateDefaultColumnHeaderInformation();
			Editors.Notify();

			// Refreshing re-sorts and re-groups, since an edit may have changed
			// SelectedColumnDefinitionType.
			ColumnDefinitionsList?.Refresh();
			RaisePropertyChanged(nameof(ColumnDefinitions));
			RaisePropertyChanged(nameof(SelectedColumnDefinition));
		}


		private void UpdateDefaultColumnHeaderInformation()
		{
			// With no ColumnHeaderRow editor the lookup yields null and nothing changes; a
			// presenter of another type makes the cast throw InvalidCastException.
			var typeProperties = (HeaderRowPropertyViewModel)_Editors.FindEditor(nameof(ColumnDefinitionConfiguration.ColumnHeaderRow))?.Presenter;
			if (typeProperties != null)
			{
				typeProperties.TypeProperty.DefaultColumnHeaderType = DefaultColumnHeaderType;
				typeProperties.TypeProperty.DefaultCustomColumnHeaderRowNumber = DefaultDataHeaderRowNumber;
			}
		}

		private void InitializeColumnDefinitions()
		{
			ColumnDefinitions = new ItemsChangedObservableCollection<ColumnDefinitionDetailsViewModel>();

			foreach (var columnDefinition in Model.ColumnDefinitions)
			{
				ColumnDefinitions.Add(new ColumnDefinitionDetailsViewModel(columnDefinition));
			}

			// Any property change on a wrapped definition is passed on as a ColumnDefinitions
			// change.
			ColumnDefinitions.ItemPropertyChanged += ColumnDefinitionEntriesItemsPropertyChanged;

			// Selecting the first definition also builds its editors through the
			// SelectedColumnDefinition setter.
			if (!ColumnDefinitions.IsNullOrEmpty())
				SelectedColumnDefinition = ColumnDefinitions.First();

			RaisePropertyChanged(nameof(ColumnDefinitions));

		}

		#region ExecuteRelayCommands

		private void ExecuteCreateAttributeValueColumnDefinition()
		{
			// New definitions start at column number "1" and take their name from the header-row
			// cell; the attribute and measured-value commands differ only in ColumnDefinitionType.
			var newColumnDefinition = new ColumnDefinitionConfiguration(
				BasicCsvLayout.OneMeasurementPerRow,
				ColumnDefinitionType.Attribute,
				new ColumnConfiguration(ColumnSelectionType.ColumnNumber, "1"),
				new TargetNameConfiguration(NameType.HeaderRowCellContent, null));

			AddNewColumnDefinition(newColumnDefinition);
		}

		private void ExecuteCreateMeasuredValueColumnDefinition()
		{
			var newColumnDefinition = new ColumnDefinitionConfiguration(
				BasicCsvLayout.OneMeasurementPerRow,
				ColumnDefinitionType.MeasuredValue,
				new ColumnConfiguration(ColumnSelectionType.ColumnNumber, "1"),
				new TargetNameConfiguration(NameType.HeaderRowCellContent, null));

			AddNewColumnDefinition(newColumnDefinition);
		}

		private void AddNewColumnDefinition(ColumnDefinitionConfiguration newColumnDefinition)
		{
			// The model list and the wrapper collection are updated together so they hold the same
			// definitions.
			Model.ColumnDefinitions.Add(newColumnDefinition);

			var colDef = new ColumnDefinitionDetailsViewModel(newColumnDefinition);
			ColumnDefinitions.Add(colDef);

			// Selecting the new entry builds its editors at once.
			SelectedColumnDefinition = colDef;

			ColumnDefinitionsList?.Refresh();
			RaisePropertyChanged(nameof(ColumnDefinitions));
		}

		private void ExecuteRemoveColumnDefinition(ColumnDefinitionDetailsViewModel attribute)
		{
			// Removes attribute.Model from the model list; the wrappers hold the same instances
			// they were created from, so this finds the entry.
			Model.ColumnDefinitions.Remove(attribute.Model);
			ColumnDefinitions.Remove(attribute);

			ColumnDefinitionsList?.Refresh();
			RaisePropertyChanged(nameof(ColumnDefinitions));
		}

		private void ExecuteToggleShowColumnDefinitionDetails()
		{
			// Goes through the property setter, so changing from shown to hidden rebuilds the
			// editors.
			ShowColumnDefinitionDetails = !ShowColumnDefinitionDetails;
		}

		#endregion
		private void ColumnDefinitionEntriesItemsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(ColumnDefinitions));
		}
	}
}
