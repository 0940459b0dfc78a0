/*
 * Shows an editable list of attribute fallback values by wrapping each entry of the given model
 * list in a TemplateAttributeFallbackValueViewModel and keeping both lists in step. Adding and
 * editing open a dialog through the messenger, and the callback acts only when the dialog returns
 * true. Deleting removes the selected rows from both lists. One catalog-entry lookup is built from
 * the catalogs and handed to every row. The bulk activation commands toggle IsActive across rows
 * and raise notifications for the computed AllActive flag.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	public class AttributeFallbackValuesViewModel : ViewModelBase<List<AttributeFallbackValue>>
	{
		#region private fields

		private bool _IsModifiable;

		/// <summary>
		/// Same list object as the model given to the constructor, so adds and removes here change
		/// the caller's list directly.
		/// </summary>
		private readonly List<AttributeFallbackValue> _AttributeFallbackValues;
		private readonly Configuration _Configuration;
		private readonly CatalogCollection _Catalogs;

		private ObservableCollection<TemplateAttributeFallbackValueViewModel> _AttributeFallbackValuesCollection;
		/// <summary>
		/// Maps each catalog Uuid to its entries; this one dictionary instance is passed to every
		/// row, including rows created later for new entries.
		/// </summary>
		private Dictionary<Guid, CatalogEntry[]> _CatalogsEntries;

		private TemplateAttributeFallbackValueViewModel _SelectedFallbackValue;

		#endregion

		#region constructor & init

		public AttributeFallbackValuesViewModel( List<AttributeFallbackValue> model, Configuration configuration, CatalogCollection catalogs )
			: base( model )
		{
			this._AttributeFallbackValues = model;
			this._Configuration = configuration;
			this._Catalogs = catalogs;

			this._AttributeFallbackValuesCollection = new ObservableCollection<TemplateAttributeFallbackValueViewModel>( );

			// Order matters: rows receive _CatalogsEntries in their constructor, so the dictionary
			// must exist before the collection is filled.
			this.InitializeCatalogsEntries( );
			this.InitalizeCollection( );
		}

		#endregion

		#region commands

		/// <summary>
		/// Each read of a command property builds a new RelayCommand, and none of them has a
		/// can-execute function.
		/// </summary>
		public ICommand AllActiveCommand => new RelayCommand( AllActiveMethod, false );

		public ICommand IsActiveChangedCommand => new RelayCommand<IList>( IsActiveChanged, false );

		public ICommand CheckboxCheckedCommand => new RelayCommand<TemplateAttributeFallbackValueViewModel>( CheckboxChecked, false );

		public ICommand RunEditAttributeCommand => new RelayCommand( RunEditAttributeDialog, false );

		public ICommand RunNewAttributeCommand => new RelayCommand( RunNewAttributeDialog, false );

		public ICommand RunDeleteAttributeCommand => new RelayCommand<IList>( RunDeleteAttribute, false );

		#endregion

		#region properties

		public IMessenger Messenger => MessengerInstance;

		public bool IsModifiable
		{
			get => _IsModifiable;
			set => Set( ref _IsModifiable, value );
		}

		public ObservableCollection<TemplateAttributeFallbackValueViewModel> AttributeFallbackValuesCollection
		{
			get => this._AttributeFallbackValuesCollection;
			set => Set( ref this._AttributeFallbackValuesCollection, value );
		}

		/// <summary>
		/// Evaluates to true for an empty collection. It is computed and not stored, so changes to
		/// it must be announced by raising AllActive explicitly.
		/// </summary>
		public bool AllActive => this.AttributeFallbackValuesCollection.All( att => att.IsActive );
		/// <summary>
		/// Set by CheckboxChecked and read by IsActiveChanged; it stays null until a checkbox
		/// command has run.
		/// </summary>
		public TemplateAttributeFallbackValueViewModel CurrentFallbackValue { get; set; }

		public TemplateAttributeFallbackValueViewModel SelectedFallbackValue
		{
			get => this._SelectedFallbackValue;
			set => Set( ref this._SelectedFallbackValue, value );
		}

		public TemplateAttributeFallbackValueViewModel NewFallbackValue { get; set; }

		public Configuration Configuration => this._Configuration;

		#endregion

		#region private methods

		private void InitalizeCollection( )
		{
			foreach( AttributeFallbackValue attributeFallbackValue in this._AttributeFallbackValues )
			{
				this._AttributeFallbackValuesCollection.Add( new TemplateAttributeFallbackValueViewModel( attributeFallbackValue, this._Configuration, _CatalogsEntries ) );
			}
		}

		private void InitializeCatalogsEntries( )
		{
			_CatalogsEntries = new( );
			foreach( Catalog c in this._Catalogs )
			{
				// Dictionary.Add throws if two catalogs share a Uuid.
				this._CatalogsEntries.Add( c.Uuid, c.CatalogEntries );
			}
		}

		#endregion

		#region input mapping

		/// <summary>
		/// Toggles all rows as a whole: if every row is active, all become inactive; otherwise all
		/// become active. With three rows of which two are active, all three end up active.
		/// </summary>
		private void AllActiveMethod( )
		{
			if( this.AllActive )
			{
				foreach( TemplateAttributeFallbackValueViewModel attribute in this.AttributeFallbackValuesCollection )
				{
					attribute.IsActive = false;
				}
			}
			else
			{
				foreach( TemplateAttributeFallbackValueViewModel attribute in this.AttributeFallbackValuesCollection )
				{
					attribute.IsActive = true;
				}
			}

			// AllActive is computed, so both notifications are raised by hand after the rows
			// change.
			RaisePropertyChanged( nameof( AttributeFallbackValuesCollection ) );
			RaisePropertyChanged( nameof( AllActive ) );
		}

		private void IsActiveChanged( IList attributes )
		{
			// Each passed row receives the opposite of CurrentFallbackValue.IsActive as read now,
			// so if that row is active, all passed rows become inactive. CurrentFallbackValue must
			// already be set; a null value throws here.
			bool allChecked = !CurrentFallbackValue.IsActive;
			foreach( TemplateAttributeFallbackValueViewModel attribute in attributes )
			{
				attribute.IsActive = allChecked;
			}
			RaisePropertyChanged( nameof( AttributeFallbackValuesCollection ) );
			RaisePropertyChanged( nameof( AllActive ) );
		}

		private void CheckboxChecked( TemplateAttributeFallbackValueViewModel currentAttribute )
		{
			CurrentFallbackValue = currentAttribute;
		}

		/// <summary>
		/// The edit dialog works on the selected row object itself, so on success only a refresh
		/// notification is needed.
		/// </summary>
		private void CallbackEditAttribute( bool? b )
		{
			if( b == true )
			{
				RaisePropertyChanged( nameof( AttributeFallbackValuesCollection ) );
			}
		}

		private void CallbackNewAttribute( bool? b )
		{
			// A false or null result discards NewFallbackValue; nothing was added to either list
			// before this point.
			if( b == true )
			{
				this.AttributeFallbackValuesCollection.Add( this.NewFallbackValue );
				// The wrapped model entry goes into the model list as well, which keeps both lists
				// aligned.
				this._AttributeFallbackValues.Add( this.NewFallbackValue.AttributeFallbackValueOrg );
				RaisePropertyChanged( nameof( AttributeFallbackValuesCollection ) );

				// The new row becomes the selection, so the edit command targets it next.
				this.SelectedFallbackValue = NewFallbackValue;
			}
		}

		private void RunEditAttributeDialog( )
		{
			// Without a selection the command does nothing.
			if( SelectedFallbackValue == null )
			{
				return;
			}

			AttributeFallbackValueChangeViewModel viewModel = new( SelectedFallbackValue ) { IsModifiable = IsModifiable };

			this.Messenger.Send( new RequestViewMessage( viewModel, CallbackEditAttribute ) );
		}

		private void RunNewAttributeDialog( )
		{
			// Builds a fresh row around a new model entry and keeps it in NewFallbackValue, so
			// CallbackNewAttribute can add it if the dialog is confirmed.
			NewFallbackValue = new TemplateAttributeFallbackValueViewModel( new AttributeFallbackValue( 0, "" ), this._Configuration, _CatalogsEntries );

			// Besides the row under edit, the dialog also receives the NewFallbackValue status and
			// the current collection.
			AttributeFallbackValueChangeViewModel viewModel = new( NewFallbackValue, AttributeFallbackValueStatus.NewFallbackValue, AttributeFallbackValuesCollection ) { IsModifiable = IsModifiable };

			this.Messenger.Send( new RequestViewMessage( viewModel, CallbackNewAttribute ) );
		}

		private void RunDeleteAttribute( IList attributes )
		{
			// A null selection is ignored.
			if( attributes == null )
			{
				return;
			}

			// ToList takes a snapshot first, because removing from the ObservableCollection while
			// enumerating it would throw. Only rows present in both the collection and the passed
			// list are removed.
			foreach( TemplateAttributeFallbackValueViewModel attribute in this.AttributeFallbackValuesCollection.Where( attributes.Contains ).ToList( ) )
			{
				// Model entries are matched by key and raw value, not by reference, so every
				// matching model entry is removed, duplicates included.
				this._AttributeFallbackValues.RemoveAll( attr => attr.Key == attribute.Key && attr.Value == attribute.RawValue );
				this.AttributeFallbackValuesCollection.Remove( attribute );
			}

			RaisePropertyChanged( nameof( AttributeFallbackValuesCollection ) );
		}

		#endregion
	}
}
