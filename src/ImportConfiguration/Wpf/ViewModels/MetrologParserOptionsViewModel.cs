using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel for the metrolog option configurations.
    /// </summary>
    public class MetrologParserOptionsViewModel : ViewModelBase<MetrologFragment>
    {
        /// <summary>
        /// The fragment is kept separately from the base model so the separator properties can read
        /// and write its option strings directly.
        /// </summary>
        private readonly MetrologFragment _MetrologFragment;
        private bool _IsModifiable;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetrologParserOptionsViewModel" /> class.
        /// </summary>
        /// <param name="metrologFragment">The model.</param>
        public MetrologParserOptionsViewModel(MetrologFragment metrologFragment)
            : base(metrologFragment)
        {
            _MetrologFragment = metrologFragment;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is modifiable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is modifiable; otherwise, <c>false</c>.
        /// </value>
        public bool IsModifiable
        {
            // Not stored in the fragment; it only tells the editor whether changes are allowed and
            // is never read by this class.
            get => _IsModifiable;
            set => Set(ref _IsModifiable, value);
        }

        /// <summary>
        /// Gets the available header variables separators.
        /// </summary>
        /// <value>
        /// The available header variables separators.
        /// </value>
        public IEnumerable<HeaderVariablesSeparators> AvailableHeaderVariablesSeparators => Enum.GetValues(typeof(HeaderVariablesSeparators)).OfType<HeaderVariablesSeparators>();

        /// <summary>
        /// Gets the available table columns separators.
        /// </summary>
        /// <value>
        /// The available table columns separators.
        /// </value>
        public IEnumerable<TableColumnsSeparators> AvailableTableColumnsSeparators => Enum.GetValues(typeof(TableColumnsSeparators)).OfType<TableColumnsSeparators>();

        /// <summary>
        ///     Gets or sets the selected header variables separator.
        /// </summary>
        /// <value>
        ///     The selected header variables separator.
        /// </value>
        [EditorProperty(Position = 2)]
        [EnumPropertyMetadata(ResourceType = typeof(HeaderVariablesSeparators))]
        public HeaderVariablesSeparators SelectedHeaderVariablesSeparator
        {
            // The fragment stores separators as strings, so the getter converts back to the enum
            // on every read.
            get => _MetrologFragment.GetHeaderVariablesSeparatorEnum();
            set
            {
                // Compares by enum name because the fragment holds the name string, not the enum
                // value; an unchanged choice raises no notification.
                if (_MetrologFragment.HeaderVariablesSeparatorOption != value.ToString())
                {
                    _MetrologFragment.HeaderVariablesSeparatorOption = value.ToString();
                    RaisePropertyChanged(nameof(SelectedHeaderVariablesSeparator));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the selected table columns separator.
        /// </summary>
        /// <value>
        ///     The selected table columns separator.
        /// </value>
        [EditorProperty]
        [EnumPropertyMetadata(ResourceType = typeof(TableColumnsSeparators))]
        public TableColumnsSeparators SelectedTableColumnsSeparator
        {
            get => _MetrologFragment.GetTableColumnsSeparatorEnum();
            set
            {
                // Same string comparison as the header separator, so reselecting the current value
                // leaves the fragment and listeners untouched.
                if (_MetrologFragment.TableColumnsSeparatorOption != value.ToString())
                {
                    _MetrologFragment.TableColumnsSeparatorOption = value.ToString();
                    RaisePropertyChanged(nameof(SelectedTableColumnsSeparator));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parent characteristic name is prepend on children.
        /// </summary>
        /// <value>
        /// <c>true</c> if [prepend parent characteristic name on children]; otherwise, <c>false</c>.
        /// </value>
        [EditorProperty]
        public bool PrependParentCharacteristicNameOnChildren
        {
            get => _MetrologFragment.PrependParentCharacteristicNameOnChildren;
            set
            {
                // Only a real change writes through and notifies, which keeps bindings from
                // echoing the value back.
                if (_MetrologFragment.PrependParentCharacteristicNameOnChildren != value)
                {
                    _MetrologFragment.PrependParentCharacteristicNameOnChildren = value;
                    RaisePropertyChanged(nameof(PrependParentCharacteristicNameOnChildren));
                }
            }
        }
    }
}
