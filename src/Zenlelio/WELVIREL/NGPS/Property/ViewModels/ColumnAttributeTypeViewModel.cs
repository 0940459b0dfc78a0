using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    /// <summary>
    /// Provides the view model for a <see cref="ColumnAttributeType"/>.
    /// </summary>
    public class ColumnAttributeTypeViewModel : ViewModelBase
    {
        #region Members

        private bool _IsSelected;
        private bool _IsVisible;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnAttributeTypeViewModel"/> class.
        /// </summary>
        /// <param name="attributeType">The attribute type of the csv file.</param>
        public ColumnAttributeTypeViewModel(ColumnAttributeType attributeType)
        {
            // AttributeType is the identity used to match this item against the stored types;
            // IsSelected and IsVisible start as false.
            AttributeType = attributeType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the attribute type of this view model.
        /// </summary>
        public ColumnAttributeType AttributeType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the attribute type is selected or not.
        /// </summary>
        public bool IsSelected
        {
            // Set raises a change only when the value really changes, and that notification drives
            // the owner's write-back.
            get { return _IsSelected; }
            set { Set(ref _IsSelected, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the attribute type is available as measured value or not.
        /// </summary>
        public bool IsVisible
        {
            get { return _IsVisible; }
            set { Set(ref _IsVisible, value); }
        }

        #endregion
    }
}
