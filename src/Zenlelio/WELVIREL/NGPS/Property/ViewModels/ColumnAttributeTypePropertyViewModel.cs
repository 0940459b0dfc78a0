using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    /// <summary>
    /// Provides a cell editor view model that can be used to
    /// edit cells of type <see cref="ColumnDefinitionConfiguration" />.
    /// </summary>
    public class ColumnAttributeTypePropertyViewModel : PropertyViewModelBase<ColumnDefinitionConfiguration>
    {
        #region Members

        private ItemsChangedObservableCollection<ColumnAttributeTypeViewModel> _AttributeTypeViewModels;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnAttributeTypePropertyViewModel" /> class.
        /// </summary>
        /// <param name="model">The <see cref="ColumnDefinitionConfiguration" /> model.</param>
        /// <param name="metadata">The <see cref="IPropertyMetadata" />.</param>
        public ColumnAttributeTypePropertyViewModel(IPropertyConnector<ColumnDefinitionConfiguration> model,
            IPropertyMetadata metadata = null)
            : base(model, metadata)
        {
            _AttributeTypeViewModels = new ItemsChangedObservableCollection<ColumnAttributeTypeViewModel>();

            // Only the one-measured-value-per-row layout offers every attribute type; other
            // layouts offer only MeasurementAttribute.
            if (Model.Value.BasicCsvLayout == BasicCsvLayout.OneMeasuredValuePerRow)
            {
                InitializeAttributeTypeViewModels(
                    typeof(ColumnAttributeType).GetEnumValues().OfType<ColumnAttributeType>().ToArray(),
                    Model.Value.ColumnAttributeTypes);
            }
            else
            {
                InitializeAttributeTypeViewModels(new [] { ColumnAttributeType.MeasurementAttribute }, Model.Value.ColumnAttributeTypes);
            }

            // The handler is attached after initialization, so setting IsSelected while the view
            // models are built does not write back to the model.
            AttributeTypeViewModels.ItemPropertyChanged += AttributeTypeViewModelsOnItemPropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the attribute type view models of the collection.
        /// </summary>
        public ItemsChangedObservableCollection<ColumnAttributeTypeViewModel> AttributeTypeViewModels
        {
            get { return _AttributeTypeViewModels; }
            set { Set(ref _AttributeTypeViewModels, value); }
        }


        /// <summary>
        /// Gets the description which is or is not displayed in the value cell of the constraint property view.
        /// </summary>
        public string AttributeTypeDescription
        {
            get
            {
                // An empty collection, or one with nothing selected, shows the localized "None"
                // text instead of an empty string.
                if (_AttributeTypeViewModels.IsNullOrEmpty() || _AttributeTypeViewModels.All(type => !type.IsSelected))
                {
                    return ResourceHelper.Get<ColumnAttributeTypePropertyViewModel>("None");
                }

                var enumConverter = new LocalizableEnumConverter(typeof(ColumnAttributeType));
                // Selected types are joined in collection order, available types first and hidden
                // ones last, for example "A | B".
                return string.Join(" | ",
                    _AttributeTypeViewModels.Where(sep => sep.IsSelected)
                        .Select(type => enumConverter.ConvertToString(type.AttributeType)));
            }
        }

        #endregion

        #region ViewModelsStatement

        /// <summary>
        /// This event is invoked when one of the items of the
        /// <see cref="AttributeTypeViewModels" /> has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void AttributeTypeViewModelsOnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Model.FirePropertyChanging();
            // The selection is single-choice: the stored list is replaced by a list holding only
            // the type that raised the event. This holds even when that type was just deselected,
            // so it stays stored.
            Model.Value.ColumnAttributeTypes = new List<ColumnAttributeType>();

            var changedType = (ColumnAttributeTypeViewModel)sender;
            Model.Value.ColumnAttributeTypes.Add(changedType.AttributeType);

            //Update selection of other attribute type view models to ensure correct state:
            AttributeTypeViewModels.ItemPropertyChanged -= AttributeTypeViewModelsOnItemPropertyChanged;
            foreach (var attributeTypeViewModel in _AttributeTypeViewModels)
            {
                // Exactly one view model ends up selected, the one that raised the event.
                attributeTypeViewModel.IsSelected = attributeTypeViewModel.AttributeType == changedType.AttributeType;
            }

            AttributeTypeViewModels.ItemPropertyChanged += AttributeTypeViewModelsOnItemPropertyChanged;

            Model.FirePropertyChanged();

            // The description is computed from the view models, so it needs its own notification.
            RaisePropertyChanged("AttributeTypeDescription");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initializes the attribute type view models by the available and selected attribute types.
        /// </summary>
        /// <param name="availableTypes">All available attribute types of the csv file.</param>
        /// <param name="selectedTypes">All selected attribute types.</param>
        private void InitializeAttributeTypeViewModels(ColumnAttributeType[] availableTypes, IEnumerable<ColumnAttributeType> selectedTypes)
        {
            // create a model for each available attribute type of the current csv file
            foreach (var type in availableTypes)
            {
                var attributeTypeViewModel = CreateAttributeTypeModelByType(type);
                // Reads the model's stored types; this view model stays visible.
                attributeTypeViewModel.IsSelected = IsAttributeTypeSelected(type);
                attributeTypeViewModel.IsVisible = true;
            }

            // create a view model for each selected attribute type, which is not available
            foreach (var selectedType in selectedTypes)
            {
                // Stored types that the current layout does not offer stay in the collection,
                // selected but hidden. They then appear in the description, and a later change to
                // the selection drops them.
                if (!availableTypes.Contains(selectedType))
                {
                    var attributeTypeViewModel = CreateAttributeTypeModelByType(selectedType);
                    attributeTypeViewModel.IsSelected = true;
                    attributeTypeViewModel.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Creates and adds a <see cref="ColumnAttributeTypeViewModel"/>
        /// for the given attribute type.
        /// </summary>
        /// <param name="type">The attribute type.</param>
        /// <returns>The created view model.</returns>
        private ColumnAttributeTypeViewModel CreateAttributeTypeModelByType(ColumnAttributeType type)
        {
            var attributeTypeViewModel = new ColumnAttributeTypeViewModel(type);
            _AttributeTypeViewModels.Add(attributeTypeViewModel);

            return attributeTypeViewModel;
        }

        /// <summary>
        /// Gets a value indicating whether the given attribute type is selected or not.
        /// </summary>
        /// <param name="type">The attribute type.</param>
        /// <returns>true, if the attribute type is selected, false otherwise.</returns>
        private bool IsAttributeTypeSelected(ColumnAttributeType type)
        {
            return Model.Value.ColumnAttributeTypes.Contains(type);
        }

        #endregion
    }
}
