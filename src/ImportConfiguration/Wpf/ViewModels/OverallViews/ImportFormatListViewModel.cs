/*
 * Keeps one view model per enabled known import format, sorted by description, for a single
 * inspection plan path, and splits that list into formats with their own settings and formats
 * still on format defaults. Adding or overriding tells the item to create a local format and write
 * its import options. Deleting awaits the item's removal and then swaps in a freshly loaded view
 * model. Because the split lists and flags are recomputed on each read, the add and delete paths
 * raise change notifications for all four so bindings refresh. All items share the plan model,
 * path and messenger given to the constructor.
 */
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using System.Threading.Tasks;

using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.OverallViews
{
	public class ImportFormatListViewModel: ViewModelBase<PathInformation>
	{
		#region Constructor
		readonly PartsOnlyInspectionPlanModel _InspectionPlanModel;

		public ImportFormatListViewModel( PathInformation model, PartsOnlyInspectionPlanModel inspectionPlanModel, IMessenger messenger )
			: base( model, messenger )
		{
			_InspectionPlanModel = inspectionPlanModel;
			InititializeImportFormats();
		}
		#endregion

		#region ICommands

		#region AddFormatcommand
		public ICommand AddFormatCommand
		{
			get
			{
				return new RelayCommand<ImportFormatViewModel>( ExecuteAddFormat, false );
			}
		}	
		#endregion

		#region DeleteFormatCommand
		public IAsyncCommand DeleteFormatCommand
		{
			get
			{
				return new AsyncCommand<ImportFormatViewModel>( ExecuteDeleteFormat, false );
			}
		}
		#endregion

		#region OverrideFormatCommand
		public ICommand OverrideFormatCommand
		{
			get
			{
				return new RelayCommand<ImportFormatViewModel>( ExecuteOverrideFormat, false );
			}
		}
		void ExecuteOverrideFormat( ImportFormatViewModel obj )
		{
			obj.CreateNewLocalFormat();
			obj.WriteImportOptions();
		}
		#endregion

		#region  ShowParserSettingsCommand
		public ICommand ShowParserSettingsCommand
		{
			get
			{
				// The command can run only once SlideObserver has been assigned, since that
				// property is set from outside after construction.
				return new RelayCommand<ImportFormatViewModel>( ExecuteShowParserSettings, format => SlideObserver != null, false );
			}
		}

		void ExecuteShowParserSettings( ImportFormatViewModel format )
		{
			SlideObserver.DisplayParserSettings( format );
		}

		public SlideObserverViewModel SlideObserver { get; set; } 

		#endregion

		#endregion

		#region DataBindings
		ObservableCollection<ImportFormatViewModel> _ImportFormats = new ObservableCollection<ImportFormatViewModel>();
		public ObservableCollection<ImportFormatViewModel> ImportFormats
		{
			get => _ImportFormats;
			set { Set( ref _ImportFormats, value ); }
		}

		public IEnumerable<ImportFormatViewModel> NotConfiguredFormats
		{
			get
			{
				// The location type of an item's settings decides its group: FormatDefault counts
				// as not configured, and any other value counts as configured, so the two lists
				// together cover every item exactly once.
				return ImportFormats.Select( format => format )
							  .Where( format => format.Location.GetLocationType() == EnumImportSettingsLocationType.FormatDefault );
			}
		}

		public IEnumerable<ImportFormatViewModel> ConfiguredFormats
		{
			get
			{
				return ImportFormats.Select( format => format )
							  .Where( format => format.Location.GetLocationType() != EnumImportSettingsLocationType.FormatDefault );
			}
		}

		public bool HasConfiguredFormats
		{
			get
			{
				return ConfiguredFormats.Any();
			}
		}

		public bool HasNotConfiguredFormats
		{
			get
			{
				return NotConfiguredFormats.Any();
			}
		}

		public IMessenger Messenger => MessengerInstance;

		public string SelectedPathName
		{
			get
			{
				// A non-root path is shown by its own text, while the root shows the name of the
				// plan's connection.
				if( Model.IsRoot == false )
				{
					return Model.ToString();
				}

				return _InspectionPlanModel.Connection.Name;
			}
		}
		#endregion

        #region ExecuteDeleteFormat
        async Task ExecuteDeleteFormat( ImportFormatViewModel toDelete )
		{
			if( toDelete == null )
			{
				return;
			}

			//since the toDelete object may have changed inside now we need to get it again from the model
			var foundIndex = ImportFormats.IndexOf( toDelete );

			// If the item is no longer in the current list, nothing is deleted.
			if( foundIndex < 0 )
			{
				return;
			}

			try
			{
				await toDelete.DeleteImportFormatAsync();
				// Replacing the entry at the same index keeps the list order, and the new view
				// model loads whatever settings apply after the deletion.
				ImportFormats[foundIndex] = CreateAndLoadImportFormatViewModel( toDelete.Model );
				RaisePropertyChanged( "ConfiguredFormats" );
				RaisePropertyChanged( "NotConfiguredFormats" );
				RaisePropertyChanged( "HasConfiguredFormats" );
				RaisePropertyChanged( "HasNotConfiguredFormats" );
			}
			catch( System.Exception exception )
			{
				// A failed deletion is reported through the messenger as an error dialog rather
				// than thrown, and the list entry is left as it was.
				var dialogCaption = ResourceHelper.Get<ImportFormatListViewModel>( "DeleteFormatCaption" );
				var dialogText    = ResourceHelper.Format<ImportFormatListViewModel>( "DeleteFormat", exception );
				Messenger.Send( new DialogMessage( dialogText, (System.Action<MessageBoxResult>)null ) { Icon = MessageBoxImage.Error, Caption = dialogCaption, } );
			}
		}
        #endregion

		#region ExecuteAddFormat
		void ExecuteAddFormat( ImportFormatViewModel format )
		{
			// The format becomes configured once a local format exists and its options are
			// written, so the notifications below must come after these two calls.
			format.CreateNewLocalFormat();

			format.WriteImportOptions();

			RaisePropertyChanged( "ConfiguredFormats" );
			RaisePropertyChanged( "NotConfiguredFormats" );
			RaisePropertyChanged( "HasConfiguredFormats" );
			RaisePropertyChanged( "HasNotConfiguredFormats" );
		}
		#endregion


		#region Methods
		public void InititializeImportFormats()
		{
			// Clearing first lets this run again to rebuild the list rather than append
			// duplicates.
			ImportFormats.Clear();
			foreach( var format in ImportFormatCollection.KnownFormats.OrderBy( format => format.FormatInformation.Description ) )
			{
				// Disabled formats never appear in the list.
				if( format.FormatInformation.IsDisabled )
				{
					continue;
				}

				var vmToAdd = CreateAndLoadImportFormatViewModel( format );

				ImportFormats.Add( vmToAdd );
			}
		}

		ImportFormatViewModel CreateAndLoadImportFormatViewModel( AbstractImportFormat format )
		{
			var vm = new ImportFormatViewModel( format, _InspectionPlanModel, Model, Messenger );
			// Each view model is loaded before it is returned, so entries added to the list
			// already carry their settings and location.
			vm.LoadImportFormat();

			return vm;
		}
		#endregion
	}
}
