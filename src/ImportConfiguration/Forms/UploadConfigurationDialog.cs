/*
 * Lets a user view, per known import format, the import options stored for a part of the
 * inspection plan, and write them back as raw data on that part, delete them, export them to a
 * file or reload them from a file, the default or the parent part. Initialize connects the model
 * on a background task, and InitializeCompleted, run on the UI thread, wires the option control
 * and the root part selector. Changing the root part fills _ImportOptionMap with one
 * ListViewItemModel per enabled format; UpdateListView draws the tiles from it and
 * UpdateParserOptionsUI sets the option control and buttons. Each item model keeps LoadedSource
 * (what is stored), EditedSource (the working copy) and HasUnsourcedChanges (edits still held only
 * in the option control). Those edits are folded into EditedSource with CopyAndOverlay before the
 * selection moves, a commit, an export or a JSON edit, and any pending change makes
 * CanLeaveCurrentConfig prompt before the part changes or the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Interop;
using log4net;
using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.Controls.JsonEditor.Views;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.UI.JsonEditor.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.AccessSettings;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms
{
    public partial class UploadConfigurationDialog : Form
    {
        private static readonly ILog _Log = LogManager.GetLogger(nameof(UploadConfigurationDialog));

        /// <summary>
        /// Cancelled in OnClosed. InitializeCompleted checks it so a dialog closed while still
        /// connecting is not touched, and StartNew gets its token so the connect work is skipped if
        /// it was cancelled before starting.
        /// </summary>
        private readonly CancellationTokenSource _CancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Keyed by format, in the order InitImportSourceMap adds them (sorted by description).
        /// That order fixes the tile order and the fallback entry InitializeCompleted selects.
        /// </summary>
        private readonly InsertionOrderedDictionary<AbstractImportFormat, ListViewItemModel> _ImportOptionMap = new InsertionOrderedDictionary<AbstractImportFormat, ListViewItemModel>();

        /// <summary>
        /// Null until Initialize runs; the handlers that use it check it or run only after loading.
        /// </summary>
        private PartsOnlyInspectionPlanModel _Model;
        /// <summary>
        /// Part whose configurations are held in _ImportOptionMap. It starts null, so the first
        /// root part change always loads the map.
        /// </summary>
        private PathInformation _CurrentPath = null;
        /// <summary>
        /// Item whose options the option control last showed; ListView_SelectedIndexChanged folds
        /// pending edits into this item's model before moving to the new one.
        /// </summary>
        private ListViewItem _CurrentListViewItem;
        /// <summary>
        /// Nonzero only while ParserOptionConfigurationControl_ImportOptionsChanged runs
        /// UpdateParserOptionsUI, so the control that raised the change is not reloaded with the
        /// stored options, which would throw away the user's typing.
        /// </summary>
        private int _ParserOptionsUiUpdateMask;
        private IDatabaseFileHandling _DatabaseFileHandling;
        private IQualityDatabaseFactory _QualityDatabaseFactory;

        public UploadConfigurationDialog()
        {
            this.InitializeComponent();

            // Scales by DPI against a 96 DPI design base and uses the system menu font for all
            // child controls.
            this.AutoScaleDimensions = new SizeF(96, 96);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Font = SystemFonts.MenuFont;

            // Applies the list view's extended styles once its handle setup is done in
            // InitializeComponent.
            this._ListView.EnableExtendedStyles();
        }

        /// <summary>
        /// Must be called before the dialog is used. Checks both dependencies, shows the wait
        /// picture and connects the model on a pool thread; the continuation runs whether the
        /// connect succeeded or failed and gets Root when parentPath is null.
        /// </summary>
        public void Initialize(IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory, PathInformation parentPath, DatabaseConnection connection, CsvSettings csvSettings = null)
        {
            this._DatabaseFileHandling = databaseFileHandling ?? throw new ArgumentNullException(nameof(databaseFileHandling));
            this._QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
            this._FetchingPictureBox.Visible = true;
            _Model = new PartsOnlyInspectionPlanModel(qualityDatabaseFactory);
            Task.Factory.StartNew(() =>
            {
                // The login request handler is built from this form so any login prompt can be
                // parented to the dialog.
                _Model.Connect(connection, PiWeb.Connection.Models.Login.RequestHandlers.LoginRequestHandlerFactory.CreateFromControl(this));
            }, _CancellationTokenSource.Token)
            .ContinueWith((t) => InitializeCompleted(t, parentPath ?? PathInformation.Root, csvSettings));

            // Access settings are offered only at the database root. Example: parentPath null or
            // Root shows the button, a part path hides it.
            if (parentPath == null || parentPath == PathInformation.Root)
            {
                this._AccessSettingsButton.Visible = true;
            }
            else
            {
                this._AccessSettingsButton.Visible = false;
            }
        }

        /// <summary>
        /// Finishes setup after Connect. It runs first on a pool thread and re-enters itself on the
        /// UI thread through Invoke with the same arguments.
        /// </summary>
        private void InitializeCompleted(Task t, PathInformation parentPath, CsvSettings csvSettings)
        {
            // Checked before Invoke because a closed form must not be invoked on or changed.
            if (_CancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new Action<Task, PathInformation, CsvSettings>(InitializeCompleted), t, parentPath, csvSettings);
                return;
            }

            // The task's exception is an AggregateException whose InnerException is the one thrown
            // by Connect. The error is logged and shown, and the dialog closes because nothing can
            // be configured without a connection.
            if (t.IsFaulted)
            {
                _Log.Error("Error while initializing UploadConfigurationDialog: " + t.Exception.InnerException.Message, t.Exception);
                MessageBox.Show(this, ResourceHelper.Format<QdbResources>("ConnectError_Text", new object[] { t.Exception.InnerException.Message }), ResourceHelper.Get<QdbResources>("ConnectError_Caption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }

            // Defaults used when the caller passes no CSV settings; mirroring is on and the list
            // of chars that cannot be mirrored is empty.
            if (csvSettings == null)
            {
                csvSettings = new CsvSettings()
                {
                    SolnedorCsvImporterDialect = Parsers.Csv.SolnedorCsv.SolnedorCsvImporterDialect.RalvaLio,
                    MirrorSolnedorCharacteristics = true,
                    NotMirrorableSolnedorChars = new string[0]
                };
            }

            // Built from the model's configuration, catalogs and connection, which exist only
            // after Connect, so this has to come after the fault check.
            ImportParserFactory importParserFactory = new ImportParserFactory(_Model.Configuration, _Model.Catalogs, _Model.Connection, csvSettings, this._DatabaseFileHandling, this._QualityDatabaseFactory);
            this._ParserOptionConfigurationControl.Initialize(_Model, new ImportContext(parentPath), null, importParserFactory);
            this._ParserOptionConfigurationControl.EnableUserDefinedPreview();
            // The handler is attached only here; UpdateParserOptionsUI later detaches and
            // reattaches it around SetConfiguration.
            this._ParserOptionConfigurationControl.ImportOptionsChanged += new EventHandler(ParserOptionConfigurationControl_ImportOptionsChanged);

            // The model must be set before RootPart so the selector can resolve the path. The loop
            // below reads _ImportOptionMap, which RootPartSelector_RootPartChanged fills for the
            // selected part.
            this._RootPartSelector.InspectionPlanModel = _Model;
            this._RootPartSelector.RootPart = parentPath;

            // Prefers the first format whose options are stored on the selected part itself.
            // Example: if only the second format has a file on this part, that tile is selected;
            // if none has one, the first format in the map is used.
            AbstractImportFormat importFormat = null;
            foreach (var kvp in _ImportOptionMap)
            {
                if (LocationIsSubtree(kvp.Value.Location, _RootPartSelector.RootPart))
                {
                    importFormat = kvp.Key;
                    break;
                }
            }

            if (importFormat == null && _ImportOptionMap.Count > 0)
            {
                importFormat = _ImportOptionMap.First().Key;
            }

            if (importFormat != null)
            {
                // Selecting the item raises SelectedIndexChanged, which records it as the current
                // item and fills the option control.
                foreach (ListViewItem item in this._ListView.Items)
                {
                    if ((AbstractImportFormat)item.Tag == importFormat)
                    {
                        this._ListView.Focus();
                        item.Selected = true;
                        this._ListView.FocusedItem = item;
                    }
                }
            }
        }

        /// <summary>
        /// Derives the option control's state and the button states from the selected item's model.
        /// With no selection, or a format missing from the map, everything is disabled.
        /// </summary>
        private void UpdateParserOptionsUI()
        {
            if (_ListView.SelectedItems.Count == 0)
            {
                this._ParserOptionConfigurationControl.DisableControls();
                this._ParserOptionConfigurationControl.Enabled = false;
                this._CommitButton.Enabled = this._RevertButton.Enabled = false;
                this._CreateButton.Enabled = this._DeleteButton.Enabled = false;
                return;
            }

            AbstractImportFormat importFormat = (AbstractImportFormat)_ListView.SelectedItems[0].Tag;

            ListViewItemModel itemModel;
            if (!_ImportOptionMap.TryGetValue(importFormat, out itemModel))
            {
                this._ParserOptionConfigurationControl.DisableControls();
                this._ParserOptionConfigurationControl.Enabled = false;
                this._CommitButton.Enabled = this._RevertButton.Enabled = false;
                this._CreateButton.Enabled = this._DeleteButton.Enabled = false;
                return;
            }

            this._ParserOptionConfigurationControl.Enabled = true;
            // Revert is possible when the control holds unsaved edits or EditedSource is a
            // different object from LoadedSource; Commit also covers a local new item that was
            // never written.
            this._RevertButton.Enabled = itemModel.HasUnsourcedChanges || !ReferenceEquals(itemModel.EditedSource, itemModel.LoadedSource);
            this._CommitButton.Enabled = this._RevertButton.Enabled || itemModel.IsLocalNewItem;
            // Create is for options inherited or taken from the default, Delete for options stored
            // on this part. Example: options located on the parent part give Create enabled and
            // Delete disabled.
            this._CreateButton.Enabled = !LocationIsSubtree(itemModel.Location, _RootPartSelector.RootPart);
            this._DeleteButton.Enabled = !this._CreateButton.Enabled;

            // Reloads the control only when not called from its own change event. The handler is
            // detached so any ImportOptionsChanged raised by SetConfiguration is not counted as a
            // user edit.
            if (_ParserOptionsUiUpdateMask == 0)
            {
                _ParserOptionConfigurationControl.ImportOptionsChanged -= new EventHandler(ParserOptionConfigurationControl_ImportOptionsChanged);
                // Gives the control a copy of the options only when the source is valid and of
                // this exact format object; otherwise the control is cleared with null.
                if (itemModel.EditedSource != null && itemModel.EditedSource.IsValidConfiguration() && ReferenceEquals(itemModel.EditedSource.GetConfigurationFormat(), importFormat))
                {
                    _ParserOptionConfigurationControl.SetConfiguration(new ImportContext(_RootPartSelector.RootPart), itemModel.EditedSource.CopyImportOptions());
                }
                else
                {
                    _ParserOptionConfigurationControl.SetConfiguration(new ImportContext(_RootPartSelector.RootPart), null);
                }
                _ParserOptionConfigurationControl.ImportOptionsChanged += new EventHandler(ParserOptionConfigurationControl_ImportOptionsChanged);
            }

            // Valid options stored on this part can be edited; inherited ones are shown read-only;
            // invalid or foreign ones disable the control.
            if (itemModel.EditedSource != null && itemModel.EditedSource.IsValidConfiguration() && ReferenceEquals(itemModel.EditedSource.GetConfigurationFormat(), importFormat))
            {
                if (LocationIsSubtree(itemModel.Location, _RootPartSelector.RootPart))
                {
                    _ParserOptionConfigurationControl.EnableControls();
                }
                else
                {
                    _ParserOptionConfigurationControl.DisableControls();
                }
                _ParserOptionConfigurationControl.Enabled = true;
            }
            else
            {
                _ParserOptionConfigurationControl.DisableControls();
                _ParserOptionConfigurationControl.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on every user edit in the option control. It marks the selected item as having
        /// unsourced changes, redraws its tile so the asterisk appears, and refreshes the buttons.
        /// </summary>
        private void ParserOptionConfigurationControl_ImportOptionsChanged(object sender, EventArgs e)
        {
            if (_ListView.SelectedItems.Count > 0)
            {
                AbstractImportFormat changedFormat = _ListView.SelectedItems[0].Tag as AbstractImportFormat;
                ListViewItemModel itemModel;
                if (changedFormat != null && _ImportOptionMap.TryGetValue(changedFormat, out itemModel))
                {
                    itemModel.HasUnsourcedChanges = true;
                }
                UpdateListView(changedFormat);
            }

            // Raising the mask from 0 to 1 makes UpdateParserOptionsUI skip SetConfiguration for
            // this call; it drops back to 0 afterwards.
            _ParserOptionsUiUpdateMask++;
            UpdateParserOptionsUI();
            _ParserOptionsUiUpdateMask--;
        }

        /// <summary>
        /// Rebuilds the map for _CurrentPath. If the model has no part at that path the map stays
        /// empty and the list shows nothing. Disabled formats are skipped and the rest are added in
        /// description order.
        /// </summary>
        private void InitImportSourceMap()
        {
            _ImportOptionMap.Clear();
            if (_Model[_CurrentPath] != null)
            {
                foreach (var importFormat in ImportFormatCollection.KnownFormats.OrderBy(format => format.FormatInformation.Description))
                {
                    if (!importFormat.FormatInformation.IsDisabled)
                    {
                        ListViewItemModel itemModel = LoadListViewItemModelFromDatabase(importFormat);
                        _ImportOptionMap.Add(importFormat, itemModel);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a format's options for _CurrentPath from a chain of factories: the inspection plan
        /// factory for the current part first, then the default factory.
        /// </summary>
        private ListViewItemModel LoadListViewItemModelFromDatabase(AbstractImportFormat format)
        {
            ListViewItemModel itemModel = new ListViewItemModel();

            try
            {
                HierarchicImportOptionsSourceFactory factory = new HierarchicImportOptionsSourceFactory();
                factory.AddFactory(new InspectionPlanModelImportOptionsSourceFactory(this._CurrentPath, _Model));
                factory.AddFactory(new HierarchicDefaultImportOptionsSourceFactory());

                ImportOptionsSource optionSource = factory.CreateImportOptionsSource(format);
                // Loaded and edited source are the same object, so the ReferenceEquals checks
                // treat the item as unchanged.
                itemModel.LoadedSource = optionSource;
                itemModel.EditedSource = optionSource;
                itemModel.HasUnsourcedChanges = false;

                CompleteItemModel(itemModel);
            }
            catch (ImportOptionsReadException e)
            {
                // On a read error the sources stay null, so the tile is drawn dark red and the
                // option control stays disabled; only the location and the error message are kept.
                itemModel.Location = e.Location;
                itemModel.Message = ResourceHelper.Format<Resources>("OpenParserOptionsFailed_Message", new object[] { e.Location.GetLocationFileDescription() });
            }
            catch (InvalidOperationException e)
            {
                // Without a location from the exception, the format default location is used so
                // the tile still has something to describe.
                itemModel.Location = new FormatDefaultImportSettingsLocation();
                itemModel.Message = ResourceHelper.Format<Resources>("OpenParserOptionsFailed_Message", new object[] { e.GetBaseException().Message });
            }

            return itemModel;
        }

        /// <summary>
        /// Sets Location and Message from EditedSource, which must not be null. A configuration
        /// that carries a version which is not valid gets the version message; any other invalid
        /// configuration gets the general failure message; a valid one clears the message.
        /// </summary>
        private static void CompleteItemModel(ListViewItemModel itemModel)
        {
            ImportOptionsSource optionSource = itemModel.EditedSource;
            itemModel.Location = optionSource.GetSettingsLocation();
            if (!optionSource.IsValidConfiguration())
            {
                if (optionSource.GetConfigurationVersion() != null && !optionSource.HasValidVersion())
                {
                    itemModel.Message = ResourceHelper.Format<Resources>("OpenParserOptionsVersionFailed_Message", new object[] { optionSource.GetSettingsLocation().GetLocationFileDescription() });
                }
                else
                {
                    itemModel.Message = ResourceHelper.Format<Resources>("OpenParserOptionsFailed_Message", new object[] { optionSource.GetSettingsLocation().GetLocationFileDescription() });
                }
            }
            else
            {
                itemModel.Message = null;
            }
        }

        /// <summary>
        /// Redraws the tile of one format in place. SelectedIndexChanged is detached meanwhile so
        /// the refill does not run selection logic. It does nothing when the format has no tile or
        /// no model.
        /// </summary>
        private void UpdateListView(AbstractImportFormat updateFormat)
        {
            _ListView.SelectedIndexChanged -= new EventHandler(ListView_SelectedIndexChanged);
            int itemIndex = -1;
            ListViewItem item = null;
            for (int i = 0; i < _ListView.Items.Count; i++)
            {
                if ((AbstractImportFormat)_ListView.Items[i].Tag == updateFormat)
                {
                    itemIndex = i;
                    item = _ListView.Items[i];
                    break;
                }
            }

            ListViewItemModel itemModel;
            if (itemIndex != -1 && item != null && _ImportOptionMap.TryGetValue(updateFormat, out itemModel))
            {
                _ListView.BeginUpdate();
                FillListViewItem(item, new KeyValuePair<AbstractImportFormat, ListViewItemModel>(updateFormat, itemModel));
                _ListView.EndUpdate();
            }

            _ListView.SelectedIndexChanged += new EventHandler(ListView_SelectedIndexChanged);
        }

        /// <summary>
        /// Recreates all tiles from the map in map order and restores the selection by format, not
        /// by index. The selection handler is detached so clearing the items does not fold or reset
        /// edits.
        /// </summary>
        private void UpdateListView()
        {
            this._ListView.SelectedIndexChanged -= new EventHandler(this.ListView_SelectedIndexChanged);
            AbstractImportFormat currentFormat = _ListView.SelectedItems.Count > 0 ? (AbstractImportFormat)_ListView.SelectedItems[0].Tag : null;
            this._ListView.BeginUpdate();
            this._ListView.Items.Clear();
            foreach (var formatSettingsSourcePair in _ImportOptionMap)
            {
                ListViewItem item = new ListViewItem();
                FillListViewItem(item, formatSettingsSourcePair);

                this._ListView.Items.Add(item);
                item.Selected = currentFormat != null && formatSettingsSourcePair.Key == currentFormat;
            }
            this._ListView.EndUpdate();
            this._ListView.SelectedIndexChanged += new EventHandler(this.ListView_SelectedIndexChanged);
            // Hiding the wait picture here marks the end of the first load after Initialize.
            this._FetchingPictureBox.Visible = false;
        }

        /// <summary>
        /// Fills a tile from a format and its model: text, location and file types, tooltip and
        /// colour.
        /// </summary>
        private void FillListViewItem(ListViewItem item, KeyValuePair<AbstractImportFormat, ListViewItemModel> formatSettingsSourcePair)
        {
            string locationDescription = formatSettingsSourcePair.Value.Location.GetLocationDescription();
            string itemModelChangedMarker = string.Empty;
            // Same three dirty conditions as CanLeaveCurrentConfig. Example: after a Create the
            // text becomes "*" followed by the format description.
            if (formatSettingsSourcePair.Value.HasUnsourcedChanges ||
                !ReferenceEquals(formatSettingsSourcePair.Value.LoadedSource, formatSettingsSourcePair.Value.EditedSource) ||
                formatSettingsSourcePair.Value.IsLocalNewItem)
            {
                itemModelChangedMarker = "*";
            }

            // After the clear and Text, SubItems[1] is the location and SubItems[2] the file
            // types; the colour code below relies on that order.
            item.SubItems.Clear();
            item.Text = itemModelChangedMarker + formatSettingsSourcePair.Key.FormatInformation.Description;
            item.SubItems.Add(locationDescription, SystemColors.ControlText, Color.Transparent, this._ListView.Font);
            item.SubItems.Add(
                ResourceHelper.Format<Resources>(
                    "FileTypes",
                    new object[] { string.Join(", ", formatSettingsSourcePair.Key.FormatInformation.StandardFileExtensions) }
                ),
                SystemColors.ControlText,
                Color.Transparent,
                this._ListView.Font
            );
            item.Tag = formatSettingsSourcePair.Key;
            // Lets each sub item keep its own colour instead of the item's.
            item.UseItemStyleForSubItems = false;
            item.ForeColor = SystemColors.HotTrack;

            // The tooltip joins the location, the options comment of a valid source, and a problem
            // section when there is one.
            StringBuilder tooltipBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(locationDescription))
            {
                tooltipBuilder.Append(locationDescription);
            }
            if (formatSettingsSourcePair.Value.EditedSource != null && formatSettingsSourcePair.Value.EditedSource.IsValidConfiguration() &&
                !string.IsNullOrEmpty(formatSettingsSourcePair.Value.EditedSource.GetComment()))
            {
                tooltipBuilder
                    .AppendLine().AppendLine()
                    .Append(ResourceHelper.Get<Resources>("ParserOptionComment")).Append(":").AppendLine()
                    .Append(formatSettingsSourcePair.Value.EditedSource.GetComment());
            }
            // A stored error message takes priority; the format mismatch is reported only when no
            // message is set.
            if (!string.IsNullOrEmpty(formatSettingsSourcePair.Value.Message))
            {
                tooltipBuilder.AppendLine().AppendLine().Append(ResourceHelper.Get<Resources>("ImportOptionsProblemsCaption"));
                tooltipBuilder.AppendLine().AppendLine(formatSettingsSourcePair.Value.Message);
            }
            else if (formatSettingsSourcePair.Value.EditedSource != null &&
                (!ReferenceEquals(formatSettingsSourcePair.Value.EditedSource.GetConfigurationFormat(), formatSettingsSourcePair.Key)))
            {
                tooltipBuilder.AppendLine().AppendLine().Append(ResourceHelper.Get<Resources>("ImportOptionsProblemsCaption"));
                tooltipBuilder.AppendLine().AppendLine(ResourceHelper.Get<Resources>("ImportFormatIsUnexpected"));
                tooltipBuilder.AppendLine(ResourceHelper.Format<Resources>("ExpectedImportFormat", formatSettingsSourcePair.Key));
                tooltipBuilder.AppendLine(ResourceHelper.Format<Resources>("FoundImportFormat", formatSettingsSourcePair.Value.EditedSource.GetConfigurationFormat()));
            }

            if (tooltipBuilder.Length > 0)
            {
                item.ToolTipText = tooltipBuilder.ToString();
            }

            // Options not stored on the current part are greyed, meaning inherited or default.
            if (!LocationIsSubtree(formatSettingsSourcePair.Value.Location, _RootPartSelector.RootPart))
            {
                item.ForeColor = SystemColors.GrayText;
                item.SubItems[1].ForeColor = SystemColors.GrayText;
                item.SubItems[2].ForeColor = SystemColors.GrayText;
            }

            // Dark red is set last, so a missing, invalid or wrong-format source overrides the
            // grey.
            if (formatSettingsSourcePair.Value.EditedSource == null || !formatSettingsSourcePair.Value.EditedSource.IsValidConfiguration() ||
                formatSettingsSourcePair.Value.EditedSource.GetConfigurationFormat() != formatSettingsSourcePair.Key)
            {
                item.ForeColor = Color.DarkRed;
                item.SubItems[1].ForeColor = Color.DarkRed;
                item.SubItems[2].ForeColor = Color.DarkRed;
            }
        }

        /// <summary>
        /// Runs when the user picks another part. Nothing happens if the path is unchanged;
        /// otherwise pending changes are asked about first.
        /// </summary>
        private void RootPartSelector_RootPartChanged(object sender, EventArgs e)
        {
            if (_CurrentPath == _RootPartSelector.RootPart)
            {
                return;
            }

            if (CanLeaveCurrentConfig())
            {
                // The map is rebuilt before the list and the buttons, which both read it.
                this._CurrentPath = _RootPartSelector.RootPart;
                this.InitImportSourceMap();
                this.UpdateListView();
                this.UpdateParserOptionsUI();
                this._AccessSettingsButton.Visible = _CurrentPath == PathInformation.Root;
            }
            else
            {
                // The handler is detached while the old path is put back so the selector's own
                // change event does not start this method again.
                this._RootPartSelector.RootPartChanged -= new EventHandler(this.RootPartSelector_RootPartChanged);
                this._RootPartSelector.RootPart = _CurrentPath;
                this._RootPartSelector.RootPartChanged += new EventHandler(this.RootPartSelector_RootPartChanged);
            }
        }

        /// <summary>
        /// Returns true when there is nothing pending or the user chose Yes or No; false when the
        /// user chose Cancel.
        /// </summary>
        private bool CanLeaveCurrentConfig()
        {
            bool canLeave = false;

            // canLeave is set when any item, not only the selected one, has unsourced edits, a
            // changed EditedSource or is a local new item.
            foreach (var kvp in _ImportOptionMap)
            {
                if (kvp.Value.HasUnsourcedChanges ||
                    !ReferenceEquals(kvp.Value.EditedSource, kvp.Value.LoadedSource) ||
                    kvp.Value.IsLocalNewItem)
                {
                    canLeave = true;
                }
            }

            if (!canLeave)
            {
                return true;
            }

            var dlgRes = MessageBox.Show(
                ResourceHelper.Get<Resources>("PromptSettingsResetText"),
                ResourceHelper.Get<Resources>("PromptSettingsResetCaption"),
                MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Question);

            // Yes runs Commit, which writes the selected item only; No leaves the changes to be
            // dropped.
            if (dlgRes == DialogResult.Yes)
            {
                Commit();
            }

            return dlgRes != DialogResult.Cancel;
        }

        /// <summary>
        /// Acts only when the selected item really changes, not on the deselect-select pair that
        /// repeats the same item.
        /// </summary>
        private void ListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListViewItem listViewItem = this._ListView.SelectedItems.Count > 0 ? this._ListView.SelectedItems[0] : null;
            if (!ReferenceEquals(listViewItem, this._CurrentListViewItem))
            {
                AbstractImportFormat currentFormat = this._CurrentListViewItem?.Tag as AbstractImportFormat;
                ListViewItemModel itemModel;
                // Folds the option control's edits into the item being left. EditedSource becomes
                // a new object, so the item still counts as changed through the reference check
                // once the flag is cleared.
                if (currentFormat != null && _ImportOptionMap.TryGetValue(currentFormat, out itemModel) && itemModel.HasUnsourcedChanges)
                {
                    itemModel.EditedSource = itemModel.EditedSource.CopyAndOverlay(this._ParserOptionConfigurationControl.ImportOptionsBase);
                    itemModel.HasUnsourcedChanges = false;
                }

                _CurrentListViewItem = listViewItem;
                UpdateParserOptionsUI();
            }
        }

        /// <summary>
        /// Gives the current part its own copy of the selected options without writing anything.
        /// Example: format identifier X gives a location on _CurrentPath with file name
        /// X.ImportOptions.
        /// </summary>
        private void CreateButton_Click(object sender, EventArgs e)
        {
            if (_Model != null)
            {
                AbstractImportFormat changedFormat = this._ListView.SelectedItems[0].Tag as AbstractImportFormat;
                ListViewItemModel itemModel;
                if (changedFormat != null && _ImportOptionMap.TryGetValue(changedFormat, out itemModel))
                {
                    QdbImportSettingsLocation newLocation = new QdbImportSettingsLocation(_CurrentPath, changedFormat.FormatIdentifier + ".ImportOptions");
                    // The copy is null when the old item had no source, and the old message is
                    // carried over.
                    ImportOptionsSource sourceCopyWithNewLocation = itemModel.EditedSource?.CopyWithNewLocation(newLocation);
                    ListViewItemModel newModel = new ListViewItemModel
                    {
                        LoadedSource = sourceCopyWithNewLocation,
                        EditedSource = sourceCopyWithNewLocation,
                        HasUnsourcedChanges = false,
                        IsLocalNewItem = true,
                        Location = newLocation,
                        Message = itemModel.Message
                    };
                    // Loaded and edited source are the same copy, so only IsLocalNewItem marks the
                    // item as changed and enables Commit until it is written.
                    _ImportOptionMap[changedFormat] = newModel;
                    UpdateListView(changedFormat);
                    UpdateParserOptionsUI();
                }
            }
        }

        /// <summary>
        /// Opens the access settings window for the connected database; without a connection it
        /// does nothing.
        /// </summary>
        private void AccessSettingsButton_Click(object sender, EventArgs e)
        {
            DatabaseConnection connection = this._Model.Connection;

            if (connection == null)
            {
                return;
            }

            Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog.LevelMessageBuffer messages = new Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog.LevelMessageBuffer();
            DatabaseAccessSettings accessSettings = new DatabaseAccessSettings(connection, _Model.QualityDatabaseFactory, messages);
            // Read problems are only logged; the window still opens with what could be read.
            if (messages.GetMessages().Count > 0)
            {
                _Log.ErrorFormat("Failed to read access settings from database.");
            }

            Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.AccessSettingsViewModel accessSettingsViewModel = new Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.AccessSettingsViewModel(accessSettings);

            AccessSettingsWindow accessSettingsView = new AccessSettingsWindow
            {
                DataContext = accessSettingsViewModel
            };

            // The WPF window is owned by this form so its ShowDialog stays above the dialog.
            new WindowInteropHelper(accessSettingsView).Owner = this.Handle;
            accessSettingsView.ShowDialog();
        }

        private void CommitButton_Click(object sender, EventArgs e)
        {
            Commit();
        }

        /// <summary>
        /// Writes the selected item's options as a raw data file on the selected part. It does
        /// nothing with no selection, no model for the format, or a null EditedSource.
        /// </summary>
        private void Commit()
        {
            if (this._ListView.SelectedItems.Count == 0)
            {
                return;
            }

            AbstractImportFormat changedFormat = this._ListView.SelectedItems[0].Tag as AbstractImportFormat;
            ListViewItemModel itemModel;
            if (changedFormat != null && _ImportOptionMap.TryGetValue(changedFormat, out itemModel))
            {
                if (itemModel.EditedSource == null)
                {
                    return;
                }

                if (itemModel.HasUnsourcedChanges)
                {
                    itemModel.EditedSource = itemModel.EditedSource.CopyAndOverlay(this._ParserOptionConfigurationControl.ImportOptionsBase);
                    itemModel.HasUnsourcedChanges = false;
                }

                // Writes only when EditedSource differs from what was loaded or the item is new;
                // an unchanged item is skipped.
                if (!ReferenceEquals(itemModel.EditedSource, itemModel.LoadedSource) || itemModel.IsLocalNewItem)
                {
                    this.Cursor = Cursors.WaitCursor;
                    try
                    {
                        // If the model has no part at the selected path nothing is written and
                        // only the cursor is reset.
                        var part = _Model[_RootPartSelector.RootPart];
                        if (part != null)
                        {
                            // Looks up an existing file named by the format identifier plus
                            // .ImportOptions on the part so it is overwritten; if none exists, a
                            // new entry with that name and mime type is built. The call is waited
                            // on synchronously on the UI thread.
                            var rawDataInformation = _Model.RawDataModel.GetRawDataInfoAsync(RawDataTargetEntity.CreateForPart(part.Uuid), changedFormat.FormatIdentifier + ".ImportOptions", false).Result;
                            if (rawDataInformation == null)
                            {
                                rawDataInformation = new RawDataInformation(RawDataTargetEntity.CreateForPart(part.Uuid), -1)
                                {
                                    FileName = changedFormat.FormatIdentifier + ".ImportOptions",
                                    MimeType = "application/x-zenlelio-piweb-importoptions"
                                };
                            }
                            // The options tree is stored in a zip holding Options.json, written to
                            // an in-memory buffer that becomes the raw data content; the export to
                            // a file uses the same layout.
                            ZipStreamConverter zipStreamConverter = new ZipStreamConverter("Options.json", new TextJsonStreamConverter());
                            BufferConfigurationLocation bufferLocation = new BufferConfigurationLocation(null, zipStreamConverter, null);
                            ConfigurationStorage storage = new ConfigurationStorage(new ImportOptionsUpgradeHandler());
                            storage.AddLocation(bufferLocation);
                            storage.SaveConfigurationTree(itemModel.EditedSource.CopyTree());

                            var rawData = RawDataHelper.CreateRawDataEntry(bufferLocation.Buffer, rawDataInformation);
                            _Model.RawDataModel.WriteRawDataAsync(new[] { rawData }).Wait();

                            // After a successful write the item is clean: loaded equals edited and
                            // it is no longer a local new item. On failure these stay as they
                            // were, so the changes remain pending.
                            itemModel.LoadedSource = itemModel.EditedSource;
                            itemModel.IsLocalNewItem = false;
                            UpdateListView(changedFormat);
                            UpdateParserOptionsUI();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Cursor = Cursors.Default;

                        _Log.Error("Error writing new parser configuration to part: " + this._RootPartSelector.RootPart as string, ex);
                        MessageBox.Show(
                            this,
                            ResourceHelper.Format<Resources>("WriteParserOptionsError_Message",
                            new object[] { ex.GetBaseException().Message }),
                            ResourceHelper.Get<Resources>("SaveParserOptions_Caption"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }

                    this.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Drops the edits of the selected item by pointing EditedSource back to LoadedSource, then
        /// recomputes the location and message from it. IsLocalNewItem is left as it is.
        /// </summary>
        private void RevertButton_Click(object sender, EventArgs e)
        {
            AbstractImportFormat abstractImportFormat = this._ListView.SelectedItems[0].Tag as AbstractImportFormat;
            if (abstractImportFormat != null)
            {
                ListViewItemModel itemModel;
                if (_ImportOptionMap.TryGetValue(abstractImportFormat, out itemModel))
                {
                    itemModel.EditedSource = itemModel.LoadedSource;
                    itemModel.HasUnsourcedChanges = false;
                    CompleteItemModel(itemModel);
                }

                UpdateListView(abstractImportFormat);
                UpdateParserOptionsUI();
            }
        }

        /// <summary>
        /// Removes the selected format's options from the current part and reloads what then
        /// applies, usually the inherited or default options.
        /// </summary>
        private async void DeleteButton_Click(object sender, EventArgs e)
        {
            if (_Model == null)
            {
                return;
            }

            try
            {
                AbstractImportFormat currentImportFormat = this._ListView.SelectedItems[0].Tag as AbstractImportFormat;
                ListViewItemModel itemModel;
                if (currentImportFormat != null && _ImportOptionMap.TryGetValue(currentImportFormat, out itemModel))
                {
                    // A local new item was never written, so only the reload below runs, which
                    // discards the local copy.
                    if (!itemModel.IsLocalNewItem)
                    {
                        this.Cursor = Cursors.WaitCursor;
                        try
                        {
                            var part = _Model[this._RootPartSelector.RootPart];
                            if (part != null)
                            {
                                var rawDataInformation = await _Model.RawDataModel.GetRawDataInfoAsync(RawDataTargetEntity.CreateForPart(part.Uuid), currentImportFormat.FormatIdentifier + ".ImportOptions", false);
                                if (rawDataInformation != null)
                                {
                                    // Deletes only when a file with that name exists on the part;
                                    // a missing file is not an error.
                                    await _Model.RawDataModel.DeleteRawDataAsync(rawDataInformation);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.Cursor = Cursors.Default;

                            _Log.Error("Error deleting parser configuration from part: " + this._RootPartSelector.RootPart as string, ex);
                            MessageBox.Show(
                                this,
                                ResourceHelper.Format<Resources>("DeleteParserOptionsError_Message",
                                new object[] { ex.Message }),
                                ResourceHelper.Get<Resources>("DeleteParserOptionsError_Caption"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                        this.Cursor = Cursors.Default;
                    }

                    // Runs even after a failed delete, so the tile shows what the database holds
                    // now.
                    ListViewItemModel newModel = this.LoadListViewItemModelFromDatabase(currentImportFormat);
                    _ImportOptionMap[currentImportFormat] = newModel;
                    UpdateListView(currentImportFormat);
                    UpdateParserOptionsUI();
                }
            }
            catch (Exception ex)
            {
                _Log.Warn(ex.Message, ex);
            }
        }

        /// <summary>
        /// Saves the selected item's current options, including unsaved edits in the control, to a
        /// file the user chooses, in the same zip layout as Commit.
        /// </summary>
        private void ExportImportOptionsToFile()
        {
            AbstractImportFormat currentFormat = this._ListView.SelectedItems[0].Tag as AbstractImportFormat;
            ListViewItemModel itemModel;
            if (currentFormat != null && _ImportOptionMap.TryGetValue(currentFormat, out itemModel))
            {
                if (itemModel.EditedSource == null)
                {
                    return;
                }

                if (itemModel.HasUnsourcedChanges)
                {
                    itemModel.EditedSource = itemModel.EditedSource.CopyAndOverlay(this._ParserOptionConfigurationControl.ImportOptionsBase);
                    itemModel.HasUnsourcedChanges = false;
                }

                using (SaveFileDialog dialog = new SaveFileDialog
                {
                    Title = ResourceHelper.Get<Resources>("SaveParserOptions_Caption"),
                    DefaultExt = ".ImportOptions",
                    AddExtension = true,
                    Filter = GetParserOptionsFilterString(),
                    FileName = currentFormat.FormatIdentifier + ".ImportOptions"
                })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        try
                        {
                            ZipStreamConverter zipStreamConverter = new ZipStreamConverter("Options.json", new TextJsonStreamConverter());
                            FileConfigurationLocation memoryLocation = new FileConfigurationLocation(dialog.FileName, zipStreamConverter);
                            ConfigurationStorage storage = new ConfigurationStorage(new ImportOptionsUpgradeHandler());
                            storage.AddLocation(memoryLocation);
                            // The tree is copied, so serializing does not touch the item's source.
                            storage.SaveConfigurationTree(itemModel.EditedSource.CopyTree());

                            MessageBox.Show(
                                this,
                                ResourceHelper.Get<Resources>("SaveParserOptionsSuccess_Message"),
                                dialog.Title,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                        }
                        catch (Exception ex)
                        {
                            _Log.Error("Error saving parser options '" + dialog.FileName + "'", ex);
                            MessageBox.Show(
                                this,
                                ResourceHelper.Format<Resources>("WriteParserOptionsError_Message",
                                new object[] { ex.Message }),
                                dialog.Title,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The three menu entries differ only in where LoadImportOptions takes the options from.
        /// </summary>
        private void InitializeConfigurationWithFile_Click(object sender, EventArgs e)
        {
            LoadImportOptions(EnumLoadSource.LoadFromFile);
        }

        private void InitializeConfigurationWithSystemStandard_Click(object sender, EventArgs e)
        {
            LoadImportOptions(EnumLoadSource.LoadDefault);
        }

        private void InitializeConfigurationWithParentConfiguration_Click(object sender, EventArgs e)
        {
            LoadImportOptions(EnumLoadSource.LoadFromAncestor);
        }

        /// <summary>
        /// Replaces the selected item's edited options with options from a file, the default, or
        /// the parent part.
        /// </summary>
        private void LoadImportOptions(EnumLoadSource source)
        {
            AbstractImportFormat currentFormat = this._ListView.SelectedItems[0].Tag as AbstractImportFormat;
            ListViewItemModel itemModel;
            if (currentFormat != null && _ImportOptionMap.TryGetValue(currentFormat, out itemModel))
            {
                IImportOptionsSourceFactory factory;
                switch (source)
                {
                case EnumLoadSource.LoadDefault:
                    factory = new HierarchicDefaultImportOptionsSourceFactory();
                    break;
                // For a part, the parent part's factory comes first and the default after it; at
                // the root only the default is used.
                case EnumLoadSource.LoadFromAncestor:
                    HierarchicImportOptionsSourceFactory chainFactory = new HierarchicImportOptionsSourceFactory();
                    factory = chainFactory;
                    if (_CurrentPath != PathInformation.Root)
                    {
                        InspectionPlanModelImportOptionsSourceFactory partFactory = new InspectionPlanModelImportOptionsSourceFactory(_CurrentPath.Parent(), _Model);
                        chainFactory.AddFactory(partFactory);
                    }
                    HierarchicDefaultImportOptionsSourceFactory defaultFactory = new HierarchicDefaultImportOptionsSourceFactory();
                    chainFactory.AddFactory(defaultFactory);
                    break;
                case EnumLoadSource.LoadFromFile:
                    using (OpenFileDialog d = new OpenFileDialog
                    {
                        Title = ResourceHelper.Get<Resources>("OpenParserOptions_Caption"),
                        DefaultExt = ".ImportOptions",
                        AddExtension = true,
                        Filter = GetParserOptionsFilterString()
                    })
                    {
                        // Only a confirmed file dialog picks a factory; the break leaves the
                        // switch, and a cancelled dialog falls through to the return without
                        // changing anything.
                        if (d.ShowDialog(this) == DialogResult.OK)
                        {
                            factory = new FileImportOptionsSourceFactory(d.FileName);
                            break;
                        }
                    }
                    return;
                default:
                    throw new InvalidOperationException("Unknown enumeration value: " + source.ToString());
                }

                try
                {
                    ImportOptionsSource optionSource = factory.CreateImportOptionsSource(currentFormat);
                    // The loaded options are moved to the item's current location, so a commit
                    // writes them to this item's place, not back to where they came from.
                    // EditedSource is a new object, so the item counts as changed.
                    itemModel.EditedSource = optionSource.CopyWithNewLocation(itemModel.Location);
                    itemModel.HasUnsourcedChanges = false;
                    CompleteItemModel(itemModel);
                    UpdateListView(currentFormat);
                    UpdateParserOptionsUI();
                }
                catch (ImportOptionsReadException e)
                {
                    // On a read error the item keeps its previous options and only a message is
                    // shown.
                    string message = ResourceHelper.Format<Resources>("OpenParserOptionsFailed_Message", new object[] { e.Location.GetLocationFileDescription() });
                    MessageBox.Show(this, message, ResourceHelper.Get<Resources>("OpenParserOptionsFailed_Caption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Builds a file dialog filter with one entry: the localized label with *.ImportOptions,
        /// then the pattern itself.
        /// </summary>
        private static string GetParserOptionsFilterString()
        {
            return new StringBuilder()
                .Append(ResourceHelper.Get<Resources>("ParserOptions"))
                .Append(" (*").Append(".ImportOptions").Append(")| *").Append(".ImportOptions")
                .ToString();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Lets a still pending InitializeCompleted see the cancellation and return.
            this._CancellationTokenSource.Cancel();
            base.OnClosed(e);
        }

        /// <summary>
        /// True only when the location is a part location whose PartPath equals the given path; a
        /// null or non-part location gives false. A location on an ancestor part also gives false.
        /// </summary>
        private static bool LocationIsSubtree(IImportSettingsLocation location, PathInformation subTree)
        {
            var partImportSettingsLocation = location as QdbImportSettingsLocation;
            return partImportSettingsLocation != null && partImportSettingsLocation.PartPath == subTree;
        }

        private void UploadConfigurationDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel in the prompt keeps the dialog open; Yes commits the selected item first.
            if (!CanLeaveCurrentConfig())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Opens the context menu only for a right click inside the focused tile when the current
        /// item has a source. Options stored on this part enable every entry; otherwise load and
        /// edit are disabled and save keeps its last state.
        /// </summary>
        private void _ListView_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (_ListView.FocusedItem.Bounds.Contains(e.Location))
                {
                    AbstractImportFormat importFormat = _CurrentListViewItem?.Tag as AbstractImportFormat;
                    ListViewItemModel itemModel;
                    if (importFormat != null && _ImportOptionMap.TryGetValue(importFormat, out itemModel) && itemModel.EditedSource != null)
                    {
                        if (LocationIsSubtree(itemModel.EditedSource.GetSettingsLocation(), _RootPartSelector.RootPart))
                        {
                            foreach (ToolStripItem menuItem in _ListViewItemContextMenu.Items)
                            {
                                menuItem.Enabled = true;
                            }
                        }
                        else
                        {
                            if (_ListViewItemContextMenu.Items.ContainsKey("_LoadConfigMenuItem"))
                            {
                                _ListViewItemContextMenu.Items[_ListViewItemContextMenu.Items.IndexOfKey("_LoadConfigMenuItem")].Enabled = false;
                            }
                            if (_ListViewItemContextMenu.Items.ContainsKey("_EditConfigMenuItem"))
                            {
                                _ListViewItemContextMenu.Items[_ListViewItemContextMenu.Items.IndexOfKey("_EditConfigMenuItem")].Enabled = false;
                            }
                        }
                        this._ListViewItemContextMenu.Show(Cursor.Position);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the JSON editor on the current item, only when its options are stored on this
        /// part, with the default tree of the format passed as reference.
        /// </summary>
        private void _EditConfigMenuItem_Click(object sender, EventArgs e)
        {
            AbstractImportFormat importFormat = _CurrentListViewItem?.Tag as AbstractImportFormat;
            ListViewItemModel itemModel;
            if (importFormat != null && _ImportOptionMap.TryGetValue(importFormat, out itemModel) &&
                LocationIsSubtree(itemModel.EditedSource.GetSettingsLocation(), _RootPartSelector.RootPart))
            {
                // Edits in the option control are folded in first so the editor starts from what
                // the user sees.
                if (itemModel.HasUnsourcedChanges)
                {
                    itemModel.EditedSource = itemModel.EditedSource.CopyAndOverlay(this._ParserOptionConfigurationControl.ImportOptionsBase);
                    itemModel.HasUnsourcedChanges = false;
                }

                var tree = itemModel.EditedSource.CopyTree();
                var defaultTree = HierarchicDefaultImportOptionsSourceFactory.Build(importFormat).CopyTree();
                var editViewModel = new JsonConfigViewModel(tree, defaultTree);
                JsonConfigWindow configWindow = new JsonConfigWindow
                {
                    DataContext = editViewModel
                };

                var helper = new WindowInteropHelper(configWindow);
                helper.Owner = this.Handle;

                configWindow.ShowDialog();
                // On OK the editor's root token becomes a new source at the item's location; being
                // a new object, it enables Revert and Commit without setting HasUnsourcedChanges.
                if (configWindow.DialogResult == true)
                {
                    itemModel.EditedSource = new ImportOptionsSource(itemModel.Location, editViewModel.RootToken);
                    UpdateListView(importFormat);
                    UpdateParserOptionsUI();
                }

                // The view model is disposed whether the editor was confirmed or cancelled.
                editViewModel.Dispose();
            }
        }

        /// <summary>
        /// Saves the item's options to a file through the same path as the export.
        /// </summary>
        private void _SaveConfigMenuItem_Click(object sender, EventArgs e)
        {
            ExportImportOptionsToFile();
        }
    }
}
