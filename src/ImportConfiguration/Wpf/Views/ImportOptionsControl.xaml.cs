/*
 * Builds and maintains the tabbed editor for one set of import options. Whenever ImportOptions,
 * Configuration or Catalogs is assigned, every tab is removed and, if options are set, rebuilt. A
 * rebuild creates fresh view models over the option fragments and passes this control to the
 * parser options' Dispatch method as its IParserOptionsDispatchTarget. The Call overloads then add
 * the parser-specific tabs, and the merging, catalogs and comment tabs follow. Child controls are
 * created once and only get new DataContexts, while tabs are identified by their localized label.
 * View model changes that count as edits become the ImportOptionsGUIInputEvent routed event.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
    using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
    using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.ValviviaZwi;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.EvlelixTxt;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.Datamyte;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.Inl;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.Ins;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.Ipn;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.LegacyHgvXmlParser;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.QdbImage;
    using Zenlelio.WELVIREL.Qdb.Import.Parsers.TestDummy;

    /// <summary>
    /// Interaction logic for ImportOptionsControl.xaml
    /// </summary>
    public partial class ImportOptionsControl : IParserOptionsDispatchTarget
    {
        #region Constants
        /// <summary>
        /// Roles offered in the mapping for every parser format. EnsureAlwaysSupportedRoles merges
        /// them into each parser's own role list, so even options that pass no roles of their own
        /// (the MDM overload passes an empty array) still offer these four.
        /// </summary>
        private readonly IEnumerable<string> _AlwaysSupportedEntityRoles = new[] { "Part", "Characteristic", "Measurement", "MeasurementValue" };
        #endregion

        #region Labels

        /// <summary>
        /// Tab labels are read from localized resources once per instance. Each label is both the
        /// tab header text and the TabItem Tag, and it is the only key used to find a tab again:
        /// SetTabVisibility, _SelectedTab and _DisabledDefaultTabs all compare these strings, so no
        /// two tabs may share a label text.
        /// </summary>
        private readonly string _MappingTabLabel = ResourceHelper.Get<ImportOptionsControl>("MappingTabLabel");
        private readonly string _MandatoryFieldsTabLabel = ResourceHelper.Get<ImportOptionsControl>("MandatoryFieldsTabLabel");
        private readonly string _PathRulesTabLabel = ResourceHelper.Get<ImportOptionsControl>("PathRulesTabLabel");
        private readonly string _ImportMergingTabLabel = ResourceHelper.Get<ImportOptionsControl>("ImportMergingTabLabel");
        private readonly string _CommentTabLabel = ResourceHelper.Get<ImportOptionsControl>("CommentTabLabel");
        private readonly string _CatalogsOptionsTabLabel = ResourceHelper.Get<ImportOptionsControl>("CatalogsOptionsTabLabel");
        private readonly string _AttributeFallbackValuesTabLabel = ResourceHelper.Get<ImportOptionsControl>("AttributeFallbackValuesTabLabel");
        private readonly string _ExternalToolsTabLabel = ResourceHelper.Get<ImportOptionsControl>("ExternalToolsTabLabel");

        // parser-specific options
        private readonly string _ValviviaZwiTabLabel = ResourceHelper.Get<ImportOptionsControl>("ValviviaZwiTabLabel");
        /// <summary>
        /// The CSV tab is the only parser tab whose companion tabs (mandatory fields, path rules,
        /// fallback values) are hidden or shown afterwards, depending on the custom CSV importer
        /// switch.
        /// </summary>
        private readonly string _CsvTabLabel = ResourceHelper.Get<ImportOptionsControl>("CsvTabLabel");
        private readonly string _DatamyteTabLabel = ResourceHelper.Get<ImportOptionsControl>("DatamyteTabLabel");
        private readonly string _DmoTabLabel = ResourceHelper.Get<ImportOptionsControl>("DmoTabLabel");
        private readonly string _TxtTabLabel = ResourceHelper.Get<ImportOptionsControl>("TxtTabLabel");
        private readonly string _IpnTabLabel = ResourceHelper.Get<ImportOptionsControl>("IpnTabLabel");
        private readonly string _InsTabLabel = ResourceHelper.Get<ImportOptionsControl>("InsTabLabel");
        private readonly string _InlTabLabel = ResourceHelper.Get<ImportOptionsControl>("InlTabLabel");
        private readonly string _FaroTxtTabLabel = ResourceHelper.Get<ImportOptionsControl>("FaroTxtTabLabel");
        private readonly string _LegacyHgvXmlTabLabel = ResourceHelper.Get<ImportOptionsControl>("LegacyHgvXmlTabLabel");
        /// <summary>
        /// Used by the MDM options, whose parser tab holds only the encoding control.
        /// </summary>
        private readonly string _MdmTabLabel = ResourceHelper.Get<ImportOptionsControl>("MdmTabLabel");
        private readonly string _MetrologTabLabel = ResourceHelper.Get<ImportOptionsControl>("MetrologTabLabel");
        /// <summary>
        /// Added after the fallback values tab by the PRF options, and unlike the parser tabs it is
        /// not wrapped in a scroll viewer.
        /// </summary>
        private readonly string _ConcatenationTabLabel = ResourceHelper.Get<ImportOptionsControl>("ConcatenationTabLabel");
        private readonly string _HolosAsciiTabLabel = ResourceHelper.Get<ImportOptionsControl>("HolosAsciiTabLabel");
        private readonly string _HolosEvlelixTabLabel = ResourceHelper.Get<ImportOptionsControl>("HolosEvlelixTabLabel");
        /// <summary>
        /// The QDB image options are the only ones here that also disable a default tab, the
        /// catalogs tab.
        /// </summary>
        private readonly string _QdbImageTabLabel = ResourceHelper.Get<ImportOptionsControl>("QdbImageTabLabel");
        private readonly string _WeldetroTabLabel = ResourceHelper.Get<ImportOptionsControl>("WeldetroTabLabel");
        #endregion

        /// <summary>
        /// Contains the tab label of all tabs, which should not be visible by default.
        /// </summary>
        private readonly ISet<string> _DisabledDefaultTabs = new HashSet<string>();

        /// <summary>
        /// Label of the tab the user last selected. It survives the Items.Clear in
        /// UpdateImportOptionsView, so AddTab can select the tab with the same label again after a
        /// rebuild. It stays null until a selection is recorded, and it is compared ordinally.
        /// </summary>
        private string _SelectedTab;

        #region Constructors
        /// <summary>
        /// Creates all child controls and the view models that live as long as this control; later
        /// rebuilds only swap DataContexts or assign new fragments on them. Most controls get an
        /// IsModifiable binding to this control, so they follow it without any help from
        /// IsModifiableChanged.
        /// </summary>
        public ImportOptionsControl()
        {
            // Must run before anything else here, because it creates the named
            // _ImportOptionsTabControl that AddTab and UpdateImportOptionsView fill.
            InitializeComponent();

            // The option view models (fallback values, DMO, external tools, replacement tables) send
            // their view, file dialog, message box and scroll requests on the default messenger; they
            // are answered while this control is loaded.
            this.Loaded += (sender, e) => ViewMessageReceiver.Attach(PiWeb.UI.Messaging.Messenger.Default, this);
            // Unregister removes what Attach registered for this control, so an unloaded instance
            // no longer answers messages on the default messenger; loading it again attaches anew.
            this.Unloaded += (sender, e) => PiWeb.UI.Messaging.Messenger.Default.Unregister(this);

            // IsModifiable still holds its default false here. Later changes reach this view model
            // through IsModifiableChanged, not through a binding, and its property changes are
            // filtered in MergeOptionsViewModelOnPropertyChanged.
            this.MergeOptionsViewModel = new MergeOptionsViewModel { IsModifiable = this.IsModifiable };
            this.MergeOptionsViewModel.PropertyChanged += this.MergeOptionsViewModelOnPropertyChanged;
            this.MergeOptionsView = new MergeOptionsView { DataContext = this.MergeOptionsViewModel };
            // The merge options view model sends its requests on its own ViewMessenger, which the
            // merge view answers rather than this control.
            ViewMessageReceiver.Attach(this.MergeOptionsViewModel.ViewMessenger, this.MergeOptionsView);

            // Only the control is kept; its comment view model is created on every rebuild in
            // UpdateImportOptionsView.
            this.CommentControl = new CommentControl();

            this.CatalogsOptionsControl = new CatalogsOptionsControl();
            // A binding with this control as Source keeps the child's IsModifiable equal to this
            // control's value on every change, so view models recreated later need no extra
            // propagation for this control.
            this.CatalogsOptionsControl.SetBinding(CatalogsOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            // No binding here: the fallback values view model, recreated on each rebuild, receives
            // IsModifiable when it is created and later through IsModifiableChanged.
            this.AttributeFallbackValuesControl = new AttributeFallbackValuesControl();

            // The mapping view model lives as long as the control; each parser Call resets its
            // fragment, supported roles and value suggestions through
            // UpdateParserFormatDependentProperties.
            this.MappingViewModel = new MappingViewModel { IsModifiable = this.IsModifiable };
            this.MappingViewModel.PropertyChanged += this.MappingViewModelOnPropertyChanged;
            this.MappingControl = new MappingControl { DataContext = this.MappingViewModel };

            // Also kept for the control's lifetime: each parser Call replaces only its
            // PathRuleFragment and, in most overloads, its ValueSuggestions, and
            // UpdateImportOptionsView re-subscribes its ViewModelUpdated event.
            this.PathRulesControlViewModel = new PathRulesControlViewModel() { IsModifiable = this.IsModifiable };
            this.PathRulesControl = new PathRulesControl { DataContext = this.PathRulesControlViewModel };

            // From here on the parser-specific controls are created once; the Call overloads give
            // them a new view model as DataContext each time their parser is shown.
            this.DmoParserOptionsControl = new DmoParserOptionsControl();
            this.DmoParserOptionsControl.SetBinding(DmoParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.InsParserOptionsControl = new InsParserOptionsControl();
            this.InsParserOptionsControl.SetBinding(InsParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.InlParserOptionsControl = new InlParserOptionsControl();
            this.InlParserOptionsControl.SetBinding(InlParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.ExtendedParserOptionsControl = new ExtendedParserOptionsControl();
            this.ExtendedParserOptionsControl.SetBinding(ExtendedParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.EncodingParserOptionsControl = new EncodingParserOptionsControl();
            this.EncodingParserOptionsControl.SetBinding(EncodingParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.TruncationParserOptionsControl = new TruncationParserOptionsControl();
            this.TruncationParserOptionsControl.SetBinding(TruncationParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.HolosEvlelixParserOptionsControl = new HolosEvlelixParserOptionsControl();
            this.HolosEvlelixParserOptionsControl.SetBinding(HolosEvlelixParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.QdbImageParserOptionsControl = new QdbImageParserOptionsControl();
            this.QdbImageParserOptionsControl.SetBinding(QdbImageParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.WeldetroParserOptionsControl = new WeldetroParserOptionsControl();
            this.WeldetroParserOptionsControl.SetBinding(WeldetroParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.ScriptSourceControl = new ScriptSourceControl();
            this.ScriptSourceControl.SetBinding(ScriptSourceControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.ScriptModulesControl = new ScriptModulesControl();
            this.ScriptModulesControl.SetBinding(ScriptModulesControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.ExternalToolsControl = new ExternalToolsControl();
            this.ExternalToolsControl.SetBinding(ExternalToolsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.MandatoryFieldsControl = new MandatoryFieldsControl();
            this.MandatoryFieldsControl.SetBinding(MandatoryFieldsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            // No IsModifiable binding: the concatenation view model gets IsModifiable when
            // Call(PrfParserOptions) creates it and from IsModifiableChanged afterwards.
            this.ConcatenationParserOptionsControl = new ConcatenationParserOptionsControl();

            this.FaroTxtParserOptionsControl = new FaroTxtParserOptionsControl();
            this.FaroTxtParserOptionsControl.SetBinding(FaroTxtParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.LegacyHgvXmlParserOptionsControl = new LegacyHgvXmlParserOptionsControl();
            this.LegacyHgvXmlParserOptionsControl.SetBinding(LegacyHgvXmlParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            this.MetrologParserOptionsControl = new MetrologParserOptionsControl();
            this.MetrologParserOptionsControl.SetBinding(MetrologParserOptionsControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });

            // Also without a binding: CsvParserOptionsViewModel receives IsModifiable at creation
            // in Call(CsvParserOptions) and through IsModifiableChanged.
            this.CsvParserOptionsControl = new CsvParserOptionsControl();

            // This view model is shared by several parsers. Each Call assigns only the fragment
            // its format uses (DMO, IPN, FARO TXT, legacy XML, Valvivia, direction mapping) before
            // the mapping control is placed in that parser's tab.
            this.CustomExtensionMappingViewModel = new CustomExtensionMappingViewModel();
            this.CustomExtensionMappingViewModel.PropertyChanged += this.CustomExtensionMappingViewModelOnPropertyChanged;
            this.CustomExtensionMappingControl = new CustomExtensionMappingControl { DataContext = this.CustomExtensionMappingViewModel };
            this.CustomExtensionMappingControl.SetBinding(CustomExtensionMappingControl.IsModifiableProperty, new Binding(nameof(this.IsModifiable)) { Source = this });
        }
        #endregion

        #region Properties

        /// <summary>
        /// Defaults to false. Every change runs IsModifiableChanged, which pushes the new value
        /// into the view models that are not bound to this property.
        /// </summary>
        public static readonly DependencyProperty IsModifiableProperty = DependencyProperty.Register(nameof(IsModifiable), typeof(Boolean), typeof(ImportOptionsControl), new FrameworkPropertyMetadata(false, IsModifiableChanged));

        /// <summary>
        /// WPF bindings set the dependency property directly without calling this setter, so the
        /// propagation to view models belongs in the change callback, not in these accessors.
        /// </summary>
        public Boolean IsModifiable
        {
            get => (Boolean)this.GetValue(IsModifiableProperty);
            set => this.SetValue(IsModifiableProperty, value);
        }

        /// <summary>
        /// Copies the new value into view models that cannot bind to this control. The merge
        /// options view model is created in the constructor. The others are null-checked because
        /// they exist only after a rebuild or, for concatenation, CSV and encoding, only after the
        /// matching parser options were shown; the CSV overload also sets the encoding view model
        /// back to null.
        /// </summary>
        private static void IsModifiableChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var importOptionsControl = (ImportOptionsControl)dependencyObject;
            importOptionsControl.MergeOptionsViewModel.IsModifiable = (Boolean)dependencyPropertyChangedEventArgs.NewValue;

            MappingViewModel mappingViewModel = importOptionsControl.MappingViewModel;
            if (mappingViewModel != null)
            {
                mappingViewModel.IsModifiable = (Boolean)dependencyPropertyChangedEventArgs.NewValue;
            }

            AttributeFallbackValuesViewModel attributeFallbackValuesViewModel = importOptionsControl.AttributeFallbackValuesViewModel;
            if (attributeFallbackValuesViewModel != null)
            {
                attributeFallbackValuesViewModel.IsModifiable = (Boolean)dependencyPropertyChangedEventArgs.NewValue;
            }

            PathRulesControlViewModel pathRulesControlViewModel = importOptionsControl.PathRulesControlViewModel;
            if (pathRulesControlViewModel != null)
            {
                pathRulesControlViewModel.IsModifiable = (Boolean)dependencyPropertyChangedEventArgs.NewValue;
            }

            CommentViewModel commentViewModel = importOptionsControl.CommentViewModel;
            if (commentViewModel != null)
            {
                commentViewModel.IsModifiable = (Boolean)dependencyPropertyChangedEventArgs.NewValue;
            }

            ConcatenationViewModel concatenationViewModel = importOptionsControl.ConcatenationViewModel;
            if (concatenationViewModel != null)
            {
                concatenationViewModel.IsModifiable = (Boolean)dependencyPropertyChangedEventArgs.NewValue;
            }

            // The CSV view model stays in this property after it is created, so it receives the
            // value whenever it is non-null.
            CsvParserOptionsViewModel csvParserOptionsViewModel = importOptionsControl.CsvParserOptionsViewModel;
            if (csvParserOptionsViewModel != null)
            {
                csvParserOptionsViewModel.IsModifiable = (Boolean)dependencyPropertyChangedEventArgs.NewValue;
            }

            EncodingParserOptionsViewModel encodingParserOptionsViewModel = importOptionsControl.EncodingParserOptionsViewModel;
            if (encodingParserOptionsViewModel != null)
            {
                encodingParserOptionsViewModel.IsModifiable = (Boolean)dependencyPropertyChangedEventArgs.NewValue;
            }
        }

        /// <summary>
        /// Read only when Call(CsvParserOptions) creates CsvParserOptionsViewModel, so it has to be
        /// assigned before CSV options are set in order to reach that view model.
        /// </summary>
        public Messenger Messenger { get; set; }

        #region ImportOptions

        private ImportOptionsBase _ImportOptions;

        /// <summary>
        /// Assigning always rebuilds all tabs, even for the same instance; null leaves the tab
        /// control empty.
        /// </summary>
        public ImportOptionsBase ImportOptions
        {
            get => this._ImportOptions;
            set
            {
                this._ImportOptions = value;
                this.UpdateImportOptionsView();
            }
        }
        #endregion

        #region Configuration
        private Configuration _Configuration;

        public Configuration Configuration
        {
            get => this._Configuration;
            set
            {
                // Null becomes an empty Configuration, so the merge options, mapping and fallback
                // values view models receive an instance from here. The lifetime view models get
                // it first; the rebuild then creates a fallback values view model that reads the
                // new value.
                this._Configuration = value ?? new Configuration();
                this.UpdateConfiguration();
                this.UpdateImportOptionsView();
            }
        }
        #endregion

        #region Catalogs
        private CatalogCollection _Catalogs;

        public CatalogCollection Catalogs
        {
            get => this._Catalogs;
            set
            {
                // Null becomes an empty collection. The mapping view model is updated directly,
                // while the fallback values and catalogs options view models pick up the catalogs
                // when the rebuild recreates them.
                this._Catalogs = value ?? new CatalogCollection();
                this.UpdateCatalogs();
                this.UpdateImportOptionsView();
            }
        }
        #endregion

        #region MergeOptions

        /// <summary>
        /// Lives as long as the control; each rebuild hands it the current merge options through
        /// SetMergeOptions.
        /// </summary>
        private MergeOptionsViewModel MergeOptionsViewModel { get; set; }

        private MergeOptionsView MergeOptionsView { get; set; }

        #endregion

        #region Comment

        private CommentControl CommentControl { get; set; }

        /// <summary>
        /// Replaced on every rebuild; IsModifiableChanged finds null here until options have been
        /// set for the first time.
        /// </summary>
        private CommentViewModel CommentViewModel { get; set; }

        #endregion

        #region CatalogsOptions

        private CatalogsOptionsControl CatalogsOptionsControl { get; set; }

        /// <summary>
        /// Recreated on every rebuild from the current merge options and catalogs.
        /// </summary>
        private CatalogsOptionsViewModel CatalogsOptionsViewModel { get; set; }
        #endregion

        #region AttributeFallbackValues

        private AttributeFallbackValuesControl AttributeFallbackValuesControl { get; set; }

        /// <summary>
        /// Recreated on every rebuild from the merge options' fallback values, the configuration
        /// and the catalogs.
        /// </summary>
        private AttributeFallbackValuesViewModel AttributeFallbackValuesViewModel { get; set; }
        #endregion

        #region MandatoryFields

        /// <summary>
        /// Its view model is created by each Call that adds the mandatory fields tab, and it is not
        /// stored in a property.
        /// </summary>
        private MandatoryFieldsControl MandatoryFieldsControl { get; set; }
        #endregion

        #region MappingViewModel

        /// <summary>
        /// Lives as long as the control; its Configuration and Catalogs are set directly by the
        /// property setters.
        /// </summary>
        private MappingViewModel MappingViewModel { get; set; }

        private MappingControl MappingControl { get; set; }

        #endregion

        #region PathRules

        private PathRulesControlViewModel PathRulesControlViewModel { get; set; }

        private PathRulesControl PathRulesControl { get; set; }
        #endregion

        #region CsvParserOptionsViewModel

        private CsvParserOptionsControl CsvParserOptionsControl { get; set; }

        /// <summary>
        /// Created by Call(CsvParserOptions); its UseCustomCsvImporter value decides whether three
        /// CSV companion tabs are visible.
        /// </summary>
        private CsvParserOptionsViewModel CsvParserOptionsViewModel { get; set; }
        #endregion

        #region DmoParserOptionsViewModel

        private DmoParserOptionsControl DmoParserOptionsControl { get; set; }

        private DmoParserOptionsViewModel DmoParserOptionsViewModel { get; set; }
        #endregion

        #region InsParserOptionsViewModel

        private InsParserOptionsControl InsParserOptionsControl { get; set; }

        private InsParserOptionsViewModel InsParserOptionsViewModel { get; set; }
        #endregion

        #region InlParserOptionsViewModel

        private InlParserOptionsControl InlParserOptionsControl { get; set; }

        private InlParserOptionsViewModel InlParserOptionsViewModel { get; set; }
        #endregion        

        #region ExtendedParserOptionsViewModel

        private ExtendedParserOptionsControl ExtendedParserOptionsControl { get; set; }

        /// <summary>
        /// Created by CreateExtendedParserOptionsViewModel for the TXT, DMO and INS options, which
        /// all show the same extended options control.
        /// </summary>
        private ExtendedParserOptionsViewModel ExtendedParserOptionsViewModel { get; set; }
        #endregion

        #region FaroTxtParserOptionsViewModel

        private FaroTxtParserOptionsControl FaroTxtParserOptionsControl { get; set; }

        private FaroTxtParserOptionsViewModel FaroTxtParserOptionsViewModel { get; set; }
        #endregion

        #region LegacyHgvXmlParserOptionsViewModel

        private LegacyHgvXmlParserOptionsControl LegacyHgvXmlParserOptionsControl { get; set; }

        private LegacyHgvXmlParserOptionsViewModel LegacyHgvXmlParserOptionsViewModel { get; set; }
        #endregion

        #region MetrologParserOptionsViewModel

        private MetrologParserOptionsControl MetrologParserOptionsControl { get; set; }

        private MetrologParserOptionsViewModel MetrologParserOptionsViewModel { get; set; }
        #endregion

        #region TruncationParserOptionsViewModel

        private TruncationParserOptionsControl TruncationParserOptionsControl { get; set; }

        /// <summary>
        /// Created by CreateTruncationParserOptionsViewModel; only the DMO and INS tabs show
        /// truncation options.
        /// </summary>
        private TruncationParserOptionsViewModel TruncationParserOptionsViewModel { get; set; }
        #endregion

        #region HolosEvlelixParserOptionsViewModel

        private HolosEvlelixParserOptionsControl HolosEvlelixParserOptionsControl { get; set; }

        private HolosEvlelixParserOptionsViewModel HolosEvlelixParserOptionsViewModel { get; set; }
        #endregion


        #region QdbImageParserOptionsViewModel

        private QdbImageParserOptionsControl QdbImageParserOptionsControl { get; set; }

        private QdbImageParserOptionsViewModel QdbImageParserOptionsViewModel { get; set; }
        #endregion

        #region WeldetroParserOptionsViewModel

        private WeldetroParserOptionsControl WeldetroParserOptionsControl { get; set; }

        private WeldetroParserOptionsViewModel WeldetroParserOptionsViewModel { get; set; }
        #endregion

        #region ScriptSourceViewModel

        private ScriptSourceControl ScriptSourceControl { get; set; }
        #endregion

        #region ScriptModulesViewModel

        private ScriptModulesControl ScriptModulesControl { get; set; }
        #endregion

        #region ExternalToolsViewModel

        private ExternalToolsControl ExternalToolsControl { get; set; }
        #endregion

        #region ConcatenationViewModel

        private ConcatenationParserOptionsControl ConcatenationParserOptionsControl { get; set; }
        /// <summary>
        /// Created by Call(PrfParserOptions) with the current IsModifiable, and updated later by
        /// IsModifiableChanged.
        /// </summary>
        private ConcatenationViewModel ConcatenationViewModel { get; set; }
        #endregion


        #region EncodingParserOptionsViewModel

        private EncodingParserOptionsControl EncodingParserOptionsControl { get; set; }

        /// <summary>
        /// Created by CreateEncodingParserOptionsViewModel in the Call overloads that show an
        /// encoding control. Call(CsvParserOptions) unsubscribes from it and clears it, because the
        /// CSV view model carries its own encoding view model.
        /// </summary>
        private EncodingParserOptionsViewModel EncodingParserOptionsViewModel { get; set; }
        #endregion


        #region CustomExtensionMappingViewModel

        private CustomExtensionMappingControl CustomExtensionMappingControl { get; set; }

        /// <summary>
        /// Lives as long as the control; a change of ReplacementTableViewModel is the only property
        /// change on it that counts as an edit.
        /// </summary>
        private CustomExtensionMappingViewModel CustomExtensionMappingViewModel { get; set; }
        #endregion

        /// <summary>
        /// Contains the encoding configured for the current parser options.
        /// </summary>
        public Encoding CurrentFileEncoding { get; private set; }
        #endregion

        #region Event handler

        /// <summary>
        /// Turns merge option edits into the ImportOptionsGUIInputEvent routed event. The summary,
        /// the IsModifiable flag and the keys-changing flag are filtered out and raise nothing. Any
        /// other property name, including a null one, raises the event.
        /// </summary>
        private void MergeOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(MergeOptionsViewModel.ExtendExistingMeasurementsSummary))
            {
                return;
            }

            // nameof(this.IsModifiable) yields the plain string "IsModifiable", which matches the
            // view model's property of that name. This skips the value that IsModifiableChanged
            // pushes into the view model.
            if (propertyChangedEventArgs.PropertyName == nameof(this.IsModifiable))
            {
                return;
            }

            if (propertyChangedEventArgs.PropertyName == nameof(MergeOptionsViewModel.ExtendExistingMeasurementsKeysIsChanging))
            {
                return;
            }

            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// Only the mapping entries, the automap switch or a new mapping fragment count as edits.
        /// Any other property, including one raised with a null name, is ignored.
        /// </summary>
        private void MappingViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName != nameof(MappingViewModel.MappingEntries) &&
                propertyChangedEventArgs.PropertyName != nameof(MappingViewModel.UseAutomap) &&
                propertyChangedEventArgs.PropertyName != nameof(MappingViewModel.MappingFragment))
            {
                return;
            }

            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// Every catalogs option change except the current catalog raises the input event.
        /// </summary>
        private void CatalogsOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The selected catalog is view state only, not an edit.
            if (propertyChangedEventArgs.PropertyName == nameof(CatalogsOptionsViewModel.CurrentCatalog))
            {
                return;
            }

            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// Only a replaced AttributeFallbackValuesCollection counts as an edit; other changes, such
        /// as the IsModifiable value that IsModifiableChanged sets, raise nothing.
        /// </summary>
        private void AttributeFallbackValuesViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName != nameof(AttributeFallbackValuesViewModel.AttributeFallbackValuesCollection))
            {
                return;
            }

            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// Subscribed to ViewModelUpdated rather than PropertyChanged, so every update raises the
        /// event without filtering.
        /// </summary>
        private void PathRulesControlViewModelOnPropertyChanged(object sender, EventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// Only a new ReplacementTableViewModel raises the event; the fragments assigned by the
        /// Call overloads do not.
        /// </summary>
        private void CustomExtensionMappingViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(CustomExtensionMappingViewModel.ReplacementTableViewModel))
            {
                return;
            }

            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// Unfiltered: every DMO property change, whatever its name, raises the input event.
        /// </summary>
        private void DmoParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// IsModifiable toggles are skipped. Any other change copies the selected encoding into
        /// CurrentFileEncoding before raising the event, so handlers of the routed event, which run
        /// synchronously inside RaiseEvent, already see the new encoding.
        /// </summary>
        private void EncodingParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(this.EncodingParserOptionsViewModel.IsModifiable))
            {
                return;
            }
            // The sender is cast here, so the encoding is read from the view model that raised the
            // change rather than from the property.
            var encodingParserOptionsViewModel = (EncodingParserOptionsViewModel)sender;
            this.CurrentFileEncoding = encodingParserOptionsViewModel.SelectedEncoding.EncodingItem;
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// Unfiltered, like the other parser-specific handlers below: any property change raises
        /// the input event.
        /// </summary>
        private void ExtendedParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        private void FaroTxtParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        private void LegacyHgvXmlParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        private void ConcatenationViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(this.ConcatenationViewModel.IsModifiable))
            {
                return;
            }
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// Handles the CSV view model. IsModifiable is ignored, the custom importer switch updates
        /// tab visibility, and a new encoding view model updates CurrentFileEncoding. Every
        /// remaining change raises the event, and a replaced layout configuration view model also
        /// refreshes the suggestions in the mapping and path rules tabs.
        /// </summary>
        private void CsvParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(this.CsvParserOptionsViewModel.IsModifiable))
            {
                return;
            }
            var csvParserOptionsViewModel = (CsvParserOptionsViewModel)sender;

            // Switching the custom CSV importer shows or collapses the mandatory fields, path
            // rules and fallback values tabs, without a rebuild.
            if (args.PropertyName == nameof(CsvParserOptionsViewModel.UseCustomCsvImporter))
            {
                this.ChangeCsvParserTabsVisibility(csvParserOptionsViewModel);
            }

            // The whole encoding view model was replaced, so the encoding is read from the new
            // instance before the event is raised.
            if (args.PropertyName == nameof(CsvParserOptionsViewModel.EncodingParserOptionsViewModel))
            {
                this.CurrentFileEncoding = csvParserOptionsViewModel.EncodingParserOptionsViewModel.SelectedEncoding.EncodingItem;
            }

            // Raised before the mapping refresh below, so handlers see the edit before the mapping
            // suggestions have been updated.
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));

            // update mapping tab
            if (args.PropertyName == nameof(CsvParserOptionsViewModel.OneMeasuredValuePerRowConfigurationViewModel) ||
                args.PropertyName == nameof(CsvParserOptionsViewModel.OneMeasurementPerRowConfigurationViewModel))
            {
                // A new layout configuration may bring different attribute columns, so suggestions
                // are rebuilt from the current model and pushed into the path rules and mapping.
                // The mapping keeps its current fragment; only its roles and suggestions are set
                // again.
                HashSet<String> suggestedMappingValues = this.GetCustomCsvSuggestedMappingValues(csvParserOptionsViewModel.Model);
                this.PathRulesControlViewModel.ValueSuggestions = suggestedMappingValues;
                this.MappingViewModel.UpdateParserFormatDependentProperties(this.MappingViewModel.MappingFragment, this.EnsureAlwaysSupportedRoles(CsvImportParser.SupportedEntityRoles), suggestedMappingValues);
            }
        }

        private void InlParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        private void InsParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        private void HolosEvlelixParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// It takes plain EventArgs; delegate contravariance lets it subscribe to PropertyChanged.
        /// Every change raises the input event.
        /// </summary>
        private void MetrologParserOptionsViewModel_OnPropertyChanged(Object sender, EventArgs propertyChangedEventArgs)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        private void WeldetroParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        private void QdbImageParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        private void TruncationParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        private void CommentViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(this.CommentViewModel.IsModifiable))
            {
                return;
            }
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Pushes the configuration into the two view models that live as long as the control; the
        /// fallback values view model gets it when UpdateImportOptionsView recreates it.
        /// </summary>
        private void UpdateConfiguration()
        {
            this.MergeOptionsViewModel.SetConfiguration(this.Configuration);
            this.MappingViewModel.Configuration = this.Configuration;
        }

        /// <summary>
        /// Rebuilds every tab from the current options. It clears the tabs and disabled defaults
        /// and creates the fallback values view model. It then lets Dispatch add the parser tabs
        /// and creates the comment and catalogs view models. Finally it appends the merging,
        /// catalogs and comment tabs unless a Call disabled them.
        /// </summary>
        private void UpdateImportOptionsView()
        {
            // Clearing the items and the disabled set first makes each rebuild start empty, so
            // tabs or disable flags from the previous parser do not carry over.
            this._ImportOptionsTabControl.Items.Clear();
            this._DisabledDefaultTabs.Clear();

            if (this.ImportOptions == null)
            {
                return;
            }

            // Created before the parser options are dispatched, so the fallback values tab that
            // most Call overloads add already shows the new view model. It dereferences
            // ImportOptions.MergeOptions, which therefore must be set.
            this.AttributeFallbackValuesViewModel = new AttributeFallbackValuesViewModel(this.ImportOptions.MergeOptions.AttributeFallbackValues, this.Configuration, this.Catalogs) { IsModifiable = this.IsModifiable };
            this.AttributeFallbackValuesViewModel.PropertyChanged += this.AttributeFallbackValuesViewModelOnPropertyChanged;
            this.AttributeFallbackValuesControl.DataContext = this.AttributeFallbackValuesViewModel;

            // parser options
            this.ImportOptions.GetParserOptions().Dispatch(this);

            // others
            this.CommentViewModel = new CommentViewModel(this.ImportOptions.CommentFragment) { IsModifiable = this.IsModifiable };
            // Created after Dispatch, so it is in place before the default comment tab is added
            // below; it gets IsModifiable at creation, like the fallback values view model.
            this.CommentViewModel.PropertyChanged += this.CommentViewModelOnPropertyChanged;
            this.CommentControl.DataContext = this.CommentViewModel;

            // CreateEncodingParserOptionsViewModel does not set IsModifiable, so the value is
            // applied here after Dispatch; after a CSV Call this property is null and the step is
            // skipped.
            if (this.EncodingParserOptionsViewModel != null)
            {
                this.EncodingParserOptionsViewModel.IsModifiable = this.IsModifiable;
            }

            // SetMergeOptions takes a sequence; this control always passes a one-element array
            // with the current options' merge options.
            this.MergeOptionsViewModel.SetMergeOptions(new[] { this.ImportOptions.MergeOptions });
            
            // A new instance on every rebuild; removing the handler before adding keeps this
            // control subscribed to it once.
            this.CatalogsOptionsViewModel = new CatalogsOptionsViewModel(this.ImportOptions.MergeOptions, this.Catalogs);
            this.CatalogsOptionsViewModel.PropertyChanged -= this.CatalogsOptionsViewModelOnPropertyChanged;
            this.CatalogsOptionsViewModel.PropertyChanged += this.CatalogsOptionsViewModelOnPropertyChanged;
            this.CatalogsOptionsControl.DataContext = this.CatalogsOptionsViewModel;

            // The path rules view model survives rebuilds, so removing before adding keeps exactly
            // one subscription however many times the tabs are rebuilt.
            this.PathRulesControlViewModel.ViewModelUpdated -= this.PathRulesControlViewModelOnPropertyChanged;
            this.PathRulesControlViewModel.ViewModelUpdated += this.PathRulesControlViewModelOnPropertyChanged;

            // order defines order of tab showing
            if (!this.IsDefaultTabDisabled(this._ImportMergingTabLabel))
            {
                // The default tabs come after every parser tab from Dispatch. A Call that disabled
                // one, as the QDB image options do for catalogs, ran after the Clear above, so the
                // check here skips that tab. Only the merging tab is scrollable.
                this.AddTab(true, this._ImportMergingTabLabel, this.MergeOptionsView);
            }
            if (!this.IsDefaultTabDisabled(this._CatalogsOptionsTabLabel))
            {
                this.AddTab(false, this._CatalogsOptionsTabLabel, this.CatalogsOptionsControl);
            }
            if (!this.IsDefaultTabDisabled(this._CommentTabLabel))
            {
                this.AddTab(false, this._CommentTabLabel, this.CommentControl);
            }
        }

        /// <summary>
        /// Only the lifetime mapping view model takes the catalogs here; the other view models that
        /// need them are recreated in UpdateImportOptionsView.
        /// </summary>
        private void UpdateCatalogs()
        {
            this.MappingViewModel.Catalogs = this.Catalogs;
        }

        /// <summary>
        /// Wraps the contents with WrapElements, creates a TabItem whose Tag and header text are
        /// the label, and appends it. If the label equals _SelectedTab ordinally, the new tab is
        /// selected, so after a rebuild the user stays on a tab of the same name when the new
        /// parser shows one.
        /// </summary>
        private void AddTab(bool scrollable, String name, params FrameworkElement[] contents)
        {
            FrameworkElement content = WrapElements(scrollable, contents);

            var tabItem = new TabItem
            {
                Tag = name,
                Header = new TextBlock { Text = name, Margin = new Thickness(1.0) },
                Content = content
            };

            // The selection handler is detached while adding, so any selection change caused by
            // the insertion itself, such as the tab control selecting an item on its own, is not
            // stored as the user's choice in _SelectedTab.
            this._ImportOptionsTabControl.SelectionChanged -= this.ImportOptionsTabControl_SelectionChanged;
            this._ImportOptionsTabControl.Items.Add(tabItem);
            this._ImportOptionsTabControl.SelectionChanged += this.ImportOptionsTabControl_SelectionChanged;

            if (this._SelectedTab != null && this._SelectedTab.Equals(name, StringComparison.Ordinal))
            {
                // This runs with the handler attached again; the change it raises only stores the
                // same label again.
                tabItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Has an effect only when called during Dispatch inside UpdateImportOptionsView, between
        /// clearing the set and checking the default tabs.
        /// </summary>
        private void DisableDefaultTab(string tabName)
        {
            this._DisabledDefaultTabs.Add(tabName);
        }

        private bool IsDefaultTabDisabled(string tabName)
        {
            return this._DisabledDefaultTabs.Contains(tabName);
        }

        /// <summary>
        /// Sets the visibility of the first tab whose Tag equals the label and stops. If no such
        /// tab has been added yet, nothing happens, which is why ChangeCsvParserTabsVisibility runs
        /// only after the CSV tabs exist.
        /// </summary>
        private void SetTabVisibility(string tab, Visibility visibility)
        {
            foreach (TabItem item in this._ImportOptionsTabControl.Items)
            {
                if (item.Tag.Equals(tab))
                {
                    item.Visibility = visibility;
                    return;
                }
            }
        }

        /// <summary>
        /// One element is used as it is. Several elements are stacked top-aligned in a StackPanel,
        /// each in its own Grid. The result sits in a DockPanel with a 9-pixel margin that is a
        /// shared size scope, and optionally in a ScrollViewer.
        /// </summary>
        private static FrameworkElement WrapElements(Boolean scrollable, params FrameworkElement[] elements)
        {
            FrameworkElement content;
            if (elements.Length == 1)
            {
                content = elements[0];
                // Child controls are reused across rebuilds, and a WPF element can have only one
                // logical parent. Detaching it from the DockPanel or Grid that held it in an
                // earlier tab lets it be placed again; the cast relies on that parent being a
                // Panel, as the panels built here are.
                if (content.Parent != null)
                {
                    ((Panel)content.Parent).Children.Remove(content);
                }
            }
            else
            {
                var stackPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Top };

                var topMargin = 0.0;

                foreach (FrameworkElement element in elements)
                {
                    if (element.Parent != null)
                    {
                        ((Panel)element.Parent).Children.Remove(element);
                    }

                    // The first group gets a top margin of 0 and every later one 1 × 8 = 8, so for
                    // three controls the margins are 0, 8 and 8 pixels.
                    var group = new Grid { Margin = new Thickness(0.0, topMargin * 8, 0.0, 0.0) };
                    group.Children.Add(element);

                    stackPanel.Children.Add(group);
                    topMargin = 1.0;
                }

                content = stackPanel;
            }

            var tabControl = new DockPanel
            {
                Margin = new Thickness(9.0)
            };
            // Makes this DockPanel a shared size scope, so Grid columns with the same
            // SharedSizeGroup inside the wrapped controls line up within one tab, but not across
            // tabs.
            Grid.SetIsSharedSizeScope(tabControl, true);

            tabControl.Children.Add(content);
            content = tabControl;

            if (scrollable)
            {
                // Scrollable tabs scroll vertically only; with horizontal scrolling disabled, the
                // content is laid out to the available width.
                content = new ScrollViewer { Content = content, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            }

            return content;
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selections in ComboBoxes or lists inside a tab
        /// bubble up to here. The Source check and the single added item keep only real tab
        /// switches, whose label is stored.
        /// </summary>
        private void ImportOptionsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source == this._ImportOptionsTabControl && e.AddedItems.Count == 1)
            {
                this._SelectedTab = ((TabItem)e.AddedItems[0]).Tag.ToString();
            }
        }

        /// <summary>
        /// Returns a new set with the parser's roles plus the four always-supported ones, and
        /// duplicates collapse. For example, parser roles {"Part", "X"} give {"Part", "X",
        /// "Characteristic", "Measurement", "MeasurementValue"}. The default string comparer makes
        /// the merge case-sensitive.
        /// </summary>
        private IEnumerable<String> EnsureAlwaysSupportedRoles(IEnumerable<String> supportedEntityRoles)
        {
            var alwaysSupportedEntityRoles = new HashSet<string>(supportedEntityRoles);
            alwaysSupportedEntityRoles.UnionWith(this._AlwaysSupportedEntityRoles);

            return alwaysSupportedEntityRoles;
        }

        /// <summary>
        /// Dispatch target for CSV options. The standalone encoding view model is dropped, and
        /// CsvParserOptionsViewModel gets the fragments and Messenger. The CSV, mapping, fallback
        /// values, path rules and mandatory fields tabs are added, with suggestions from the custom
        /// CSV attribute columns; last, three of them are shown or hidden by UseCustomCsvImporter.
        /// </summary>
        public void Call(CsvParserOptions parserOptions)
        {
            if (this.EncodingParserOptionsViewModel != null)
            {
                this.EncodingParserOptionsViewModel.PropertyChanged -= this.EncodingParserOptionsViewModelOnPropertyChanged;
                this.EncodingParserOptionsViewModel = null;
            }
            // The encoding is taken from the fragment now; later changes arrive through
            // CsvParserOptionsViewModelOnPropertyChanged.
            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.CsvParserOptionsViewModel = new CsvParserOptionsViewModel(parserOptions.CustomCsvFragment, parserOptions.EncodingFragment, parserOptions.GeneralCsvFragment, this.Messenger) { IsModifiable = this.IsModifiable };
            this.CsvParserOptionsViewModel.PropertyChanged -= this.CsvParserOptionsViewModelOnPropertyChanged;
            this.CsvParserOptionsViewModel.PropertyChanged += this.CsvParserOptionsViewModelOnPropertyChanged;
            this.CsvParserOptionsControl.DataContext = this.CsvParserOptionsViewModel;

            this.AddTab(true, this._CsvTabLabel, this.CsvParserOptionsControl);

            // Computed once and shared by the mapping and path rules; the mandatory fields view
            // model gets CsvImportParser.SuggestedMappingValues directly.
            HashSet<String> csvCustomSuggestedMappingValues = this.GetCustomCsvSuggestedMappingValues(parserOptions.CustomCsvFragment);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(CsvImportParser.SupportedEntityRoles), csvCustomSuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = csvCustomSuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = CsvImportParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);

            // Must come last: SetTabVisibility only finds tabs that are already in the tab
            // control.
            this.ChangeCsvParserTabsVisibility(this.CsvParserOptionsViewModel);
        }

        /// <summary>
        /// The extended and encoding controls share one scrollable TXT tab. It is followed by the
        /// mapping, fallback values, path rules, mandatory fields and external tools tabs, all fed
        /// with the TXT tree parser's roles and suggested values.
        /// </summary>
        public void Call(TxtParserOptions parserOptions)
        {
            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.CreateExtendedParserOptionsViewModel(parserOptions.ExtendedFragment);
            this.ExtendedParserOptionsControl.DataContext = this.ExtendedParserOptionsViewModel;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;


            this.AddTab(true, this._TxtTabLabel, this.ExtendedParserOptionsControl, this.EncodingParserOptionsControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(TxtTreeImportParser.SupportedEntityRoles), TxtTreeImportParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = TxtTreeImportParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = TxtTreeImportParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);

            // The external tools view model is not stored; its changes are forwarded by
            // ExternalToolsViewModel_OnPropertyChanged.
            var externalToolsViewModel = new ExternalToolsViewModel(parserOptions.ExternalToolsFragment, null);
            externalToolsViewModel.PropertyChanged += this.ExternalToolsViewModel_OnPropertyChanged;
            this.ExternalToolsControl.DataContext = externalToolsViewModel;
            this.AddTab(false, this._ExternalToolsTabLabel, this.ExternalToolsControl);
        }

        /// <summary>
        /// The DMO tab stacks five controls: DMO, extended, truncation, encoding and custom
        /// extension mapping. The mapping, fallback values, path rules and mandatory fields tabs
        /// follow, fed with the DMO tree parser's roles and suggestions.
        /// </summary>
        public void Call(DmoParserOptions parserOptions)
        {
            this.DmoParserOptionsViewModel = new DmoParserOptionsViewModel(parserOptions.DmoFragment);
            this.DmoParserOptionsViewModel.PropertyChanged -= this.DmoParserOptionsViewModelOnPropertyChanged;
            this.DmoParserOptionsViewModel.PropertyChanged += this.DmoParserOptionsViewModelOnPropertyChanged;
            this.DmoParserOptionsControl.DataContext = this.DmoParserOptionsViewModel;

            // Assigned before the tab is built, so the shared custom extension mapping control
            // works on this DMO fragment.
            this.CustomExtensionMappingViewModel.DmoFragment = parserOptions.DmoFragment;

            this.CreateExtendedParserOptionsViewModel(parserOptions.ExtendedFragment);
            this.ExtendedParserOptionsControl.DataContext = this.ExtendedParserOptionsViewModel;

            this.CreateTruncationParserOptionsViewModel(parserOptions.TruncationFragment);
            this.TruncationParserOptionsControl.DataContext = this.TruncationParserOptionsViewModel;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._DmoTabLabel, this.DmoParserOptionsControl, this.ExtendedParserOptionsControl, this.TruncationParserOptionsControl, this.EncodingParserOptionsControl, this.CustomExtensionMappingControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(DmoTreeImportParser.SupportedEntityRoles), DmoTreeImportParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = DmoTreeImportParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = DmoTreeImportParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// The INL tab holds the INL and encoding controls, followed by the mapping, fallback
        /// values, path rules and mandatory fields tabs with the INL parser's roles and
        /// suggestions.
        /// </summary>
        public void Call(InlParserOptions parserOptions)
        {
            this.InlParserOptionsViewModel = new InlParserOptionsViewModel(parserOptions.InlFragment);
            this.InlParserOptionsViewModel.PropertyChanged -= this.InlParserOptionsViewModelOnPropertyChanged;
            this.InlParserOptionsViewModel.PropertyChanged += this.InlParserOptionsViewModelOnPropertyChanged;
            this.InlParserOptionsControl.DataContext = this.InlParserOptionsViewModel;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._InlTabLabel, this.InlParserOptionsControl, this.EncodingParserOptionsControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(InlTreeImportParser.SupportedEntityRoles), InlTreeImportParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = InlTreeImportParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = InlTreeImportParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// The INS tab stacks the INS, extended, truncation and encoding controls. The usual
        /// mapping, fallback values, path rules and mandatory fields tabs follow with the INS
        /// parser's roles and suggestions.
        /// </summary>
        public void Call(InsParserOptions parserOptions)
        {
            this.InsParserOptionsViewModel = new InsParserOptionsViewModel(parserOptions.InsFragment);
            this.InsParserOptionsViewModel.PropertyChanged -= this.InsParserOptionsViewModelOnPropertyChanged;
            this.InsParserOptionsViewModel.PropertyChanged += this.InsParserOptionsViewModelOnPropertyChanged;
            this.InsParserOptionsControl.DataContext = this.InsParserOptionsViewModel;

            this.CreateExtendedParserOptionsViewModel(parserOptions.ExtendedFragment);
            this.ExtendedParserOptionsControl.DataContext = this.ExtendedParserOptionsViewModel;

            this.CreateTruncationParserOptionsViewModel(parserOptions.TruncationFragment);
            this.TruncationParserOptionsControl.DataContext = this.TruncationParserOptionsViewModel;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._InsTabLabel, this.InsParserOptionsControl, this.ExtendedParserOptionsControl, this.TruncationParserOptionsControl, this.EncodingParserOptionsControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(InsTreeImportParser.SupportedEntityRoles), InsTreeImportParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = InsTreeImportParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = InsTreeImportParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// Adds only the fallback values tab, so the merging, catalogs and comment tabs follow it
        /// directly. The encoding is set from null instead of an encoding fragment.
        /// </summary>
        public void Call(PtxParserOptions parserOptions)
        {
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);
            this.SetCurrentFileEncodingByFragment(null);
        }

        /// <summary>
        /// The transfer tab holds the parser's own control and the encoding control. The mapping,
        /// fallback values, path rules and mandatory fields tabs use the transfer parser's roles
        /// and suggestions.
        /// </summary>
        public void Call(WeldetroTransferParserOptions parserOptions)
        {
            this.WeldetroParserOptionsViewModel = new WeldetroParserOptionsViewModel(parserOptions.WeldetroFragment);
            this.WeldetroParserOptionsViewModel.PropertyChanged -= this.WeldetroParserOptionsViewModelOnPropertyChanged;
            this.WeldetroParserOptionsViewModel.PropertyChanged += this.WeldetroParserOptionsViewModelOnPropertyChanged;
            this.WeldetroParserOptionsControl.DataContext = this.WeldetroParserOptionsViewModel;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._WeldetroTabLabel, this.WeldetroParserOptionsControl, this.EncodingParserOptionsControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(WeldetroTransferTreeImportParser.SupportedEntityRoles), WeldetroTransferTreeImportParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = WeldetroTransferTreeImportParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = WeldetroTransferTreeImportParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// Shows the image options tab and the fallback values tab, sets the encoding from null and
        /// removes the catalogs tab from this rebuild.
        /// </summary>
        public void Call(QdbImageParserOptions parserOptions)
        {
            this.QdbImageParserOptionsViewModel = new QdbImageParserOptionsViewModel(parserOptions.QdbImageFragment);
            this.QdbImageParserOptionsViewModel.PropertyChanged -= this.QdbImageParserOptionsViewModelOnPropertyChanged;
            this.QdbImageParserOptionsViewModel.PropertyChanged += this.QdbImageParserOptionsViewModelOnPropertyChanged;
            this.QdbImageParserOptionsControl.DataContext = this.QdbImageParserOptionsViewModel;

            this.AddTab(true, this._QdbImageTabLabel, this.QdbImageParserOptionsControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);
            this.SetCurrentFileEncodingByFragment(null);
            // Runs during Dispatch, after UpdateImportOptionsView has cleared the disabled set, so
            // the catalogs tab is left out for this rebuild only.
            this.DisableDefaultTab(this._CatalogsOptionsTabLabel);
        }
        /// <summary>
        /// Like the PTX options: only the fallback values tab plus the default tabs, and the
        /// encoding is set from null.
        /// </summary>
        public void Call(StatSvnParserOptions parserOptions)
        {
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);
            this.SetCurrentFileEncodingByFragment(null);
        }

        /// <summary>
        /// The mapping uses the test parser's roles with an empty suggestion list, and the
        /// mandatory fields view model gets no suggestions. There is no parser tab and no path
        /// rules tab, and the encoding is set from null.
        /// </summary>
        public void Call(TestDummyParserOptions parserOptions)
        {
            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(TestDummyTreeImportParser.SupportedEntityRoles), new List<string>());
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
            this.SetCurrentFileEncodingByFragment(null);
        }

        /// <summary>
        /// IPN has no options control of its own; its tab holds the encoding control and the custom
        /// extension mapping control, which works on the IPN fragment.
        /// </summary>
        public void Call(IpnParserOptions parserOptions)
        {
            this.CustomExtensionMappingViewModel.IpnFragment = parserOptions.IpnFragment;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._IpnTabLabel, this.EncodingParserOptionsControl, this.CustomExtensionMappingControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(IpnTreeImportParser.SupportedEntityRoles), IpnTreeImportParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = IpnTreeImportParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = IpnTreeImportParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// The MDM tab holds only the encoding control. The mapping gets an empty role list, which
        /// EnsureAlwaysSupportedRoles turns into the four always-supported roles, and an empty
        /// suggestion list. The mandatory fields view model gets no suggestions.
        /// </summary>
        public void Call(MdmParserOptions parserOptions)
        {
            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._MdmTabLabel, this.EncodingParserOptionsControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(new string[0]), new List<string>());
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// The Holos ASCII tab holds only the encoding control; the other tabs use the Holos ASCII
        /// parser's roles and suggestions.
        /// </summary>
        public void Call(HolosAsciiParserOptions parserOptions)
        {
            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._HolosAsciiTabLabel, this.EncodingParserOptionsControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(HolosAsciiImportParser.SupportedEntityRoles), HolosAsciiImportParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = HolosAsciiImportParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = HolosAsciiImportParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// The tab stacks the parser's own control, the encoding control and the custom extension
        /// mapping control, which works on the direction mapping fragment set just below.
        /// </summary>
        public void Call(HolosEvlelixParserOptions parserOptions)
        {
            this.HolosEvlelixParserOptionsViewModel = new HolosEvlelixParserOptionsViewModel(parserOptions.HolosEvlelixFragment);
            this.HolosEvlelixParserOptionsViewModel.PropertyChanged -= this.HolosEvlelixParserOptionsViewModelOnPropertyChanged;
            this.HolosEvlelixParserOptionsViewModel.PropertyChanged += this.HolosEvlelixParserOptionsViewModelOnPropertyChanged;
            this.HolosEvlelixParserOptionsControl.DataContext = this.HolosEvlelixParserOptionsViewModel;

            // The direction mapping fragment is also assigned by the Metrolog overload; whichever
            // options are dispatched last set it.
            this.CustomExtensionMappingViewModel.DirectionMappingFragment = parserOptions.DirectionMappingFragment;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._HolosEvlelixTabLabel, this.HolosEvlelixParserOptionsControl, this.EncodingParserOptionsControl, this.CustomExtensionMappingControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(HolosEvlelixParser.SupportedEntityRoles), HolosEvlelixParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = HolosEvlelixParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = HolosEvlelixParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// The Datamyte tab holds only the encoding control; the mapping, path rules and mandatory
        /// fields tabs use the Datamyte parser's roles and suggestions.
        /// </summary>
        public void Call(DatamyteParserOptions parserOptions)
        {
            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._DatamyteTabLabel, this.EncodingParserOptionsControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(DatamyteParser.SupportedEntityRoles), DatamyteParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = DatamyteParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = DatamyteParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// Same layout as the Holos Evlelix overload: its own control, encoding and custom
        /// extension mapping over the direction mapping fragment, then the usual tabs with the
        /// Metrolog parser's roles and suggestions.
        /// </summary>
        public void Call(MetrologParserOptions parserOptions)
        {
            this.MetrologParserOptionsViewModel = new MetrologParserOptionsViewModel(parserOptions.MetrologFragment);
            this.MetrologParserOptionsViewModel.PropertyChanged -= this.MetrologParserOptionsViewModel_OnPropertyChanged;
            this.MetrologParserOptionsViewModel.PropertyChanged += this.MetrologParserOptionsViewModel_OnPropertyChanged;
            this.MetrologParserOptionsControl.DataContext = this.MetrologParserOptionsViewModel;

            this.CustomExtensionMappingViewModel.DirectionMappingFragment = parserOptions.DirectionMappingFragment;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._MetrologTabLabel, this.MetrologParserOptionsControl, this.EncodingParserOptionsControl, this.CustomExtensionMappingControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(MetrologParser.SupportedEntityRoles), MetrologParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = MetrologParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = MetrologParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// Like IPN, with no options control of its own: encoding and custom extension mapping
        /// share the tab. It is the second overload, after TXT, that also adds an external tools
        /// tab.
        /// </summary>
        public void Call(ValviviaZwiParserOptions parserOptions)
        {
            this.CustomExtensionMappingViewModel.ValviviaZwiFragment = parserOptions.ValviviaZwiFragment;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._ValviviaZwiTabLabel, this.EncodingParserOptionsControl, this.CustomExtensionMappingControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(ValviviaZwiParser.SupportedEntityRoles), ValviviaZwiParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = ValviviaZwiParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = ValviviaZwiParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);

            var externalToolsViewModel = new ExternalToolsViewModel(parserOptions.ExternalToolsFragment, null);
            externalToolsViewModel.PropertyChanged += this.ExternalToolsViewModel_OnPropertyChanged;
            this.ExternalToolsControl.DataContext = externalToolsViewModel;
            this.AddTab(false, this._ExternalToolsTabLabel, this.ExternalToolsControl);
        }

        /// <summary>
        /// Adds the fallback values tab, then the concatenation tab. Its view model gets
        /// IsModifiable at creation, and IsModifiable toggles are filtered in
        /// ConcatenationViewModelOnPropertyChanged.
        /// </summary>
        public void Call(PrfParserOptions parserOptions)
        {
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.ConcatenationViewModel = new ConcatenationViewModel(parserOptions.ConcatenationFragment) {IsModifiable = this.IsModifiable};
            this.ConcatenationViewModel.PropertyChanged -= this.ConcatenationViewModelOnPropertyChanged;
            this.ConcatenationViewModel.PropertyChanged += this.ConcatenationViewModelOnPropertyChanged;
            this.ConcatenationParserOptionsControl.DataContext = this.ConcatenationViewModel;
            this.AddTab(false, this._ConcatenationTabLabel, this.ConcatenationParserOptionsControl);
            this.SetCurrentFileEncodingByFragment(null);
        }

        /// <summary>
        /// The FARO TXT tab stacks its own control, the encoding control and the custom extension
        /// mapping control over the same FARO TXT fragment, followed by the usual tabs.
        /// </summary>
        public void Call(FaroTxtParserOptions parserOptions)
        {
            this.FaroTxtParserOptionsViewModel = new FaroTxtParserOptionsViewModel(parserOptions.FaroTxtFragment);
            this.FaroTxtParserOptionsViewModel.PropertyChanged -= this.FaroTxtParserOptionsViewModelOnPropertyChanged;
            this.FaroTxtParserOptionsViewModel.PropertyChanged += this.FaroTxtParserOptionsViewModelOnPropertyChanged;
            this.FaroTxtParserOptionsControl.DataContext = this.FaroTxtParserOptionsViewModel;

            this.CustomExtensionMappingViewModel.FaroTxtFragment = parserOptions.FaroTxtFragment;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._FaroTxtTabLabel, this.FaroTxtParserOptionsControl, this.EncodingParserOptionsControl, this.CustomExtensionMappingControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(FaroTxtParser.SupportedEntityRoles), FaroTxtParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = FaroTxtParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = FaroTxtParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// The legacy XML tab stacks its own control, encoding and custom extension mapping over
        /// the legacy XML fragment, followed by the usual tabs with that parser's roles and
        /// suggestions.
        /// </summary>
        public void Call(LegacyHgvXmlParserOptions parserOptions)
        {
            this.LegacyHgvXmlParserOptionsViewModel = new LegacyHgvXmlParserOptionsViewModel(parserOptions.LegacyHgvXmlFragment);
            this.LegacyHgvXmlParserOptionsViewModel.PropertyChanged -= this.LegacyHgvXmlParserOptionsViewModelOnPropertyChanged;
            this.LegacyHgvXmlParserOptionsViewModel.PropertyChanged += this.LegacyHgvXmlParserOptionsViewModelOnPropertyChanged;
            this.LegacyHgvXmlParserOptionsControl.DataContext = this.LegacyHgvXmlParserOptionsViewModel;

            this.CustomExtensionMappingViewModel.LegacyHgvXmlFragment = parserOptions.LegacyHgvXmlFragment;

            this.CreateEncodingParserOptionsViewModel(parserOptions.EncodingFragment);
            this.EncodingParserOptionsControl.DataContext = this.EncodingParserOptionsViewModel;

            this.SetCurrentFileEncodingByFragment(parserOptions.EncodingFragment);

            this.AddTab(true, this._LegacyHgvXmlTabLabel, this.LegacyHgvXmlParserOptionsControl, this.EncodingParserOptionsControl, this.CustomExtensionMappingControl);

            this.MappingViewModel.UpdateParserFormatDependentProperties(parserOptions.MappingFragment, this.EnsureAlwaysSupportedRoles(LegacyHgvXmlParser.SupportedEntityRoles), LegacyHgvXmlParser.SuggestedMappingValues);
            this.AddTab(false, this._MappingTabLabel, this.MappingControl);
            this.AddTab(false, this._AttributeFallbackValuesTabLabel, this.AttributeFallbackValuesControl);

            this.PathRulesControlViewModel.PathRuleFragment = parserOptions.PathRuleFragment;
            this.PathRulesControlViewModel.ValueSuggestions = LegacyHgvXmlParser.SuggestedMappingValues;
            this.AddTab(false, this._PathRulesTabLabel, this.PathRulesControl);

            var mandatoryFieldsViewModel = new MandatoryFieldsViewModel(parserOptions.MandatoryFieldFragment);
            mandatoryFieldsViewModel.FieldValueSuggestions = LegacyHgvXmlParser.SuggestedMappingValues;
            mandatoryFieldsViewModel.PropertyChanged += this.MandatoryFieldsViewModel_OnPropertyChanged;
            this.MandatoryFieldsControl.DataContext = mandatoryFieldsViewModel;
            this.AddTab(false, this._MandatoryFieldsTabLabel, this.MandatoryFieldsControl);
        }

        /// <summary>
        /// Takes plain EventArgs, which contravariance allows for a PropertyChanged subscription;
        /// every change raises the input event.
        /// </summary>
        private void ExternalToolsViewModel_OnPropertyChanged(Object sender, EventArgs args)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// Unfiltered: any change on a mandatory fields view model, including one no longer shown,
        /// raises the input event.
        /// </summary>
        private void MandatoryFieldsViewModel_OnPropertyChanged(Object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            this.RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
        }

        /// <summary>
        /// Replaces the extended options view model for the given fragment and subscribes to it;
        /// the caller still has to set the control's DataContext.
        /// </summary>
        private void CreateExtendedParserOptionsViewModel(Models.ImportOptions.Fragments.ExtendedFragment fragment)
        {
            this.ExtendedParserOptionsViewModel = new ExtendedParserOptionsViewModel(fragment);
            this.ExtendedParserOptionsViewModel.PropertyChanged -= this.ExtendedParserOptionsViewModelOnPropertyChanged;
            this.ExtendedParserOptionsViewModel.PropertyChanged += this.ExtendedParserOptionsViewModelOnPropertyChanged;
        }

        /// <summary>
        /// Same pattern for truncation options: new view model, subscription, DataContext left to
        /// the caller.
        /// </summary>
        private void CreateTruncationParserOptionsViewModel(TruncationFragment fragment)
        {
            this.TruncationParserOptionsViewModel = new TruncationParserOptionsViewModel(fragment);
            this.TruncationParserOptionsViewModel.PropertyChanged -= this.TruncationParserOptionsViewModelOnPropertyChanged;
            this.TruncationParserOptionsViewModel.PropertyChanged += this.TruncationParserOptionsViewModelOnPropertyChanged;
        }

        /// <summary>
        /// Does not set IsModifiable; UpdateImportOptionsView applies the current value after
        /// Dispatch returns.
        /// </summary>
        private void CreateEncodingParserOptionsViewModel(EncodingFragment fragment)
        {
            this.EncodingParserOptionsViewModel = new EncodingParserOptionsViewModel(fragment);
            this.EncodingParserOptionsViewModel.PropertyChanged -= this.EncodingParserOptionsViewModelOnPropertyChanged;
            this.EncodingParserOptionsViewModel.PropertyChanged += this.EncodingParserOptionsViewModelOnPropertyChanged;
        }

        /// <summary>
        /// Every Call sets CurrentFileEncoding through here, so it matches the shown parser even
        /// before any encoding edit. The overloads without an encoding fragment pass null straight
        /// to GetEncodingOrDefault.
        /// </summary>
        private void SetCurrentFileEncodingByFragment(EncodingFragment fragment)
        {
            this.CurrentFileEncoding = fragment.GetEncodingOrDefault();
        }

        /// <summary>
        /// Visible when the custom CSV importer is on, collapsed otherwise; the CSV and mapping
        /// tabs stay visible either way. Collapsed tabs stay in the items with their view models,
        /// so they can reappear without a rebuild.
        /// </summary>
        private void ChangeCsvParserTabsVisibility(CsvParserOptionsViewModel csvViewModel)
        {
            var visibility = csvViewModel.UseCustomCsvImporter ? Visibility.Visible : Visibility.Collapsed;
            this.SetTabVisibility(this._MandatoryFieldsTabLabel, visibility);
            this.SetTabVisibility(this._PathRulesTabLabel, visibility);
            this.SetTabVisibility(this._AttributeFallbackValuesTabLabel, visibility);
        }

        /// <summary>
        /// Starts from CsvImportParser.SuggestedMappingValues, adds the SysExp form of each
        /// attribute column's fixed target name, and returns that same set object; names already
        /// present are not added twice. For example, attribute columns named A and B add
        /// SysExp("A") and SysExp("B").
        /// </summary>
        private HashSet<string> GetCustomCsvSuggestedMappingValues(CustomCsvFragment fragment)
        {
            HashSet<string> suggestedMappingValues = CsvImportParser.SuggestedMappingValues;

            IEnumerable<ColumnDefinitionConfiguration> columnDefinitions = this.GetCustomCsvParserAttributeDefinitions(fragment);

            foreach (ColumnDefinitionConfiguration column in columnDefinitions)
            {
                suggestedMappingValues.Add(ImportParserHelper.SysExp(column.TargetName.FixedValue));
            }

            return suggestedMappingValues;
        }

        private IEnumerable<ColumnDefinitionConfiguration> GetCustomCsvParserAttributeDefinitions(CustomCsvFragment fragment)
        {
            // The layout is stored as a string and compared case-sensitively to the enum member's
            // name. Any other value, including null, falls through to the one-measurement-per-row
            // configuration.
            if (fragment.BasicCsvLayout == BasicCsvLayout.OneMeasuredValuePerRow.ToString())
            {
                // In this layout only attribute columns with a non-empty fixed target name are
                // used.
                return fragment.OneMeasuredValuePerRowConfiguration.ColumnDefinitions
                    .Select(column => column)
                    .Where(column => column.ColumnDefinitionType == ColumnDefinitionType.Attribute && !column.TargetName.FixedValue.IsNullOrEmpty());
            }

            // In this layout attribute columns are not filtered by their target name.
            return fragment.OneMeasurementPerRowConfiguration.ColumnDefinitions
                .Select(column => column)
                .Where(column => column.ColumnDefinitionType == ColumnDefinitionType.Attribute);
        }
        #endregion
    }
}
