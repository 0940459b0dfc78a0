/*
 * Keeps one MappingDetailsViewModel per entry of the fragment's Mappings list, in list order, each
 * holding its position as index. The list is rebuilt whole when the fragment or the parser's roles
 * change. Adding and removing edit the fragment and the list together. IsModifiable is pushed to
 * every entry, and any entry change is re-raised as a MappingEntries change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	/// <summary>
	/// Edits the mapping fragment of a format: one <see cref="MappingDetailsViewModel"/> per mapping
	/// entry, over the roles and value suggestions of the format's parser.
	/// </summary>
	public class MappingViewModel : ViewModelBase
	{
		private MappingFragment _MappingFragment;
		private ObservableCollection<MappingDetailsViewModel> _MappingEntries = new ObservableCollection<MappingDetailsViewModel>();
		private MappingDetailsViewModel _SelectedMappingEntry;
		private bool _IsModifiable;
		private List<string> _TargetRoles = new List<string>();
		private List<string> _ValueSuggestions = new List<string>();

		/// <summary>
		/// The cultures a mapping value can be read in; the first entry stands for no culture.
		/// </summary>
		private static readonly List<MappingCultureItem> _Cultures = new[] { new MappingCultureItem(null) }
			.Concat(CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(c => c.DisplayName).Select(c => new MappingCultureItem(c)))
			.ToList();

		public Configuration Configuration { get; set; } = new Configuration();

		public CatalogCollection Catalogs { get; set; } = new CatalogCollection();

		public bool IsModifiable
		{
			get => _IsModifiable;
			set
			{
				// When the value changes, it is copied to every existing entry; entries created
				// later take it from CreateEntry.
				if (Set(ref _IsModifiable, value))
				{
					foreach (MappingDetailsViewModel entry in MappingEntries)
						entry.IsModifiable = value;
				}
			}
		}

		public MappingFragment MappingFragment
		{
			get => _MappingFragment;
			set
			{
				if (Set(ref _MappingFragment, value))
				{
					// UseAutomap reads from the fragment, so it has to be announced again when the
					// fragment is swapped.
					RaisePropertyChanged(nameof(UseAutomap));
					RebuildEntries();
				}
			}
		}

		public ObservableCollection<MappingDetailsViewModel> MappingEntries
		{
			get => _MappingEntries;
			private set => Set(ref _MappingEntries, value);
		}

		public MappingDetailsViewModel SelectedMappingEntry
		{
			get => _SelectedMappingEntry;
			set => Set(ref _SelectedMappingEntry, value);
		}

		public bool UseAutomap
		{
			get => _MappingFragment?.Automap ?? false;
			set
			{
				if (_MappingFragment == null || _MappingFragment.Automap == value)
					return;
				_MappingFragment.Automap = value;
				RaisePropertyChanged();
			}
		}

		public IEnumerable<string> TargetRoles => _TargetRoles;

		/// <summary>
		/// The command is created anew on each read. It needs at least one role because
		/// AddMappingEntry takes the first.
		/// </summary>
		public ICommand AddMappingEntryCommand => new RelayCommand(AddMappingEntry, () => IsModifiable && _MappingFragment != null && _TargetRoles.Count > 0);

		public ICommand RemoveMappingEntryCommand => new RelayCommand(RemoveMappingEntry, () => IsModifiable && SelectedMappingEntry != null);

		/// <summary>
		/// Shows the fragment of a (new) format with the roles and suggestions of its parser.
		/// </summary>
		public void UpdateParserFormatDependentProperties(MappingFragment mappingFragment, IEnumerable<string> targetRoles, IEnumerable<string> valueSuggestions)
		{
			// Null inputs become empty lists. ToList copies them, so later changes to the caller's
			// sequences do not reach this list.
			_TargetRoles = targetRoles?.ToList() ?? new List<string>();
			_ValueSuggestions = valueSuggestions?.ToList() ?? new List<string>();
			RaisePropertyChanged(nameof(TargetRoles));

			// Passing the same fragment would change nothing through the setter and would not
			// rebuild. The entries are therefore rebuilt directly, so they pick up the new roles
			// and suggestions.
			if (ReferenceEquals(_MappingFragment, mappingFragment))
				RebuildEntries();
			else
				MappingFragment = mappingFragment;
		}

		private void RebuildEntries()
		{
			var entries = new ObservableCollection<MappingDetailsViewModel>();
			if (_MappingFragment != null)
			{
				for (int i = 0; i < _MappingFragment.Mappings.Count; i++)
					entries.Add(CreateEntry(_MappingFragment.Mappings[i], i));
			}
			MappingEntries = entries;
			// This selects the first entry, or null when the fragment has no mappings.
			SelectedMappingEntry = entries.FirstOrDefault();
		}

		private MappingDetailsViewModel CreateEntry(MappingEntry entry, int index)
		{
			// The entry's own role is offered even when the parser no longer names it.
			var roles = _TargetRoles.Contains(entry.TargetTag) || entry.TargetTag == null ? _TargetRoles : _TargetRoles.Concat(new[] { entry.TargetTag });
			var viewModel = new MappingDetailsViewModel(entry, index, roles, Configuration, Catalogs, _ValueSuggestions, _Cultures) { IsModifiable = IsModifiable };
			// Any property change of an entry is reported as a change of MappingEntries, so
			// listeners see entry edits as list edits.
			viewModel.PropertyChanged += (sender, args) => RaisePropertyChanged(nameof(MappingEntries));
			return viewModel;
		}

		private void AddMappingEntry()
		{
			// A new entry gets the first role, attribute key 0 and an empty value with the first
			// culture item, which stands for no culture.
			var entry = new MappingEntry(_TargetRoles.First(), 0, new MappingValue(string.Empty, _Cultures.First()));
			_MappingFragment.Mappings.Add(entry);
			var viewModel = CreateEntry(entry, _MappingFragment.Mappings.Count - 1);
			MappingEntries.Add(viewModel);
			SelectedMappingEntry = viewModel;
			RaisePropertyChanged(nameof(MappingEntries));
		}

		private void RemoveMappingEntry()
		{
			MappingDetailsViewModel entry = SelectedMappingEntry;
			_MappingFragment.Mappings.Remove(entry.MappingEntry);
			MappingEntries.Remove(entry);
			for (int i = 0; i < MappingEntries.Count; i++)
				MappingEntries[i].MappingEntryIndex = i;
			SelectedMappingEntry = MappingEntries.FirstOrDefault();
			RaisePropertyChanged(nameof(MappingEntries));
		}
	}
}
