/*
 * Edits the path separators of a column characteristic name configuration as a list of checkable
 * entries, one per built-in separator kind plus entries for custom characters. The constructor
 * fills the list from the model's Separators in two passes: first the built-in kinds, then one
 * Other entry for each stored character that no built-in kind covers. After that, any change to an
 * entry rebuilds the model's separator list from all entries and refreshes the summary text.
 * SeparatorDescription turns the selected entries into a single line for display.
 */
using Zenlelio.WELVIREL.NGPS.Data;
using System.Linq;
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using System.ComponentModel;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public class ColumnCharacteristicPathSeparatorPropertyViewModel : PropertyViewModelBase<ColumnCharacteristicNameConfiguration>
    {
        #region Ctors

        public ColumnCharacteristicPathSeparatorPropertyViewModel(IPropertyConnector<ColumnCharacteristicNameConfiguration> model,
                                                       [CanBeNull] IPropertyMetadata metadata = null)
          : base(model, metadata)
        {
            // The built-in pass has to run before the custom pass, because the custom pass skips
            // any character that a built-in entry already holds.
            _SeparatorViewModels = new ItemsChangedObservableCollection<ColumnCharacteristicPathSeparatorViewModel>();

            InitializeSeparatorViewModels();
            InitializeOthersSeparatorViewModel();
            // Attached only after both passes, so the handler reacts to edits made once the list
            // already mirrors the model.
            SeparatorViewModels.ItemPropertyChanged += SeparatorViewModelsOnItemPropertyChanged;
        }

        #endregion

        #region Properties

        private ItemsChangedObservableCollection<ColumnCharacteristicPathSeparatorViewModel> _SeparatorViewModels;

        public ItemsChangedObservableCollection<ColumnCharacteristicPathSeparatorViewModel> SeparatorViewModels
        {
            get { return _SeparatorViewModels; }
            set { Set(ref _SeparatorViewModels, value); }
        }

        /// <summary>
        /// Recomputed when SeparatorViewModels changes and raised by hand after every entry edit.
        /// For example, with Slash and an Other entry holding '#' selected, it reads the localized
        /// Slash name, then " | ", then the localized Other name followed by "#" in quotes.
        /// </summary>
        [DependsOn("SeparatorViewModels")]
        public string SeparatorDescription
        {
            get
            {
                // The localized "None" text covers both an empty list and a list where no entry is
                // checked.
                if (_SeparatorViewModels.IsNullOrEmpty() || _SeparatorViewModels.All(separator => !separator.IsSelected))
                    return ResourceHelper.Get<ColumnCharacteristicPathSeparatorPropertyViewModel>("None");

                var enumConverter = new LocalizableEnumConverter(typeof(ConstantColumnCharacteristicPathSeparator));

                return String.Join(" | ", _SeparatorViewModels
                    .Where(sep => sep.IsSelected)
                    .Select(separator => enumConverter.ConvertToString(separator.ConstantColumnCharacteristicPathSeparatorType) + (separator.ConstantColumnCharacteristicPathSeparatorType == ConstantColumnCharacteristicPathSeparator.Other ? " \"" + separator.Separator + "\"" : "")));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Rebuilds the model's separator list from every entry, selected or not, in list order, so
        /// an entry's check state is kept as the IsChecked flag. The rebuild sits between
        /// FirePropertyChanging and FirePropertyChanged.
        /// </summary>
        private void SeparatorViewModelsOnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Model.FirePropertyChanging();

            // Replaces the list instead of editing it, so entries removed from the view model
            // cannot linger in the model.
            Model.Value.ColumnCharacteristicNamePathSeparatorConfiguration.Separators = new CustomCsvSeperatorList();
            foreach (ColumnCharacteristicPathSeparatorViewModel separator in _SeparatorViewModels)
            {
                // Only an Other entry can have no character, so an unfilled Other entry is left
                // out of the model.
                if (separator.Separator != null)
                    Model.Value.ColumnCharacteristicNamePathSeparatorConfiguration.Separators.Add(new CustomCsvSeparator((char)separator.Separator, separator.IsSelected));
            }

            Model.FirePropertyChanged();
            RaisePropertyChanged("SeparatorDescription");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds one entry per enum value except Other. An entry is checked only when the model
        /// already stores its character, and then it takes that stored IsChecked flag; otherwise it
        /// stays unchecked.
        /// </summary>
        private void InitializeSeparatorViewModels()
        {
            foreach (ConstantColumnCharacteristicPathSeparator separator in Enum.GetValues(typeof(ConstantColumnCharacteristicPathSeparator)).OfType<ConstantColumnCharacteristicPathSeparator>())
            {
                if (separator == ConstantColumnCharacteristicPathSeparator.Other)
                    continue;
                var separatorViewModel = new ColumnCharacteristicPathSeparatorViewModel(separator);
                if (separatorViewModel.Separator != null)
                {
                    if (Model.Value.ColumnCharacteristicNamePathSeparatorConfiguration.Separators.TryGetSeparator((char)separatorViewModel.Separator, out var foundSeparator))
                    {
                        separatorViewModel.IsSelected = foundSeparator.IsChecked;
                    }
                }
                _SeparatorViewModels.Add(separatorViewModel);
            }
        }
        /// <summary>
        /// Turns each stored character that no built-in entry holds into an Other entry with its
        /// check state. If there is no such character, one empty Other entry is added so a custom
        /// separator can still be typed.
        /// </summary>
        private void InitializeOthersSeparatorViewModel()
        {
            var otherSeparatorViewModels = new List<ColumnCharacteristicPathSeparatorViewModel>();
            foreach (CustomCsvSeparator separator in Model.Value.ColumnCharacteristicNamePathSeparatorConfiguration.Separators)
            {
                if (!_SeparatorViewModels.Select(sep => sep.Separator).Contains(separator.Separator))
                {
                    var otherSeparator = new ColumnCharacteristicPathSeparatorViewModel(ConstantColumnCharacteristicPathSeparator.Other)
                    {
                        Separator = separator.Separator,
                        IsSelected = separator.IsChecked
                    };
                    otherSeparatorViewModels.Add(otherSeparator);
                }
            }
            if (!otherSeparatorViewModels.Any())
                _SeparatorViewModels.Add(new ColumnCharacteristicPathSeparatorViewModel(ConstantColumnCharacteristicPathSeparator.Other));

            foreach (var otherSeparatorViewModel in otherSeparatorViewModels)
            {
                _SeparatorViewModels.Add(otherSeparatorViewModel);
            }
        }

        #endregion
    }
}
