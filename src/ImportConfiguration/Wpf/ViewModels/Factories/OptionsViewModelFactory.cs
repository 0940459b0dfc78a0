/*
 * Each Create method builds one options editor around the fragment or data it is given and
 * finishes any setup. It then subscribes one handler of the shared observer and returns the
 * editor. The subscription always comes last, so the setup calls made inside the factory reach no
 * handler. The only state is the observer, so one factory instance can build every editor of a
 * screen. Each editor type has its own handler on the observer, and the event names and handler
 * names must match the observer's members exactly.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.Factories
{
	/// <summary>
	/// Creates the view model that edits each options fragment of a format's settings screen, and
	/// hooks its change events to the screen's <see cref="ParserSettingGroupObserver"/>, so an edit
	/// marks the group and the screen as changed.
	/// </summary>
	public class OptionsViewModelFactory
	{
		/// <summary>
		/// This is the one observer for all editors built by this factory; each Create method
		/// attaches exactly one of its handlers.
		/// </summary>
		private readonly ParserSettingGroupObserver _Observer;

		/// <summary>
		/// The observer is not checked here. A null observer makes the first Create call throw when
		/// it binds the handler.
		/// </summary>
		public OptionsViewModelFactory(ParserSettingGroupObserver observer)
		{
			_Observer = observer;
		}

		public MergeOptionsViewModel CreateMergeOptionsViewModel(MergeOptions mergeOptions, Configuration configuration)
		{
			var viewModel = new MergeOptionsViewModel();
			// The configuration is set before the merge options, so it is in place when the
			// options are loaded.
			viewModel.SetConfiguration(configuration);
			// The single fragment is wrapped in a one-element array because the editor takes
			// several merge options at once.
			viewModel.SetMergeOptions(new[] { mergeOptions });
			// The editor is subscribed only after both setup calls, so loading the options reports
			// no change.
			viewModel.PropertyChanged += _Observer.MergeOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public CatalogsOptionsViewModel CreateCatalogsOptionsViewModel(MergeOptions mergeOptions, CatalogCollection catalogs)
		{
			// This editor takes the MergeOptions object itself. If a caller passes the same
			// instance as to the merge editor, both editors work on one object.
			var viewModel = new CatalogsOptionsViewModel(mergeOptions, catalogs);
			viewModel.PropertyChanged += _Observer.CatalogsOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public CommentViewModel CreateCommentViewModel(CommentFragment fragment)
		{
			var viewModel = new CommentViewModel(fragment);
			viewModel.PropertyChanged += _Observer.CommentViewModelOnPropertyChanged;
			return viewModel;
		}

		public AttributeFallbackValuesViewModel CreateAttributeFallbackValuesViewModel(List<AttributeFallbackValue> fallbackValues, Configuration configuration, CatalogCollection catalogs)
		{
			var viewModel = new AttributeFallbackValuesViewModel(fallbackValues, configuration, catalogs);
			viewModel.PropertyChanged += _Observer.AttributeFallbackValuesViewModelOnPropertyChanged;
			return viewModel;
		}

		public PathRulesControlViewModel CreatePathRulesControlViewModel(PathRuleFragment fragment, IEnumerable<string> valueSuggestions)
		{
			// The suggestions are set first: the rule editors are built when the fragment is set.
			var viewModel = new PathRulesControlViewModel { ValueSuggestions = valueSuggestions };
			viewModel.PathRuleFragment = fragment;
			// This editor is hooked through its ViewModelUpdated event, not PropertyChanged. Its
			// plain property notifications therefore do not reach the observer.
			viewModel.ViewModelUpdated += _Observer.PathRulesControlViewModelOnPropertyChanged;
			return viewModel;
		}

		public MandatoryFieldsViewModel CreateMandatoryFieldsViewModel(MandatoryFieldFragment fragment, IEnumerable<string> valueSuggestions)
		{
			// Unlike the path rules editor, the suggestions are assigned here by the object
			// initializer, after the constructor has already taken the fragment.
			var viewModel = new MandatoryFieldsViewModel(fragment) { FieldValueSuggestions = valueSuggestions };
			viewModel.PropertyChanged += _Observer.MandatoryFieldsViewModel_OnPropertyChanged;
			return viewModel;
		}

		public MappingViewModel CreateMappingViewModel(Configuration configuration, CatalogCollection catalogs, MappingFragment fragment, IEnumerable<string> supportedEntityRoles, IEnumerable<string> valueSuggestions)
		{
			// A null configuration or null catalogs are replaced by empty instances, so the
			// mapping editor never reads null from them.
			var viewModel = new MappingViewModel { Configuration = configuration ?? new Configuration(), Catalogs = catalogs ?? new CatalogCollection() };
			// A new editor has no fragment yet. A non-null fragment is assigned and its entries
			// are built. A null fragment matches the empty field, so the entries are rebuilt as an
			// empty list.
			viewModel.UpdateParserFormatDependentProperties(fragment, supportedEntityRoles, valueSuggestions);
			viewModel.PropertyChanged += _Observer.MappingViewModelOnPropertyChanged;
			return viewModel;
		}

		public CustomExtensionMappingViewModel CreateCustomExtensionMappingViewModel()
		{
			// This editor is created without any fragment, and only its change event is hooked.
			var viewModel = new CustomExtensionMappingViewModel();
			viewModel.PropertyChanged += _Observer.CustomExtensionMappingViewModelOnPropertyChanged;
			return viewModel;
		}

		public ExternalToolsViewModel CreateExternalToolsViewModel(ExternalToolsFragment fragment)
		{
			var viewModel = new ExternalToolsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.ExternalToolsViewModel_OnPropertyChanged;
			return viewModel;
		}

		public CsvParserOptionsViewModel CreateCsvParserOptionsViewModel(CustomCsvFragment customCsvFragment, EncodingFragment encodingFragment, GeneralCsvFragment generalCsvFragment)
		{
			// The CSV editor is given the shared static Messenger.Default rather than a messenger
			// of its own.
			var viewModel = new CsvParserOptionsViewModel(customCsvFragment, encodingFragment, generalCsvFragment, PiWeb.UI.Messaging.Messenger.Default);
			viewModel.PropertyChanged += _Observer.CsvParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public EncodingParserOptionsViewModel CreateEncodingParserOptionsViewModel(EncodingFragment fragment)
		{
			// This and every later method follow the same construct-then-subscribe pattern with
			// the fragment passed to the constructor.
			var viewModel = new EncodingParserOptionsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.EncodingParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public ExtendedParserOptionsViewModel CreateExtendedParserOptionsViewModel(ExtendedFragment fragment)
		{
			var viewModel = new ExtendedParserOptionsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.ExtendedParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public TruncationParserOptionsViewModel CreateTruncationParserOptionsViewModel(TruncationFragment fragment)
		{
			var viewModel = new TruncationParserOptionsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.TruncationParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public ConcatenationViewModel CreateConcatenationViewModel(ConcatenationFragment fragment)
		{
			var viewModel = new ConcatenationViewModel(fragment);
			viewModel.PropertyChanged += _Observer.ConcatenationViewModelOnPropertyChanged;
			return viewModel;
		}

		public DmoParserOptionsViewModel CreateDmoParserOptionsViewModel(DmoFragment fragment)
		{
			var viewModel = new DmoParserOptionsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.DmoParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public InlParserOptionsViewModel CreateInlParserOptionsViewModel(InlFragment fragment)
		{
			var viewModel = new InlParserOptionsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.InlParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public InsParserOptionsViewModel CreateInsParserOptionsViewModel(InsFragment fragment)
		{
			var viewModel = new InsParserOptionsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.InsParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public HolosEvlelixParserOptionsViewModel CreateHolosEvlelixParserOptionsViewModel(HolosEvlelixFragment fragment)
		{
			var viewModel = new HolosEvlelixParserOptionsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.HolosEvlelixParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public FaroTxtParserOptionsViewModel CreateFaroTxtParserOptionsViewModel(FaroTxtFragment fragment)
		{
			var viewModel = new FaroTxtParserOptionsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.FaroTxtParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public MetrologParserOptionsViewModel CreateMetrologParserOptionsViewModel(MetrologFragment fragment)
		{
			var viewModel = new MetrologParserOptionsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.MetrologParserOptionsViewModel_OnPropertyChanged;
			// This handler uses the underscore form of the name, as do the mandatory fields and
			// external tools handlers. Any rename must keep each one matching the observer.
			return viewModel;
		}

		public WeldetroParserOptionsViewModel CreateWeldetroParserOptionsViewModel(WeldetroFragment fragment)
		{
			var viewModel = new WeldetroParserOptionsViewModel(fragment);
			viewModel.PropertyChanged += _Observer.WeldetroParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}

		public QdbImageParserOptionsViewModel CreateQdbImageParserOptionsViewModel(QdbImageFragment fragment)
		{
			var viewModel = new QdbImageParserOptionsViewModel(fragment);
			// This is the last editor type; adding a format option means one more method here and
			// one more handler on the observer.
			viewModel.PropertyChanged += _Observer.QdbImageParserOptionsViewModelOnPropertyChanged;
			return viewModel;
		}
	}
}
