using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using log4net;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.UI.JsonEditor.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using ImportSettingsLocation = Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.OverallViews
{
	/// <summary>
	/// Class ImportFormatViewModel
	/// </summary>
	public class ImportFormatViewModel : ViewModelBase<AbstractImportFormat>
	{
		#region Fields

		/// <summary>
		/// The log
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger("ImportFormatViewModel");

		/// <summary>
		/// The inspection plan model
		/// </summary>
		private readonly PartsOnlyInspectionPlanModel _InspectionPlanModel;

		/// <summary>
		/// The path
		/// </summary>
		private readonly PathInformation _Path;

		/// <summary>
		/// The loaded source
		/// </summary>
		private ImportOptionsSource _LoadedSource;

		/// <summary>
		/// The location
		/// </summary>
		private ImportSettingsLocation.IImportSettingsLocation _Location;

		/// <summary>
		/// The edited source
		/// </summary>
		private ImportOptionsSource _EditedSource;

		/// <summary>
		/// The parser settings view model
		/// </summary>
		private AbstractParserSettingsViewModel _ParserSettingsViewModel;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ImportFormatViewModel" /> class.
		/// </summary>
		/// <param name="model">The model.</param>
		/// <param name="inspectionPlanModel">The inspection plan model.</param>
		/// <param name="path">The path.</param>
		/// <param name="messenger">The messenger.</param>
		public ImportFormatViewModel(AbstractImportFormat model, PartsOnlyInspectionPlanModel inspectionPlanModel, PathInformation path, IMessenger messenger) : base(model, messenger)
		{
			// Both may be null; IsFullyInstantiated reports whether they and ImportOptions were
			// supplied.
			_InspectionPlanModel = inspectionPlanModel;
			_Path = path;
		}

		#endregion

		#region Commands and Actions

		/// <summary>
		/// Gets the export import options to file command.
		/// </summary>
		/// <value>The export import options to file command.</value>
		public ICommand ExportImportOptionsToFileCommand
		{
			// A new RelayCommand is built on every read, so bindings never share command state.
			get { return new RelayCommand(ExecuteExportImportOptionsToFile); }
		}

		/// <summary>
		/// Gets the open advanced editor command.
		/// </summary>
		/// <value>The open advanced editor command.</value>
		public ICommand OpenAdvancedEditorCommand
		{
			get { return new RelayCommand(ExecuteOpenAdvancedEditor); }
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets a value indicating whether this instance can execute export to file import options.
		/// </summary>
		/// <value><c>true</c> if this instance can execute export to file import options; otherwise, <c>false</c>.</value>
		public bool CanExecuteExportToFileImportOptions
		{
			// Export serializes EditedSource, so it needs one to exist; validity is not required.
			get { return EditedSource != null; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance can load configuration by source.
		/// </summary>
		/// <value><c>true</c> if this instance can load configuration by source; otherwise, <c>false</c>.</value>
		public bool CanLoadConfigurationBySource
		{
			get { return HasUserDefinedSettings; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is fully instantiated.
		/// </summary>
		/// <value><c>true</c> if this instance is fully instantiated; otherwise, <c>false</c>.</value>
		public bool IsFullyInstantiated
		{
			// ImportOptions is only set once a valid edit source was loaded, so this stays false
			// after a failed read.
			get { return _InspectionPlanModel != null && _Path != null && ImportOptions != null; }
		}

		/// <summary>
		/// Gets or sets the loaded source.
		/// </summary>
		/// <value>The loaded source.</value>
		public ImportOptionsSource LoadedSource
		{
			get { return _LoadedSource; }
			set
			{
				if (Set(ref _LoadedSource, value))
				{
					// LoadSourcePath is derived from LoadedSource and has no setter of its own to
					// raise the change.
					RaisePropertyChanged("LoadSourcePath");
				}
			}
		}

		/// <summary>
		/// Gets or sets the edited source.
		/// </summary>
		/// <value>The edited source.</value>
		public ImportOptionsSource EditedSource
		{
			get { return _EditedSource; }
			set
			{
				if (Set(ref _EditedSource, value))
				{
					// HasValidEditSource depends only on EditedSource, so bindings must be told
					// here.
					RaisePropertyChanged("HasValidEditSource");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has changed settings.
		/// </summary>
		/// <value><c>true</c> if this instance has changed settings; otherwise, <c>false</c>.</value>
		public bool HasChangedSettings
		{
			get { return ParserSettingsViewModel != null && ParserSettingsViewModel.HasChangedSettings; }
		}

		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		/// <value>The location.</value>
		public ImportSettingsLocation.IImportSettingsLocation Location
		{
			get { return _Location; }
			set
			{
				if (_Location != value)
				{
					_Location = value;
					// Both depend on the runtime type of Location, so a new location must refresh
					// them.
					RaisePropertyChanged("HasUserDefinedSettings");
					RaisePropertyChanged("CanLoadConfigurationBySource");
				}
			}
		}

		/// <summary>
		/// Gets or sets the import options.
		/// </summary>
		/// <value>The import options.</value>
		public ImportOptionsBase ImportOptions { get; set; }

		/// <summary>
		/// Gets the format extensions.
		/// </summary>
		/// <value>The format extensions.</value>
		public string FormatExtensions
		{
			get
			{
				var extensionBuilder = new StringBuilder();

				foreach (var extension in Model.FormatInformation.StandardFileExtensions)
				{
					// Separator goes before every entry but the first, e.g. "a", "b" gives "a, b";
					// no extensions give an empty string.
					if (extensionBuilder.Length > 0) extensionBuilder.Append(", ");
					extensionBuilder.Append(extension);
				}

				return extensionBuilder.ToString();
			}
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return Model.FormatInformation.Description; }
		}

		/// <summary>
		/// Gets the load source path.
		/// </summary>
		/// <value>The load source path.</value>
		public string LoadSourcePath
		{
			// Null when nothing has been loaded yet.
			get { return LoadedSource?.GetSettingsLocation().GetLocationDescription(); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has user defined settings.
		/// </summary>
		/// <value><c>true</c> if this instance has user defined settings; otherwise, <c>false</c>.</value>
		public bool HasUserDefinedSettings
		{
			// Only settings stored in the database as part attachments count as user defined;
			// default and file locations do not.
			get { return Location is ImportSettingsLocation.QdbImportSettingsLocation; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has inherited settings.
		/// </summary>
		/// <value><c>true</c> if this instance has inherited settings; otherwise, <c>false</c>.</value>
		public bool HasInheritedSettings
		{
			get
			{
				var saveLocation = Location as ImportSettingsLocation.QdbImportSettingsLocation;
				if (saveLocation == null) return false;

				// Settings stored at another part's path belong to an ancestor, so they are
				// inherited rather than local.
				return _Path != saveLocation.PartPath;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has valid edit source.
		/// </summary>
		/// <value><c>true</c> if this instance has valid edit source; otherwise, <c>false</c>.</value>
		public bool HasValidEditSource
		{
			get { return EditedSource != null && EditedSource.IsValidConfiguration(); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance can edit settings.
		/// </summary>
		/// <value><c>true</c> if this instance can edit settings; otherwise, <c>false</c>.</value>
		public bool CanEditSettings
		{
			// Inherited settings are read only here; CreateNewLocalFormat makes a local copy
			// first.
			get { return HasValidEditSource && !HasInheritedSettings; }
		}

		/// <summary>
		/// Gets or sets the parser settings view model.
		/// </summary>
		/// <value>The parser settings view model.</value>
		public AbstractParserSettingsViewModel ParserSettingsViewModel
		{
			get { return _ParserSettingsViewModel; }
			set { Set(ref _ParserSettingsViewModel, value); }
		}

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <value>The error message.</value>
		public string ErrorMessage
		{
			get
			{
				// Assumes EditedSource is not null; a version that is present but not accepted
				// gets the version message, anything else the generic one.
				if (EditedSource.GetConfigurationVersion() != null && !EditedSource.HasValidVersion())
				{
					return ResourceHelper.Format<ImportFormatViewModel>("OpenParserOptionsVersionFailed_Message", EditedSource.GetSettingsLocation().GetLocationFileDescription());
				}

				return ResourceHelper.Format<ImportFormatViewModel>("OpenParserOptionsFailed_Message", EditedSource.GetSettingsLocation().GetLocationFileDescription());
			}
		}

		/// <summary>
		/// Executes the export import options to file.
		/// </summary>
		private void ExecuteExportImportOptionsToFile()
		{
			ExportImportOptions();
		}

		/// <summary>
		/// Executes the open advanced editor.
		/// </summary>
		private void ExecuteOpenAdvancedEditor()
		{
			if (OpenAdvancedEditor())
			{
				// Only an OK close of the editor saves; cancelling leaves the stored options
				// untouched.
				WriteImportOptions();
			}
		}

		#endregion

		#region Import Format Handling

		/// <summary>
		/// Writes the import options.
		/// </summary>
		public void WriteImportOptions()
		{
			try
			{
				// Without a part or a raw data model nothing is written and no error is raised.
				var part = _InspectionPlanModel[_Path];
				if (part == null) return;

				var rawDataModel = _InspectionPlanModel.RawDataModel;
				if (rawDataModel == null) return;

				// Blocks on the async call with .Result; the attachment is keyed by format
				// identifier plus ".ImportOptions".
				var rawDataInfo = rawDataModel.GetRawDataInfoAsync(RawDataTargetEntity.CreateForPart(part.Uuid), Model.FormatIdentifier + ".ImportOptions").Result;
				// No existing attachment: a new entry with key -1 is created, using the same file
				// name and the import options MIME type.
				if (rawDataInfo == null) rawDataInfo = new RawDataInformation(RawDataTargetEntity.CreateForPart(part.Uuid), -1) { FileName = Model.FormatIdentifier + ".ImportOptions", MimeType = "application/x-zenlelio-piweb-importoptions" };

				// The tree is written as "Options.json" inside a zip into an in-memory buffer, the
				// same layout used for file export.
				var streamConverter = new ZipStreamConverter("Options.json", new TextJsonStreamConverter());
				var buffer = new BufferConfigurationLocation(null, streamConverter);

				var configurationStorage = new ConfigurationStorage(new ImportOptionsUpgradeHandler());
				configurationStorage.AddLocation(buffer);
				// A copy of the tree is saved so the storage cannot alter the edited source.
				configurationStorage.SaveConfigurationTree(EditedSource.CopyTree());

				var rawData = RawDataHelper.CreateRawDataEntry(buffer.Buffer, rawDataInfo);
				rawDataModel.WriteRawDataAsync(new[] { rawData }).Wait();

				// After a successful write the edited state becomes the loaded one and the change
				// flag is cleared.
				LoadedSource = EditedSource;
				ParserSettingsViewModel?.SetHasChangedParserSettings(false);
			}
			catch (Exception e)
			{
				Log.Error("Error writing new parser configuration to part: " + _Path, e);
				// Logged and rethrown, so callers must handle the failure.
				throw;
			}
		}

		/// <summary>
		/// Loads the import format.
		/// </summary>
		public void LoadImportFormat()
		{
			try
			{
				var factory = new HierarchicImportOptionsSourceFactory();
				// Order matters: the part's own or inherited settings are tried first, defaults
				// last.
				factory.AddFactory(new InspectionPlanModelImportOptionsSourceFactory(_Path, _InspectionPlanModel));
				factory.AddFactory(new HierarchicDefaultImportOptionsSourceFactory());

				var source = factory.CreateImportOptionsSource(Model);

				LoadedSource = source;
				EditedSource = source;
				// Location tells whether the settings are local, inherited or default.
				Location = source.GetSettingsLocation();

				if (HasValidEditSource)
				{
					ImportOptions = EditedSource.CopyImportOptions();
					// ParserSettingsViewModel is only built for a valid source; it may stay null,
					// which later members check.
					ParserSettingsViewModel = ParserSettingsViewModelFactory.GetImportOptionsList(ImportOptions, _InspectionPlanModel.Configuration, _InspectionPlanModel.Catalogs);
				}
			}
			catch (ImportOptionsReadException e)
			{
				// On a read failure only the failing location is kept, so ErrorMessage and
				// HasUserDefinedSettings can still refer to it.
				Location = e.Location;
			}
		}

		/// <summary>
		/// Deletes the import format asynchronous.
		/// </summary>
		/// <returns>Task.</returns>
		public async Task DeleteImportFormatAsync()
		{
			try
			{
				var part = _InspectionPlanModel[_Path];
				if (part == null) return;

				var rawDataModel = _InspectionPlanModel.RawDataModel;
				if (rawDataModel == null) return;

				// Blocks on the lookup with .Result but awaits the delete; a missing attachment is
				// nothing to delete.
				var rawDataInfo = rawDataModel.GetRawDataInfoAsync(RawDataTargetEntity.CreateForPart(part.Uuid), Model.FormatIdentifier + ".ImportOptions").Result;
				if (rawDataInfo != null) await rawDataModel.DeleteRawDataAsync(rawDataInfo);
			}
			catch (Exception e)
			{
				Log.Error("Error deleting parser configuration from part: " + _Path, e);
				throw;
			}
		}

		/// <summary>
		/// Discards the local changes.
		/// </summary>
		public void DiscardLocalChanges()
		{
			if (HasChangedSettings)
			{
				// Reverts to the last loaded or saved source; HasChangedSettings being true
				// implies ParserSettingsViewModel is not null.
				EditedSource = LoadedSource;

				if (HasValidEditSource)
				{
					// If the loaded source is invalid, the previous ImportOptions are kept and
					// used to rebuild the settings.
					ImportOptions = EditedSource.CopyImportOptions();
				}

				ParserSettingsViewModel.Init(ImportOptions, _InspectionPlanModel.Configuration, _InspectionPlanModel.Catalogs);
				ParserSettingsViewModel.CreateParserSettings();
			}
		}

		/// <summary>
		/// Creates the new local format.
		/// </summary>
		public void CreateNewLocalFormat()
		{
			var location = new ImportSettingsLocation.QdbImportSettingsLocation(_Path, Model.FormatIdentifier + ".ImportOptions");

			// Copies the current settings, inherited or default, to a location on this part; null
			// if nothing was loaded.
			var newSource = EditedSource?.CopyWithNewLocation(location);

			LoadedSource = newSource;
			EditedSource = newSource;
			Location = location;

			if (HasValidEditSource)
			{
				ImportOptions = EditedSource?.CopyImportOptions();
			}

			// Both depend on Location and the path, which the Location setter does not raise.
			RaisePropertyChanged("HasInheritedSettings");
			RaisePropertyChanged("CanEditSettings");
		}

		/// <summary>
		/// Writes the import options to file.
		/// </summary>
		/// <param name="filename">The filename.</param>
		private void WriteImportOptionsToFile(string filename)
		{
			try
			{
				var streamConverter = new ZipStreamConverter("Options.json", new TextJsonStreamConverter());
				var configurationLocation = new FileConfigurationLocation(filename, streamConverter);

				var configurationStorage = new ConfigurationStorage(new ImportOptionsUpgradeHandler());
				configurationStorage.AddLocation(configurationLocation);

				configurationStorage.SaveConfigurationTree(EditedSource.CopyTree());
				var caption = ResourceHelper.Format<ImportFormatViewModel>("ExportDialogTitle");
				var message = ResourceHelper.Format<ImportFormatViewModel>("ExportSuccess");

				SendMessage(caption, message, MessageBoxImage.Information);
			}
			catch (Exception e)
			{
				// Export failures are logged and shown to the user, not rethrown.
				Log.Error("Error saving parser options '" + filename + "'", e);

				var caption = ResourceHelper.Format<ImportFormatViewModel>("ExportDialogTitle");
				var message = ResourceHelper.Format<ImportFormatViewModel>("ExportFailed");

				SendMessage(caption, message, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Gets the import options file filter.
		/// </summary>
		/// <returns>List&lt;FileExtensionFilter&gt;.</returns>
		public List<FileExtensionFilter> GetImportOptionsFileFilter()
		{
			var fileFilters = new List<FileExtensionFilter>();
			var paserOptions = ResourceHelper.Get<ImportFormatViewModel>("ParserOptions");

			// The single filter matches the attachment file name extension, so exported files can
			// be loaded back.
			fileFilters.Add(new FileExtensionFilter(paserOptions, ".ImportOptions", true));

			return fileFilters;
		}

		/// <summary>
		/// Exports the import options.
		/// </summary>
		public void ExportImportOptions()
		{
			var saveFileDialogMessage = new SaveFileDialogMessage((result, filename) =>
			{
				// A null or false result cancels; the file is only written on true.
				if (!result ?? false)
				{
					return;
				}

				WriteImportOptionsToFile(filename);
			})
			{
				Filters = GetImportOptionsFileFilter(),
				FileName = Model.FormatIdentifier + ".ImportOptions",
				Title = ResourceHelper.Get<ImportFormatViewModel>("SaveParserOptions_Caption")
			};

			MessengerInstance.Send(saveFileDialogMessage);
		}

		#endregion

		#region Advanced Editor

		/// <summary>
		/// Opens the advanced editor.
		/// </summary>
		/// <returns><c>true</c> if the editor was closed with OK, <c>false</c> otherwise.</returns>
		public bool OpenAdvancedEditor()
		{
			var closedWithOk = false;
			// The editor works on a copy, so cancelling leaves EditedSource unchanged.
			var rootToken = EditedSource.CopyTree();

			// Defaults are passed alongside so the editor can show or restore them.
			var defaultToken = HierarchicDefaultImportOptionsSourceFactory.Build(Model).CopyTree();
			var viewModel = new JsonConfigViewModel(rootToken, defaultToken);

			// closedWithOk is read after Send, so this relies on the dialog callback running
			// synchronously before Send returns.
			MessengerInstance.Send(new RequestViewMessage(viewModel, result =>
			{
				if (result.HasValue && result.Value)
				{
					closedWithOk = true;

					// The edited JSON keeps the current location; it is not saved until
					// WriteImportOptions.
					EditedSource = new ImportOptionsSource(Location, viewModel.RootToken);

					if (HasValidEditSource)
					{
						ImportOptions = EditedSource.CopyImportOptions();
					}

					if (ParserSettingsViewModel != null)
					{
						ParserSettingsViewModel.Init(ImportOptions, _InspectionPlanModel.Configuration, _InspectionPlanModel.Catalogs);
						ParserSettingsViewModel.CreateParserSettings();
						// Marked as changed so DiscardLocalChanges and save logic see the editor
						// edit.
						ParserSettingsViewModel.SetHasChangedParserSettings(true);
					}

					RaisePropertyChanged("ImportOptions");
					RaisePropertyChanged("CanEditSettings");
				}

				// The editor view model is disposed on both OK and cancel.
				viewModel.Dispose();
			}, true));

			return closedWithOk;
		}

		#endregion

		#region Loadefaults by source

		/// <summary>
		/// Loads the import options.
		/// </summary>
		/// <param name="source">The source.</param>
		public void LoadImportOptions(LoadOptionsBySource source)
		{
			var factory = GetImportOptionsSourceFactory(source);
			// Null means the file dialog was cancelled or not exactly one file chosen.
			if (factory == null) return;

			try
			{
				var loadedSource = factory.CreateImportOptionsSource(Model);

				// The loaded values are moved to the current location so saving writes to this
				// part, not to their origin.
				EditedSource = loadedSource.CopyWithNewLocation(Location);
				// ParserSettingsViewModel may still be null if no valid source was loaded earlier.
				ParserSettingsViewModel?.SetHasChangedParserSettings(true);
				Location = EditedSource.GetSettingsLocation();

				if (HasValidEditSource)
				{
					ImportOptions = EditedSource.CopyImportOptions();
				}

				if (ParserSettingsViewModel == null && ImportOptions != null)
				{
					ParserSettingsViewModel = ParserSettingsViewModelFactory.GetImportOptionsList(ImportOptions, _InspectionPlanModel.Configuration, _InspectionPlanModel.Catalogs);
				}

				if (ParserSettingsViewModel != null)
				{
					ParserSettingsViewModel.Init(ImportOptions, _InspectionPlanModel.Configuration, _InspectionPlanModel.Catalogs);
					ParserSettingsViewModel.CreateParserSettings();
					// Set again because Init and CreateParserSettings may reset the flag.
					ParserSettingsViewModel.SetHasChangedParserSettings(true);
				}
				RaisePropertyChanged("ImportOptions");
			}
			catch (ImportOptionsReadException e)
			{
				var caption = ResourceHelper.Get<ImportFormatViewModel>("OpenParserOptionsFailed_Caption");
				var message = ResourceHelper.Format<ImportFormatViewModel>("OpenParserOptionsFailed_Message", e.Location.GetLocationFileDescription());

				SendMessage(caption, message, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Gets the import options source factory.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <returns>IImportOptionsSourceFactory.</returns>
		/// <exception cref="System.InvalidOperationException">Unknown enumeration value: " + source.</exception>
		private IImportOptionsSourceFactory GetImportOptionsSourceFactory(LoadOptionsBySource source)
		{
			IImportOptionsSourceFactory factory = null;

			switch (source)
			{
				case LoadOptionsBySource.LoadDefault:
					factory = new HierarchicDefaultImportOptionsSourceFactory();
					break;
				case LoadOptionsBySource.LoadFromParent:
					var hierarchicFactory = new HierarchicImportOptionsSourceFactory();
					factory = hierarchicFactory;

					// The root has no parent, so loading from parent falls back to defaults alone.
					if (_Path != PathInformation.Root)
					{
						var parentFactory = new InspectionPlanModelImportOptionsSourceFactory(_Path.Parent(), _InspectionPlanModel);
						hierarchicFactory.AddFactory(parentFactory);
					}

					var defaultFactory = new HierarchicDefaultImportOptionsSourceFactory();
					hierarchicFactory.AddFactory(defaultFactory);
					break;
				case LoadOptionsBySource.LoadFromFile:
					// factory is assigned in the callback, so this relies on the dialog completing
					// before Send returns.
					var openFileDialogMessage = new OpenFileDialogMessage((result, files) =>
					{
						// Only a confirmed single file selection yields a factory; otherwise null
						// is returned.
						if (result.HasValue && result.Value && files.Length == 1)
						{
							factory = new FileImportOptionsSourceFactory(files[0]);
						}
					})
					{
						Title = ResourceHelper.Get<ImportFormatViewModel>("OpenParserOptions_Caption"),
						Filters = GetImportOptionsFileFilter()
					};

					MessengerInstance.Send(openFileDialogMessage);
					break;
				default:
					// Guards against enum values added without a matching case.
					throw new InvalidOperationException("Unknown enumeration value: " + source);
			}

			return factory;
		}

		#endregion

		#region helpers for configuration options

		/// <summary>
		/// Sends the message.
		/// </summary>
		/// <param name="caption">The caption.</param>
		/// <param name="message">The message.</param>
		/// <param name="icon">The icon.</param>
		private void SendMessage(string caption, string message, MessageBoxImage icon)
		{
			MessengerInstance.Send(new DialogMessage(message, null) {Icon = icon, Caption = caption});
		}

		#endregion
	}
}
