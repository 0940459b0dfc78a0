/*
 * Shows a modal dialog around an embedded parser-options control and lets the user save the
 * control's current options to a file or load options into it. Initialize must run before the
 * dialog is used: it stores the model and import context that LoadImportOptions later needs, and
 * it sets up the embedded control. The tools button opens a context menu, and its Save and Load
 * items call SaveImportOptionsToFile and LoadImportOptions with the file source. Loaded options
 * are applied only when they are valid and match the control's current import format; otherwise an
 * error box names the settings location.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms
{
	public partial class ParserOptionConfigurationDialog : Form
	{
		private AbstractInspectionPlanModel _Model;
		private IImportContext _ImportContext;
		private static readonly ILog _Log = LogManager.GetLogger("ParserOptionConfigurationDialog");

		public ParserOptionConfigurationDialog()
		{
			InitializeComponent();

			this.ApplyDefaultControlFont();
		}

		/// <summary>
		/// Reads straight from the embedded control, so it reflects user edits and any
		/// configuration applied by LoadImportOptions.
		/// </summary>
		public ImportOptionsBase CurrentImportOptions => _ParserOptionConfigurationControl.ImportOptionsBase;

		/// <summary>
		/// Model, context, options and factory must be non-null. The inputSource argument is not
		/// checked and is passed to SetPreviewSource as given. The window title is built from the
		/// options' format description.
		/// </summary>
		public void Initialize(AbstractInspectionPlanModel model, IImportContext context, ImportOptionsBase options, ImportParserFactory factory, IInputSource inputSource)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}
			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}
			if (factory == null)
			{
				throw new ArgumentNullException(nameof(factory));
			}

			_Model = model;
			_ImportContext = context;

			_ParserOptionConfigurationControl.Initialize(model, context, options, factory);
			_ParserOptionConfigurationControl.EnableControls();
			_ParserOptionConfigurationControl.SetPreviewSource(inputSource);

			Text = ResourceHelper.Format<Resources>(nameof(Resources.EditImportSettings), options.ImportFormat.FormatInformation.Description);
		}

		public void EnableUserDefinedPreview()
		{
			_ParserOptionConfigurationControl.EnableUserDefinedPreview();
		}

		public void DisableUserDefinedPreview()
		{
			_ParserOptionConfigurationControl.DisableUserDefinedPreview();
		}

		/// <summary>
		/// Chooses an options source factory for the requested source, then asks it for options for
		/// the control's current import format and applies them.
		/// </summary>
		private void LoadImportOptions(EnumLoadSource source)
		{
			IImportOptionsSourceFactory factory;

			switch (source)
			{
				case EnumLoadSource.LoadDefault:
					factory = new HierarchicDefaultImportOptionsSourceFactory();
					break;
				case EnumLoadSource.LoadFromAncestor:
					// Builds a chain of factories. The model-based factory for the target's parent
					// path is added before the defaults factory. At the root path, Parent() is
					// never called and only the defaults factory is added.
					var hierarchicImportOptionsSourceFactory = new HierarchicImportOptionsSourceFactory();
					factory = hierarchicImportOptionsSourceFactory;

					if (_ImportContext.GetTargetPath() != PathInformation.Root)
					{
						var inspectionPlanModelImportOptionsSourceFactory = new InspectionPlanModelImportOptionsSourceFactory(_ImportContext.GetTargetPath().Parent(), _Model);
						hierarchicImportOptionsSourceFactory.AddFactory(inspectionPlanModelImportOptionsSourceFactory);
					}

					var hierarchicDefaultImportOptionsSourceFactory = new HierarchicDefaultImportOptionsSourceFactory();
					hierarchicImportOptionsSourceFactory.AddFactory(hierarchicDefaultImportOptionsSourceFactory);

					break;
				case EnumLoadSource.LoadFromFile:
					var openFileDialog = new OpenFileDialog
					{
						Title = ResourceHelper.Get<Resources>(nameof(Resources.OpenParserOptions_Caption)),
						DefaultExt = ".ImportOptions",
						AddExtension = true,
						Filter = GetParserOptionsFilterString()
					};

					// The dialog is disposed when the block exits. The break inside the using
					// block leaves the switch only after an OK result, so factory is always
					// assigned when it is used below.
					using (openFileDialog)
					{
						if (openFileDialog.ShowDialog(this) == DialogResult.OK)
						{
							factory = new FileImportOptionsSourceFactory(openFileDialog.FileName);
							break;
						}
					}

					// If the dialog was cancelled we immediatly return
					return;
				default:
					throw new InvalidOperationException("Unknown enumeration value: " + source);
			}

			// settingsLocation stays null after a successful load. Every failure path sets it
			// before the error message reads it.
			var loadSuccessful = true;
			IImportSettingsLocation settingsLocation = null;

			try
			{
				var currentImportFormat = _ParserOptionConfigurationControl.ImportOptionsBase.ImportFormat;
				var source2 = factory.CreateImportOptionsSource(currentImportFormat);
				// Options stored for another format are rejected, even when they are valid.
				if (source2.IsValidConfiguration() && source2.GetConfigurationFormat() == currentImportFormat)
				{
					_ParserOptionConfigurationControl.SetConfiguration(_ImportContext, source2.CopyImportOptions());
				}
				else
				{
					loadSuccessful = false;
					settingsLocation = source2.GetSettingsLocation();
				}
			}
			catch (ImportOptionsReadException e)
			{
				loadSuccessful = false;
				settingsLocation = e.Location;
			}

			if (!loadSuccessful)
			{
				var message = ResourceHelper.Format<Resources>(nameof(Resources.OpenParserOptionsFailed_Message), settingsLocation.GetLocationFileDescription());

				MessageBox.Show(this, message, ResourceHelper.Get<Resources>(nameof(Resources.OpenParserOptionsFailed_Caption)), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void SaveImportOptionsToFile()
		{
			var saveFileDialog = new SaveFileDialog
			{
				Title = ResourceHelper.Get<Resources>(nameof(Resources.SaveParserOptions_Caption)),
				DefaultExt = ".ImportOptions",
				AddExtension = true,
				Filter = GetParserOptionsFilterString(),
				FileName = _ParserOptionConfigurationControl.ImportOptionsBase.ImportFormat.FormatIdentifier + ".ImportOptions"
			};

			using (saveFileDialog)
			{
				if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}

				try
				{
					// The options are serialized by a JSON text converter inside a zip converter
					// with the entry name Options.json, and written to the chosen file through a
					// storage that has the import-options upgrade handler.
					var zipConverter = new ZipStreamConverter("Options.json", new TextJsonStreamConverter(), false);
					var fileConfigurationLocation = new FileConfigurationLocation(saveFileDialog.FileName, zipConverter);
					var configurationStorage = new ConfigurationStorage(new ImportOptionsUpgradeHandler());
					configurationStorage.AddLocation(fileConfigurationLocation);
					configurationStorage.SaveConfiguration(_ParserOptionConfigurationControl.ImportOptionsBase);
					MessageBox.Show(this, ResourceHelper.Get<Resources>(nameof(Resources.SaveParserOptionsSuccess_Message)), saveFileDialog.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				catch (Exception ex)
				{
					// Any failure while saving is logged with the target file name. Its message is
					// then shown to the user, and the dialog stays open.
					_Log.Error("Error saving parser options '" + saveFileDialog.FileName + "'", ex);

					MessageBox.Show(this, ResourceHelper.Format<Resources>(nameof(Resources.WriteParserOptionsError_Message), ex.Message), saveFileDialog.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Produces a file-dialog filter of the form "label (*.ImportOptions)| *.ImportOptions",
		/// where the pipe separates the display text from the match pattern.
		/// </summary>
		private static string GetParserOptionsFilterString()
		{
			return new StringBuilder()
				.Append(ResourceHelper.Get<Resources>(nameof(Resources.ParserOptions)))
				.Append(" (*").Append(".ImportOptions").Append(")")
				.Append("| *").Append(".ImportOptions")
				.ToString();
		}

		private void _ToolsButton_Click(object sender, EventArgs e)
		{
			// Offset (0, Height) relative to the button places the menu directly below the
			// button's left edge.
			_ImportExportContextMenuStrip.Show(_ToolsButton, 0, _ToolsButton.Height);
		}

		private void SaveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveImportOptionsToFile();
		}

		private void LoadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			LoadImportOptions(EnumLoadSource.LoadFromFile);
		}
	}
}
