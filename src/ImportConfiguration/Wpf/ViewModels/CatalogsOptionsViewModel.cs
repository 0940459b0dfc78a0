/*
 * Builds a name-sorted list of per-catalog view models for binding by pairing each given catalog
 * with its saved options or, if none match, with new default options added to the merge options'
 * list. The view records which checkbox was clicked through one command, and the other command
 * applies a toggled extendable flag to a selection using that recorded catalog. A property change
 * on any listed item is relayed as a change of the whole collection, so bindings on the list
 * refresh.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels {
	public class CatalogsOptionsViewModel : ViewModelBase<MergeOptions> {
		#region Fields

		private readonly MergeOptions _MergeOptions;
		private readonly CatalogCollection _Catalogs;
		private readonly List<CatalogOptions> _CatalogsOptions;

		private ItemsChangedObservableCollection<CatalogViewModel> _DisplayedCatalogsOptions;
		private CatalogViewModel _CurrentCatalog;

		#endregion

		#region Construction and Destruction

		public CatalogsOptionsViewModel( MergeOptions model, CatalogCollection catalogs ) : base( model ) {
			// A null model or catalog collection is replaced with an empty one, so the rest of the
			// constructor never meets null.
			_MergeOptions = model ?? new MergeOptions();
			// Options created during initialization are added to this list, the one the merge
			// options property returned.
			_CatalogsOptions = _MergeOptions.CatalogsOptions;

			_Catalogs = catalogs ?? new CatalogCollection();
			_DisplayedCatalogsOptions = new ItemsChangedObservableCollection<CatalogViewModel>();

			InitializeCatalogsOptions();

			// Subscribed only after the list is filled, so the Name assignments made during setup
			// raise no relayed notice.
			_DisplayedCatalogsOptions.ItemPropertyChanged += DisplayedCatalogsOptionsItemsPropertyChanged;
		}

		#endregion

		#region Public Commands

		/// <summary>
		/// A new command object is built on every read of the property.
		/// </summary>
		public ICommand IsExtendableChangedCommand => new RelayCommand<IList>( IsExtendableChanged );

		public ICommand CheckboxCheckedCommand => new RelayCommand<CatalogViewModel>( CheckboxChecked );

		#endregion

		#region Public Properties

		public ItemsChangedObservableCollection<CatalogViewModel> DisplayedCatalogsOptions => _DisplayedCatalogsOptions;

		public CatalogViewModel CurrentCatalog {
			get => _CurrentCatalog;
			set => Set( ref _CurrentCatalog, value );
		}

		public IEnumerable<ItemsAction> AvailableImportMessageTypes => System.Enum.GetValues( typeof( ItemsAction ) ).OfType<ItemsAction>();

		public bool NewCatalogsAreExtendable {
			get => _MergeOptions.NewCatalogsAreExtendable;
			set {
				if( _MergeOptions.NewCatalogsAreExtendable == value ) {
					return;
				}

				_MergeOptions.NewCatalogsAreExtendable = value;
				RaisePropertyChanged( nameof( NewCatalogsAreExtendable ) );
			}
		}

		#endregion

		#region Private Methods

		private void InitializeCatalogsOptions() {
			// Catalogs are matched to options by comparing catalog Uuid with CatalogGuid; a
			// catalog with no match gets fresh options.
			foreach( var catalog in _Catalogs.OrderBy( cat => cat.Name ) ) {
				var catalogOptions = _CatalogsOptions.FirstOrDefault( options => options.CatalogGuid == catalog.Uuid );

				if( catalogOptions == null ) {
					// New options follow the global flag: if it is true, the catalog is extendable
					// with NewAndExistingItems, otherwise it is not extendable and uses
					// ExistingItems.
					var defaultImportMessageType = NewCatalogsAreExtendable ? ItemsAction.NewAndExistingItems : ItemsAction.ExistingItems;

					catalogOptions = new CatalogOptions( catalog.Uuid, NewCatalogsAreExtendable, defaultImportMessageType );
					_CatalogsOptions.Add( catalogOptions );
				}

				var vm = new CatalogViewModel( catalogOptions ) { Name = catalog.Name };
				_DisplayedCatalogsOptions.Add( vm );
			}
		}

		private void IsExtendableChanged( IList items ) {
			// The new value is the negation of the current catalog's flag, so CurrentCatalog must
			// be set through CheckboxChecked first. If it is extendable, every item in the list is
			// set to not extendable, even items that already differed.
			var isExtendable = !_CurrentCatalog.IsExtendable;

			foreach( CatalogViewModel item in items ) {
				item.IsExtendable = isExtendable;
			}
		}

		private void CheckboxChecked( CatalogViewModel currentCatalog ) {
			CurrentCatalog = currentCatalog;
		}

		private void DisplayedCatalogsOptionsItemsPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e ) {
			// Reports the collection itself as changed, whatever the item and property were.
			RaisePropertyChanged( nameof( DisplayedCatalogsOptions ) );
		}

		#endregion
	}
}
