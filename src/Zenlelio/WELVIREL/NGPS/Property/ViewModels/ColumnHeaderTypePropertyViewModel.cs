/*
 * Builds the entries of an enum editor for the header row choice, with a localized label, image,
 * description and selection flag for each entry. The Default entry's label embeds the text for the
 * shared header setting. That setting is held in two properties, and the entry list is rebuilt
 * whenever either of them changes.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    /// <summary>
    /// Enum editor for the header row choice whose Default entry shows which header row
    /// the shared setting currently resolves to.
    /// </summary>
    public class ColumnHeaderTypePropertyViewModel : EnumViewModelBase<ColumnHeaderRowType>
    {
        private readonly EnumPropertyMetadataAttribute _EnumMetadata;
        private int _DefaultCustomColumnHeaderRowNumber;

        private ColumnHeaderType _DefaultColumnHeaderType;

        public ColumnHeaderTypePropertyViewModel([NotNull] IPropertyConnector model,
                                                       [CanBeNull] IPropertyMetadata metadata = null)
          : base(model, metadata)
        {
            // Metadata comes from the passed argument, or else from the metadata shadowed by a
            // composite. A new instance is made only when neither is an enum metadata attribute.
            _EnumMetadata = (metadata as EnumPropertyMetadataAttribute) ??
                               (base.Metadata as CompositePropertyMetadata)?.ShadowedMetadata as
                               EnumPropertyMetadataAttribute;

            // Without a ResourceType the labels could not be looked up, so the model's type fills
            // it in when it is missing.
            if (_EnumMetadata == null)
            {
                _EnumMetadata = new EnumPropertyMetadataAttribute
                {
                    ResourceType = model.Type
                };
            }
            else if (_EnumMetadata.ResourceType == null)
            {
                _EnumMetadata.ResourceType = model.Type;
            }

            // Built once here while the two default fields still hold their type defaults, for
            // example row number 0. Setting the properties later rebuilds the entries.
            Items = MakeItems();
        }

        public ColumnHeaderType DefaultColumnHeaderType
        {
            get => _DefaultColumnHeaderType;

            // Setting the same value again does nothing, so the entries are rebuilt only on an
            // actual change.
            set
            {
                if (_DefaultColumnHeaderType == value) { return; }
                _DefaultColumnHeaderType = value;
                Items = MakeItems();
            }
        }

        public int DefaultCustomColumnHeaderRowNumber
        {
            get => _DefaultCustomColumnHeaderRowNumber;

            set
            {
                if (_DefaultCustomColumnHeaderRowNumber == value) { return; }
                _DefaultCustomColumnHeaderRowNumber = value;
                Items = MakeItems();
            }
        }

        #region Methods

        /// <summary>
        /// Creates a fresh list each time rather than editing the old one, and assigns it to Items.
        /// Model.Type is expected to be ColumnHeaderRowType, because each parsed name is cast to
        /// it.
        /// </summary>
        private IReadOnlyList<IEnumItemViewModel> MakeItems()
        {
            var items = new List<IEnumItemViewModel>();
            var type = Model.Type;
            object value;
            // Marks the editor as mixed when the selected models disagree. In that case no single
            // value is found, so no entry is marked selected.
            HasDifferentValues = !CompareHelper.HasOneDistinctValue(Model.Values, out value);

            foreach (var name in System.Enum.GetNames(type))
            {
                var enumValue = (ColumnHeaderRowType)System.Enum.Parse(type, name);
                // Text inserted into the Default label: the "no header" text, or the
                // custom row text followed by the number, e.g. the custom row text and 3 for row
                // 3.
                var customColumnHeaderRowNumberText = DefaultColumnHeaderType == ColumnHeaderType.NoColumnHeader ? ResourceHelper.Get(typeof(ColumnHeaderType), ColumnHeaderType.NoColumnHeader.ToString())
                    : string.Format("{0} {1}", ResourceHelper.Get(typeof(ColumnHeaderType), ColumnHeaderType.CustomRowNumber.ToString()), DefaultCustomColumnHeaderRowNumber);
                // The localized Default text is used as a format string, with the
                // resolved header text filling its first placeholder.
                var localizedValue = enumValue == ColumnHeaderRowType.Default ? string.Format(_EnumMetadata?.Localize(name), customColumnHeaderRowNumberText) : _EnumMetadata?.Localize(name);
                var image = _EnumMetadata?.Visualize(name);
                var description = _EnumMetadata?.LocalizeDescription(name);
                // An entry is marked selected only when it equals the one value that all models
                // share.
                items.Add(new EnumItemViewModel(enumValue, localizedValue, image, description, enumValue.Equals(value)));
            }

            return items;
        }

        #endregion
    }
}
