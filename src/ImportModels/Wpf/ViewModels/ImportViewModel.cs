/*
 * Drives an import dialog that turns input sources into import descriptions, previews how they
 * would merge into the writable inspection plan model, and writes the import on request. Sources
 * arrive through SetImportSources or the file dialog and go to SetupNewImport. That method groups
 * them, builds descriptions with their options, replaces the error listener and the
 * SourceGroupImporter, reports errors and computes a preview. Later edits to merge options, format
 * options or the unmeasured flag commit the options, rebuild the importer and recompute the
 * preview. Long work runs as DoLongRunningMethodMessage on ViewMessenger, and HandleErrors turns
 * what the shared error listener collected into notifications.
 */
#region Imports

using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using System.Windows.Input;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;


#endregion

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels
{
  public class ImportViewModel : ViewModelBase<WritableInspectionPlanModel>, IDisposable
  {
    #region Fields

    private bool _ArePreferencesEditable;
    private bool _ValviviaMode;
    /// <summary>
    /// Defaults to true, so a preview is computed as soon as sources exist. When false, only a
    /// forced refresh computes one.
    /// </summary>
    private bool _AutoRefresh = true;
    private bool _CanImport;

    private readonly PiWebSettings _Settings;

    /// <summary>
    /// Versioning value to put back on the model when the dialog closes. Null means ExecuteClose
    /// leaves Model.Versioning as it is.
    /// </summary>
    private readonly bool? _InitialIsVersioning;

    private bool _MarkUnmeasuredAttributes;

    private bool _HasFixedImportFilePath;

    private bool _HasImportTarget;
    private bool _IsComputingPreview;
    private bool _IsImportFileSelected;

    private static readonly ILog _Log = LogManager.GetLogger("DataImport");
    /// <summary>
    /// Holds the actions behind the current per-format settings commands.
    /// UpdateMoreSettingsCommands clears and refills it together with FormatSettingsViewModels.
    /// </summary>
    private readonly List<Action> _MorePreferencesActionList = new List<Action>();
    /// <summary>
    /// NotifyUser appends each notification's details-dialog action here, whether or not a details
    /// button was created for it.
    /// </summary>
    private readonly List<Action> _NotificationDetailActionsList = new List<Action>();

    private ObservableCollection<CommandViewModel> _FormatSettingsViewModels = new ObservableCollection<CommandViewModel>();
    private ImportContext _ImportContext;
    private CsvSettings _CsvSettings;
    /// <summary>
    /// Replaced on every SetupNewImport and reset before each preview and write. The parser-backed
    /// group importer reports into whichever instance was current when SetupGroupImporter ran.
    /// </summary>
    private ImportViewModelErrorListener _ErrorListener;

    /// <summary>
    /// Starts with an empty description list, so Count and ImportDescriptions can be used before
    /// any source has been chosen.
    /// </summary>
    private ImportDescriptionsEditor _ImportDescriptionsEditor = new ImportDescriptionsEditor(new List<ImportDescription>());
    /// <summary>
    /// UserChoice is the only mode for which UpdateViewStateProperties leaves
    /// HasFixedImportFilePath false.
    /// </summary>
    private ImportMode _ImportMode = ImportMode.UserChoice;
    private string _ImportString;
    private SourceGroupImporter _GroupImporter;
    #endregion

    #region Constructor

    /// <summary>
    /// The order of steps matters here. The messenger and both notification collections must exist
    /// before SetImportParameters, because it reaches HandleErrors and NotifyUser. The preview view
    /// model must also exist first, because SetupNewImport ends by setting a preview. The context
    /// is always new at this point, so the setup always runs and leaves _GroupImporter non-null.
    /// </summary>
    public ImportViewModel([NotNull] WritableInspectionPlanModel importTarget, [NotNull] PiWebSettings settings, [NotNull] ImportContext context, bool? initialIsVersioning, CsvSettings csvSettings = null)
      : base(importTarget)
    {
      this.ViewMessenger = new Messenger();
      this.NotificationCollection = new NotificationCollection();
      this.MeasurementNotificationCollection = new NotificationCollection();
      _Settings = settings ?? throw new ArgumentNullException(nameof(settings));
      _InitialIsVersioning = initialIsVersioning;

      this.PreviewViewModel = new ImportPreviewViewModel(_Settings);

      this.SetImportParameters(context, csvSettings);
    }

    #endregion

    #region Commands

    /// <summary>
    /// Each read builds a new RelayCommand. Its enabled state comes from _HasImportTarget, which
    /// UpdateViewStateProperties sets to true.
    /// </summary>
    [NotNull]
    [UsedImplicitly]
    [ExcludeFromCodeCoverage]
    public ICommand ChooseFilesCommand => new RelayCommand(this.ExecuteCommandChooseImportFiles, this.CanExecuteCommandChooseImportFiles);

    /// <summary>
    /// Enabled only while _CanImport is true, that is, while the editor holds at least one import
    /// description.
    /// </summary>
    [NotNull]
    [UsedImplicitly]
    [ExcludeFromCodeCoverage]
    public ICommand ImportCommand => new RelayCommand(this.ExecuteCommandWriteImport, this.CanExecuteCommandWriteImport);

    [NotNull]
    [UsedImplicitly]
    [ExcludeFromCodeCoverage]
    public ICommand CancelCommand => new RelayCommand(this.ExecuteCommandCancelImport);

    /// <summary>
    /// The bool parameter is passed as forceUpdate, so a true argument computes a preview even when
    /// AutoRefresh is off.
    /// </summary>
    [NotNull]
    [UsedImplicitly]
    [ExcludeFromCodeCoverage]
    public ICommand RefreshCommand => new RelayCommand<bool>(this.ExecuteCommandComputePreview);

    [NotNull]
    [UsedImplicitly]
    [ExcludeFromCodeCoverage]
    public ICommand CreateInitialPreviewCommand => new RelayCommand(this.ExecuteCommandCreateInitialPreview);

    [NotNull]
    [UsedImplicitly]
    [ExcludeFromCodeCoverage]
    public ICommand ToggleValviviaModeCommand => new RelayCommand(this.ExecuteToggleValviviaModeCommand);

    [NotNull]
    [UsedImplicitly]
    [ExcludeFromCodeCoverage]
    public ICommand CloseCommand => new RelayCommand(this.ExecuteClose);

    #endregion

    #region Properties

    public MergeOptionsViewModel MergeOptionsViewModel { get; } = new MergeOptionsViewModel { IsModifiable = true };

    [UsedImplicitly]
    public string ImportString
    {
      get => this._ImportString;
      private set => this.Set(ref this._ImportString, value);
    }

    public bool IsImportFileSelected
    {
      get => this._IsImportFileSelected;
      set => this.Set(ref this._IsImportFileSelected, value);
    }

    [UsedImplicitly]
    public bool CanImport
    {
      get => this._CanImport;
      private set => this.Set(ref this._CanImport, value);
    }

    public bool HasFixedImportFilePath
    {
      get => this._HasFixedImportFilePath;
      set => this.Set(ref this._HasFixedImportFilePath, value);
    }

    [UsedImplicitly]
    public bool ArePreferencesEditable
    {
      get => this._ArePreferencesEditable;
      set => this.Set(ref this._ArePreferencesEditable, value);
    }

    [UsedImplicitly]
    public bool HasImportTarget
    {
      get => this._HasImportTarget;
      private set => this.Set(ref this._HasImportTarget, value);
    }

    /// <summary>
    /// Only a real change recomputes the preview. The flag also controls unmeasured marking in the
    /// preview configuration and is passed on to WriteImport.
    /// </summary>
    public bool MarkUnmeasuredAttributes
    {
      get => this._MarkUnmeasuredAttributes;
      set
      {
        if (this.Set(ref this._MarkUnmeasuredAttributes, value))
        {
          this.ExecuteCommandComputePreview(false);
        }
      }
    }

    /// <summary>
    /// True only when the model configuration uses client-side versioning.
    /// </summary>
    [UsedImplicitly]
    public bool VersioningEnabled
    {
      get { return this.Model.Configuration.VersioningType == VersioningType.Client; }
    }

    /// <summary>
    /// Reads and writes Model.Versioning directly. Setting the current value again raises no change
    /// notification.
    /// </summary>
    [UsedImplicitly]
    public bool Versioning
    {
      get { return this.Model.Versioning; }
      set
      {
        if (value.Equals(this.Model.Versioning))
        {
          return;
        }

        this.Model.Versioning = value;
        this.RaisePropertyChanged();
      }
    }

    public bool AutoRefresh
    {
      get => this._AutoRefresh;
      set => this.Set(ref this._AutoRefresh, value);
    }

    public bool IsComputingPreview
    {
      get => this._IsComputingPreview;
      private set => this.Set(ref this._IsComputingPreview, value);
    }

    public bool ValviviaMode
    {
      get => this._ValviviaMode;
      set
      {
        // The preview mode follows the Valvivia toggle. The same mapping is applied again after
        // every preview refresh.
        if (this.Set(ref this._ValviviaMode, value))
        {
          this.PreviewViewModel.SetPreviewMode(value ? PreviewMode.Valvivia : PreviewMode.Standard);
        }
      }
    }

    public ImportPreviewViewModel PreviewViewModel { get; }

    [NotNull]
    [UsedImplicitly]
    public ObservableCollection<CommandViewModel> FormatSettingsViewModels
    {
      get => this._FormatSettingsViewModels;
      set => this.Set(ref this._FormatSettingsViewModels, value);
    }

    [NotNull]
    public NotificationCollection NotificationCollection { get; private set; }

    [NotNull]
    public NotificationCollection MeasurementNotificationCollection { get; private set; }

    public Messenger ViewMessenger { get; private set; }

    #endregion

    #region public Functions

    /// <summary>
    /// Stores the mode and then refreshes the view-state properties, so HasFixedImportFilePath
    /// follows the new mode at once.
    /// </summary>
    public void SetImportMode([NotNull] ImportMode newMode)
    {
      this.SetImportModeInternal(newMode);
      this.UpdateViewStateProperties();
    }

    #endregion

    #region private Functions

    private void SetImportModeInternal([NotNull] ImportMode newMode)
    {
      this._ImportMode = newMode;
    }

    /// <summary>
    /// A call with the same context and CSV settings instances as before does nothing. Otherwise it
    /// adopts them, points the merge options at the model configuration, and rebuilds the import
    /// with the current descriptions.
    /// </summary>
    private void SetImportParameters([NotNull] ImportContext context, CsvSettings csvSettings = null)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      if (ReferenceEquals(this._ImportContext, context) && ReferenceEquals(this._CsvSettings, csvSettings))
      {
        return;
      }

      this._ImportContext = context;
      this._CsvSettings = csvSettings;

      this.MergeOptionsViewModel.SetConfiguration(this.Model.Configuration);

      this.ClearAllNotifications();
      this.SetupNewImport();
    }

    /// <summary>
    /// A null sourcesToImport keeps the current descriptions editor and only rebuilds the listener,
    /// importer, merge options and preview. A non-null sequence, even an empty one, replaces the
    /// editor with descriptions built from those sources. A given format limits grouping to that
    /// format alone.
    /// </summary>
    private void SetupNewImport(IEnumerable<IInputSource> sourcesToImport = null, AbstractImportFormat format = null)
    {
      // A fresh listener means errors from an earlier import are not reported again for this one.
      this._ErrorListener = new ImportViewModelErrorListener(this.Model);

      if (sourcesToImport != null)
      {
        InputGroupBuilder groupBuilder = new InputGroupBuilder(this._ErrorListener);
        if (format != null)
        {
          groupBuilder.AllowedFormats = new List<AbstractImportFormat>
          {
            format
          };
        }

        IEnumerable<SealedInputGroup> inputGroups = groupBuilder.Build(sourcesToImport);

        // Import options are looked up from the model for the target path first and fall back to
        // defaults, in the order the factories are added.
        HierarchicImportOptionsSourceFactory importOptionsSourceFactories = new HierarchicImportOptionsSourceFactory();
        importOptionsSourceFactories.AddFactory(new InspectionPlanModelImportOptionsSourceFactory(this._ImportContext.GetTargetPath(), this.Model));
        importOptionsSourceFactories.AddFactory(new HierarchicDefaultImportOptionsSourceFactory());

        List<ImportDescription> importDescriptions = ImportDescriptionHelper.BuildDescriptions(inputGroups, importOptionsSourceFactories, this._ErrorListener);

        this._ImportDescriptionsEditor = new ImportDescriptionsEditor(importDescriptions);
      }

      // The importer must be built after the editor and the listener are replaced, because it
      // takes both of them.
      this.SetupGroupImporter();

      this.HandleErrors();

      // The handler is detached while merge options are loaded from the descriptions, so loading
      // does not trigger commits, importer rebuilds and previews. Detaching before attaching also
      // keeps it from being subscribed twice.
      this.MergeOptionsViewModel.PropertyChanged -= this.MergeOptionsViewModelOnPropertyChanged;
      this.MergeOptionsViewModel.SetMergeOptions(this._ImportDescriptionsEditor.Select(io => io.MergeOptions));
      this.MergeOptionsViewModel.PropertyChanged += this.MergeOptionsViewModelOnPropertyChanged;

      this.UpdateMoreSettingsCommands();

      this.ExecuteCommandComputePreview(false);
    }

    /// <summary>
    /// Builds a new parser factory from the current CSV settings and disposes the previous importer
    /// before replacing it. Any change to descriptions or their options needs this call before the
    /// next preview or write.
    /// </summary>
    private void SetupGroupImporter()
    {
      ImportParserFactory parserFactory = new ImportParserFactory(this.Model.Configuration, this.Model.Catalogs, this.Model.Connection, this._CsvSettings, new NullDatabaseFileHandling(), this.Model.QualityDatabaseFactory);
      this._GroupImporter?.Dispose();
      this._GroupImporter = new SourceGroupImporter(this.Model, this._ImportContext, parserFactory, this._ImportDescriptionsEditor.ImportDescriptions(), this._ErrorListener, this._ErrorListener);
    }

    /// <summary>
    /// Adds one error notification per non-empty error category of the current listener.
    /// Unknown-format and detection failures are merged into a single notification. Aborted imports
    /// are also removed from the editor, so they are left out of later previews and writes.
    /// </summary>
    private void HandleErrors()
    {
      List<IInputSource> unrecognizedSources = new List<IInputSource>(this._ErrorListener.UnknownFormatSources);
      unrecognizedSources.AddRange(this._ErrorListener.DetectionErrorSources);
      if (unrecognizedSources.Count != 0)
      {
        List<string> sourceNames = new List<string>(unrecognizedSources.Select(source => source.GetSourceFullName()));
        this.NotifyUser("UnknownFormatMessage", "InvalidFilesDialogTitle", "UnknownFormatDialogMessage", sourceNames);
      }

      if (this._ErrorListener.IncompleteSources.Count != 0)
      {
        List<string> sourceNames = new List<string>(this._ErrorListener.IncompleteSources.Select(source => source.GetSourceFullName()));
        this.NotifyUser("IncompleteErrorMessage", "IncompleteErrorDialogTitle", "IncompleteErrorDialogMessage", sourceNames);
      }

      if (this._ErrorListener.UnreadableSettings.Count != 0)
      {
        IEnumerable<string> badSettingsDetails = FormatUnreadableSettingsDetails(this._ErrorListener.UnreadableSettings);

        this.NotifyUser("CannotReadSettingsMessage", "InvalidSettingsErrorsDialogTitle", "CannotReadSettingsDialogMessage", badSettingsDetails);
      }

      if (this._ErrorListener.BadSettingsVersion.Count != 0)
      {
        // One entry per source of every group whose settings carry an unsupported version.
        List<string> sourceNames = this._ErrorListener.BadSettingsVersion.SelectMany(inputGroup => inputGroup.InputSources.Select(source => source.GetSourceFullName())).ToList();
        this.NotifyUser("NewerVersionMessage", "InvalidSettingsErrorsDialogTitle", "NewerVersionDialogMessage", sourceNames);
      }

      if (this._ErrorListener.ReservationErrorSources.Count != 0)
      {
        List<string> sourceNames = new List<string>(this._ErrorListener.ReservationErrorSources.Select(source => source.GetSourceFullName()));
        this.NotifyUser("OpenFileErrorMessage", "OpenFileErrorsDialogTitle", "OpenFileErrorsDialogMessage", sourceNames);
      }

      if (this._ErrorListener.ControleFileErrorImports.Count != 0)
      {
        List<string> badSources = new List<string>();
        foreach (SealedInputGroup badImport in this._ErrorListener.ControleFileErrorImports)
        {
          badSources.AddRange(badImport.InputSources.Select(source => source.GetSourceFullName()));
          // Besides the group's own sources, the details list each control file and every
          // additional data source attached to those control files.
          badSources.AddRange(badImport.ControlFileDescriptors.Select(descriptor => descriptor.ControlFile.GetSourceFullName()).Concat(
            badImport.ControlFileDescriptors.SelectMany(descriptor => descriptor.AdditionalData).Select(additionalDescr => additionalDescr.AdditionalDataSource.GetSourceFullName())));
        }

        this.NotifyUser("SourceImportErrorMessage", "SourceImportErrorDialogTitle", "SourceImportErrorDialogMessage", badSources);
      }

      if (this._ErrorListener.AbortedImports.Count != 0)
      {
        // Texts are taken before the removal loop, so the details still describe the imports that
        // were dropped.
        List<string> additionalInformations = this._ErrorListener.AbortedImports.Select(aborted => aborted.ToString()).ToList();

        foreach (AbortedImport abortedImport in this._ErrorListener.AbortedImports)
        {
          this._ImportDescriptionsEditor.Remove(abortedImport.ImportDescription);
        }

        this.NotifyUser("SourceImportErrorMessage", "SourceImportErrorDialogTitle", "SourceImportErrorDialogMessage", additionalInformations);
      }

      if (this._ErrorListener.FailedLogWriteGroups.Count != 0)
      {
        List<string> badSources = new List<string>(this._ErrorListener.FailedLogWriteGroups.Select(group => group.InputSources.ListInputFiles("; ")));
        this.NotifyUser("SourceImportLogErrorMessage", "SourceImportLogErrorDialogTitle", "SourceImportLogErrorDialogMessage", badSources);
      }

      if (this._ErrorListener.HasInternalError)
      {
        // No details arguments are given, so this notification gets no details button.
        this.NotifyUser("SourceImportErrorMessage");
      }
    }

    /// <summary>
    /// Builds one message per settings location, listing every import group that uses it. For
    /// example, two groups sharing one location give a single message. It has a header line
    /// "[format description]: location", an affected-imports line, and then one tab-indented line
    /// of file names per group. The format description comes from the first group listed, and a
    /// null location text is printed as "&lt;null&gt;".
    /// </summary>
    private static IEnumerable<string> FormatUnreadableSettingsDetails(IEnumerable<GroupAndLocation> unreadableSettings)
    {
      MultiDictionary<string, SealedInputGroup> settings2Imports = new MultiDictionary<string, SealedInputGroup>();
      foreach (GroupAndLocation unreadable in unreadableSettings)
      {
        settings2Imports.Add(unreadable.SettingsLocation.GetLocationDescription(), unreadable.Group);
      }

      List<string> messages = new List<string>();
      foreach (KeyValuePair<string, List<SealedInputGroup>> settingsAffectedImports in settings2Imports.KeyValues)
      {
        StringBuilder msg = new StringBuilder();
        msg.Append('[').Append(settingsAffectedImports.Value.First().ImportFormat.FormatInformation.Description).Append("]: ")
          .Append(settingsAffectedImports.Key ?? "<null>").Append(Environment.NewLine);
        msg.Append('\t').Append(ResourceHelper.Get<ImportViewModel>("AffectedImports")).Append(Environment.NewLine);
        foreach (SealedInputGroup importGroup in settingsAffectedImports.Value)
        {
          msg.Append('\t').Append(importGroup.InputSources.ListInputFiles("; ")).Append(Environment.NewLine);
        }

        messages.Add(msg.ToString());
      }

      return messages;
    }

    /// <summary>
    /// Always adds an Error notification with the resolved message text. A details button, which
    /// opens an InvalidStringsViewModel with the title, dialog text and extra lines, is added only
    /// when all three optional arguments are given.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void NotifyUser([NotNull] string messageIdent, [CanBeNull] string titleIdent = null, [CanBeNull] string dialogMessageIdent = null, [CanBeNull] IEnumerable<string> additionalInformations = null)
    {
      Action invalidStringsDialogAction = () =>
      {
        string title = ResourceHelper.Get<ImportViewModel>(titleIdent);
        string dialogMsg = ResourceHelper.Get<ImportViewModel>(dialogMessageIdent);
        InvalidStringsViewModel invalidStringsViewModel = new InvalidStringsViewModel(title, dialogMsg, additionalInformations);

        this.ViewMessenger.Send(new RequestViewMessage(invalidStringsViewModel));
      };

      CommandViewModel[] detailsCommand = titleIdent == null || dialogMessageIdent == null || additionalInformations == null
        ? new CommandViewModel[0]
        : new[]
        {
          new CommandViewModel(ResourceHelper.Get<ImportViewModel>("DetailsButton"), new RelayCommand(invalidStringsDialogAction))
        };

      this._NotificationDetailActionsList.Add(invalidStringsDialogAction);
      this.NotificationCollection.Notification(NotificationType.Error, ResourceHelper.Get<ImportViewModel>(messageIdent), true, detailsCommand);
    }

    /// <summary>
    /// Summary, modifiability and key-editing state changes are ignored. Any other merge option
    /// change is committed to the descriptions, then the importer is rebuilt and the preview
    /// recomputed.
    /// </summary>
    private void MergeOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
      if (propertyChangedEventArgs.PropertyName == nameof(MergeOptionsViewModel.ExtendExistingMeasurementsSummary))
      {
        return;
      }

      if (propertyChangedEventArgs.PropertyName == nameof(MergeOptionsViewModel.IsModifiable))
      {
        return;
      }

      if (propertyChangedEventArgs.PropertyName == nameof(MergeOptionsViewModel.ExtendExistingMeasurementsKeysIsChanging))
      {
        return;
      }

      this._ImportDescriptionsEditor.CommitImportOptionsChanges();
      this.SetupGroupImporter();
      this.ExecuteCommandComputePreview(false);
    }

    private bool CanExecuteCommandChooseImportFiles()
    {
      return this._HasImportTarget;
    }

    private bool CanExecuteCommandWriteImport()
    {
      return this._CanImport;
    }

    private void ExecuteToggleValviviaModeCommand()
    {
      this.ValviviaMode = !this.ValviviaMode;
    }

    [ExcludeFromCodeCoverage]
    private void ExecuteCommandChooseImportFiles()
    {
      // Each filter maps to one import format. The list order is the order shown in the dialog and
      // used to look up the chosen filter.
      Dictionary<FileExtensionFilter, AbstractImportFormat> formats = ImportFormatCollection.AllFormatExtensionFilters;
      List<FileExtensionFilter> filters = formats.Keys.ToList();
      OpenFileDialogMessage message = new OpenFileDialogMessage(this, (res, files, filterIndex) =>
      {
        try
        {
          if (res == true)
          {
            // filterIndex is used directly as a zero-based position in the same filters list
            // handed to the dialog. The matching format then restricts grouping to that format
            // alone.
            FileExtensionFilter filter = filters[filterIndex];
            AbstractImportFormat format = formats[filter];
            this.SetImportSources(files.Select(name => new FileInputSource(name, true)), format);
          }
        }
        catch (Exception exc)
        {
          this.NotificationCollection.Error(exc.GetBaseException().Message, true, false);
          _Log.Error(exc.GetBaseException());
        }
      })
      {
        MultiSelect = true,
        Filters = filters,
        Title = ResourceHelper.Get<ImportViewModel>("OpenFileDialogTitle")
      };
      this.ViewMessenger.Send(message);
    }

    private void ExecuteCommandCreateInitialPreview()
    {
      // Runs without forceUpdate, so AutoRefresh still decides whether a preview is actually
      // computed.
      if (this.PreviewViewModel.PreviewIsInvalid)
      {
        this.ExecuteCommandComputePreview();
      }
    }

    /// <summary>
    /// Sequence of a refresh: reset errors, update view state, then compute only if descriptions
    /// exist and AutoRefresh or forceUpdate allows it, then report errors. Afterwards the preview
    /// is set, the preview mode reapplied, the earlier expanded paths restored, and the
    /// missing-measurements warning updated. When nothing is computed, an empty invalid preview is
    /// shown.
    /// </summary>
    private void ExecuteCommandComputePreview(bool forceUpdate = false)
    {
      this.IsComputingPreview = true;
      // Clears entries from the previous run, so HandleErrors below reports only errors from this
      // computation.
      this._ErrorListener.Reset();

      this.UpdateViewStateProperties();

      ImportPreview preview = null;

      if (this._ImportDescriptionsEditor.Count > 0 && (this.AutoRefresh || forceUpdate))
      {
        // preview is read right after Send, so the handler of this message has to run the action
        // before Send returns. Otherwise an empty invalid preview is shown.
        DoLongRunningMethodMessage computeAction = new DoLongRunningMethodMessage((notifier, cArgs) =>
        {
          notifier.ProgressMode = ProgressMode.Beat;
          using (notifier.PushScope(100))
          {
            PreviewConfiguration config = new PreviewConfiguration
            {
              IncludeEntitesNotBelowTargetPath = false,
              IncludeListOfUnmeasuredPaths = this._MarkUnmeasuredAttributes,
              MarkUnmeasuredEntites = this._MarkUnmeasuredAttributes
            };

            try
            {
              preview = this._GroupImporter.GetPreview(config, notifier, false, cArgs);
            }
            catch (FaultException<ExceptionDetail> fe)
            {
              try
              {
                _Log.Error("An error occurred computing preview for import.", fe);
                // The fault detail carries only a type name. The code tries to create that
                // exception type with its parameterless constructor just to log it. If resolving
                // or creating it throws, the raw detail is logged instead.
                Type faultType = String2Type.StringToType(fe.Detail.Type);

                if (Activator.CreateInstance(faultType) is Exception faultException)
                {
                  _Log.Error(faultException);
                }
                else
                {
                  _Log.Error($"Faild to create instance of type \"{faultType.FullName}\"");
                }
              }
              catch
              {
                _Log.Error(fe.Detail);
              }

              // Preview failures are not rethrown. They are turned into the flag that HandleErrors
              // reports and that triggers the reset below.
              this._ErrorListener.HasInternalError = true;
            }
            catch (Exception exc)
            {
              _Log.Error("An error occurred computing preview for import.", exc);
              this._ErrorListener.HasInternalError = true;
            }
          }
        });
        this.ViewMessenger.Send(computeAction);

        this.HandleErrors();

        if (this._ErrorListener.HasInternalError)
        {
          // An internal error drops all descriptions by rebuilding from an empty source list. That
          // rebuild itself ends with another preview computation.
          this.SetupNewImport(new FileInputSource[0]);
        }
        else
        {
          this.UpdateViewStateProperties();
        }
      }

      // Read before SetPreview replaces the tree, so the user's expanded nodes can be expanded
      // again in the new preview.
      IEnumerable<PathInformation> oldExpandedPaths = this.PreviewViewModel.CurrentExpandedPaths;

      this.PreviewViewModel.SetPreview(preview ?? ImportPreview.CreateEmptyInvalidPreview());
      this.PreviewViewModel.SetPreviewMode(this.ValviviaMode ? PreviewMode.Valvivia : PreviewMode.Standard);
      this.PreviewViewModel.ExpandPathsOfInterest(oldExpandedPaths);

      // show notification if current or future measurements are excluded from preview
      if (!this.PreviewViewModel.PreviewIsInvalid && this.PreviewViewModel.MayHaveMeasurementsNotInPreview)
      {
        // Adds the warning only when none is present, so repeated refreshes do not stack copies of
        // it.
        if (this.MeasurementNotificationCollection.Count == 0)
        {
          this.MeasurementNotificationCollection.Notification(NotificationType.Warning, ResourceHelper.Get<ImportViewModel>("MissingMeasurementsMessage"), true);
        }
      }
      else
      {
        this.MeasurementNotificationCollection.Clear();
      }

      this.IsComputingPreview = false;
    }

    /// <summary>
    /// The dialog edits a JSON clone of the options, so cancelling leaves the stored options
    /// untouched. The dialog is disposed when the using block ends, so the callback relies on Send
    /// showing the form and calling back before it returns.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void ExecuteCommandShowMoreFormatOptions(ImportOptionsBase importOptions, IInputSource inputSource)
    {
      using (ParserOptionConfigurationDialog dlg = new ParserOptionConfigurationDialog())
      {
        ImportParserFactory parserFactory = new ImportParserFactory(this.Model.Configuration, this.Model.Catalogs, this.Model.Connection, this._CsvSettings, new NullDatabaseFileHandling(), this.Model.QualityDatabaseFactory);
        ImportOptionsBase options = importOptions.JSONClone(null);
        dlg.Initialize(this.Model, this._ImportContext, options, parserFactory, inputSource);

        this.ViewMessenger.Send(new ShowWindowsFormMessage(this, dlg, (form, result) =>
        {
          if (result != DialogResult.OK)
          {
            return;
          }

          ImportOptionsBase newOptions = dlg.CurrentImportOptions;
          // set options for this format
          this._ImportDescriptionsEditor.ReplaceSettingsForFormat(newOptions);

          this._ImportDescriptionsEditor.CommitImportOptionsChanges();
          this.SetupGroupImporter();
          this.ExecuteCommandComputePreview(false);

          this.MergeOptionsViewModel.PropertyChanged -= this.MergeOptionsViewModelOnPropertyChanged;
          this.MergeOptionsViewModel.Update();
          this.MergeOptionsViewModel.PropertyChanged += this.MergeOptionsViewModelOnPropertyChanged;
        }));
      }
    }

    /// <summary>
    /// Nothing is written when there are no descriptions or when the change-log dialog is declined.
    /// After a write, the view closes with a positive result only if no internal error, aborted
    /// import or failed log write was recorded. In every case the import is then reset to an empty
    /// source set.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void ExecuteCommandWriteImport()
    {
      VersionInfo versionInfo;

      // merge and save
      try
      {
        List<ImportDescription> descriptions = this._ImportDescriptionsEditor.ImportDescriptions().ToList();
        if (descriptions.Count == 0)
        {
          return;
        }

        VersionInfoResult versionInfoResult = this.BuildVersionInfo(descriptions);

        if (!versionInfoResult.Success)
        {
          return;
        }

        versionInfo = versionInfoResult.VersionInfo;

        // Clears errors left from the last preview, so the checks after the write see only errors
        // from writing.
        this._ErrorListener.Reset();

        DoLongRunningMethodMessage computeAction = new DoLongRunningMethodMessage((notifier, cArgs) =>
        {
          notifier.ProgressMode = ProgressMode.Beat;
          // The long-running notifier is attached to the model's notifier for the duration of the
          // write. It is detached after the catch blocks, so it is also detached after a handled
          // failure.
          notifier.AttachTo(this.Model.Notifier);
          try
          {
            using (notifier.PushScope(100))
            {
              // When the preview is invalid, null is passed instead of the user's checked paths.
              IList<PathInformation> checkedPaths = this.PreviewViewModel.PreviewIsInvalid ? null : this.PreviewViewModel.GetCheckedPaths();

              // The same VersionInfo, prepared before the write, is returned for every version
              // request the importer makes.
              this._GroupImporter.WriteImport(checkedPaths, this._MarkUnmeasuredAttributes, (names, mergeModel) => versionInfo, notifier, cArgs);
            }
          }
          catch (FaultException<ExceptionDetail> fe)
          {
            try
            {
              _Log.Error("An error occurred writing the import.", fe);
              Type faultType = String2Type.StringToType(fe.Detail.Type);

              if (Activator.CreateInstance(faultType) is Exception faultException)
              {
                _Log.Error(faultException);
              }
              else
              {
                _Log.Error($"Faild to create instance of type \"{faultType.FullName}\"");
              }
            }
            catch
            {
              _Log.Error(fe.Detail);
            }

            this._ErrorListener.HasInternalError = true;
          }
          catch (Exception exc)
          {
            _Log.Error("An error occurred writing the import.", exc);
            this._ErrorListener.HasInternalError = true;
          }

          notifier.DetachFrom(this.Model.Notifier);
        });

        this.ViewMessenger.Send(computeAction);
        this.HandleErrors();

        if (!this._ErrorListener.HasInternalError && this._ErrorListener.AbortedImports.Count == 0 && this._ErrorListener.FailedLogWriteGroups.Count == 0)
        {
          // Close with OK only if there were no errors
          this.ViewMessenger.Send(new CloseViewMessage(true));
        }

        this.SetupNewImport(new FileInputSource[0]);
      }
      catch (Exception exc)
      {
        _Log.Error("An error occurred writing the import.", exc);
        this._ErrorListener.HasInternalError = true;
      }
    }

    [ExcludeFromCodeCoverage]
    private void ExecuteCommandCancelImport()
    {
      // Closes with a negative result, then discards notifications and descriptions so the view
      // model is empty for reuse.
      this.ViewMessenger.Send(new CloseViewMessage(false));
      this.ClearAllNotifications();
      this.SetupNewImport(new FileInputSource[0]);
    }

    /// <summary>
    /// Puts back the versioning value captured at construction, if one was given, before disposing
    /// the preview and the importer.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void ExecuteClose()
    {
      // restore versioning option
      if (this._InitialIsVersioning != null)
      {
        this.Model.Versioning = this._InitialIsVersioning.Value;
      }

      this.Dispose();
    }

    private void ClearAllNotifications()
    {
      this.NotificationCollection.Clear();
    }
    #endregion

    #region public methods

    /// <summary>
    /// Public entry for new sources. Earlier notifications are cleared first, so only errors for
    /// this set of sources remain.
    /// </summary>
    public void SetImportSources(IEnumerable<IInputSource> sourcesToImport, AbstractImportFormat format = null)
    {
      this.ClearAllNotifications();
      this.SetupNewImport(sourcesToImport, format);
    }

    #endregion

    #region SetProperties

    /// <summary>
    /// HasImportTarget is always set to true here. IsImportFileSelected, CanImport and
    /// ArePreferencesEditable all receive the same value: whether the editor holds any description.
    /// ImportString joins the group names with "; ".
    /// </summary>
    private void UpdateViewStateProperties()
    {
      this.HasFixedImportFilePath = this._ImportMode != ImportMode.UserChoice;

      IEnumerable<string> importNames = this._ImportDescriptionsEditor.ImportDescriptions().Select(descr => descr.InputGroup.ToString());
      this.ImportString = string.Join("; ", importNames);

      this.HasImportTarget = true;

      this.IsImportFileSelected = this.CanImport = this.ArePreferencesEditable = this._ImportDescriptionsEditor.ImportDescriptions().Any();
    }

    /// <summary>
    /// Builds one settings command per distinct configuration format, using the first description
    /// found for that format. For example, three descriptions over two formats give two commands.
    /// Formats whose options cannot be found or are null get no command.
    /// </summary>
    private void UpdateMoreSettingsCommands()
    {
      this._FormatSettingsViewModels.Clear();
      this._MorePreferencesActionList.Clear();

      Dictionary<AbstractImportFormat, ImportDescription> formatWithInputGroup = new Dictionary<AbstractImportFormat, ImportDescription>();
      foreach (ImportDescription descr in this._ImportDescriptionsEditor.ImportDescriptions())
      {
        if (!formatWithInputGroup.ContainsKey(descr.ImportOptionsSource.GetConfigurationFormat()))
        {
          formatWithInputGroup.Add(descr.ImportOptionsSource.GetConfigurationFormat(), descr);
        }
      }

      foreach (KeyValuePair<AbstractImportFormat, ImportDescription> pair in formatWithInputGroup)
      {
        string formatText = ResourceHelper.Format<ImportViewModel>("MorePreferencesString", pair.Key.FormatInformation.Description);

        if (!this._ImportDescriptionsEditor.TryGetImportOptions(pair.Value, out ImportOptionsBase options))
        {
          continue;
        }

        if (options == null)
        {
          continue;
        }

        // options and inputSource are declared inside the loop, so each command's lambda captures
        // the values of its own format.
        IInputSource inputSource = pair.Value.InputGroup.InputSources.FirstOrDefault();

        Action action = () => this.ExecuteCommandShowMoreFormatOptions(options, inputSource);
        RelayCommand moreOptionsCmd = new RelayCommand(action);
        string format = options.ImportFormat.FormatIdentifier;

        CommandViewModel cvm = new CommandViewModel(formatText, moreOptionsCmd)
        {
          Id = format
        };

        this._MorePreferencesActionList.Add(action);
        this.FormatSettingsViewModels.Add(cvm);
      }
    }

    /// <summary>
    /// Success is false only when versioning is on and the change-log dialog was not confirmed.
    /// VersionInfo is null when versioning is off.
    /// </summary>
    private class VersionInfoResult
    {
      public VersionInfoResult(bool success, VersionInfo info)
      {
        this.Success = success;
        this.VersionInfo = info;
      }

      public bool Success { get; }

      public VersionInfo VersionInfo { get; }
    }

    /// <summary>
    /// Without versioning, the result is success with no version info. With versioning, a comment
    /// is built from all source names, for example "1 file" or "5 files" with the shortened name
    /// list. The user name is added, and the change-log dialog must return true for the import to
    /// go ahead.
    /// </summary>
    private VersionInfoResult BuildVersionInfo(IEnumerable<ImportDescription> descriptions)
    {
      VersionInfo versionInfo = null;

      if (this.Model.Versioning)
      {
        List<string> importFileNames = descriptions.SelectMany(descr => descr.InputGroup.InputSources).Select(source => source.GetSourceName()).ToList();
        string formattedImportNames = FormatImportNames(importFileNames);

        string comment = importFileNames.Count == 1
          ? ResourceHelper.Format<ImportViewModel>("ImportSingleFileVersionMessage", formattedImportNames)
          : ResourceHelper.Format<ImportViewModel>("ImportMultipleFilesVersionMessage", importFileNames.Count, formattedImportNames);
        versionInfo = new VersionInfo(VersionInfoCommentGenerator.AddUsernameToVersionInfoComment(this.Model.Connection, this.Model.ServiceInformation.SecurityEnabled, comment));

        ChangeLogViewModel changeLogViewModel = new ChangeLogViewModel(versionInfo, false);

        bool? result = this.ViewMessenger.RequestView(changeLogViewModel);

        if (result != true)
        {
          return new VersionInfoResult(false, versionInfo);
        }
      }

      return new VersionInfoResult(true, versionInfo);
    }

    /// <summary>
    /// Up to three names are returned one per line. For example, five names give the first three
    /// lines followed by a line with "...".
    /// </summary>
    private static string FormatImportNames(IReadOnlyCollection<string> importNames)
    {
      if (importNames.Count <= 3)
      {
        return string.Join(Environment.NewLine, importNames);
      }

      return string.Join(Environment.NewLine, importNames.Take(3)) + Environment.NewLine + "...";
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// Disposes the preview view model and the current group importer, which the constructor always
    /// creates.
    /// </summary>
    public override void Cleanup()
    {
      base.Cleanup();
      this.PreviewViewModel.Dispose();
      this._GroupImporter.Dispose();
    }

    /// <summary>
    /// Delegates to Cleanup, which ExecuteClose also reaches when the view is closed.
    /// </summary>
    public void Dispose()
    {
      this.Cleanup();
    }

    #endregion
  }
}
