/*
 * Edits the mandatory field entries of a MandatoryFieldFragment by wrapping each
 * MandatoryFieldEntry in a TemplateMandatoryFieldEntryViewModel. The constructor builds the
 * displayed collection from the fragment's entries and then subscribes to changes in item
 * properties, which are raised again as a change of DisplayedMandatoryFields. Adding and deleting
 * update the fragment's list and the displayed collection together, so both keep the same members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	/// <summary>
	/// Represents a template mandatory fields fragment viewmodel
	/// </summary>
	[SuppressMessage( "ReSharper", "PossibleNullReferenceException" )]
	public class MandatoryFieldsViewModel : ViewModelBase<MandatoryFieldFragment>
	{
		private readonly MandatoryFieldFragment _MandatoryFieldFragment;

		public MandatoryFieldsViewModel( MandatoryFieldFragment model ) : base( model )
		{
			_MandatoryFieldFragment = model;
			InitializeMandatoryFields();
			// The handler is attached only after InitializeMandatoryFields, because that method
			// assigns a new collection to DisplayedMandatoryFields, and subscribing earlier would
			// reach a null property.
			DisplayedMandatoryFields.ItemPropertyChanged += DisplayedMandatoryFieldsItemsPropertyChanged;
		}

		/// <summary>
		/// Each read of this property creates a new RelayCommand, and neither command has a
		/// can-execute check.
		/// </summary>
		public ICommand AddNewMandatoryFieldCommand => new RelayCommand( AddNewMandatoryField );
		public ICommand DeleteMandatoryFieldCommand => new RelayCommand<TemplateMandatoryFieldEntryViewModel>( DeleteMandatoryField );
		public ItemsChangedObservableCollection<TemplateMandatoryFieldEntryViewModel> DisplayedMandatoryFields { get; private set; }
		public IEnumerable<string> FieldValueSuggestions { get; set; }
		public IEnumerable<FieldProperty> AvailableFieldProperties => Enum.GetValues( typeof( FieldProperty ) ).OfType<FieldProperty>();
		public IEnumerable<ImportMessageType> AvailableImportMessageTypes => Enum.GetValues( typeof( ImportMessageType ) ).OfType<ImportMessageType>();

		private void InitializeMandatoryFields()
		{
			DisplayedMandatoryFields = new ItemsChangedObservableCollection<TemplateMandatoryFieldEntryViewModel>();
			foreach( var entry in _MandatoryFieldFragment.MandatoryFields )
			{
				var templateMandatoryFieldEntryViewModel = new TemplateMandatoryFieldEntryViewModel(entry);
				DisplayedMandatoryFields.Add( templateMandatoryFieldEntryViewModel );
			}
		}

		private void DisplayedMandatoryFieldsItemsPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			RaisePropertyChanged(nameof(DisplayedMandatoryFields));
		}

		private void AddNewMandatoryField()
		{
			// A new entry starts active, with an empty expression, the IsEmpty property and the
			// Info message type, and it is added to the fragment before its wrapper is displayed.
			var newEntry = new MandatoryFieldEntry
			{
				IsActiv = true,
				FieldExpression = "",
				FieldProperty = FieldProperty.IsEmpty,
				ImportMessageType = ImportMessageType.Info
			};

			_MandatoryFieldFragment.MandatoryFields.Add( newEntry );
			TemplateMandatoryFieldEntryViewModel entry = new TemplateMandatoryFieldEntryViewModel( newEntry );
			DisplayedMandatoryFields.Add( entry );
			RaisePropertyChanged( nameof( DisplayedMandatoryFields ) );
		}

		private void DeleteMandatoryField( TemplateMandatoryFieldEntryViewModel entryToDelete )
		{
			// Removal from the fragment goes through the wrapper's MandatoryFieldEntry, which is
			// the same instance that was wrapped when the entry was loaded or created.
			_MandatoryFieldFragment.MandatoryFields.Remove( entryToDelete.MandatoryFieldEntry );
			DisplayedMandatoryFields.Remove( entryToDelete );
			RaisePropertyChanged( nameof( DisplayedMandatoryFields ) );
		}
	}
}
