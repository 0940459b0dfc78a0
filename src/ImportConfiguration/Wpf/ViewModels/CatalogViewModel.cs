/*
 * Wraps one catalog's options for binding: IsExtendable and ImportMessageType read and write
 * straight through to the options object and raise a change notice only when the value actually
 * changes, while Name lives only in this view model.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels {
	public class CatalogViewModel : ViewModelBase<CatalogOptions> {
		#region Fields

		private readonly CatalogOptions _CatalogOptions;
		/// <summary>
		/// Display name only, set by the owner; it is never written to the options object.
		/// </summary>
		private string _Name;

		#endregion

		#region Construction and Destruction

		public CatalogViewModel( CatalogOptions model ) : base( model ) {
			_CatalogOptions = model;
		}

		#endregion

		#region Public Properties

		public String Name {
			get => _Name;
			set => Set( ref _Name, value );
		}

		public bool IsExtendable {
			get => _CatalogOptions.IsExtendable;
			set {
				// Returning on an equal value keeps bound views from getting redundant change
				// notices.
				if( _CatalogOptions.IsExtendable == value ) {
					return;
				}
				_CatalogOptions.IsExtendable = value;
				RaisePropertyChanged( nameof( IsExtendable ) );
			}
		}

		public ItemsAction ImportMessageType {
			get => _CatalogOptions.ImportMessageType;
			set {
				if( _CatalogOptions.ImportMessageType == value ) {
					return;
				}
				_CatalogOptions.ImportMessageType = value;
				RaisePropertyChanged( nameof( ImportMessageType ) );
			}
		}

		#endregion
	}
}
