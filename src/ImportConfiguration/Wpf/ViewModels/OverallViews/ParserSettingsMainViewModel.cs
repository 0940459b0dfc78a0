/*
 * Coordinates the parser-settings screen for one import format. A toolbar, a list of setting
 * groups and a detail pane are all built from the same format model. Selecting a group in the list
 * sets which group the detail pane shows. Commands pass apply, discard, export, advanced editing
 * and loading on to the model. Those that can replace the settings first remember the selected
 * group, then reselect the group with the same key once the list is refreshed.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.OverallViews
{
	public class ParserSettingsMainViewModel : ViewModelBase<ImportFormatViewModel>
	{
		#region private fields

		private string _SettingName;
		private bool _HasValidConfiguration;

		#endregion

		#region constructor

		public ParserSettingsMainViewModel(ImportFormatViewModel model, PartsOnlyInspectionPlanModel inspectionPlanModel, PathInformation path, ImportParserFactory importParserFactory, IMessenger messenger) : base(model, messenger)
		{
			this.ParserSettingsToolbarViewModel = new ParserSettingsToolbarViewModel( model, model.Name );
			this.ParserSettingsListViewModel = new ParserSettingsListViewModel( model.ParserSettingsViewModel);
			this.ParserSettingsOverallViewModel = new ParserSettingsOverallViewModel( inspectionPlanModel, new ImportContext( path ),model.ImportOptions, importParserFactory, messenger);
			HasValidConfiguration = model.HasValidEditSource;
			// The handler only sees selection changes made after it is attached. The explicit call
			// on the next line copies the selection that already exists into the detail pane.
			this.ParserSettingsListViewModel.PropertyChanged += ParserSettingsListViewModelOnPropertyChanged;
			UpdateParserSettingsOverallViewModel( this.ParserSettingsListViewModel.SelectedSetting );
		}

		#endregion

		#region Commands

		/// <summary>
		/// Each read of this property builds a new RelayCommand. Its can-execute lambda reads
		/// Model.HasChangedSettings each time it is queried, so apply is only enabled while there
		/// are changes not yet written.
		/// </summary>
		public ICommand ApplyCommand
		{
			get
			{
				return new RelayCommand( ExecuteApplyCommand, () => Model.HasChangedSettings );
			}
		}

		public ICommand DiscardCommand
		{
			get
			{
				return new RelayCommand( ExecuteDiscardCommand, () => Model.HasChangedSettings );
			}
		}

		public ICommand ExportImportOptionsToFileCommand
		{
			get
			{
				return new RelayCommand( ExecuteExportImportOptionsToFile, () => Model.HasValidEditSource );
			}
		}

		public ICommand OpenAdvancedEditorCommand
		{
			get
			{
				return new RelayCommand( ExecuteOpenAdvancedEditor );
			}
		}

		public ICommand LoadImportOptionsBySourceCommand
		{
			get
			{
				return new RelayCommand<LoadOptionsBySource>( ExecuteLoadImportOptionsBySource );
			}
		}

		public ICommand GoBackCommand
		{
			get
			{
				// SlideObserver is a settable property that the constructor leaves unset, so going
				// back stays disabled until a caller assigns it.
				return new RelayCommand( ExecuteGoBack, () => SlideObserver != null );
			}
		}

		private void ExecuteGoBack()
		{
			SlideObserver.DisplayFormatList();
		}

		private void ExecuteDiscardCommand()
		{
			// The selection is read before the discard because the discard may rebuild the
			// settings and drop the current selection.
			var oldSelectedSetting = ParserSettingsListViewModel.SelectedSetting;
			Model.DiscardLocalChanges();
			UpdateParserSettingsListViewModel( oldSelectedSetting );
		}

		private void ExecuteApplyCommand()
		{
			Model.WriteImportOptions();
		}

		private void ExecuteExportImportOptionsToFile()
		{
			Model.ExportImportOptions();
		}

		private void ExecuteOpenAdvancedEditor()
		{
			var oldSelectedSetting = ParserSettingsListViewModel.SelectedSetting;
			Model.OpenAdvancedEditor();
			// HasValidConfiguration is only a copy of the model's flag. It is refreshed at
			// construction, here and in Update, so the advanced editor's result must be read back
			// explicitly.
			HasValidConfiguration = Model.HasValidEditSource;
			UpdateParserSettingsListViewModel( oldSelectedSetting );
		}

		private void ExecuteLoadImportOptionsBySource( LoadOptionsBySource source )
		{
			var oldSelectedSetting = ParserSettingsListViewModel.SelectedSetting;
			Model.LoadImportOptions( source );

			UpdateParserSettingsListViewModel( oldSelectedSetting );
		}

		#endregion

		#region public properties
		public ParserSettingsToolbarViewModel ParserSettingsToolbarViewModel { get; private set; }

		public ParserSettingsOverallViewModel ParserSettingsOverallViewModel { get; private set; }

		public ParserSettingsListViewModel ParserSettingsListViewModel { get; private set; }

		public bool HasValidConfiguration
		{
			get
			{
				return _HasValidConfiguration;
			}
			set
			{
				Set( ref _HasValidConfiguration, value );
			}
		}

		public string SettingName
		{
			get
			{
				return _SettingName;
			}
			set
			{
				Set( ref _SettingName, value );
			}
		}

		public SlideObserverViewModel SlideObserver { get; set; }
		#endregion

		private void ParserSettingsListViewModelOnPropertyChanged( object sender, PropertyChangedEventArgs propertyChangedEventArgs )
		{
			// Only SelectedSetting changes are forwarded. Every other property name is ignored.
			if ( propertyChangedEventArgs.PropertyName.Equals( "SelectedSetting" ) )
			{
				UpdateParserSettingsOverallViewModel( ParserSettingsListViewModel.SelectedSetting );
			}
		}

		private void UpdateParserSettingsOverallViewModel( ParserSettingGroup settings)
		{
			ParserSettingsOverallViewModel.ParserSettingGroup = settings;
			// When nothing is selected, the detail pane gets null and the displayed name becomes
			// null as well.
			SettingName = settings?.GroupName;
		}

		/// <summary>
		/// With no earlier selection, the list is only refreshed and nothing is reselected.
		/// </summary>
		private void UpdateParserSettingsListViewModel( ParserSettingGroup oldSelectedSetting )
		{
			if ( oldSelectedSetting != null )
				UpdateParserSettingsListViewModel( oldSelectedSetting.Group );
			else
				ParserSettingsListViewModel.UpdateUi();
		}

		private void UpdateParserSettingsListViewModel( ParserSettingsGroupNames oldSelectedGroup )
		{
			ParserSettingsListViewModel.UpdateUi();
			// Reselection matches on the Group key rather than the object reference, because the
			// old instance may no longer be in the refreshed list. If group X was selected and X
			// is still present, its new entry is selected. If X is gone, FirstOrDefault returns
			// null and the selection is cleared.
			ParserSettingsListViewModel.SelectedSetting = ParserSettingsListViewModel.ParserSettings.FirstOrDefault( group => group.Group == oldSelectedGroup );
		}

		/// <summary>
		/// The validity flag is re-read from the model, and the list is refreshed with the same
		/// keep-the-selection rule the commands use.
		/// </summary>
		public void Update()
		{
			HasValidConfiguration = Model.HasValidEditSource;
			// SelectedSetting may be null if no group is selected when Update runs.
			var oldSelectedSetting = ParserSettingsListViewModel.SelectedSetting;
			UpdateParserSettingsListViewModel( oldSelectedSetting );
		}
	}
}
