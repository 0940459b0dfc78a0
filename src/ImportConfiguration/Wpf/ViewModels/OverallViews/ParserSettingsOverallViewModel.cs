/*
 * Lets the user pick a measurement file, parses it with the current import options, and shows the
 * result as a preview: an inspection plan tree, the raw file text with highlighting, and the
 * collected import messages. The open and reload commands, and a change of configuration, set the
 * input source through SetImportSource and then run PreviewFileChanged. PreviewFileChanged names
 * the tree root, calls ParseFile and reloads the preview text. ParseFile reads the file step by
 * step into _DataImage, checks it against the model's catalogs and configuration, and rebuilds
 * ImportModel for the tree. Selecting a tree item maps it back, through the image's highlightings,
 * to positions in the preview text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Wpf.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views.OverallViews;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.OverallViews
{
	public class ParserSettingsOverallViewModel : ViewModelBase<AbstractInspectionPlanModel>
	{
		/// <summary>
		/// Passed unchanged to every ImportStep call in ParseFileInternal.
		/// </summary>
		private const ImportRequestHints PreviewHints = ImportRequestHints.Measurements | ImportRequestHints.RawData | ImportRequestHints.GenerateHighlightInformation | ImportRequestHints.LimitToInitialPreviewData;
		private static readonly ILog Log = LogManager.GetLogger(nameof(ParserSettingsOverallViewModel));

		#region Import File Settings

		private readonly ImportParserFactory _ImportParserFactory;
		private IImportContext _ImportContext;

		/// <summary>
		/// Emptied and refilled by each parse, and by ClearPreview. CreateImportModel builds the
		/// tree entities from it.
		/// </summary>
		private readonly DataService.Rest.InspectionPlanCollection _ImportInspectionPlan = new DataService.Rest.InspectionPlanCollection();

		/// <summary>
		/// Holds at most one parsing log and one preprocessing log from the last parse, each added
		/// only when it has entries. Its count enables ShowImportMessagesCommand.
		/// </summary>
		private readonly List<ImportLog> _ImportMessages = new List<ImportLog>();

		#endregion

		#region Properties

		#region Import Settings

		private IInputSource _InputSource;

		/// <summary>
		/// Set to null at the start of each parse. It ends as the merged step images or
		/// DataImage.Empty, or stays null after ClearPreview, which is why the handlers below check
		/// it for null.
		/// </summary>
		private DataImage _DataImage = new DataImage();

		#endregion

		#region Parser Settings

		private ImportOptionsBase _ImportOptionsBase;

		public ICommand OpenFileCommand => new RelayCommand(ExecuteOpenFileCommand);

		private object _CurrentParserOptions;

		public object CurrentParserOptions
		{
			get
			{
				return _CurrentParserOptions;
			}
			set
			{
				Set(ref _CurrentParserOptions, value);
			}
		}

		private string _FilePath;

		public string FilePath
		{
			get
			{
				return _FilePath;
			}
			set
			{
				Set(ref _FilePath, value);
			}
		}

		private bool _ShowFilePreview;

		public bool ShowFilePreview
		{
			get
			{
				return _ShowFilePreview;
			}
			set
			{
				Set(ref _ShowFilePreview, value);
			}
		}

		#endregion

		#region Import Preview

		public int ImportMessagesCount
		{
			get
			{
				return _ImportMessages.Count;
			}
		}

		private ImportMessagesState _ImportMessagesState;

		public ImportMessagesState ImportMessagesState
		{
			get
			{
				return _ImportMessagesState;
			}
			set
			{
				Set(ref _ImportMessagesState, value);
			}
		}

		private string _ImportPreviewText;

		public string ImportPreviewText
		{
			get
			{
				return _ImportPreviewText;
			}
			set
			{
				Set(ref _ImportPreviewText, value);
			}
		}

		private ImportPreviewHighlighter _ImportPreviewHighlighter;

		public ImportPreviewHighlighter ImportPreviewHighlighter
		{
			get
			{
				return _ImportPreviewHighlighter;
			}
			set
			{
				Set(ref _ImportPreviewHighlighter, value);
			}
		}

		/// <summary>
		/// Enabled only while FilePath is non-empty. SetImportSource resets FilePath to empty
		/// whenever the source is dropped.
		/// </summary>
		public ICommand ReloadFileCommand => new RelayCommand(ExecuteReloadFileCommand, () => !FilePath.IsNullOrEmpty());

		/// <summary>
		/// Enabled only when the last parse left at least one log.
		/// </summary>
		public ICommand ShowImportMessagesCommand => new RelayCommand(ExecuteShowImportMessagesCommand, () => ImportMessagesCount > 0);

		#endregion

		#region ParserSettingsGroup

		private ParserSettingGroup _ParserSettingGroup;

		public ParserSettingGroup ParserSettingGroup
		{
			get
			{
				return _ParserSettingGroup;
			}
			set
			{
				// Set returns true only when the value actually changed, so the dependent flags
				// are raised only then.
				if (Set(ref _ParserSettingGroup, value))
				{
					RaisePropertyChanged(nameof(HasValidParserSettingGroup));
					RaisePropertyChanged(nameof(HasParserSettingGroupValidContent));
				}
			}
		}

		public bool HasValidParserSettingGroup
		{
			get
			{
				return ParserSettingGroup != null;
			}
		}

		public bool HasParserSettingGroupValidContent
		{
			get
			{
				return ParserSettingGroup != null && ParserSettingGroup.Any();
			}
		}

		#endregion

		#region PreviewTree

		private InspectionPlanTreeView _InspectionPlanTreeView;

		public InspectionPlanTreeView InspectionPlanTreeView
		{
			get
			{
				return _InspectionPlanTreeView;
			}
			set
			{
				Set(ref _InspectionPlanTreeView, value);
			}
		}

		private OfflineInspectionPlanModel _ImportModel;

		public OfflineInspectionPlanModel ImportModel
		{
			get
			{
				return _ImportModel;
			}
			set
			{
				Set(ref _ImportModel, value);
			}
		}

		#endregion

		#region Binding

		/// <summary>
		/// Handlers are attached before the first preview runs. With no file chosen yet,
		/// ParseFileInternal takes the ClearPreview path, so the tree shows the model's
		/// configuration with an empty plan under the placeholder root name.
		/// </summary>
		public ParserSettingsOverallViewModel(AbstractInspectionPlanModel model, IImportContext context, ImportOptionsBase options, ImportParserFactory factory, IMessenger messenger)
			: base(model, messenger)
		{
			_ImportContext = context;
			_ImportParserFactory = factory;

			InspectionPlanTreeView = new InspectionPlanTreeView
			{
				BorderThickness = new Thickness(0),
				ShowRawDataOverlays = false,
				MultiSelect = false,
				ShowCheckBoxes = false
			};
			InspectionPlanTreeView.SelectionChanged += InspectionPlanTreeView_SelectionChanged;
			InspectionPlanTreeView.ItemDoubleClickEvent += InspectionPlanTreeView_ItemDoubleClickEvent;

			SetConfigurationInternal(context, options);
			PreviewFileChanged();
		}

		public bool HasValidImportOptions
		{
			get
			{
				return ImportOptionsBase != null;
			}
		}

		public ImportOptionsBase ImportOptionsBase
		{
			get
			{
				return _ImportOptionsBase;
			}

			// Private, so options change only through SetConfigurationInternal.
			private set
			{
				if (Set(ref _ImportOptionsBase, value))
				{
					RaisePropertyChanged(nameof(HasValidImportOptions));
				}
			}
		}

		private bool _IsImportPreviewModified;

		public bool IsImportPreviewModified
		{
			get
			{
				return _IsImportPreviewModified;
			}

			// HighlightSelectedInspectionPlanItem sets this to true and back to false at once, so
			// a bound view receives two change notifications after each highlight update.
			set
			{
				Set(ref _IsImportPreviewModified, value);
			}
		}

		#endregion

		private string _SelectedImportPreviewText;

		public string SelectedImportPreviewText
		{
			get
			{
				return _SelectedImportPreviewText;
			}

			set
			{
				Set(ref _SelectedImportPreviewText, value);
			}
		}

		/// <summary>
		/// Enabled only while some preview text is selected.
		/// </summary>
		public ICommand CopyCommand => new RelayCommand(ExecuteCopyCommand, () => !SelectedImportPreviewText.IsNullOrEmpty());
		#endregion

		#region Messaging

		public IMessenger Messenger
		{
			get
			{
				return MessengerInstance;
			}
		}

		/// <summary>
		/// Execution command from the OpenFileCommand binding. Opens a file selection dialog to get the file info for the import file used in the parser settings.
		/// </summary>
		public void ExecuteOpenFileCommand()
		{
			// Options are required because the dialog filters come from their import format.
			if (ImportOptionsBase != null)
			{
				AbstractImportFormat importFormat = ImportOptionsBase.ImportFormat;
				// The dialog result comes back through the LoadFile callback.
				var message = new OpenFileDialogMessage(LoadFile)
				{
					MultiSelect = false,
					Filters = GetFileFilters(importFormat)
				};
				Messenger.Send(message);
			}
			else
			{
				SendMessage(ResourceHelper.Get<Resources>("OpenMeasurmentFile"), ResourceHelper.Get<Resources>("SelectParserInfoMessage"), MessageBoxImage.Hand);
			}
		}

		public void ExecuteReloadFileCommand()
		{
			// Builds a fresh source for the same path, then re-parses the file and re-reads its
			// text.
			var fileReader = new FileInputSource(FilePath, true);
			SetImportSource(fileReader);
			PreviewFileChanged();
		}

		public void ExecuteShowImportMessagesCommand()
		{
			var viewModel = new ImportLogViewModel();
			// FilePath is passed as the only source name for the log entries.
			viewModel.SetLogEntries(_ImportMessages, new[] { FilePath });
			Messenger.Send(new RequestViewMessage(viewModel));
		}

		public void ExecuteCopyCommand()
		{
			ClipboardSecure.SetText(SelectedImportPreviewText);
		}

		#endregion

		#region Import Functionality

		/// <summary>
		/// When the format is unchanged, the current file is kept and parsed again with the new
		/// options. When the format changed, the internal call has already dropped the file, so
		/// this ParseFile only clears the preview. The preview text is not re-read here.
		/// </summary>
		public void SetConfiguration(IImportContext context, ImportOptionsBase options)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}
			SetConfigurationInternal(context, options);
			ParseFile();
		}

		private void SetConfigurationInternal(IImportContext context, ImportOptionsBase options)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}
			_ImportContext = context;
			if (options != null)
			{
				// On a format change the old file is dropped before the new options are stored.
				// The PreviewFileChanged that follows sees no source and clears the preview.
				if (ImportOptionsBase != null && ImportOptionsBase.ImportFormat != options.ImportFormat)
				{
					SetImportSource(null);
					PreviewFileChanged();
				}
				ImportOptionsBase = options;
			}
			else
			{
				// Null options drop both the options and the file, and clear the preview.
				ImportOptionsBase = null;
				SetImportSource(null);
				PreviewFileChanged();
			}
			// The file preview is shown only for text formats. ReadAndSetImportPreviewText
			// leaves the text empty for binary formats.
			ShowFilePreview = ImportOptionsBase != null && !ImportOptionsBase.ImportFormat.FormatInformation.IsBinaryFormat;
		}

		/// <summary>
		/// Set new import source.
		/// </summary>
		/// <param name="inputSource">New input source for import file</param>
		private void SetImportSource(IInputSource inputSource)
		{
			// The fields are reset first, so returning for null, or failing in the reservation
			// catch, leaves FilePath empty.
			_InputSource = null;
			FilePath = string.Empty;

			if (inputSource == null)
			{
				return;
			}

			try
			{
				_InputSource = inputSource;
				// A null full name is stored as an empty string, which keeps ReloadFileCommand
				// disabled.
				FilePath = _InputSource.GetSourceFullName() ?? string.Empty;
			}
			catch (ReservationFailedException e)
			{
				Log.Error($"Error reserving import file: {inputSource.GetSourceFullName()}", e);
				string message = ResourceHelper.Format<ParserSettingsOverallViewModel>("FileAlreadyInUseMessage", inputSource.GetSourceFullName(), Environment.NewLine);
				string caption = ResourceHelper.Get<ParserSettingsOverallViewModel>("FailedToOpenFileCaption");
				SendMessage(caption, message, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Any exception from parsing, highlighting or state evaluation is shown to the user. The
		/// file is then dropped and the preview rebuilt, and since there is no source, that rebuild
		/// takes the ClearPreview branch.
		/// </summary>
		private void ParseFile()
		{
			try
			{
				ParseFileInternal();
				ApplyHighlighting();
				DetermineAndSetImportMessagesState();
			}
			catch (Exception e)
			{
				Log.Error($"Error reading import file: {_InputSource.GetSourceFullName()}", e);

				string message = ResourceHelper.Format<ParserSettingsOverallViewModel>("FileInvalidMessage", Environment.NewLine + Environment.NewLine, e.Message);
				string caption = ResourceHelper.Get<ParserSettingsOverallViewModel>("FailedToParseFileCaption");
				SendMessage(caption, message, MessageBoxImage.Hand);

				SetImportSource(null);
				PreviewFileChanged();
			}
		}

		private void ParseFileInternal()
		{
			// Without options or a source there is nothing to parse, so the preview is reset
			// instead.
			if (ImportOptionsBase == null || _InputSource == null)
			{
				ClearPreview();
				return;
			}

			_ImportMessages.Clear();
			// Null marks "no image yet", so the loop can tell the first step image from later
			// ones.
			_DataImage = null;

			var format = ImportOptionsBase.ImportFormat;
			var log = new ImportLog(ImportLogType.Parsing, ResourceHelper.Format<ImportState>("ParserMessage", format?.ToString() ?? "unknown format"));

			var parser = _ImportParserFactory.CreateImportParser(new List<IInputSource> { _InputSource }, ImportOptionsBase.GetParserOptions());
			// The parser is stepped until it returns an empty image. For example, steps A, B, then
			// empty leave _DataImage as A with B's data added. If the first step is already empty,
			// the result is DataImage.Empty.
			var image = parser.ImportStep(_ImportContext, PreviewHints, log);

			while (!image.IsEmpty())
			{
				if (_DataImage == null)
				{
					_DataImage = image;
				}
				else
				{
					_DataImage.AddDataFromImage(image);
				}
				image = parser.ImportStep(_ImportContext, PreviewHints, log);
			}

			if (_DataImage == null)
			{
				_DataImage = DataImage.Empty;
			}

			if (!log.IsEmpty())
			{
				_ImportMessages.Add(log);
			}

			var preprocessingLog = new ImportLog(ImportLogType.Preprocessing, ResourceHelper.Get<ImportState>("CheckConfigurationMessage"));

			// The catalog options are computed once and shared by cleanup and fallback. Cleanup
			// runs first, so fallback values are applied to the cleaned image, and both write to
			// the same preprocessing log.
			var catalogOptionsInformation =
				ImportState.GetCatalogOptionsInformation(_DataImage, Model.Catalogs, ImportOptionsBase.MergeOptions.GetCatalogsOptions(), ImportOptionsBase.MergeOptions.NewCatalogsAreExtendable);
			ImportState.CleanUpDataImage(_DataImage, Model.Configuration, Model.Catalogs, catalogOptionsInformation, preprocessingLog);
			ImportState.ApplyFallbackValues(_DataImage, ImportOptionsBase.MergeOptions.GetAttributeFallbackValues(), _ImportContext, catalogOptionsInformation, preprocessingLog);

			if (!preprocessingLog.IsEmpty())
			{
				_ImportMessages.Add(preprocessingLog);
			}

			_ImportInspectionPlan.Clear();
			_ImportInspectionPlan.AddRange(_DataImage.InspectionPlan);

			// The tree is built from the image's own configuration and catalogs, not from the
			// model's.
			CreateImportModel(_DataImage.Configuration, _DataImage.Catalogs);

			// Rebinding the tree shows the newly built model.
			InspectionPlanTreeView.Model = ImportModel;
		}

		private void CreateImportModel(Configuration configuration, CatalogCollection catalogs)
		{
			ImportModel = new OfflineInspectionPlanModel(new NullQualityDatabaseFactory(), configuration);
			// Each plan entity is converted with the given configuration and catalogs before being
			// added.
			ImportModel.AddRange(_ImportInspectionPlan.Select(e => e.ToSimpleInspectionPlanEntity(configuration, catalogs)));
		}
		#endregion

		#region Helper Methods

		public List<FileExtensionFilter> GetFileFilters(AbstractImportFormat importFormat)
		{
			var fileFilters = new List<FileExtensionFilter>();
			// Formats without standard extensions get only the all-files filter. For example, two
			// standard extensions give two filters: "all supported" first, then all files.
			if (importFormat.FormatInformation.StandardFileExtensions.Count > 0)
			{
				string caption = ResourceHelper.Get<ParserSettingsOverallViewModel>("AllSupportedFilesFilter");
				fileFilters.Add(new FileExtensionFilter(caption, importFormat.FormatInformation.StandardFileExtensions.ToArray(), true));
			}

			fileFilters.Add(FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.AllFilesFilter));
			return fileFilters;
		}

		public void LoadFile(bool? result, string[] paths)
		{
			// The dialog must report true and at least one path. Only the first path is used,
			// since multi-select is off.
			if (result.HasValue && result.Value && paths.Any())
			{
				FilePath = paths[0];
				var fileReader = new FileInputSource(FilePath, true);
				SetImportSource(fileReader);
				PreviewFileChanged();
			}
		}

		// Determines the current state(highest priority) of the import process
		private void DetermineAndSetImportMessagesState()
		{
			// With no messages the state is left as it was. Otherwise the largest LogState value
			// present is chosen, and a value other than the three handled also leaves the state
			// unchanged.
			if (_ImportMessages.Count > 0)
			{
				switch (_ImportMessages.OrderByDescending(m => m.LogState).Select(m => m.LogState).First())
				{
					case LogState.Error:
						ImportMessagesState = ImportMessagesState.Error;
						break;
					case LogState.Warning:
						ImportMessagesState = ImportMessagesState.Warning;
						break;
					case LogState.Info:
						ImportMessagesState = ImportMessagesState.Info;
						break;
				}
			}
		}

		private void SendMessage(string caption, string message, MessageBoxImage icon)
		{
			// The dialog is sent with no callback, so it only informs the user.
			var messageBoxMessage = new DialogMessage(message, null)
			{ Icon = icon, Caption = caption };
			Messenger.Send(messageBoxMessage);
		}

		private void ReadAndSetImportPreviewText()
		{
			string previewText = string.Empty;

			// Text is read only for non-binary formats with both options and a source, using the
			// system default encoding. In every other case the preview becomes empty.
			if (ImportOptionsBase != null && _InputSource != null && !ImportOptionsBase.ImportFormat.FormatInformation.IsBinaryFormat)
			{
				try
				{
					using (var reader = new StreamReader(_InputSource.GetInputAsStream(), System.Text.Encoding.Default))
					{
						previewText = reader.ReadToEnd();
					}
				}
				catch (Exception)
				{
					// A read failure puts a localized error text naming the file into the preview
					// instead.
					previewText = ResourceHelper.Format<ParserSettingsOverallViewModel>("ErrorReadingMeasFile", FilePath);
				}
			}

			ImportPreviewText = previewText;
		}

		private void ClearPreview()
		{
			_ImportMessages.Clear();
			_DataImage = null;
			_ImportInspectionPlan.Clear();

			// With no parsed image, the empty tree uses the model's own configuration and
			// catalogs, and the message state falls back to Info.
			CreateImportModel(Model.Configuration, Model.Catalogs);
			InspectionPlanTreeView.Model = ImportModel;
			ImportMessagesState = ImportMessagesState.Info;
		}

		private void PreviewFileChanged()
		{
			// The root name is taken from the current source before parsing, and the text is read
			// after it. If parsing fails, the nested rebuild runs without a source, and this call
			// then reads no text.
			SetInspectionPlannDefaultRootName();
			ParseFile();
			ReadAndSetImportPreviewText();
		}

		#endregion

		#region Highlighting

		private void ApplyHighlighting()
		{
			// After a ClearPreview the image is null, so the previous highlighter is kept.
			if (_DataImage != null)
			{
				ImportPreviewHighlighter = new ImportPreviewHighlighter(_DataImage.Keywords, _DataImage.Highlightings);
			}
		}

		private void ScrollImportPreview(FilePositionInfo position)
		{
			if (position != null)
			{
				var message = new AvalonEditScrollMessage()
				{
					ScrollToLine = position.LineNumber
				};
				Messenger.Send(message);
			}
		}

		private void HighlightSelectedInspectionPlanItem()
		{
			// Both the tree selection and the parsed keywords are needed to map a selection to
			// file positions.
			if (InspectionPlanTreeView?.SelectedPaths == null || _DataImage?.Keywords == null)
			{
				return;
			}

			var definitionPositions = new List<FilePositionInfo>();
			var measurementValuePositions = new List<FilePositionInfo>();
			bool scrollToLine = false;
			foreach (PathInformation pathInformation in InspectionPlanTreeView.SelectedPaths)
			{
				// Tree paths are looked up in the parsed image, and highlightings are keyed by the
				// item's Uuid.
				var item = _DataImage.InspectionPlan[pathInformation];
				if (item != null && _DataImage.Highlightings.TryGetValue(item.Uuid, out var highLighting))
				{
					definitionPositions.AddRange(highLighting.DefinitionPositions);
					measurementValuePositions.AddRange(highLighting.MeasurementValuePositions);

					// Scrolling happens only if at least one item has definition positions. The
					// target is the first definition position collected.
					if (highLighting.DefinitionPositions.Count > 0)
					{
						scrollToLine = true;
					}
				}
			}

			// Old highlights are cleared so that only the current selection is marked: definitions
			// use the selection style and values the measurement style.
			ImportPreviewHighlighter.ClearHighlights();
			ImportPreviewHighlighter.Highlight(definitionPositions, ImportPreviewHighlighter.Style.Selection);
			ImportPreviewHighlighter.Highlight(measurementValuePositions, ImportPreviewHighlighter.Style.Measurement);

			IsImportPreviewModified = true;
			IsImportPreviewModified = false;

			if (scrollToLine)
			{
				ScrollImportPreview(definitionPositions.FirstOrDefault());
			}
		}

		// Event handler for inspection plan item selection
		private void InspectionPlanTreeView_SelectionChanged(object sender, EventArgs e)
		{
			// Makes sure a highlighter exists, since HighlightSelectedInspectionPlanItem uses it
			// without checking for null.
			if (_DataImage?.Keywords == null || ImportPreviewHighlighter == null)
			{
				return;
			}

			HighlightSelectedInspectionPlanItem();
		}

		// Event handler for inspection plan item double click
		private void InspectionPlanTreeView_ItemDoubleClickEvent(object sender, EventArgs e)
		{
			// Only a single selection opens the detail view.
			if (InspectionPlanTreeView.SelectedPaths != null && InspectionPlanTreeView.SelectedPaths.Length == 1)
			{
				var selectedPath = InspectionPlanTreeView.SelectedPaths[0];
				var inspectionPlanBase = _DataImage?.InspectionPlan[selectedPath];

				if (inspectionPlanBase != null)
				{
					// The detail view gets the tree model's entity and configuration. It also gets
					// the parsed entity with the image's configuration, or the tree configuration
					// when the image has none.
					var itemDetailViewModel = new InspectionPlanItemDetailModel(_ImportModel.Configuration, _ImportModel[selectedPath],
						_DataImage.Configuration ?? _ImportModel.Configuration, inspectionPlanBase);

					Messenger.Send(new RequestViewMessage(itemDetailViewModel));
				}
			}
		}

		#endregion

		#region TreeView

		private void SetInspectionPlannDefaultRootName()
		{
			if (_InputSource != null)
			{
				// The source name labels the root, and a localized placeholder is used when no
				// file is loaded.
				InspectionPlanTreeView.DefaultRootName = _InputSource.GetSourceName();
			}
			else
			{
				InspectionPlanTreeView.DefaultRootName = ResourceHelper.Get<ParserSettingsOverallViewModel>("NoPreviewSelectedLabel");
			}
		}

		#endregion
	}
}
