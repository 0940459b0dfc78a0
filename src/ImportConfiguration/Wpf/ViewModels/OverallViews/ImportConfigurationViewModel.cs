using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System;
using System.IO.Packaging;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.PlatformServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.AccessSettings;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;
using PathInformationComparer = Common.PathInformationComparer;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using System.Security.Principal;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.OverallViews
{
    /// <summary>
    /// Contains the import configuration.
    /// </summary>
    public class ImportConfigurationViewModel : ViewModelBase<AbstractInspectionPlanModel>, INavigation
    {
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("ImportConfigurationViewModel");

		private readonly IDatabaseFileHandling _DatabaseFileHandling;
		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
		private readonly InspectionPlanService _Service;
	    private readonly ILoginRequestHandler _LoginRequestHandler;
	    private readonly NotificationCollection _Notifications;
	    private readonly TaskManagerViewModel _TaskManager;
	    private readonly CsvSettings _CsvSettings;
		private PathInformation _SelectedPath;
		private ImportFormatListViewModel _ImportFormatListViewModel;
		private PartsOnlyInspectionPlanModel _InspectionPlanModel;
		private bool _IsInitialized;

	    private InspectionPlanViewModel _InspectionPlanViewModel;
		private ParserSettingsMainViewModel _ParserSettingsMainViewModel;
	    private ImportParserFactory _ImportParserFactory;
	    private IDisposable _InitializeSubscription;
	    private IDisposable _PathChangedSubscription;
	    private IDisposable _ConnectionChangedSubscription;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImportConfigurationViewModel"/> class.
		/// </summary>
		/// <param name="model">The <see cref="AbstractInspectionPlanModel"/>.</param>
		/// <param name="databaseFileHandling">The <see cref="IDatabaseFileHandling"/> implementation.</param>
		/// <param name="qualityDatabaseFactory">The <see cref="IQualityDatabaseFactory"/> implementation.</param>
        /// <param name="loginRequestHandler">The <see cref="ILoginRequestHandler"/> implementation.</param>
        /// <param name="notifications">Notification collection to show messages to the user</param>
        /// <param name="taskManager">View model to register tasks for the screen lock</param>
        /// <param name="csvSettings">A settings instance for the csv parser. Contains information like solnedorDialect and useEntryId. Can be null if default options should be used.</param>
        public ImportConfigurationViewModel(
            AbstractInspectionPlanModel model,
            IDatabaseFileHandling databaseFileHandling,
            IQualityDatabaseFactory qualityDatabaseFactory,
            InspectionPlanService service,
            ILoginRequestHandler loginRequestHandler,
            NotificationCollection notifications,
            TaskManagerViewModel taskManager,
            CsvSettings csvSettings = null)
            : base(model, Zenlelio.WELVIREL.PiWeb.UI.Messaging.Messenger.Default)
		{
            _Service = service;
            _DatabaseFileHandling = databaseFileHandling ?? throw new ArgumentNullException(nameof(databaseFileHandling));
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
			_LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException(nameof(loginRequestHandler));
            _Notifications = notifications;
            _TaskManager = taskManager;
            _CsvSettings = csvSettings;

            SlideObserver = new SlideObserverViewModel(this);

            // Every connection state change, connect or disconnect, runs Initialize on the UI
            // thread; Initialize itself returns early when the model is not connected.
            _ConnectionChangedSubscription = Observable
                .FromEventPattern(Model, nameof(AbstractInspectionPlanModel.ConnectionStateChanged))
                .ObserveOnDispatcher()
                .Subscribe(e => Initialize());

            // The event only reports later changes, so a model that is already connected has to be
            // initialized right away.
            if (model.IsConnected)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Command to manage the password.
        /// </summary>
        public ICommand ManagePasswordCommand => new RelayCommand(ExecuteManagePassword);

        /// <summary>
        /// Command to navigate to import source.
        /// </summary>
        public ICommand NavigateToLoadedSourceCommand => new RelayCommand<ImportOptionsSource>(ExecuteNavigateToLoadedSource);

        /// <summary>
        /// Executes the command to navigate to import source.
        /// </summary>
        /// <param name="obj">Import source.</param>
        private void ExecuteNavigateToLoadedSource(ImportOptionsSource obj)
        {
            // Only sources stored in the Qdb select a part in the tree; any other location is
            // ignored.
            if (obj.GetSettingsLocation() is QdbImportSettingsLocation location)
            {
                InspectionPlanViewModel.SelectedPaths = new[] { location.PartPath };
            }
        }

        /// <summary>
        /// Gets the slide observer.
        /// </summary>
        public SlideObserverViewModel SlideObserver { get; }

        /// <summary>
        /// Gets the selected path.
        /// </summary>
        public PathInformation SelectedPath
	    {
		    get => _SelectedPath;
		    private set
            {
                // Import options are reloaded only when the path really changes; Update calls
                // CreateImportOptions directly when the path is unchanged.
                if (Set(ref _SelectedPath, value))
                {
                    CreateImportOptions();
                }
            }
	    }

        private void CreateImportOptions()
        {
            // Loads the format list in the background behind the task manager's screen lock; the
            // empty continuation discards the result and any fault.
            _TaskManager
                .RunWithoutCancellation<ImportFormatListViewModel>(
                    n => Task.Run(() =>
                    {
                        var importFormats = new ImportFormatListViewModel(_SelectedPath, _InspectionPlanModel, Messenger) { SlideObserver = SlideObserver };
                        // Assigned from the worker thread, so the change notification is raised
                        // off the dispatcher.
                        this.ImportFormatListViewModel = importFormats;
                        return importFormats;
                    }), ResourceHelper.Get<ImportConfigurationViewModel>("LoadingImportOptions"))
                .ContinueWith(t => { });

        }

        /// <summary>
        /// Inspection plan view model.
        /// </summary>
        public InspectionPlanViewModel InspectionPlanViewModel
        {
            get => _InspectionPlanViewModel;
            private set => Set(ref _InspectionPlanViewModel, value);
        }

        /// <summary>
        /// Import format list view model.
        /// </summary>
        public ImportFormatListViewModel ImportFormatListViewModel
	    {
		    get => _ImportFormatListViewModel;
            private set => Set(ref _ImportFormatListViewModel, value);
        }

        /// <summary>
        /// Returns wether the view model is ready, or not
        /// </summary>
        public bool IsInitialized
        {
            get => _IsInitialized;
            private set => Set(ref _IsInitialized, value);
        }

        /// <summary>
        /// Gets the Messenger instance.
        /// </summary>
        public IMessenger Messenger => MessengerInstance;

        /// <summary>
        /// Gets the parser settings main view model.
        /// </summary>
        public ParserSettingsMainViewModel ParserSettingsMainViewModel
        {
            get => _ParserSettingsMainViewModel;
            private set => Set(ref _ParserSettingsMainViewModel, value);
        }

        /// <summary>
        /// Shows the parser settings.
        /// </summary>
        /// <param name="model">The model.</param>
        public void ShowParserSettings(ImportFormatViewModel model)
        {
            // Clearing first ensures a change notification even when the new instance would
            // replace an equal one, so the view rebuilds.
            ParserSettingsMainViewModel = null;
            ParserSettingsMainViewModel = new ParserSettingsMainViewModel(model, _InspectionPlanModel, SelectedPath, _ImportParserFactory, Messenger){  SlideObserver = SlideObserver};
        }

        /// <summary>
        /// Shows the main view if no pending changes are being made.
        /// </summary>
        /// <returns>If the main view can be shown.</returns>
        public bool ShowMainView()
        {
            // The callback only runs synchronously when there are no pending changes; with a
            // dialog, the result is only true if the dialog handler calls back before Send
            // returns.
            var canShowMainView = false;

            // Check for pending changes
            CheckForPendingChanges(
                result =>
                {
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    // Save or discard pending changes.
                    SaveOrDiscardPendingChanges(result);

                    canShowMainView = true;
                });

            return canShowMainView;
        }

        /// <summary>
        /// Saves or discards the pending changes, depending on the result.
        /// </summary>
        /// <param name="result">The result.</param>
        private void SaveOrDiscardPendingChanges(MessageBoxResult result)
        {
            // None, meaning no pending changes, matches neither branch, so nothing is saved or
            // discarded.
            if (result == MessageBoxResult.Yes)
            {
                SavePendingChanges();
            }
            if (result == MessageBoxResult.No)
            {
                DiscardPendingChanges();
            }
        }

        /// <summary>
        /// Executes the command to manage the password.
        /// </summary>
        private void ExecuteManagePassword()
        {
            var databaseConnection = _InspectionPlanModel.Connection;
            if (databaseConnection == null)
            {
                return;
            }

            var levelMessageBuffer = new Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog.LevelMessageBuffer();
            // Problems while reading are collected in the buffer instead of thrown; they are
            // logged and the dialog opens anyway.
            var databaseAccessSettings = new DatabaseAccessSettings(databaseConnection, _InspectionPlanModel.QualityDatabaseFactory, levelMessageBuffer);
            if (levelMessageBuffer.GetMessages().Count > 0)
            {
                Log.ErrorFormat("Failed to read access settings from database.");
            }

            var accessSettingsViewModel = new AccessSettingsViewModel(databaseAccessSettings);

            Messenger.Send(new RequestViewMessage(accessSettingsViewModel));
        }

        /// <summary>
        /// Initializes this viewmodel
        /// </summary>
        private void Initialize()
        {
            // Cleared first so the view shows not-ready while a reconnect is running, or stays
            // not-ready after a disconnect.
            IsInitialized = false;

            if (!Model.IsConnected)
                return;

            // A fresh parts-only model is made on every initialize; the earlier subscription is
            // disposed so a late result from an older connect is not applied.
            _InspectionPlanModel = new PartsOnlyInspectionPlanModel(Model.QualityDatabaseFactory);
            _InitializeSubscription?.Dispose();
            _InitializeSubscription =
                Observable.FromAsync(() =>
                          _TaskManager.RunWithoutCancellation(
                              n => Task.Run(
                                  () =>
                                  { _InspectionPlanModel.Connect(Model.Connection, _LoginRequestHandler); }
                                  ), ResourceHelper.Get<ImportConfigurationViewModel>("LoadingImportConfiguration")))
                    .ObserveOnDispatcher()
                    .Subscribe(result =>
                    {
                        // Runs on the dispatcher because Update creates UI view models.
                        Update();
                    }, ex =>
                    {
                        Log.Error("Error while initializing UploadConfigurationDialog: " + ex.GetBaseException().Message, ex);

                        var notificationText = ResourceHelper.Format<ImportConfigurationViewModel>("ConnectionError", ex.GetBaseException().Message);
                        _Notifications?.Error(notificationText);

                        // The subscription is dropped after an error or after completion;
                        // IsInitialized becomes true only after a successful connect.
                        _InitializeSubscription?.Dispose();
                        IsInitialized = false;
                    }, () =>
                    {
                        _InitializeSubscription?.Dispose();
                        IsInitialized = true;
                    });
        }

        private void Update()
        {
            // Without given settings, the parser factory falls back to the RalvaLio dialect with
            // mirroring on and no excluded characters.
            var csvSettings = _CsvSettings ?? new CsvSettings
            {
                SolnedorCsvImporterDialect = Parsers.Csv.SolnedorCsv.SolnedorCsvImporterDialect.RalvaLio,
                MirrorSolnedorCharacteristics = true,
                NotMirrorableSolnedorChars = new string[0]
            };
            _ImportParserFactory = new ImportParserFactory(_InspectionPlanModel.Configuration, _InspectionPlanModel.Catalogs, _InspectionPlanModel.Connection, csvSettings, _DatabaseFileHandling, _QualityDatabaseFactory);
            // With no part chosen, the root path is used, and it is written back so the service
            // and this view agree.
            var path = _Service.ParentPartPath ?? PathInformation.Root;
            _Service.ParentPartPath = path;

            if (!Equals(SelectedPath, path))
            {
                SelectedPath = path;
            }
            else
            {
                CreateImportOptions();
            }

            // A new tree is built on every update with single selection; the path subscriptions
            // below are rebuilt for it.
            InspectionPlanViewModel = new InspectionPlanViewModel(_InspectionPlanModel, _LoginRequestHandler, _Notifications ?? new NotificationCollection())
            {
                SelectedPaths = new[] { SelectedPath },
                ShowCheckBoxes = false,
                MultiSelect = false,
                IsWatchSupported = false
            };
            SubscribePathChanges();
        }

        /// <summary>
        /// Unsubscribes the path changed subscription.
        /// </summary>
        private void UnsubscribePathChanges()
        {
            _PathChangedSubscription?.Dispose();
        }

        /// <summary>
        /// Subscribes the path changed subscription.
        /// </summary>
        private void SubscribePathChanges()
        {
            _PathChangedSubscription?.Dispose();
            // Both sources update each other, so every handler unsubscribes before writing and
            // subscribes again after, which stops endless ping-pong between tree and service.
            _PathChangedSubscription = new CompositeDisposable(
                Observable
                    .FromEventPattern(InspectionPlanViewModel, nameof(InspectionPlanViewModel.SelectedPathsChanged))
                    .Subscribe(e => OnInspectionPlanSelectPathChanged(InspectionPlanViewModel.SelectedPaths?.FirstOrDefault())),
                Observable
                    .FromEventPattern(_Service, nameof(InspectionPlanService.ParentPartPathChanged))
                    .Subscribe(e => OnServiceSelectedPathChanged(_Service.ParentPartPath)));
        }

        /// <summary>
        /// Called when [inspection plan select path changed].
        /// </summary>
        private void OnInspectionPlanSelectPathChanged(PathInformation path)
        {
            // Nothing is done when the selection is cleared, so the last chosen part stays active.
            if (path == null)
                return;
            UnsubscribePathChanges();
            // Compared with PathInformationComparer so an equal path does not raise another
            // service change.
            if (!PathInformationComparer.Default.Equals(_Service.ParentPartPath, path))
            {
                _Service.ParentPartPath = path;
            }
            SelectedPath = path;
            SubscribePathChanges();
        }

        /// <summary>
        /// Called when [service selected path changed].
        /// </summary>
        private void OnServiceSelectedPathChanged(PathInformation path)
        {
            if (path == null)
                return;
            UnsubscribePathChanges();
            InspectionPlanViewModel.SelectedPaths = new[] { path };

            SelectedPath = path;
            SubscribePathChanges();
        }


        /// <summary>
        /// Check for pending changes.
        /// </summary>
        /// <param name="unsavedFormatsCallback">Action to execute with the result of the request dialog.</param>
        private void CheckForPendingChanges(Action<MessageBoxResult> unsavedFormatsCallback)
		{
            // A prompt is shown only while the parser settings slide is open with changed
            // settings; every other case counts as no pending changes.
            if (SlideObserver.ShowParserSettings && ParserSettingsMainViewModel != null && ParserSettingsMainViewModel.Model.HasChangedSettings)
            {
                var caption = ResourceHelper.Get<ImportConfigurationViewModel>("PendingChangesCaption");
                var msg = ResourceHelper.Get<ImportConfigurationViewModel>("PendingChanges");

                Messenger.Send(new DialogMessage(
                    msg,
                    unsavedFormatsCallback)
                {
                    Button = MessageBoxButton.YesNoCancel,
                    Icon = MessageBoxImage.Question,
                    Caption = caption
                });
                return;
            }
            unsavedFormatsCallback(MessageBoxResult.None); //no pending changes
        }

        /// <summary>
        /// Saves all pending changes.
        /// </summary>
        private void SavePendingChanges()
        {
            // Each format is saved on its own, and a failure is logged and reported without
            // stopping the remaining formats.
            foreach (var format in ImportFormatListViewModel.ImportFormats.Where(format => format.HasChangedSettings))
                SaveFormat(format);
        }

        /// <summary>
        /// Saves the given format.
        /// </summary>
        /// <param name="format"></param>
	    private void SaveFormat(ImportFormatViewModel format)
	    {
		    try
		    {
				format.WriteImportOptions();
            }
            catch (Exception ex)
		    {
                var caption = ResourceHelper.Get<ImportConfigurationViewModel>("SaveFormatFailedCaption");

			    Log.Error("Error while saving the import format: " + ex.GetBaseException().Message, ex);

			    _Notifications?.Error(caption);
            }
	    }

        /// <summary>
        /// Discards all pending changes.
        /// </summary>
        private void DiscardPendingChanges()
        {
            // Only formats with changes are reverted; the rest keep their state.
            foreach (var format in ImportFormatListViewModel.ImportFormats.Where(format => format.HasChangedSettings))
                format.DiscardLocalChanges();
        }


        /// <summary>
        /// Called when navigating to this view model.
        /// </summary>
        /// <returns>True if the navigation is legal, otherwise false.</returns>
        public bool NavigateTo()
        {
            // This throws if the slide is shown while ParserSettingsMainViewModel is null.
            if (SlideObserver.ShowParserSettings)
                ParserSettingsMainViewModel.Update();

            // Reconnects and reloads every time the screen is entered, so data changed elsewhere
            // is picked up.
            Initialize();

            return true;
        }

        /// <summary>
        /// Called when navigating from this view model.
        /// </summary>
        /// <param name="closing">Flag indicating if the view model gets closed or if it is shown again.</param>
        /// <returns>True if the navigation is legal, otherwise false.</returns>
        public bool NavigateFrom(bool closing)
        {
            var canNavigateFrom = false;

            // Check for pending changes
            CheckForPendingChanges(
                result =>
                {
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    // Save or discard pending changes.
                    SaveOrDiscardPendingChanges(result);

                    // Allow navigation
                    canNavigateFrom = true;
                    
                    // Subscriptions and the tree are released even when closing is false, so
                    // coming back relies on NavigateTo to rebuild them; the connection
                    // subscription is not set up again.
                    _PathChangedSubscription?.Dispose();
                    _ConnectionChangedSubscription?.Dispose();
                    InspectionPlanViewModel?.Dispose();
                });

            return canNavigateFrom;
        }
    }
}
