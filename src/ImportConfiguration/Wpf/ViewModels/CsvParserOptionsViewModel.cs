/*
 * Lets the user edit a custom CSV import configuration in WPF by wrapping a CustomCsvFragment, a
 * GeneralCsvFragment and an EncodingFragment. Most settings pass straight through to the model.
 * Column separators and header separators are mirrored in two observable collections of selectable
 * view models; these are built from the model in the constructor and written back to it by
 * item-change handlers. The column header type and header row number are also pushed into the two
 * layout-specific child view models. Some child property changes are re-raised under the child's
 * own property name. The load-example command sends the example file found at construction time
 * for the chosen layout through the messenger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Environment;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	/// <summary>
	/// The base class is typed on the custom CSV fragment, so Model refers to it throughout; the
	/// general CSV fragment is held separately in a field.
	/// </summary>
	public class CsvParserOptionsViewModel : ViewModelBase<CustomCsvFragment>
	{
		private const string DefaultEncodingWebName = "default";
		/// <summary>
		/// Searched for by exact file name anywhere below the examples directory.
		/// </summary>
		private const string OneMeasuredValuePerRowExampleFileName = "OneMeasuredValuePerRow_example.csv";
		private const string OneMeasurementPerRowExampleFileName = "OneMeasurementPerRow_example.csv";

		private bool _IsModifiable;
		private ItemsChangedObservableCollection<CsvSeparatorViewModel> _ParserSeparatorViewModels;

		private readonly GeneralCsvFragment _GeneralCsvFragment;
		/// <summary>
		/// Set only when SpecifyExampleFilePaths finds a matching file; otherwise it stays null.
		/// </summary>
		private string _OneMeasuredValuePerRowExampleFilePath;
		private string _OneMeasurementPerRowExampleFilePath;

		/// <summary>
		/// Header separators are single-select, while parser separators allow several to be
		/// selected at once.
		/// </summary>
		private ItemsChangedObservableCollection<CsvHeaderSeparatorViewModel> _HeaderSeparatorViewModels;

		public CsvParserOptionsViewModel( CustomCsvFragment model, EncodingFragment encodingFragment, GeneralCsvFragment generalCsvFragment, Messenger messenger ) : base( model )
		{
			Messenger = messenger;
			_GeneralCsvFragment = generalCsvFragment;

			// The separator collections are filled and their handlers attached before the child
			// view models exist, because nothing in that setup touches the children.
			InitializeParserSeparators();

			SpecifyExampleFilePaths();

			// At this point _IsModifiable still has its default false, so every child starts out
			// non-modifiable until the IsModifiable setter runs later. The initial column header
			// type and row number are copied in here; later changes arrive through the property
			// setters below.
			OneMeasuredValuePerRowConfigurationViewModel = new OneMeasuredValuePerRowConfigurationViewModel( Model.OneMeasuredValuePerRowConfiguration, GeneralCustomColumnHeaderRowNumber, SelectedColumnHeaderType )
			{
				IsModifiable = IsModifiable
			};
			OneMeasuredValuePerRowConfigurationViewModel.PropertyChanged += OneMeasuredValuePerRowConfigurationViewModelOnPropertyChanged;

			OneMeasurementPerRowConfigurationViewModel = new OneMeasurementPerRowConfigurationViewModel( Model.OneMeasurementPerRowConfiguration )
			{
				IsModifiable = IsModifiable,
				DefaultColumnHeaderType = SelectedColumnHeaderType,
				DefaultDataHeaderRowNumber = GeneralCustomColumnHeaderRowNumber
			};
			OneMeasurementPerRowConfigurationViewModel.PropertyChanged += OneMeasurementPerRowConfigurationViewModelOnPropertyChanged;

			EncodingParserOptionsViewModel = new EncodingParserOptionsViewModel( encodingFragment )
			{
				IsModifiable = IsModifiable,
				ShowEncodingLabel = false
			};
			EncodingParserOptionsViewModel.PropertyChanged += EncodingParserOptionsViewModelOnPropertyChanged;
		}

		public ICommand LoadCsvExampleFileCommand
		{
			get
			{
				// A new RelayCommand is created on every read, so a binding gets a fresh instance
				// each time it re-reads the property.
				return new RelayCommand( ExecuteLoadCsvExampleFileCommand, false );
			}
		}

		public Messenger Messenger
		{
			get;
			set;
		}

		public bool IsModifiable
		{
			get
			{
				return _IsModifiable;
			}

			set
			{
				// Children are updated only when Set reports a change, so assigning the current
				// value again does not touch the children.
				if ( Set( ref _IsModifiable, value ) )
				{
					OneMeasuredValuePerRowConfigurationViewModel.IsModifiable = value;
					OneMeasurementPerRowConfigurationViewModel.IsModifiable = value;
					EncodingParserOptionsViewModel.IsModifiable = value;
				}
			}
		}

		#region GeneralCsvFragment

		public bool UseCustomCsvImporter
		{
			get
			{
				return _GeneralCsvFragment.UseCustomCsvImporter;
			}

			set
			{
				// This value lives in the general CSV fragment, not in Model.
				if ( _GeneralCsvFragment.UseCustomCsvImporter == value )
					return;
				_GeneralCsvFragment.UseCustomCsvImporter = value;
				RaisePropertyChanged( "UseCustomCsvImporter" );
			}
		}

		#endregion

		#region BasicCsvLayout

		public IEnumerable<BasicCsvLayout> AvailableBasicCsvLayouts
		{
			get
			{
				// Enumerated again on each read; Enum.GetValues returns values in order of their
				// underlying number.
				return Enum.GetValues( typeof( BasicCsvLayout ) ).OfType<BasicCsvLayout>();
			}
		}

		public BasicCsvLayout SelectedBasicCsvLayout
		{
			get
			{
				// The model stores the layout as a string, so the getter converts it through
				// GetBasicCsvLayout and the setter writes value.ToString().
				return Model.GetBasicCsvLayout();
			}
			set
			{
				if ( Model.GetBasicCsvLayout() == value )
					return;
				Model.BasicCsvLayout = value.ToString();
				RaisePropertyChanged( "SelectedBasicCsvLayout" );
			}
		}

		#endregion

		#region TextQualifier

		public IEnumerable<TextQualifierType> AvailableTextQualifiers
		{
			get
			{
				return Enum.GetValues( typeof( TextQualifierType ) ).OfType<TextQualifierType>();
			}
		}

		public TextQualifierType ParserTextQualifier
		{
			get
			{
				return Model.CustomCsvFormatSettings.TextQualifier;
			}

			set
			{
				if ( Model.CustomCsvFormatSettings.TextQualifier == value )
					return;
				Model.CustomCsvFormatSettings.TextQualifier = value;
				RaisePropertyChanged( "ParserTextQualifier" );
			}
		}

		#endregion

		#region Separator

		public ItemsChangedObservableCollection<CsvSeparatorViewModel> ParserSeparatorViewModels
		{
			get
			{
				return _ParserSeparatorViewModels;
			}

			set
			{
				Set( ref _ParserSeparatorViewModels, value );
			}
		}

		public string ParserSeparatorDescription
		{
			get
			{
				// Returns an empty string when the collection is null or empty, or when nothing is
				// selected.
				if ( _ParserSeparatorViewModels.IsNullOrEmpty() || _ParserSeparatorViewModels.All( separator => !separator.IsSelected ) )
					return string.Empty;

				var enumConverter = new LocalizableEnumConverter( typeof( ConstantCsvSeparator ) );
				// Joins the localized names of the selected entries with " | ". Custom entries
				// also show their character in quotes. For example, a selected semicolon entry
				// plus a custom '#' entry gives the semicolon text, " | ", then the Others text
				// followed by "#" in quotes. A custom entry with no character shows empty quotes,
				// because a null Nullable formats as an empty string.
				return string.Join( " | ",
					_ParserSeparatorViewModels
						.Where( sep => sep.IsSelected )
						.Select( separator => enumConverter.ConvertToString( separator.ConstantCsvSeparatorType )
							+ (separator.ConstantCsvSeparatorType == ConstantCsvSeparator.Others ? " \"" + separator.Separator.ToString() + "\"" : "")
						) );
			}
		}

		public string HeaderSeparatorDescription
		{
			get
			{
				// Only the first selected entry counts; the handler below keeps at most one
				// selected once the user has clicked.
				var travelCardCsvSeparatorViewModel = _HeaderSeparatorViewModels.FirstOrDefault( sep => sep.IsSelected );

				if ( travelCardCsvSeparatorViewModel == null )
					return string.Empty;

				var enumConverter = new LocalizableEnumConverter( typeof( ConstantHeaderCsvSeparator ) );
				// Unlike the parser description, the custom character is shown in parentheses.
				return enumConverter.ConvertToString( travelCardCsvSeparatorViewModel.ConstantHeaderCsvSeparatorType )
					+ (travelCardCsvSeparatorViewModel.ConstantHeaderCsvSeparatorType == ConstantHeaderCsvSeparator.Other
						? string.Format( " ({0})", travelCardCsvSeparatorViewModel.Separator )
						: "");
			}
		}

		public ItemsChangedObservableCollection<CsvHeaderSeparatorViewModel> HeaderSeparatorViewModels
		{
			get
			{
				return _HeaderSeparatorViewModels;
			}

			set
			{
				Set( ref _HeaderSeparatorViewModels, value );
			}
		}

		#endregion

		#region GeneralSynthesisConfiguration

		public int GeneralDataStartRowNumber
		{
			get
			{
				return Model.GeneralSynthesisConfiguration.DataStartRowNumber;
			}
			set
			{
				if ( Model.GeneralSynthesisConfiguration.DataStartRowNumber == value )
					return;
				Model.GeneralSynthesisConfiguration.DataStartRowNumber = value;
				RaisePropertyChanged( "GeneralDataStartRowNumber" );
			}
		}

		public IEnumerable<DataEndRowNumberType> AvailableDataEndRowNumberTypes
		{
			get
			{
				return Enum.GetValues( typeof( DataEndRowNumberType ) ).OfType<DataEndRowNumberType>();
			}
		}

		public DataEndRowNumberType SelectedDataEndRowNumberType
		{
			get
			{
				return Model.GeneralSynthesisConfiguration.DataEndRowNumberType;
			}
			set
			{
				if ( Model.GeneralSynthesisConfiguration.DataEndRowNumberType == value )
					return;
				Model.GeneralSynthesisConfiguration.DataEndRowNumberType = value;
				RaisePropertyChanged( "SelectedDataEndRowNumberType" );
			}
		}

		public int GeneralCustomDataEndRowNumber
		{
			get
			{
				return Model.GeneralSynthesisConfiguration.CustomDataEndRowNumber;
			}
			set
			{
				if ( Model.GeneralSynthesisConfiguration.CustomDataEndRowNumber == value )
					return;
				Model.GeneralSynthesisConfiguration.CustomDataEndRowNumber = value;
				RaisePropertyChanged( "GeneralCustomDataEndRowNumber" );
			}
		}

		public IEnumerable<ColumnHeaderType> AvailableColumnHeaderTypes
		{
			get
			{
				return Enum.GetValues( typeof( ColumnHeaderType ) ).OfType<ColumnHeaderType>();
			}
		}

		public ColumnHeaderType SelectedColumnHeaderType
		{
			get
			{
				return Model.GeneralSynthesisConfiguration.ColumnHeaderType;
			}
			set
			{
				if ( Model.GeneralSynthesisConfiguration.ColumnHeaderType == value )
					return;
				Model.GeneralSynthesisConfiguration.ColumnHeaderType = value;
				RaisePropertyChanged( "SelectedColumnHeaderType" );

				// Null checks cover the case where the children have not yet been created. The
				// first child takes the value through a method, the second through a property.
				OneMeasuredValuePerRowConfigurationViewModel?.ChangeDefaultColumnHeaderType( value );

				if ( OneMeasurementPerRowConfigurationViewModel != null )
					OneMeasurementPerRowConfigurationViewModel.DefaultColumnHeaderType = value;
			}
		}

		public int GeneralCustomColumnHeaderRowNumber
		{
			get
			{
				return Model.GeneralSynthesisConfiguration.CustomColumnHeaderRowNumber;
			}
			set
			{
				if ( Model.GeneralSynthesisConfiguration.CustomColumnHeaderRowNumber == value )
					return;
				Model.GeneralSynthesisConfiguration.CustomColumnHeaderRowNumber = value;
				RaisePropertyChanged( "GeneralCustomColumnHeaderRowNumber" );

				OneMeasuredValuePerRowConfigurationViewModel?.ChangeDefaultCustomColumnHeaderRowNumber( value );

				if ( OneMeasurementPerRowConfigurationViewModel != null )
					OneMeasurementPerRowConfigurationViewModel.DefaultDataHeaderRowNumber = value;
			}
		}

		#endregion

		public OneMeasuredValuePerRowConfigurationViewModel OneMeasuredValuePerRowConfigurationViewModel
		{
			get;
		}

		public OneMeasurementPerRowConfigurationViewModel OneMeasurementPerRowConfigurationViewModel
		{
			get;
		}

		#region GeneralHeaderSynthesisConfiguration

		public HeaderSynthesisMode HeaderSynthesisMode
		{
			get
			{
				return Model.GeneralHeaderSynthesisConfiguration.HeaderSynthesisMode;
			}
			set
			{
				// Unlike the setters above, the header synthesis setters do not compare values
				// first, so each assignment raises PropertyChanged even when nothing changed.
				Model.GeneralHeaderSynthesisConfiguration.HeaderSynthesisMode = value;
				RaisePropertyChanged( "HeaderSynthesisMode" );
			}
		}

		public int HeaderNameColumnPosition
		{
			get
			{
				return Model.GeneralHeaderSynthesisConfiguration.SeparateColumnsSynthesisConfiguration.NameColumnPosition;
			}
			set
			{
				Model.GeneralHeaderSynthesisConfiguration.SeparateColumnsSynthesisConfiguration.NameColumnPosition = value;
				RaisePropertyChanged( "HeaderNameColumnPosition" );
			}
		}

		public int HeaderValueColumnPosition
		{
			get
			{
				return Model.GeneralHeaderSynthesisConfiguration.SeparateColumnsSynthesisConfiguration.ValueColumnPosition;
			}
			set
			{
				Model.GeneralHeaderSynthesisConfiguration.SeparateColumnsSynthesisConfiguration.ValueColumnPosition = value;
				RaisePropertyChanged( "HeaderValueColumnPosition" );
			}
		}

		public int HeaderCommmonColumnPosition
		{
			get
			{
				return Model.GeneralHeaderSynthesisConfiguration.CommonColumnSeparatorSynthesisConfiguration.Column;
			}
			set
			{
				Model.GeneralHeaderSynthesisConfiguration.CommonColumnSeparatorSynthesisConfiguration.Column = value;
				RaisePropertyChanged( "HeaderCommmonColumnPosition" );
			}
		}

		public int HeaderRowStart
		{
			get
			{
				return Model.GeneralHeaderSynthesisConfiguration.DataStartRowNumber;
			}
			set
			{
				Model.GeneralHeaderSynthesisConfiguration.DataStartRowNumber = value;
				RaisePropertyChanged( "HeaderRowStart" );
			}
		}

		public int HeaderRowEnd
		{
			get
			{
				return Model.GeneralHeaderSynthesisConfiguration.DataEndRowNumber;
			}
			set
			{
				Model.GeneralHeaderSynthesisConfiguration.DataEndRowNumber = value;
				RaisePropertyChanged( "HeaderRowEnd" );
			}
		}

		#endregion

		public EncodingParserOptionsViewModel EncodingParserOptionsViewModel
		{
			get;
		}

		private void InitializeParserSeparators()
		{
			_ParserSeparatorViewModels = new ItemsChangedObservableCollection<CsvSeparatorViewModel>();
			_HeaderSeparatorViewModels = new ItemsChangedObservableCollection<CsvHeaderSeparatorViewModel>();

			// Order matters: the built-in entries must exist first, because the Others step
			// detects custom separators by comparing against their characters. The Other header
			// entry likewise depends on whether a built-in header entry was already selected.
			InitializeSeparatorViewModels();
			InitializeOthersSeparatorViewModel();
			InitializeHeaderSeparatorViewModels();
			InitializeHeaderOtherSeparatorViewModel();
			// The handlers are attached only after the collections are filled, so the set-up steps
			// do not reach the handlers that rewrite the model.
			ParserSeparatorViewModels.ItemPropertyChanged += ParserSeparatorViewModelsOnItemPropertyChanged;
			HeaderSeparatorViewModels.ItemPropertyChanged += HeaderSeparatorViewModelsOnItemPropertyChanged;

			RaisePropertyChanged( "ParserSeparatorDescription" );
		}

		private void InitializeSeparatorViewModels()
		{
			// Adds one entry per built-in separator constant except Others, in enum order.
			foreach ( ConstantCsvSeparator separator in Enum.GetValues( typeof( ConstantCsvSeparator ) ).OfType<ConstantCsvSeparator>() )
			{
				if ( separator == ConstantCsvSeparator.Others )
					continue;
				var separatorViewModel = new CsvSeparatorViewModel( separator );
				// Entries without a fixed character are added unselected. Entries with a character
				// take their checked state from the model only if the model's list contains that
				// character; otherwise they stay at the view model's default.
				if ( separatorViewModel.Separator != null )
				{
					if ( Model.CustomCsvFormatSettings.Separators.TryGetSeparator( separatorViewModel.Separator.Value, out var customCsvSeparator ) )
					{
						separatorViewModel.IsSelected = customCsvSeparator.IsChecked;
					}
				}

				_ParserSeparatorViewModels.Add( separatorViewModel );
			}
		}

		private void InitializeOthersSeparatorViewModel()
		{
			var othersViewModel = new List<CsvSeparatorViewModel>();
			// Each model separator whose character matches no built-in entry becomes its own
			// Others entry and keeps its checked state. For example, a model holding ',' and '#'
			// gives one Others entry for '#' if ',' is a built-in character.
			foreach ( var separator in Model.CustomCsvFormatSettings.Separators )
			{
				if ( !_ParserSeparatorViewModels.Select( sep => sep.Separator ).Contains( separator.Separator ) )
				{
					var viewModel = new CsvSeparatorViewModel( ConstantCsvSeparator.Others )
					{
						Separator = separator.Separator,
						IsSelected = separator.IsChecked
					};
					othersViewModel.Add( viewModel );
				}
			}

			// When no custom separators exist, one empty Others entry is still added, so the list
			// always ends with at least one Others entry.
			if ( !othersViewModel.Any() )
			{
				_ParserSeparatorViewModels.Add( new CsvSeparatorViewModel( ConstantCsvSeparator.Others ) );
			}
			foreach ( var viewModel in othersViewModel )
			{
				_ParserSeparatorViewModels.Add( viewModel );
			}
		}

		private void InitializeHeaderSeparatorViewModels()
		{
			foreach ( ConstantHeaderCsvSeparator headerSeparator in Enum.GetValues( typeof( ConstantHeaderCsvSeparator ) ).OfType<ConstantHeaderCsvSeparator>() )
			{
				if ( headerSeparator == ConstantHeaderCsvSeparator.Other )
					continue;
				var headerSeparatorViewModel = new CsvHeaderSeparatorViewModel( headerSeparator );
				// The built-in header entry whose character equals the model's common column
				// separator is marked selected.
				if ( headerSeparatorViewModel.Separator != null )
				{
					var commonColumnSeparator = Model.GeneralHeaderSynthesisConfiguration.CommonColumnSeparatorSynthesisConfiguration.Separator;
					if ( commonColumnSeparator.Equals( headerSeparatorViewModel.Separator.Value ) )
					{
						headerSeparatorViewModel.IsSelected = true;
					}
				}

				_HeaderSeparatorViewModels.Add( headerSeparatorViewModel );
			}
		}

		private void InitializeHeaderOtherSeparatorViewModel()
		{
			// If a built-in entry already represents the model's separator, an empty Other entry
			// is appended. Otherwise the model's separator goes into a selected Other entry, so
			// the model value always appears as a selected item.
			if ( _HeaderSeparatorViewModels.Any( separator => separator.IsSelected ) )
			{
				_HeaderSeparatorViewModels.Add( new CsvHeaderSeparatorViewModel( ConstantHeaderCsvSeparator.Other ) );
			}
			else
			{
				var othersViewModel = new CsvHeaderSeparatorViewModel( ConstantHeaderCsvSeparator.Other )
				{
					Separator = Model.GeneralHeaderSynthesisConfiguration.CommonColumnSeparatorSynthesisConfiguration.Separator,
					IsSelected = true
				};
				_HeaderSeparatorViewModels.Add( othersViewModel );
			}
		}

		private void SpecifyExampleFilePaths()
		{
			// Searches the examples folder under the base directory, including all subfolders. If
			// the folder is missing, both path fields stay null.
			var parserExamplesDirectory = Path.Combine( Directories.PiWebBaseDirectory, "examples" );

			if ( !Directory.Exists( parserExamplesDirectory ) )
				return;

			// Only the first match is kept when several files have the same name.
			var oneMeasuredValuePerRowExampleFiles = Directory.GetFiles( parserExamplesDirectory, OneMeasuredValuePerRowExampleFileName, SearchOption.AllDirectories ).ToList();
			if ( !oneMeasuredValuePerRowExampleFiles.IsNullOrEmpty() )
				_OneMeasuredValuePerRowExampleFilePath = oneMeasuredValuePerRowExampleFiles.First();

			var oneMeasurementPerRowExampleFiles = Directory.GetFiles( parserExamplesDirectory, OneMeasurementPerRowExampleFileName, SearchOption.AllDirectories ).ToList();
			if ( !oneMeasurementPerRowExampleFiles.IsNullOrEmpty() )
				_OneMeasurementPerRowExampleFilePath = oneMeasurementPerRowExampleFiles.First();
		}

		private void ExecuteLoadCsvExampleFileCommand()
		{
			// Layouts other than the two listed send nothing. The message carries whatever path
			// was found at construction, which may be null.
			switch ( SelectedBasicCsvLayout )
			{
				case BasicCsvLayout.OneMeasurementPerRow:
					Messenger.Send( new ImportOptionsPreviewFileMessage( _OneMeasurementPerRowExampleFilePath ) );
					break;
				case BasicCsvLayout.OneMeasuredValuePerRow:
					Messenger.Send( new ImportOptionsPreviewFileMessage( _OneMeasuredValuePerRowExampleFilePath ) );
					break;
			}
		}

		#region event handling

		private void ParserSeparatorViewModelsOnItemPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Runs on any property change of any item, not only selection. If the change leaves
			// nothing selected, the sender is selected again, so at least one parser separator
			// stays selected; the model is not rewritten in this branch.
			if ( _ParserSeparatorViewModels.All( viewModel => !viewModel.IsSelected ) )
			{
				((CsvSeparatorViewModel) sender).IsSelected = true;
			}
			else
			{
				// The model list is rebuilt from scratch in collection order. Unselected entries
				// are kept with a false flag, and only entries with no character, such as an empty
				// Others entry, are left out.
				Model.CustomCsvFormatSettings.Separators = new CustomCsvSeperatorList();
				foreach ( var separatorViewModel in _ParserSeparatorViewModels )
				{
					if ( separatorViewModel.Separator != null )
						Model.CustomCsvFormatSettings.Separators.Add( new CustomCsvSeparator( separatorViewModel.Separator.Value, separatorViewModel.IsSelected ) );
				}
			}

			RaisePropertyChanged( "ParserSeparatorDescription" );
		}

		private void HeaderSeparatorViewModelsOnItemPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			var separatorViewModel = sender as CsvHeaderSeparatorViewModel;
			if ( separatorViewModel != null )
			{
				// Deselecting the only selected entry is undone, and the method returns without
				// refreshing the description.
				if ( !HeaderSeparatorViewModels.Any( model => model.IsSelected ) )
				{
					separatorViewModel.IsSelected = true;
					return;
				}
				else if ( separatorViewModel.IsSelected )
				{
					// The handler is detached while the other entries are cleared, so those
					// IsSelected changes do not re-enter this method; it is reattached right
					// after.
					HeaderSeparatorViewModels.ItemPropertyChanged -= HeaderSeparatorViewModelsOnItemPropertyChanged;
					foreach ( var viewModel in _HeaderSeparatorViewModels )
					{
						if ( !separatorViewModel.Equals( viewModel ) )
							viewModel.IsSelected = false;
					}

					HeaderSeparatorViewModels.ItemPropertyChanged += HeaderSeparatorViewModelsOnItemPropertyChanged;

					// Only a selected sender writes to the model. Editing the character of the
					// selected Other entry also passes through here and updates the model, while
					// changes to unselected entries leave the model as it is.
					if ( separatorViewModel.Separator != null )
						Model.GeneralHeaderSynthesisConfiguration.CommonColumnSeparatorSynthesisConfiguration.Separator = separatorViewModel.Separator.Value;
				}

				RaisePropertyChanged( "HeaderSeparatorDescription" );
			}
		}

		private void OneMeasuredValuePerRowConfigurationViewModelOnPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Only ColumnDefinitions changes are forwarded, re-raised under the child's property
			// name; other child properties are not.
			if ( e.PropertyName == "ColumnDefinitions" )
			{
				RaisePropertyChanged( "OneMeasuredValuePerRowConfigurationViewModel" );
			}
		}

		private void OneMeasurementPerRowConfigurationViewModelOnPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if ( e.PropertyName == "ColumnDefinitions" )
			{
				RaisePropertyChanged( "OneMeasurementPerRowConfigurationViewModel" );
			}
		}

		private void EncodingParserOptionsViewModelOnPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Only SelectedEncoding is re-raised, under the encoding child's property name.
			if ( e.PropertyName == "SelectedEncoding" )
				RaisePropertyChanged( "EncodingParserOptionsViewModel" );
		}

		#endregion
	}
}
