/*
 * Provides the editing state for a CSV import layout that holds one measured value per row,
 * keeping a list of column-definition view models in step with the model's ColumnDefinitions list.
 * Commands add, remove, reorder and group definitions, and each change is applied to both lists in
 * the same order so their indices keep matching. Selecting a definition rebuilds a grouped
 * property-editor set from its model, and editor edits flow back through
 * EditorsOnEditorPropertyChanged. Default header type and row number come from outside through the
 * constructor and the two Change methods, and are pushed into the header-row editor whenever
 * editors are rebuilt.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
	/// <summary>
	/// Acts as a drop target so that dragging rows in the list reorders the column definitions.
	/// </summary>
	public class OneMeasuredValuePerRowConfigurationViewModel : ViewModelBase<OneMeasuredValuePerRowConfiguration>, IDropTarget
	{
		/// <summary>
		/// Defaults handed to the header-row editor of each selected definition; only the
		/// constructor and the Change methods set them.
		/// </summary>
		private int _DefaultCustomColumnHeaderRowNumber;
		private ColumnHeaderType _DefaultColumnHeaderType;

		/// <summary>
		/// Column definitions must be loaded before the list view wraps them. The view model list
		/// and its first selection are built during InitializeColumnDefinitions, before
		/// ColumnDefinitionsList exists.
		/// </summary>
		public OneMeasuredValuePerRowConfigurationViewModel( OneMeasuredValuePerRowConfiguration model, int defaultcustomColumnHeaderRowNumber, ColumnHeaderType defaultColumnHeaderType, IMessenger messenger = null ) : base( model, messenger )
		{
			_DefaultCustomColumnHeaderRowNumber = defaultcustomColumnHeaderRowNumber;
			_DefaultColumnHeaderType = defaultColumnHeaderType;
			InitializeColumnDefinitions();
			ColumnDefinitionsList = new ListCollectionView( ColumnDefinitions );
			// The field already starts false, so Set reports no change here and no editor rebuild
			// happens.
			ShowColumnDefinitionDetails = false;
		}

		/// <summary>
		///     Attribute value column definition
		/// </summary>
		public ICommand CreateAttributeValueColumnDefinitionCommand => new RelayCommand( ExecuteCreateAttributeValueColumnDefinition );

		/// <summary>
		///     Measured value column definition
		/// </summary>
		public ICommand CreateMeasuredValueColumnDefinitionCommand => new RelayCommand( ExecuteCreateMeasuredValueColumnDefinition );

		/// <summary>
		///     Characteristic name column definition
		/// </summary>
		public ICommand CreateCharacteristicNameColumnDefinitionCommand => new RelayCommand( ExecuteCreateCharacteristicNameColumnDefinition );

		/// <summary>
		///     Removes an existing column definition
		/// </summary>
		public ICommand RemoveColumnDefinitionCommand => new RelayCommand<ColumnDefinitionDetailsViewModel>( ExecuteRemoveColumnDefinition );

		/// <summary>
		/// Like the other command properties, each read creates a new RelayCommand.
		/// </summary>
		public ICommand ToggleShowColumnDefinitionDetailsCommand => new RelayCommand( ExecuteToggleShowColumnDefinitionDetails );

		public ICommand MoveColumnUpCommand => new RelayCommand<ColumnDefinitionDetailsViewModel>( ExecuteMoveColumnUp, CanExecuteMoveColumnUp );

		public ICommand MoveColumnDownCommand => new RelayCommand<ColumnDefinitionDetailsViewModel>( ExecuteMoveColumnDown, CanExecuteMoveColumnDown );

		public ICommand GroupColumnsCommand => new RelayCommand( ExecuteGroupColumns );

		/// <summary>
		///     Gets the current messenger instance
		/// </summary>
		public IMessenger Messenger => MessengerInstance;

		private bool _IsModifiable;

		public bool IsModifiable
		{
			get => _IsModifiable;
			set => Set( ref _IsModifiable, value );
		}

		/// <summary>
		///     The list view with column definitions
		/// </summary>
		private ListCollectionView _ColumnDefinitionsList;

		public ListCollectionView ColumnDefinitionsList
		{
			get => _ColumnDefinitionsList;
			private set => Set( ref _ColumnDefinitionsList, value );
		}

		public ItemsChangedObservableCollection<ColumnDefinitionDetailsViewModel> ColumnDefinitions { get; } = new ItemsChangedObservableCollection<ColumnDefinitionDetailsViewModel>();

		/// <summary>
		///     The selected column definition
		/// </summary>
		private ColumnDefinitionDetailsViewModel _SelectedColumnDefinition;

		public ColumnDefinitionDetailsViewModel SelectedColumnDefinition
		{
			get => _SelectedColumnDefinition;
			set
			{
				// Only a real change of selection rebuilds the editors, so setting the same item
				// again is cheap.
				if( Set( ref _SelectedColumnDefinition, value ) )
					CreateColumnDefinitionDetailsEditors();
			}
		}

		/// <summary>
		///     The editors
		/// </summary>
		/// <value>
		///     The editors.
		/// </value>
		private EditorSet _Editors = EditorSet.Empty;

		public EditorSet Editors
		{
			get => _Editors;
			// Raising EditorsView as well makes bindings fetch a new grouped view of the new
			// editor set.
			private set
			{
				if( Set( ref _Editors, value ) )
					RaisePropertyChanged( "EditorsView" );
			}
		}

		/// <summary>
		/// Each read builds a fresh view grouped by the editors' InvariantCategory, so it reflects
		/// whatever _Editors holds at that moment.
		/// </summary>
		public ListCollectionView EditorsView => new ListCollectionView( _Editors )
		{
			GroupDescriptions =
			{
				new PropertyGroupDescription( "InvariantCategory" )
			}
		};

		/// <summary>
		///     The show column definitions details
		/// </summary>
		/// <value>
		///     The show column definitions details.
		/// </value>
		private bool _ShowColumnDefinitionDetails;

		public bool ShowColumnDefinitionDetails
		{
			get => _ShowColumnDefinitionDetails;
			set
			{
				// Editors are rebuilt only when the details switch goes from true to false;
				// turning it on changes nothing else.
				if( Set( ref _ShowColumnDefinitionDetails, value ) && !_ShowColumnDefinitionDetails )
					CreateColumnDefinitionDetailsEditors();
			}
		}

		private void CreateColumnDefinitionDetailsEditors()
		{
			// The handler is unhooked from the old set before it is replaced, then hooked to the
			// new one at the end, so only the current set can raise edits.
			_Editors.EditorPropertyChanged -= EditorsOnEditorPropertyChanged;

			if( _SelectedColumnDefinition is { } attribute )
			{
				// Editors are generated from the selected definition's model object, so an edit in
				// them changes that model directly.
				var editors = DefaultPropertyParser.MakeEditorsFromProperties( attribute.Model );
				Editors = new EditorSet( editors,
					EditorSet.Options.GroupElements,
					( model, parent ) => new CsvColumnEditorViewModel( model, parent ) );
				UpdateDefaultColumnHeaderInformation();
			}
			else
				Editors = EditorSet.Empty;

			_Editors.EditorPropertyChanged += EditorsOnEditorPropertyChanged;
		}

		private void EditorsOnEditorPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if( _SelectedColumnDefinition == null )
				return;

			var changedEditor = _Editors.FindEditor( e.PropertyName );
			// A change the set cannot map to a single simple editor, such as a complex property,
			// may alter which properties exist, so editors are regenerated from the model and
			// merged into the current set instead of being replaced.
			if( changedEditor == null || changedEditor.IsComplex )
			{
				var editors = DefaultPropertyParser.MakeEditorsFromProperties( _SelectedColumnDefinition.Model );
				Editors.ApplyUpdatedEditors( editors );
			}

			UpdateDefaultColumnHeaderInformation();

			// After the update the editors, the list view and the bindings on ColumnDefinitions
			// and SelectedColumnDefinition are all refreshed so summaries in the list show the
			// edited values.
			_Editors.Notify();
			_ColumnDefinitionsList?.Refresh();
			RaisePropertyChanged( "ColumnDefinitions" );
			RaisePropertyChanged( "SelectedColumnDefinition" );
		}

		/// <summary>
		///     Update default column header type and index which was changed by other column
		/// </summary>
		private void UpdateDefaultColumnHeaderInformation()
		{
			// Returns quietly when the selected definition has no "ColumnHeaderRow" editor.
			var columnHeaderRowEditor = ( HeaderRowPropertyViewModel )_Editors
				.FindEditor( "ColumnHeaderRow" )?
				.Presenter;
			if( columnHeaderRowEditor == null )
				return;

			columnHeaderRowEditor.TypeProperty.DefaultColumnHeaderType = _DefaultColumnHeaderType;
			columnHeaderRowEditor.TypeProperty.DefaultCustomColumnHeaderRowNumber = _DefaultCustomColumnHeaderRowNumber;
		}

		/// <summary>
		///     Creates a view model for each column definition of the model.
		/// </summary>
		private void InitializeColumnDefinitions()
		{
			// Runs in the constructor and again after grouping; it expects ColumnDefinitions to be
			// empty on entry.
			foreach( var columnDefinitionModel in Model.ColumnDefinitions )
				ColumnDefinitions.Add( new ColumnDefinitionDetailsViewModel( columnDefinitionModel ) );

			ColumnDefinitions.ItemPropertyChanged += ColumnDefinitionEntriesItemsPropertyChanged;

			// Picking the first entry here triggers an editor rebuild through the
			// SelectedColumnDefinition setter.
			if( ColumnDefinitions.IsNullOrEmpty() == false )
				SelectedColumnDefinition = ColumnDefinitions.First();
		}

		private void ExecuteCreateAttributeValueColumnDefinition()
		{
			// New definitions point at column number "1"; the attribute kind also takes its target
			// name from the header-row cell content.
			var columnDefinition = new ColumnDefinitionConfiguration(
				BasicCsvLayout.OneMeasuredValuePerRow,
				ColumnDefinitionType.Attribute,
				new ColumnConfiguration( ColumnSelectionType.ColumnNumber, "1" ),
				new TargetNameConfiguration( NameType.HeaderRowCellContent, null ) );
			AddNewColumnDefinition( columnDefinition );
		}

		private void ExecuteCreateMeasuredValueColumnDefinition()
		{
			var columnDefinition = new ColumnDefinitionConfiguration( BasicCsvLayout.OneMeasuredValuePerRow, ColumnDefinitionType.MeasuredValue, new ColumnConfiguration( ColumnSelectionType.ColumnNumber, "1" ) );
			AddNewColumnDefinition( columnDefinition );
		}

		private void ExecuteCreateCharacteristicNameColumnDefinition()
		{
			var columnDefinition = new ColumnDefinitionConfiguration( BasicCsvLayout.OneMeasuredValuePerRow, ColumnDefinitionType.CharacteristicName, new ColumnConfiguration( ColumnSelectionType.ColumnNumber, "1" ) );
			AddNewColumnDefinition( columnDefinition );
		}

		private void AddNewColumnDefinition( ColumnDefinitionConfiguration newColumnDefinition )
		{
			// The model is appended before the view model so both lists keep the same index for
			// the new entry, and the new entry becomes the selection.
			Model.ColumnDefinitions.Add( newColumnDefinition );
			var newAttributeDetail = new ColumnDefinitionDetailsViewModel( newColumnDefinition );
			ColumnDefinitions.Add( newAttributeDetail );
			SelectedColumnDefinition = newAttributeDetail;
			_ColumnDefinitionsList?.Refresh();
			RaisePropertyChanged( "ColumnDefinitions" );
		}

		private void ExecuteRemoveColumnDefinition( ColumnDefinitionDetailsViewModel attribute )
		{
			// Removes the entry from both lists; the selection is not changed here.
			Model.ColumnDefinitions.Remove( attribute.Model );
			ColumnDefinitions.Remove( attribute );
			_ColumnDefinitionsList?.Refresh();
			RaisePropertyChanged( "ColumnDefinitions" );
		}

		/// <summary>
		///     Executes the toggle show column definition details command.
		/// </summary>
		private void ExecuteToggleShowColumnDefinitionDetails()
		{
			ShowColumnDefinitionDetails = !_ShowColumnDefinitionDetails;
		}

		/// <summary>
		///     Determines whether [can execute move item up] [the specified property].
		/// </summary>
		private bool CanExecuteMoveColumnUp( ColumnDefinitionDetailsViewModel column )
		{
			// Returns false only for the first row, so an item not in the list (index -1) still
			// counts as movable and is filtered out in ExecuteMoveColumnUp.
			if( ColumnDefinitions.IndexOf( column ) == 0 )
				return false;
			return true;
		}

		/// <summary>
		///     Executes the move item up command.
		/// </summary>
		private void ExecuteMoveColumnUp( ColumnDefinitionDetailsViewModel column )
		{
			var index = ColumnDefinitions.IndexOf( column );
			if( index != -1 )
				MoveColumn( index, index - 1 );
		}

		/// <summary>
		///     Determines whether [can move item down].
		/// </summary>
		private bool CanExecuteMoveColumnDown( ColumnDefinitionDetailsViewModel column )
		{
			// The last row returns false. Example with 3 rows: index 1 < 2 gives true, index 2
			// gives false.
			if( ColumnDefinitions.IndexOf( column ) < ColumnDefinitions.Count - 1 )
				return true;
			return false;
		}

		/// <summary>
		///     Executes the move item down command.
		/// </summary>
		private void ExecuteMoveColumnDown( ColumnDefinitionDetailsViewModel column )
		{
			var index = ColumnDefinitions.IndexOf( column );
			if( index != -1 )
				MoveColumn( index, index + 1 );
		}

		private void ExecuteGroupColumns()
		{
			if( ColumnDefinitionsList == null || ColumnDefinitions.Count == 0 )
				return;

			// OrderBy is a stable sort, so definitions are grouped by type while each group keeps
			// its earlier relative order.
			Model.ColumnDefinitions = Model.ColumnDefinitions
				.OrderBy( definition => definition.ColumnDefinitionType )
				.ToList();
			// The view model list is rebuilt from the reordered model, which also resets the
			// selection to the first entry, and a new list view is created over it.
			ColumnDefinitions.Clear();
			InitializeColumnDefinitions();
			ColumnDefinitionsList = new ListCollectionView( ColumnDefinitions );
			_ColumnDefinitionsList?.Refresh();
			RaisePropertyChanged( "ColumnDefinitions" );
		}

		/// <summary>
		///     Handles the ItemPropertyChanged event of the attributes control.
		/// </summary>
		private void ColumnDefinitionEntriesItemsPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Any property change inside a column definition is reported as a change of the whole
			// collection.
			RaisePropertyChanged( "ColumnDefinitions" );
		}

		#region Changes of default Header Type or index

		public void ChangeDefaultColumnHeaderType( ColumnHeaderType newDefaultColumnHeaderType )
		{
			// An unchanged value returns early and skips the editor rebuild.
			if( _DefaultColumnHeaderType == newDefaultColumnHeaderType )
				return;

			_DefaultColumnHeaderType = newDefaultColumnHeaderType;
			CreateColumnDefinitionDetailsEditors();
		}
		
		/// <summary>
		/// Same pattern as ChangeDefaultColumnHeaderType: the new row number reaches the header-row
		/// editor through the rebuild.
		/// </summary>
		public void ChangeDefaultCustomColumnHeaderRowNumber( int newDefaultCustomColumnHeaderRowNumber )
		{
			if( _DefaultCustomColumnHeaderRowNumber == newDefaultCustomColumnHeaderRowNumber )
				return;

			_DefaultCustomColumnHeaderRowNumber = newDefaultCustomColumnHeaderRowNumber;
			CreateColumnDefinitionDetailsEditors();
		}

		#endregion

		#region Drag & Drop

		/// <summary>
		/// ColumnDefinitions.Move shifts the item, and the model entry is shifted the same way, so
		/// both lists end in the same order.
		/// </summary>
		private void MoveColumn( int fromIndex, int toIndex )
		{
			ColumnDefinitions.Move( fromIndex, toIndex );
			// The model entry is read at fromIndex before removal, so it is the same position the
			// view model was moved from.
			var columnDefinitionConfiguration = Model.ColumnDefinitions[fromIndex];
			Model.ColumnDefinitions.RemoveAt( fromIndex );
			Model.ColumnDefinitions.Insert( toIndex, columnDefinitionConfiguration );
			_ColumnDefinitionsList?.Refresh();
			RaisePropertyChanged( "ColumnDefinitions" );
		}

		/// <summary>
		///     This determines if you may drop the current value on this target.
		/// </summary>
		/// <param name="dropInfo"></param>
		public void DragOver( IDropInfo dropInfo )
		{
			// Uses the library's default handler to decide the drag effect and the insert marker.
			DragDrop.DefaultDropHandler.DragOver( dropInfo );
		}

		public void Drop( IDropInfo dropInfo )
		{
			// SourceIndex and InsertIndex come from the drag library and refer to positions in the
			// list view.
			var fromIndex = dropInfo.DragInfo.SourceIndex;
			var toIndex = dropInfo.InsertIndex;
			if( fromIndex == toIndex )
				return;

			// InsertIndex counts positions before the dragged item is removed, so moving downward
			// lands one slot earlier. Example: dragging index 1 to InsertIndex 3 becomes a move
			// from 1 to 2, which is a real move. Dragging index 1 to InsertIndex 2 becomes a move
			// from 1 to 1, so the check below returns without moving.
			if( toIndex > fromIndex )
				toIndex--;

			if( fromIndex == toIndex )
				return;

			MoveColumn( fromIndex, toIndex );
			// Makes the moved item the current item of the view at its new position.
			_ColumnDefinitionsList.MoveCurrentTo( _ColumnDefinitionsList.GetItemAt( toIndex ) );
		}

		#endregion
	}
}
