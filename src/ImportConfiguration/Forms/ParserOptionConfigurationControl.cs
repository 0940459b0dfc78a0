/*
 * Hosts a WinForms preview pane that runs the selected import parser on one input source. It shows
 * the result as an inspection plan tree beside the source text, with keywords colored in the text.
 * Callers pass the model, context, options and parser factory to Initialize, which must run first
 * because later calls read the stored model; SetConfiguration and SetPreviewSource then swap the
 * options or the source. Each change flows through PreviewFileChanged or ParseFile, which step the
 * parser until it returns an empty image, clean the merged image against the model's catalogs, and
 * rebuild the tree, the info button and the KeywordHighlighter from it. Edits in the hosted WPF
 * options control come back through a routed event, trigger a reparse and raise
 * ImportOptionsChanged, while selecting a tree node restyles the text positions recorded for that
 * node.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Forms;
  using System.Windows.Forms.Integration;

  using log4net;

  using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
  using Zenlelio.WELVIREL.PiWeb.Common.Localization;
  using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
  using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
  using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
  using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy;
  using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
  using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
  using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging;
  using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Forms;
  using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
  using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
  using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf;
  using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser;
  using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views;
  using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views.CsvParser;
  using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
  using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
  using Zenlelio.WELVIREL.Qdb.Import.Parsers;

  using AvalonEdit = ICSharpCode.AvalonEdit.TextEditor;
  using ImportOptionsControl = Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views.ImportOptionsControl;

  /// <summary>
  ///   Control to execute and preview the import preview
  /// </summary>
  public class ParserOptionConfigurationControl : System.Windows.Forms.UserControl
  {
    #region Private Fields

    /// <summary>
    /// Preview imports ask for measurements, raw data and highlight positions, and limit parsing to
    /// the initial preview data; the highlight positions feed KeywordHighlighter and the tree
    /// selection styling.
    /// </summary>
    private const ImportRequestHints PreviewHints = ImportRequestHints.Measurements | ImportRequestHints.RawData | ImportRequestHints.GenerateHighlightInformation | ImportRequestHints.LimitToInitialPreviewData;

    /// <summary>
    /// Read-only WPF text editor, hosted in _RichTextPanel, that shows the decoded source text; its
    /// single line transformer is replaced on every parse.
    /// </summary>
    private readonly ICSharpCode.AvalonEdit.TextEditor _CurrentFileTextEditor;
    private static readonly ILog _Log = LogManager.GetLogger("ParserOptionConfigurationDialog");
    private readonly List<DataMeasurement> _Measurements = new List<DataMeasurement>();
    /// <summary>
    /// Kept as one delegate instance so the RemoveHandler and AddHandler pairs around option
    /// assignments detach exactly the handler that was added.
    /// </summary>
    private readonly RoutedEventHandler _EventHandler;
    private string _Filename;
    private IImportContext _ImportContext;
    /// <summary>
    /// Merged result of the last parse; set to null during a parse and by ClearPreview, and to
    /// DataImage.Empty when the parser yields nothing, so readers guard with null checks.
    /// </summary>
    private DataImage _DataImage = new DataImage();
    /// <summary>
    /// Inspection plan entities from the last parse; UpdateParserOptionsUI and ClearPreview build
    /// the tree model from this list.
    /// </summary>
    private readonly DataService.Rest.InspectionPlanCollection _ImportInspectionPlan = new DataService.Rest.InspectionPlanCollection();
    /// <summary>
    /// Non-empty parser and merge logs of the last parse; their count enables the info button and
    /// their greatest state picks its icon.
    /// </summary>
    private readonly List<ImportLog> _ImportMessages = new List<ImportLog>();
    private readonly ElementHost _ImportOptionsHost = new ElementHost { Dock = DockStyle.Fill };
    private readonly ImportOptionsControl _ImportOptionsControl = new ImportOptionsControl();
    /// <summary>
    /// Shared with the options control in the constructor, so example preview files requested there
    /// arrive at LoadExamplePreviewFile.
    /// </summary>
    private Messenger _Messenger = new Messenger();
    private InspectionPlanItemDetailDialog _InspectionPlanItemDetailDialog;
    /// <summary>
    /// Recreated by ApplyHighlighting after every parse; null until the first parse reaches it,
    /// which the highlight update methods check.
    /// </summary>
    private KeywordHighlighter _Highlighter;
    private CsvTableViewModel _Viewmodel;
    private CsvTableWindow _View;

    #endregion

    #region Ctors

    /// <summary>
    /// Instantiates the class.
    /// </summary>
    public ParserOptionConfigurationControl()
    {
      InitializeComponent();

      _Messenger.Register<ImportOptionsPreviewFileMessage>(this, LoadExamplePreviewFile);
      _ImportOptionsControl.Messenger = _Messenger;

      // Everything starts disabled: the split container stays off until options are set, and file
      // selection stays off until EnableUserDefinedPreview.
      _OuterSplitContainer.Enabled = false;
      // Also removes the click handlers wired by InitializeComponent, so choosing a file needs an
      // explicit EnableUserDefinedPreview.
      DisableUserDefinedPreview();
      DisableControls();

      _EventHandler = ImportOptionsGUIInput;
      // The WPF options control is hosted in the options panel through an ElementHost.
      _OptionsPanel.Controls.Add(_ImportOptionsHost);
      _OuterSplitContainer.Panel2Collapsed = false;
      _ImportOptionsHost.Child = _ImportOptionsControl;

      _InspectionPlanTreeView.ShowRawDataOverlays = true;
      _InspectionPlanTreeView.MultiSelect = false;
      _InspectionPlanTreeView.ShowCheckBoxes = false;
      _InspectionPlanTreeView.SelectionChanged += InspectionPlanTreeView_SelectionChanged;
      _InspectionPlanTreeView.ItemDoubleClickEvent += InspectionPlanTreeView_ItemDoubleClickEvent;
      _InspectionPlanTreeView.DefaultRootName = ResourceHelper.Get<Resources>("NoPreviewSelectedLabel");

      var elementHost = new ElementHost
                        {
                          Dock = DockStyle.Fill,
                          Margin = new Padding(0),
                        };
      // The editor's context menu offers only Copy, matching its read-only state.
      var contextMenu = new System.Windows.Controls.ContextMenu();
      contextMenu.Items.Add(new System.Windows.Controls.MenuItem { Command = ApplicationCommands.Copy });
      _CurrentFileTextEditor = new AvalonEdit
                               {
                                 IsReadOnly = true,
                                 FontFamily = new System.Windows.Media.FontFamily("Consolas"),
                                 FontSize = 13.333333333333334,
                                 ShowLineNumbers = true,
                                 ContextMenu = contextMenu,
                                 Margin = new Thickness(0.0),
                               };
      // Link detection is off so URL-like or mail-like text in the source renders as plain text.
      _CurrentFileTextEditor.Options.EnableHyperlinks = false;
      _CurrentFileTextEditor.Options.EnableEmailHyperlinks = false;

      elementHost.Child = _CurrentFileTextEditor;
      _RichTextPanel.Controls.Add(elementHost);
    }

    #endregion

    #region Properties

    /// <summary>
    ///   Currently used importOptions. Value is <c>null</c> if no parser is selected.
    /// </summary>
    public ImportOptionsBase ImportOptionsBase { get; private set; }

    #endregion

    #region Public Methods

    /// <summary>
    ///   Initializes the control including the input source to use for preview.
    /// </summary>
    /// <param name="model"></param>
    /// <param name="context"> <see cref="IImportContext" />-Object </param>
    /// <param name="options">The options to use for preview</param>
    /// <param name="factory"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public void Initialize(AbstractInspectionPlanModel model,
                           IImportContext context,
                           ImportOptionsBase options,
                           ImportParserFactory factory)
    {
      // Options may be null, which leaves the control with no parser selected; the other three
      // arguments are required.
      if (model == null)
      {
        throw new ArgumentNullException(nameof(model));
      }

      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      if (factory == null)
      {
        throw new ArgumentNullException(nameof(factory));
      }

      // The model must be stored before SetConfigurationInternal, which reads its configuration
      // and catalogs.
      _Model = model;
      _ImportParserFactory = factory;


      SetConfigurationInternal(context, options);
      UpdateParserOptionsUI();
      // PreviewFileChanged rather than ParseFile, so the tree root name and the text editor are
      // filled as well.
      PreviewFileChanged();
    }

    /// <summary>
    /// Sets the input source to use for preview. If the input source is null no preview will take place.
    /// </summary>
    /// <param name="inputSource">The given input source.</param>
    public void SetPreviewSource(IInputSource inputSource)
    {
      // Without options there is no format to parse with, so the source is dropped and the preview
      // cleared.
      SetImportSource(ImportOptionsBase != null ? inputSource : null);
      PreviewFileChanged();
    }

    /// <summary>
    /// Sets the configuration to use for the preview
    /// </summary>
    /// <param name="context"><see cref="IImportContext" />-Object</param>
    /// <param name="options">The options to use for preview</param>
    public void SetConfiguration(IImportContext context, ImportOptionsBase options)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      // Relies on Initialize having stored the model; ends with ParseFile only, so the text editor
      // keeps its current content until the next PreviewFileChanged.
      SetConfigurationInternal(context, options);
      UpdateParserOptionsUI();
      ParseFile();
    }

    private void SetConfigurationInternal(IImportContext context, ImportOptionsBase options)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      // Detached while configuration and catalogs are assigned so events raised by those
      // assignments do not start a parse; removing first also keeps the handler from being added
      // twice.
      _ImportOptionsControl.RemoveHandler(ImportOptionsGUIService.ImportOptionsGUIInputEvent, _EventHandler);

      _ImportContext = context;

      _ImportOptionsControl.Configuration = _Model.Configuration;
      _ImportOptionsControl.Catalogs = _Model.Catalogs;

      _ImportOptionsControl.AddHandler(ImportOptionsGUIService.ImportOptionsGUIInputEvent, _EventHandler);

      if (options != null)
      {
        // On a format change the old source is released before the new options are stored;
        // ImportOptionsBase still holds the old value here, so PreviewFileChanged runs with a null
        // source and ends in ClearPreview.
        if (ImportOptionsBase != null && ImportOptionsBase.ImportFormat != options.ImportFormat)
        {
          SetImportSource(null);
          PreviewFileChanged();
        }
        ImportOptionsBase = options;
        _OuterSplitContainer.Enabled = true;
      }
      else
      {
        // No options: drop the source, clear the preview, then disable the whole pane.
        ImportOptionsBase = null;
        SetImportSource(null);
        PreviewFileChanged();
        _OuterSplitContainer.Enabled = false;
      }
      // Binary formats collapse the text panel, since FillTextEdit shows no text for them.
      _InnerSplitContainer.Panel2Collapsed = ImportOptionsBase != null && ImportOptionsBase.ImportFormat.FormatInformation.IsBinaryFormat;
    }

    /// <summary>
    /// Enable user dependent modification of the previously passed configuration
    /// </summary>
    public void EnableControls()
    {
      // Editing is only enabled once options exist; DisableControls applies regardless.
      if (ImportOptionsBase != null)
      {
        _ImportOptionsControl.IsModifiable = true;
      }
    }

    /// <summary>
    /// Control will show the configuration for the parameter list
    /// </summary>
    public void DisableControls()
    {
      _ImportOptionsControl.IsModifiable = false;
    }

    /// <summary>
    /// Enables loading of files for preview 
    /// </summary>
    public void EnableUserDefinedPreview()
    {
      // Handlers are removed before being added so repeated calls leave exactly one subscription
      // on each control.
      _ImportFileEditBox.Click -= LoadFileButton_Click;
      _ImportFileButton.Click -= LoadFileButton_Click;

      _ImportFileButton.Enabled = true;
      _ImportFileEditBox.ContextMenuStrip = _FileSelectionContextMenuStrip;

      _ImportFileButton.Click += LoadFileButton_Click;
      _ImportFileEditBox.Click += LoadFileButton_Click;
    }

    /// <summary>
    /// Disables loading of files for preview by the user
    /// </summary>
    public void DisableUserDefinedPreview()
    {
      // Removing the context menu also hides the choose and remove file items.
      _ImportFileEditBox.Click -= LoadFileButton_Click;
      _ImportFileButton.Click -= LoadFileButton_Click;
      _ImportFileButton.Enabled = false;
      _ImportFileEditBox.ContextMenuStrip = null;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The source and edit box are cleared first, so null simply drops the preview source, and a
    /// failure below leaves the box empty.
    /// </summary>
    private void SetImportSource(IInputSource inputSource)
    {
      _InputSource = null;
      _ImportFileEditBox.Text = string.Empty;
      if (inputSource == null)
      {
        return;
      }

      try
      {
        _InputSource = inputSource;
        _ImportFileEditBox.Text = _InputSource.GetSourceFullName() ?? string.Empty;
      }
      catch (ReservationFailedException ex)
      {
        _Log.Error("Error reserving import file: " + inputSource.GetSourceFullName(), ex);
        System.Windows.Forms.MessageBox.Show(this,
                        ResourceHelper.Format<Resources>("FileAlreadyInUseMessage", inputSource.GetSourceFullName(), Environment.NewLine),
                        ResourceHelper.Get<Resources>("FailedToOpenFileCaption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Set by SetImportSource and LoadExamplePreviewFile; null means no preview, which
    /// ParseFileInternal turns into ClearPreview.
    /// </summary>
    private IInputSource _InputSource;
    private ImportParserFactory _ImportParserFactory;
    private AbstractInspectionPlanModel _Model;
    /// <summary>
    /// Offline model bound to the tree; rebuilt whenever the tree must show a new plan, and read by
    /// the double-click handler to get the node's entity.
    /// </summary>
    private OfflineInspectionPlanModel _ImportModel;

    /// <summary>
    /// Rebuilds the tree model from the previous parse's plan using the host model's configuration
    /// and catalogs, and pushes the current options into the options control; does nothing before
    /// Initialize has stored a model.
    /// </summary>
    private void UpdateParserOptionsUI()
    {
      if (_Model != null)
      {
        _ImportModel = new OfflineInspectionPlanModel(_Model.QualityDatabaseFactory, _Model.Configuration);
        _ImportModel.AddRange(_ImportInspectionPlan.Select(e => e.ToSimpleInspectionPlanEntity(_Model.Configuration, _Model.Catalogs)));

        // Detached while assigning ImportOptions so the assignment does not trigger
        // ImportOptionsGUIInput and a parse.
        _ImportOptionsControl.RemoveHandler(ImportOptionsGUIService.ImportOptionsGUIInputEvent, _EventHandler);
        _ImportOptionsControl.ImportOptions = ImportOptionsBase;
        _ImportOptionsControl.AddHandler(ImportOptionsGUIService.ImportOptionsGUIInputEvent, _EventHandler);

        _InspectionPlanTreeView.DefaultRootName = _InputSource != null ? _InputSource.GetSourceName() : ResourceHelper.Get<Resources>("NoPreviewSelectedLabel");
        _InspectionPlanTreeView.Model = _ImportModel;
      }
    }

    /// <summary>
    /// Any user edit in the options control reparses, refreshes the text so an encoding change
    /// takes effect, and forwards the routed event args to ImportOptionsChanged subscribers.
    /// </summary>
    private void ImportOptionsGUIInput(object sender, RoutedEventArgs e)
    {
      ParseFile();
      FillTextEdit();
      OnImportOptionsChanged(e);
    }

    private void ParseFile()
    {
      // Wait cursor for the duration of the parse; finally restores it even when parsing throws.
      Cursor = System.Windows.Forms.Cursors.WaitCursor;
      try
      {
        ParseFileInternal();
      }
      catch (Exception ex)
      {
        // Any parse failure is shown to the user and the source is dropped; PreviewFileChanged
        // then reruns ParseFile, which with no source goes to ClearPreview.
        _Log.Error("Error reading import file: " + _InputSource.GetSourceFullName(), ex);
        System.Windows.Forms.MessageBox.Show(this,
                        ResourceHelper.Format<Resources>("FileInvalidMessage", Environment.NewLine + Environment.NewLine, ex.Message),
                        ResourceHelper.Get<Resources>("FailedToParseFileCaption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
        SetImportSource(null);
        PreviewFileChanged();
      }
      finally
      {
        Cursor = System.Windows.Forms.Cursors.Default;
      }
    }

    private void ParseFileInternal()
    {
      // With no model, options or source there is nothing to parse, so the preview is reset.
      if (_Model == null || ImportOptionsBase == null || _InputSource == null)
      {
        ClearPreview();
        return;
      }

      _ImportMessages.Clear();
      // Null marks that no step has produced data yet, for the merge loop below.
      _DataImage = null;

      // Only the file name part of the edit box text is kept, as the title for the message dialog.
      _Filename = System.IO.Path.GetFileName(_ImportFileEditBox.Text);

      var format = ImportOptionsBase.ImportFormat;
      // All parser messages collect in this log; a null format is named as unknown.
      var previewLog = new ImportLog(ImportLogType.Info, ResourceHelper.Format<ImportState>("ParserMessage", format?.ToString() ?? "unknown format"));

      var facade = _ImportParserFactory.CreateImportParser(new List<IInputSource>{_InputSource}, ImportOptionsBase.GetParserOptions());

      DataImage tmpImage;
      // The parser is stepped until it returns an empty image. The first non-empty image becomes
      // the result and later ones are merged into it, so three data steps and then an empty one
      // give the first image plus the data of the second and third.
      while (!(tmpImage = facade.ImportStep(_ImportContext ,PreviewHints,previewLog)).IsEmpty())
      {
        if (_DataImage == null)
        {
          _DataImage = tmpImage;
        }
        else
        {
          _DataImage.AddDataFromImage(tmpImage);
        }
      }

      // A parser that produced nothing still leaves a non-null image so the merge steps and
      // highlighting below can run.
      if (_DataImage == null)
      {
        _DataImage = DataImage.Empty;
      }

      if (!previewLog.IsEmpty())
      {
        _ImportMessages.Add(previewLog);
      }

      var mergeLog = new ImportLog(ImportLogType.Merge, ResourceHelper.Get<ImportState>("CheckConfigurationMessage"));

      // Catalog options derived from the image, the host catalogs and the merge options drive both
      // clean-up and fallback values; their messages go to a separate merge log.
      var options = ImportState.GetCatalogOptionsInformation(_DataImage, _Model.Catalogs, ImportOptionsBase.MergeOptions.GetCatalogsOptions(), ImportOptionsBase.MergeOptions.NewCatalogsAreExtendable);

      ImportState.CleanUpDataImage(_DataImage, _Model.Configuration, _Model.Catalogs, options, mergeLog);
      ImportState.ApplyFallbackValues(_DataImage, ImportOptionsBase.MergeOptions.GetAttributeFallbackValues(), _ImportContext, options, mergeLog);

      if (!mergeLog.IsEmpty())
      {
        _ImportMessages.Add(mergeLog);
      }

      // Plan and measurement lists are replaced, not appended, so they reflect only this parse.
      _ImportInspectionPlan.Clear();
      _ImportInspectionPlan.AddRange(_DataImage.InspectionPlan);
      _Measurements.Clear();
      _Measurements.AddRange(_DataImage.Measurements);

      // Unlike UpdateParserOptionsUI, the tree model here uses the image's own configuration and
      // catalogs.
      _ImportModel = new OfflineInspectionPlanModel(_Model.QualityDatabaseFactory, _DataImage.Configuration);
      _ImportModel.AddRange(_ImportInspectionPlan.Select(e => e.ToSimpleInspectionPlanEntity(_DataImage.Configuration, _DataImage.Catalogs)));

      _InspectionPlanTreeView.Model = _ImportModel;

      // Builds a new KeywordHighlighter from the image, which also drops the styling of the
      // previous selection.
      ApplyHighlighting();

      if (_ImportMessages.Count > 0)
      {
        // Picks the greatest LogState among the kept logs; a value outside the three cases leaves
        // the previous icon.
        switch (_ImportMessages.OrderByDescending(m => m.LogState).Select(m => m.LogState).First())
        {
          case LogState.Error:
            _InfoButton.Image = Icons16.error;
            break;
          case LogState.Warning:
            _InfoButton.Image = Icons16.warning;
            break;
          case LogState.Information:
            _InfoButton.Image = Icons16.info;
            break;
        }
      }

      _InfoButton.Enabled = _ImportMessages.Count > 0;
      // Reload is available after any completed parse; ClearPreview turns it off again.
      _ReloadButton.Enabled = true;
    }

    /// <summary>
    /// Resets every preview output: messages, name, image, lists and the tree, which gets an empty
    /// model on the host configuration; reads _Model, so it needs Initialize first.
    /// </summary>
    private void ClearPreview()
    {
      _ImportMessages.Clear();
      _Filename = string.Empty;
      _DataImage = null;
      _ImportInspectionPlan.Clear();
      _Measurements.Clear();
      _ImportModel = new OfflineInspectionPlanModel(_Model.QualityDatabaseFactory, _Model.Configuration);
      _ImportModel.AddRange(_ImportInspectionPlan.Select(e => e.ToSimpleInspectionPlanEntity(_Model.Configuration, _Model.Catalogs)));
      _InspectionPlanTreeView.Model = _ImportModel;

      // The info button returns to the neutral icon and is disabled because no messages remain.
      _InfoButton.Image = Icons16.info;
      _InfoButton.Enabled = false;

      _ReloadButton.Enabled = false;
    }

    #region Event Handling Methods

    /// <summary>
    /// Remove-file menu item: drops the source, which clears the tree and empties the editor.
    /// </summary>
    private void RemovePreviewButton_Click(object sender, EventArgs e)
    {
      SetImportSource(null);
      PreviewFileChanged();
    }

    /// <summary>
    /// Handlers are detached while the dialog runs so clicks arriving during this handler do not
    /// start it again; they are reattached at the end.
    /// </summary>
    private void LoadFileButton_Click(object sender, EventArgs e)
    {
      _ImportFileEditBox.Click -= LoadFileButton_Click;
      _ImportFileButton.Click -= LoadFileButton_Click;

      if (ImportOptionsBase != null)
      {
        try
        {
          var importFormat = ImportOptionsBase.ImportFormat;
          var filter = new System.Text.StringBuilder();
          // With more than one extension a combined entry comes first. For .csv and .txt with
          // description D the filter is "<all supported> (*.csv;*.txt)|*.csv;*.txt;|D (*.csv)|
          // *.csv|D (*.txt)| *.txt|<all files> (*.*)|*.*".
          if (importFormat.FormatInformation.StandardFileExtensions.Count > 1)
          {
            filter.Append(ResourceHelper.Get<Resources>("AllSupportedFilesFilter")).Append(" (");
            foreach (string extension in importFormat.FormatInformation.StandardFileExtensions)
            {
              filter.Append("*").Append(extension).Append(";");
            }
            // Drops the trailing semicolon from the displayed list only; the pattern part keeps
            // it.
            filter.Remove(filter.Length - 1, 1);
            filter.Append(")|");
            foreach (string extension in importFormat.FormatInformation.StandardFileExtensions)
            {
              filter.Append("*").Append(extension).Append(";");
            }
            filter.Append("|");
          }
          foreach (string extension in importFormat.FormatInformation.StandardFileExtensions)
          {
            filter.Append(importFormat.FormatInformation.Description).Append(" (*").Append(extension).Append(")| *").Append(extension).Append("|");
          }
          filter.Append(ResourceHelper.Get<Resources>("AllFilesFilter")).Append(" (*.*)|*.*");
          using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog
                                                               {
                                                                 Title = ResourceHelper.Get<Resources>("OpenMeasFile_Caption"),
                                                                 Filter = filter.ToString()
                                                               })
          {
            // The first standard extension is added to names typed without one.
            if (importFormat.FormatInformation.StandardFileExtensions.Count > 0)
            {
              dialog.DefaultExt = importFormat.FormatInformation.StandardFileExtensions.First();
              dialog.AddExtension = true;
            }

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
              // The chosen path goes through SetImportSource, which clears and refills the edit
              // box and handles reservation failures.
              _ImportFileEditBox.Text = dialog.FileName;
              var source = new FileInputSource(_ImportFileEditBox.Text, true);
              SetImportSource(source);
              PreviewFileChanged();
            }
          }
        }
        catch (InvalidEnumArgumentException)
        {
          //May occur if the import format is unknown
        }
      }
      else
      {
        System.Windows.Forms.MessageBox.Show(this,
                        ResourceHelper.Get<Resources>("SelectParserInfoMessage"),
                        ResourceHelper.Get<Resources>("OpenMeasFile_Caption"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
      }

      _ImportFileEditBox.Click += LoadFileButton_Click;
      _ImportFileButton.Click += LoadFileButton_Click;
    }

    /// <summary>
    /// Central refresh for a changed source: root label, parse, then text. The text is read after
    /// parsing, so a parse failure that drops the source also leaves the editor empty.
    /// </summary>
    private void PreviewFileChanged()
    {
      _InspectionPlanTreeView.DefaultRootName = _InputSource != null ? _InputSource.GetSourceName() : ResourceHelper.Get<Resources>("NoPreviewSelectedLabel");

      ParseFile();
      FillTextEdit();
    }

    /// <summary>
    /// Loads example files requested by the options control; unlike SetImportSource it assigns
    /// _InputSource directly, so no reservation handling runs.
    /// </summary>
    private void LoadExamplePreviewFile(ImportOptionsPreviewFileMessage message)
    {
      // A missing example path is reported and the current source is kept.
      if (message.FilePath == null)
      {
        System.Windows.Forms.MessageBox.Show(this,
          ResourceHelper.Get<Resources>("NoExamplePreviewFile"),
          ResourceHelper.Get<Resources>("NoExamplePreviewFile_Caption"),
          MessageBoxButtons.OK,
          MessageBoxIcon.Error);
        return;
      }

      _InputSource = new FileInputSource(message.FilePath, true);
      _ImportFileEditBox.Text = message.FilePath;

      PreviewFileChanged();
    }

    /// <summary>
    /// Shows the whole source text decoded with the encoding selected in the options control;
    /// binary formats, no options or no source give an empty editor, and a read failure shows an
    /// error text instead of throwing.
    /// </summary>
    private void FillTextEdit()
    {
      string text = "";
      if (ImportOptionsBase != null && _InputSource != null && !ImportOptionsBase.ImportFormat.FormatInformation.IsBinaryFormat)
      {
        try
        {
          using (var reader = new System.IO.StreamReader(_InputSource.GetInputAsStream(), _ImportOptionsControl.CurrentFileEncoding))
          {
            text = reader.ReadToEnd();
          }
        }
        catch (Exception)
        {
          text = ResourceHelper.Format<Resources>("ErrorReadingMeasFile", _ImportFileEditBox.Text);
        }
      }

      _CurrentFileTextEditor.Text = text;
    }

    /// <summary>
    /// The detail dialog is created on first use and reused.
    /// </summary>
    private void InspectionPlanTreeView_ItemDoubleClickEvent(object sender, EventArgs e)
    {
      if (_InspectionPlanItemDetailDialog == null)
      {
        _InspectionPlanItemDetailDialog = new InspectionPlanItemDetailDialog();
      }

      // Details are only shown for exactly one selected path whose item exists in the last parsed
      // image.
      if (_InspectionPlanTreeView.SelectedPaths != null && _InspectionPlanTreeView.SelectedPaths.Length == 1)
      {

        var selectedPath = _InspectionPlanTreeView.SelectedPaths[0];

        var selectedItem = _DataImage?.InspectionPlan[selectedPath];

        if (selectedItem != null)
        {
          // Passes the tree configuration and entity together with the image configuration,
          // falling back to the tree configuration when the image has none, plus the raw parsed
          // item.
          _InspectionPlanItemDetailDialog.Initialize(_ImportModel.Configuration,
            _ImportModel[selectedPath],
            _DataImage.Configuration ?? _ImportModel.Configuration,
            selectedItem);

          _InspectionPlanItemDetailDialog.ShowDialog(this);
        }
      }
    }

    private ImportMessageDialog _ImportMessageDialog;

    /// <summary>
    /// The message dialog is created once and reinitialised with the current logs and file name on
    /// each click; with no logs the click does nothing.
    /// </summary>
    private void InfoButton_Click(object sender, EventArgs e)
    {
      if (_ImportMessages.Count > 0)
      {
        if (_ImportMessageDialog == null)
        {
          _ImportMessageDialog = new ImportMessageDialog();
        }
        _ImportMessageDialog.Initialize(_ImportMessages, _Filename);
        _ImportMessageDialog.ShowDialog(this);
      }
    }

    /// <summary>
    /// Reload rereads and reparses the current source, picking up changes made to the file since
    /// the last parse.
    /// </summary>
    private void ReloadButton_Click(object sender, EventArgs eventArgs)
    {
      PreviewFileChanged();
    }

    #endregion

    #region Raise Events

    /// <summary>
    /// Selecting a tree node restyles its text positions and scrolls to the first one.
    /// </summary>
    private void InspectionPlanTreeView_SelectionChanged(object sender, EventArgs e)
    {
      UpdateSelectedPathHighlights(true);
    }

    /// <summary>
    /// Event Handler. Raised when import options for the selected import format have changed
    /// </summary>
    public event EventHandler ImportOptionsChanged;

    /// <summary>Raises the <see
    /// cref="E:ImportOptionsChanged" /> event.</summary>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void OnImportOptionsChanged(EventArgs e)
    {
      ImportOptionsChanged?.Invoke(this, e);
    }

    #endregion Raise Events

    /// <summary>
    /// Indexes the image's keywords and entity highlight positions, then makes this highlighter the
    /// editor's only line transformer so highlighters from earlier parses stop coloring.
    /// </summary>
    private void ApplyHighlighting()
    {
      _Highlighter = new KeywordHighlighter(_DataImage.Keywords, _DataImage.Highlightings);

      _Viewmodel?.SetKeywords(_Highlighter.KeyWordLocations.Values.Select(v => v.Key));

      _CurrentFileTextEditor.TextArea.TextView.LineTransformers.Clear();
      _CurrentFileTextEditor.TextArea.TextView.LineTransformers.Add(_Highlighter);
    }

    /// <summary>
    /// Redraw makes the editor run its line transformers again so style changes in the highlighter
    /// show.
    /// </summary>
    private void UpdateSelectedKeywordHighlights()
    {
      if (_DataImage?.Keywords == null || _Highlighter == null){ return; }
      
      _CurrentFileTextEditor.TextArea.TextView.Redraw();
    }

    /// <summary>
    /// Only acts once a parse has produced keywords and a highlighter.
    /// </summary>
    private void UpdateSelectedPathHighlights(bool scrollIntoView)
    {
      if (_DataImage?.Keywords == null || _Highlighter == null){ return; }

      HighlightSelectedInspectionPlanItem(scrollIntoView);

      _CurrentFileTextEditor.TextArea.TextView.Redraw();
    }

    /// <summary>
    /// Collects definition and measurement positions of every selected item through its Uuid in the
    /// image's highlightings; items without an entry contribute nothing.
    /// </summary>
    private void HighlightSelectedInspectionPlanItem(bool scrollIntoView)
    {
      if (_InspectionPlanTreeView?.SelectedPaths == null || _DataImage?.Keywords == null){ return; }

      var subItems = new List<FilePositionInfo>();
      var measurementItems = new List<FilePositionInfo>();

      bool highlightFound = false;
      foreach (var selectedInspectionPlanItem in _InspectionPlanTreeView.SelectedPaths)
      {
        var item = _DataImage.InspectionPlan[selectedInspectionPlanItem];
        EntityHighlightInformation itemHighlights;
        if (item != null && _DataImage.Highlightings.TryGetValue(item.Uuid, out itemHighlights))
        {
          subItems.AddRange(itemHighlights.DefinitionPositions);
          measurementItems.AddRange(itemHighlights.MeasurementValuePositions);

          // Scrolling only follows definition positions; measurement positions alone do not
          // scroll.
          if (itemHighlights.DefinitionPositions.Count > 0)
          {
            highlightFound = true;
          }
        }
      }

      // Previous styling is reset first; measurement styling is applied after selection, so a
      // start offset in both lists ends as Measurement.
      _Highlighter.ClearHighlights();
      _Highlighter.Highlight(subItems, KeywordHighlighter.Style.Selection);
      _Highlighter.Highlight(measurementItems, KeywordHighlighter.Style.Measurement);

      _Viewmodel?.ClearHighlight();
      _Viewmodel?.Highlight(subItems, CellType.Selection);
      _Viewmodel?.Highlight(measurementItems, CellType.Measurement);

      if (scrollIntoView && highlightFound)
      {
        // Scrolls to the line of the first collected definition position.
        ScrollIntoView(subItems.FirstOrDefault());
      }
    }

    private void ScrollIntoView(FilePositionInfo position)
    {
      _CurrentFileTextEditor.ScrollToLine(position.LineNumber);
    }

    #region Dispose

    /// <summary><see cref="System.Windows.Forms.UserControl.Dispose(bool)" /></summary>
    protected override void Dispose(bool disposing)
    {
      // Dropping the input source releases this control's reference before the designer components
      // are disposed.
      if (disposing)
      {
        SetImportSource(null);
        components?.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #endregion

    private void _OptionsPanel_Paint(object sender, PaintEventArgs e)
    {

    }

    #region Designer

    private System.ComponentModel.IContainer components;
    private SplitContainer _OuterSplitContainer;
    private SplitContainer _InnerSplitContainer;
    private ElementHost _InspectionPlanTreeViewelementHost;
    private InspectionPlanTreeView _InspectionPlanTreeView;
    private System.Windows.Forms.Button _InfoButton;
    private System.Windows.Forms.TextBox _ImportFileEditBox;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.Panel _RichTextPanel;
    private System.Windows.Forms.Panel _OptionsPanel;
    private ContextMenuStrip _FileSelectionContextMenuStrip;
    private ToolStripMenuItem _ChooseFileMenuItem;
    private ToolStripMenuItem _RemoveFileMenuItem;
    private TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.Button _ReloadButton;
    private System.Windows.Forms.Button _ImportFileButton;

    /// <summary>
    /// Designer layout: the outer split holds the options panel in its first panel and, in its
    /// second, the file row (label, path box, choose, reload, info) together with an inner split of
    /// tree and source text. The path box, choose button and choose menu item all invoke
    /// LoadFileButton_Click.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      System.Windows.Forms.Label label2;
      var resources = new ComponentResourceManager(typeof(ParserOptionConfigurationControl));
      _OuterSplitContainer = new SplitContainer();
      _OptionsPanel = new System.Windows.Forms.Panel();
      tableLayoutPanel1 = new TableLayoutPanel();
      _ImportFileEditBox = new System.Windows.Forms.TextBox();
      _FileSelectionContextMenuStrip = new ContextMenuStrip(components);
      _ChooseFileMenuItem = new ToolStripMenuItem();
      _RemoveFileMenuItem = new ToolStripMenuItem();
      _ImportFileButton = new System.Windows.Forms.Button();
      _ReloadButton = new System.Windows.Forms.Button();
      _InfoButton = new System.Windows.Forms.Button();
      _InnerSplitContainer = new SplitContainer();
      _InspectionPlanTreeViewelementHost = new ElementHost();
      _InspectionPlanTreeView = new InspectionPlanTreeView();
      _RichTextPanel = new System.Windows.Forms.Panel();
      toolTip1 = new System.Windows.Forms.ToolTip(components);
      label2 = new System.Windows.Forms.Label();
      ((ISupportInitialize)_OuterSplitContainer).BeginInit();
      _OuterSplitContainer.Panel1.SuspendLayout();
      _OuterSplitContainer.Panel2.SuspendLayout();
      _OuterSplitContainer.SuspendLayout();
      tableLayoutPanel1.SuspendLayout();
      _FileSelectionContextMenuStrip.SuspendLayout();
      ((ISupportInitialize)_InnerSplitContainer).BeginInit();
      _InnerSplitContainer.Panel1.SuspendLayout();
      _InnerSplitContainer.Panel2.SuspendLayout();
      _InnerSplitContainer.SuspendLayout();
      SuspendLayout();
      // 
      // label2
      // 
      resources.ApplyResources(label2, "label2");
      label2.Name = "label2";
      // 
      // _OuterSplitContainer
      // 
      resources.ApplyResources(_OuterSplitContainer, "_OuterSplitContainer");
      _OuterSplitContainer.FixedPanel = FixedPanel.Panel1;
      _OuterSplitContainer.Name = "_OuterSplitContainer";
      _OuterSplitContainer.Panel1.Controls.Add(_OptionsPanel);
      _OuterSplitContainer.Panel2.Controls.Add(tableLayoutPanel1);
      _OuterSplitContainer.Panel2.Controls.Add(_InnerSplitContainer);
      // 
      // _OptionsPanel
      // 
      resources.ApplyResources(_OptionsPanel, "_OptionsPanel");
      _OptionsPanel.Name = "_OptionsPanel";
      _OptionsPanel.Paint += _OptionsPanel_Paint;
      // 
      // tableLayoutPanel1
      // 
      resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
      tableLayoutPanel1.Controls.Add(label2, 0, 0);
      tableLayoutPanel1.Controls.Add(_ImportFileEditBox, 1, 0);
      tableLayoutPanel1.Controls.Add(_ImportFileButton, 2, 0);
      tableLayoutPanel1.Controls.Add(_ReloadButton, 3, 0);
      tableLayoutPanel1.Controls.Add(_InfoButton, 4, 0);
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      // 
      // _ImportFileEditBox
      // 
      resources.ApplyResources(_ImportFileEditBox, "_ImportFileEditBox");
      _ImportFileEditBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
      _ImportFileEditBox.ContextMenuStrip = _FileSelectionContextMenuStrip;
      _ImportFileEditBox.Name = "_ImportFileEditBox";
      _ImportFileEditBox.ReadOnly = true;
      _ImportFileEditBox.Click += LoadFileButton_Click;
      // 
      // _FileSelectionContextMenuStrip
      // 
      _FileSelectionContextMenuStrip.Items.AddRange(new ToolStripItem[] { _ChooseFileMenuItem, _RemoveFileMenuItem });
      _FileSelectionContextMenuStrip.Name = "_FileSelectionContextMenuStrip";
      resources.ApplyResources(_FileSelectionContextMenuStrip, "_FileSelectionContextMenuStrip");
      // 
      // _ChooseFileMenuItem
      // 
      _ChooseFileMenuItem.Name = "_ChooseFileMenuItem";
      resources.ApplyResources(_ChooseFileMenuItem, "_ChooseFileMenuItem");
      _ChooseFileMenuItem.Click += LoadFileButton_Click;
      // 
      // _RemoveFileMenuItem
      // 
      _RemoveFileMenuItem.Name = "_RemoveFileMenuItem";
      resources.ApplyResources(_RemoveFileMenuItem, "_RemoveFileMenuItem");
      _RemoveFileMenuItem.Click += RemovePreviewButton_Click;
      // 
      // _ImportFileButton
      // 
      resources.ApplyResources(_ImportFileButton, "_ImportFileButton");
      _ImportFileButton.Name = "_ImportFileButton";
      _ImportFileButton.UseVisualStyleBackColor = true;
      _ImportFileButton.Click += LoadFileButton_Click;
      // 
      // _ReloadButton
      // 
      resources.ApplyResources(_ReloadButton, "_ReloadButton");
      _ReloadButton.Image = Icons16.refresh_update;
      _ReloadButton.Name = "_ReloadButton";
      toolTip1.SetToolTip(_ReloadButton, resources.GetString("_ReloadButton.ToolTip"));
      _ReloadButton.UseVisualStyleBackColor = true;
      _ReloadButton.Click += ReloadButton_Click;
      // 
      // _InfoButton
      // 
      resources.ApplyResources(_InfoButton, "_InfoButton");
      _InfoButton.Image = Icons16.info;
      _InfoButton.Name = "_InfoButton";
      toolTip1.SetToolTip(_InfoButton, resources.GetString("_InfoButton.ToolTip"));
      _InfoButton.UseVisualStyleBackColor = true;
      _InfoButton.Click += InfoButton_Click;
      // 
      // _InnerSplitContainer
      // 
      resources.ApplyResources(_InnerSplitContainer, "_InnerSplitContainer");
      _InnerSplitContainer.FixedPanel = FixedPanel.Panel1;
      _InnerSplitContainer.Name = "_InnerSplitContainer";
      _InnerSplitContainer.Panel1.Controls.Add(_InspectionPlanTreeViewelementHost);
      _InnerSplitContainer.Panel2.Controls.Add(_RichTextPanel);
      // 
      // _InspectionPlanTreeViewelementHost
      // 
      resources.ApplyResources(_InspectionPlanTreeViewelementHost, "_InspectionPlanTreeViewelementHost");
      _InspectionPlanTreeViewelementHost.Name = "_InspectionPlanTreeViewelementHost";
      _InspectionPlanTreeViewelementHost.Child = _InspectionPlanTreeView;
      // 
      // _RichTextPanel
      // 
      resources.ApplyResources(_RichTextPanel, "_RichTextPanel");
      _RichTextPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      _RichTextPanel.Name = "_RichTextPanel";
      // 
      // ParserOptionConfigurationControl
      // 
      Controls.Add(_OuterSplitContainer);
      resources.ApplyResources(this, "$this");
      Name = "ParserOptionConfigurationControl";
      _OuterSplitContainer.Panel1.ResumeLayout(false);
      _OuterSplitContainer.Panel2.ResumeLayout(false);
      _OuterSplitContainer.Panel2.PerformLayout();
      ((ISupportInitialize)_OuterSplitContainer).EndInit();
      _OuterSplitContainer.ResumeLayout(false);
      tableLayoutPanel1.ResumeLayout(false);
      tableLayoutPanel1.PerformLayout();
      _FileSelectionContextMenuStrip.ResumeLayout(false);
      _InnerSplitContainer.Panel1.ResumeLayout(false);
      _InnerSplitContainer.Panel2.ResumeLayout(false);
      ((ISupportInitialize)_InnerSplitContainer).EndInit();
      _InnerSplitContainer.ResumeLayout(false);
      ResumeLayout(false);
    }

    #endregion

    /// <summary>
    /// AvalonEdit line transformer that colors known keyword positions. Positions are indexed by
    /// start offset in KeyWordLocations, which holds each position with its current Style, and by
    /// line number in _LineNumberIndex, so ColorizeLine looks up only the offsets on the line being
    /// drawn.
    /// </summary>
    private class KeywordHighlighter
      : ICSharpCode.AvalonEdit.Rendering.DocumentColorizingTransformer
    {
      public Dictionary<int, KeyValuePair<FilePositionInfo, Style>> KeyWordLocations { get; }

      public KeywordHighlighter(IEnumerable<KeyValuePair<string, FilePositionInfo>> dictionary, Dictionary<Guid, EntityHighlightInformation> entityHighlights)
      {
        KeyWordLocations = new Dictionary<int, KeyValuePair<FilePositionInfo, Style>>();
        _LineNumberIndex = new Dictionary<int, List<int>>();
        // Build keyword index
        foreach (var keyword in dictionary)
        {
          AddToIndices(keyword.Value);
        }

        foreach (var highlight in entityHighlights)
        {
          highlight.Value.DefinitionPositions.ForEach(AddToIndices);
          highlight.Value.MeasurementValuePositions.ForEach(AddToIndices);
        }
      }

      private void AddToIndices(FilePositionInfo positionInfo)
      {
        // A start offset is stored once; a later position with the same start keeps the first
        // entry and its length.
        if (!KeyWordLocations.ContainsKey(positionInfo.Start))
        {
          KeyWordLocations.Add(positionInfo.Start, new KeyValuePair<FilePositionInfo, Style>(positionInfo, Style.Default));
        }

        // The line index gets the start on each call, so a start added twice is listed twice for
        // its line and colored twice.
        var lineNumber = positionInfo.LineNumber;
        if (_LineNumberIndex.ContainsKey(lineNumber))
        {
          _LineNumberIndex[lineNumber].Add(positionInfo.Start);
        }
        else
        {
          _LineNumberIndex.Add(lineNumber, new List<int>());
          _LineNumberIndex[lineNumber].Add(positionInfo.Start);
        }
      }

      protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine line)
      {
        var lineNumber = line.LineNumber;
        // An offset outside the document aborts the remaining highlights of this line only; the
        // exception is swallowed so drawing continues.
        try
        {
          if (_LineNumberIndex.ContainsKey(lineNumber))
          {
            // Entries are drawn in descending Style value, Default then Selection then
            // Measurement, so on overlap the later calls set properties last. Start and Length are
            // used as document offsets.
            foreach (var locationIndex in _LineNumberIndex[lineNumber].OrderByDescending(x => KeyWordLocations[x].Value))
            {
              var locationEntry = KeyWordLocations[locationIndex];
              ChangeLinePart(locationEntry.Key.Start, locationEntry.Key.Start + locationEntry.Key.Length, element =>
              {
                // Measurement is italic blue on light blue, Selection is bold red, and all other
                // positions are bold green.
                Typeface face = element.TextRunProperties.Typeface;
                switch (locationEntry.Value)
                {
                  case Style.Measurement:
                    element.TextRunProperties.SetTypeface(new Typeface(face.FontFamily, FontStyles.Italic, FontWeights.Normal, face.Stretch));
                    element.TextRunProperties.SetForegroundBrush(System.Windows.Media.Brushes.Blue);
                    element.TextRunProperties.SetBackgroundBrush(System.Windows.Media.Brushes.LightBlue);
                    break;
                  case Style.Selection:
                    element.TextRunProperties.SetTypeface(new Typeface(face.FontFamily, FontStyles.Normal, FontWeights.Bold, face.Stretch));
                    element.TextRunProperties.SetForegroundBrush(System.Windows.Media.Brushes.Red);
                    break;
                  default:
                    element.TextRunProperties.SetTypeface(new Typeface(face.FontFamily, FontStyles.Normal, FontWeights.Bold, face.Stretch));
                    element.TextRunProperties.SetForegroundBrush(System.Windows.Media.Brushes.Green);
                    break;
                }
              });
            }
          }
        }
        catch (ArgumentOutOfRangeException)
        {
          // Alignment issues between the editor and the offset calculation
        }
      }

      /// <summary>
      /// Only positions whose start is already indexed are restyled; each restyled start is
      /// recorded so ClearHighlights can return it to Default.
      /// </summary>
      public void Highlight(IEnumerable<FilePositionInfo> positions, Style mode)
      {
        foreach (var keyword in positions)
        {
          if (KeyWordLocations.ContainsKey(keyword.Start))
          {
            KeyWordLocations[keyword.Start] = new KeyValuePair<FilePositionInfo, Style>(keyword, mode);
            _SelectedKeywords.Add(keyword.Start);
          }
        }
        
      }

      /// <summary>
      /// Sets every recorded start back to Default while keeping its position.
      /// </summary>
      public void ClearHighlights()
      {
        foreach (int startLocation in _SelectedKeywords)
        {
          KeyWordLocations[startLocation] = new KeyValuePair<FilePositionInfo, Style>(KeyWordLocations[startLocation].Key, Style.Default);
        }
        
      }

      /// <summary>
      /// The declaration order sets the numeric values that ColorizeLine sorts by.
      /// </summary>
      public enum Style
      {
        Measurement,
        Selection,
        Default
      }

      private readonly Dictionary<int, List<int>> _LineNumberIndex;
      /// <summary>
      /// Start offsets restyled by Highlight.
      /// </summary>
      private readonly List<int> _SelectedKeywords = new List<int>();
    }
  }

}
