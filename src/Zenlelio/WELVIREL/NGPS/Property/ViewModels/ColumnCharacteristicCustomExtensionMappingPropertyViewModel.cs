using System;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    /// <summary>
    /// Provides a cell editor view model that can be used to
    /// edit cells of type <see cref="ColumnCharacteristicNameConfiguration" />.
    /// </summary>
    public class ColumnCharacteristicCustomExtensionMappingPropertyViewModel : PropertyViewModelBase<ColumnCharacteristicNameConfiguration>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the replacement table view model of the custom extension mapping definition.
        /// </summary>
        public ReplacementTableViewModel ReplacementTableViewModel { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnCharacteristicCustomExtensionMappingPropertyViewModel"/> class.
        /// </summary>
        /// <param name="model">The <see cref="ColumnCharacteristicNameConfiguration" /> model.</param>
        /// <param name="metadata">The <see cref="IPropertyMetadata"/>.</param>
        public ColumnCharacteristicCustomExtensionMappingPropertyViewModel(IPropertyConnector<ColumnCharacteristicNameConfiguration> model, IPropertyMetadata metadata = null)
            : base(model, metadata)
        {
            // Only the first of the connected values is read and written back. With several values
            // selected, the others are left unchanged.
            var mappings =
                model.Values.First().CustomExtensionMapping.Select(
                    mapping => new ReplacementTableEntry(mapping.Key, mapping.Value)).ToList();

            // Duplicated match entries are not allowed in the table, and the write-back skips
            // entries flagged as duplicated.
            ReplacementTableViewModel = new ReplacementTableViewModel(mappings, false)
            {
                IsModifiable = true,
                ShowWildcardTooltip = false,
                AllowDuplicatedMatchEntries = false
            };

            ReplacementTableViewModel.PropertyChanged += ReplacementTableViewModelOnPropertyChanged;
        }

        #endregion

        #region ViewModels

        /// <summary>
        /// Invoked when a view model has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="propertyChangedEventArgs">The event arguments.</param>
        private void ReplacementTableViewModelOnPropertyChanged(object sender,
            PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Other property changes on the table, such as editing flags, do not touch the model.
            if (!propertyChangedEventArgs.PropertyName.Equals("ReplacementTableCollection"))
            {
                return;
            }

            Model.FirePropertyChanging();

            var dict = new InsertionOrderedDictionary<string, string>();
            // Entries with an empty match, or flagged as duplicated, are dropped so that Add does
            // not meet a repeated key. The remaining entries keep the table's order in the stored
            // mapping.
            foreach (var mapping in ReplacementTableViewModel.ReplacementTableCollection.Where(mapping => !String.IsNullOrEmpty(mapping.Match) && !mapping.IsDuplicated))
            {
                dict.Add(mapping.Match, mapping.Result);
            }

            // A new dictionary is assigned instead of changing the old one, between the changing
            // and changed notifications.
            Model.Values.First().CustomExtensionMapping = dict;

            Model.FirePropertyChanged();
        }

        #endregion
    }
}
