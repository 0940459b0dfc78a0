using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	/// <summary>
	/// One measurement attribute key that can extend existing measurements. The key is active when
	/// every merge option selects it, inactive when none does, and inconsistent otherwise; checking
	/// or unchecking it writes the key into or out of every option's set.
	/// </summary>
	public class MeasurementKeyEntryViewModel : ViewModelBase
	{
		private readonly List<ISet<ushort>> _SelectedSets;

		public MeasurementKeyEntryViewModel(ushort key, string description, bool isConfigured, List<ISet<ushort>> selectedSets)
		{
			Key = key;
			Description = description;
			IsConfigured = isConfigured;
			_SelectedSets = selectedSets ?? new List<ISet<ushort>>();
		}

		public ushort Key { get; }

		public string Description { get; }

		/// <summary>False for a selected key that the configuration no longer holds.</summary>
		public bool IsConfigured { get; }

		public string DisplayString => string.IsNullOrEmpty(Description) ? Key.ToString(CultureInfo.InvariantCulture) : Key.ToString(CultureInfo.InvariantCulture) + " - " + Description;

		public MeasurementKeyEntryState State
		{
			get
			{
				int selected = _SelectedSets.Count(set => set.Contains(Key));
				if (selected == 0)
					return MeasurementKeyEntryState.Inactive;
				return selected == _SelectedSets.Count ? MeasurementKeyEntryState.Active : MeasurementKeyEntryState.Inconsistent;
			}
			set
			{
				if (value == MeasurementKeyEntryState.Inconsistent || value == State)
					return;
				foreach (ISet<ushort> set in _SelectedSets)
				{
					if (value == MeasurementKeyEntryState.Active)
						set.Add(Key);
					else
						set.Remove(Key);
				}
				RaisePropertyChanged();
				RaisePropertyChanged(nameof(IsChecked));
			}
		}

		/// <summary>Three-state view of <see cref="State"/> for a check box; null is inconsistent.</summary>
		public bool? IsChecked
		{
			get => State == MeasurementKeyEntryState.Inconsistent ? (bool?)null : State == MeasurementKeyEntryState.Active;
			set => State = value == true ? MeasurementKeyEntryState.Active : MeasurementKeyEntryState.Inactive;
		}
	}
}
