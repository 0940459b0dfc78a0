/*
 * Keeps one import fragment's custom mapping dictionary in sync with an editable replacement
 * table. Assigning any of the six fragment properties first clears every stored fragment, then
 * stores the new one and builds a fresh ReplacementTableViewModel from its mapping. When the table
 * reports a change to its ReplacementTableCollection, the rows are turned back into a new
 * dictionary and written onto whichever fragment is still stored, so only the most recently
 * assigned fragment receives edits. MappingEntriesCount holds the row count when a table is built
 * and the number of entries kept on each write-back.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

public class CustomExtensionMappingViewModel : ViewModelBase
	{
		private ReplacementTableViewModel _ReplacementTableViewModel;
		private FaroTxtFragment _FaroTxtFragment;
		private ValviviaZwiFragment _ValviviaZwiFragment;
		private DmoFragment _DmoFragment;
		private DirectionMappingFragment _DirectionMappingFragment;
		private IpnFragment _IpnFragment;
		/// <summary>
		/// Can be lower than the table's row count after a write-back, because blank and duplicated
		/// matches are not written.
		/// </summary>
		private int _MappingEntriesCount;
		private bool _ShowExtensionMappingTable;
		private LegacyHgvXmlFragment _LegacyHgvXmlFragment;

		public ValviviaZwiFragment ValviviaZwiFragment
		{
			get { return _ValviviaZwiFragment; }
			set
			{
				// Checked before Invalidate, so it tells whether this same fragment type was
				// already stored. The first assignment, or a switch from another type, hides the
				// table; assigning the same type again leaves its visibility alone.
				if(_ValviviaZwiFragment == null)
				{
					ShowExtensionMappingTable = false;
				}
				// Clearing every field before storing the new one leaves at most one fragment
				// non-null, which RefreshMaping relies on to write edits to a single target.
				Invalidate();
				_ValviviaZwiFragment = value;
				// The value must not be null, because its mapping is read here; the new table
				// replaces the previous one.
				CreateReplacementTableViewModel(value.CustomExtensionMapping);
			}
		}

		public FaroTxtFragment FaroTxtFragment
		{
			get { return _FaroTxtFragment; }
			set
			{
				if(_FaroTxtFragment == null)
				{
					ShowExtensionMappingTable = false;
				}
				Invalidate();
				_FaroTxtFragment = value;
				CreateReplacementTableViewModel(value.CustomExtensionMapping);
			}
		}

		public LegacyHgvXmlFragment LegacyHgvXmlFragment
		{
			get { return _LegacyHgvXmlFragment; }
			set
			{
				if(_LegacyHgvXmlFragment == null)
				{
					ShowExtensionMappingTable = false;
				}
				Invalidate();
				_LegacyHgvXmlFragment = value;
				CreateReplacementTableViewModel(value.CustomExtensionMapping);
			}
		}

		public DmoFragment DmoFragment
		{
			get { return _DmoFragment; }
			set
			{
				if(_DmoFragment == null)
				{
					ShowExtensionMappingTable = false;
				}
				Invalidate();
				_DmoFragment = value;
				CreateReplacementTableViewModel(value.CustomExtensionMapping);
				// Runs after CreateReplacementTableViewModel, which sets the generic match header,
				// so the DMO-specific header replaces it.
				this.ReplacementTableViewModel.MatchColumnHeader = ResourceHelper.Get<CustomExtensionMappingViewModel>("MatchHeaderDmo");
			}
		}

		public DirectionMappingFragment DirectionMappingFragment
		{
			get { return _DirectionMappingFragment; }
			set
			{
				if(_DirectionMappingFragment == null)
				{
					ShowExtensionMappingTable = false;
				}
				Invalidate();
				_DirectionMappingFragment = value;
				CreateReplacementTableViewModel(value.CustomDirectionMapping);
			}
		}

		public IpnFragment IpnFragment
		{
			get { return _IpnFragment; }
			set
			{
				if(_IpnFragment == null)
				{
					ShowExtensionMappingTable = false;
				}
				Invalidate();
				_IpnFragment = value;
				CreateReplacementTableViewModel(value.CustomExtensionMapping);
			}
		}

		public bool ShowExtensionMappingTable
		{
			get
			{
				return _ShowExtensionMappingTable;
			}
			set
			{
				// The false argument turns off the Messenger broadcast; PropertyChanged is still
				// raised when the value changes.
				Set(ref _ShowExtensionMappingTable, value, false);
			}
		}

		public int MappingEntriesCount
		{
			get
			{
				return _MappingEntriesCount;
			}
			set
			{
				Set(ref _MappingEntriesCount, value, false);
			}
		}

		public ReplacementTableViewModel ReplacementTableViewModel
		{
			get
			{
				return _ReplacementTableViewModel;
			}
			set
			{
				Set(ref _ReplacementTableViewModel, value, false);
			}
		}

		/// <summary>
		/// Copies each pair into a ReplacementTableEntry in the dictionary's enumeration order, so
		/// an insertion-ordered mapping shows its stored order. Each call creates a new table and
		/// subscribes this instance to it; duplicate matches are disallowed and the wildcard
		/// tooltip is hidden.
		/// </summary>
		private void CreateReplacementTableViewModel(IDictionary<string, string> mappings)
		{
			var replacementTableEntries = mappings.Select(mapping => new ReplacementTableEntry(mapping.Key, mapping.Value)).ToList();

			MappingEntriesCount = replacementTableEntries.Count;
			this.ReplacementTableViewModel = new ReplacementTableViewModel(replacementTableEntries, true);
			this.ReplacementTableViewModel.PropertyChanged += ReplacementTableViewModelOnPropertyChanged;
			this.ReplacementTableViewModel.MatchColumnHeader = ResourceHelper.Get<CustomExtensionMappingViewModel>("MatchHeader");
			this.ReplacementTableViewModel.ResultColumnHeader = ResourceHelper.Get<CustomExtensionMappingViewModel>("ResultHeader");
			this.ReplacementTableViewModel.ShowWildcardTooltip = false;
			this.ReplacementTableViewModel.AllowDuplicatedMatchEntries = false;
		}

		private void ReplacementTableViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// Only a change to the row collection triggers a write-back. Raising
			// ReplacementTableViewModel afterwards makes bindings read the table again.
			if(propertyChangedEventArgs.PropertyName.Equals("ReplacementTableCollection"))
			{
				RefreshMaping();
				RaisePropertyChanged("ReplacementTableViewModel");
			}
		}

		/// <summary>
		/// Each stored fragment is given a newly built dictionary instead of having its existing
		/// one edited. The four extension-mapping fragments get an InsertionOrderedDictionary,
		/// which keeps the table's row order; the direction and IPN fragments get a plain
		/// Dictionary.
		/// </summary>
		private void RefreshMaping()
		{
			if(_LegacyHgvXmlFragment != null)
			{
				var customExtensionMapping = new InsertionOrderedDictionary<string, string>();
				CreateMappingsByReplacementTableCollection(customExtensionMapping);
				_LegacyHgvXmlFragment.CustomExtensionMapping = customExtensionMapping;
			}

			if(_FaroTxtFragment != null)
			{
				var customExtensionMapping = new InsertionOrderedDictionary<string, string>();
				CreateMappingsByReplacementTableCollection(customExtensionMapping);
				_FaroTxtFragment.CustomExtensionMapping = customExtensionMapping;
			}

			if(_ValviviaZwiFragment != null)
			{
				var customExtensionMapping = new InsertionOrderedDictionary<string, string>();
				CreateMappingsByReplacementTableCollection(customExtensionMapping);
				_ValviviaZwiFragment.CustomExtensionMapping = customExtensionMapping;
			}

			if(_DmoFragment != null)
			{
				var customExtensionMapping = new InsertionOrderedDictionary<string, string>();
				CreateMappingsByReplacementTableCollection(customExtensionMapping);
				_DmoFragment.CustomExtensionMapping = customExtensionMapping;
			}

			if(_DirectionMappingFragment != null)
			{
				var customDirectionMapping = new Dictionary<string, string>();
				CreateMappingsByReplacementTableCollection(customDirectionMapping);
				_DirectionMappingFragment.CustomDirectionMapping = customDirectionMapping;
			}

			if(_IpnFragment != null)
			{
				var customExtensionMapping = new Dictionary<string, string>();
				CreateMappingsByReplacementTableCollection(customExtensionMapping);
				_IpnFragment.CustomExtensionMapping = customExtensionMapping;
			}
		}

		/// <summary>
		/// Dictionary.Add throws on a key that is already present, so rows flagged IsDuplicated are
		/// skipped before it. Example: rows a→x, empty→y and b→z give two entries and set
		/// MappingEntriesCount to 2.
		/// </summary>
		private void CreateMappingsByReplacementTableCollection(IDictionary<string, string> destination)
		{
			foreach(var mapping in
					this.ReplacementTableViewModel.ReplacementTableCollection.Where(
						mapping => !mapping.Match.IsNullOrEmpty()))
			{
				if(mapping.IsDuplicated)
				{
					continue;
				}

				destination.Add(mapping.Match, mapping.Result);
			}

			MappingEntriesCount = destination.Count;
		}

		/// <summary>
		/// Drops every fragment reference but leaves the table and ShowExtensionMappingTable
		/// unchanged.
		/// </summary>
		private void Invalidate()
		{
			_ValviviaZwiFragment = null;
			_FaroTxtFragment = null;
			_DmoFragment = null;
			_DirectionMappingFragment = null;
			_IpnFragment = null;
			_LegacyHgvXmlFragment = null;
		}
	}
}
