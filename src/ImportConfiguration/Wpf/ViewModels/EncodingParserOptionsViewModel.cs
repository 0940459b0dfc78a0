/*
 * Lets the user pick the text encoding stored in an EncodingFragment from every encoding the
 * system reports, plus one extra "default" entry, shown through a filtered and sorted collection
 * view. The constructor adds the items and marks the initial one by writing the backing field and
 * the item's IsSelected directly, and only then attaches the item-change handler. After that,
 * checking an item clears every other item and assigns SelectedEncoding. That setter writes the
 * choice into the model: the default entry clears DefinedByUser, and any other entry sets
 * DefinedByUser and EncodingName. Changing EncodingFilter refreshes the view so it shows only
 * matching display names.
 */
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Data;

using GalaSoft.MvvmLight.CommandWpf;

using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.EncodingOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class EncodingParserOptionsViewModel : ViewModelBase<EncodingFragment>
    {
        #region Data members

        /// <summary>
        /// Sentinel WebName given to the extra default entry; SelectedEncoding compares against it
        /// to tell that entry apart from real system encodings.
        /// </summary>
        private const string DefaultEncodingWebName = "default";

        private ItemsChangedObservableCollection<EncodingItemViewModel> _AvailableEncodingViewModels;
        private EncodingItemViewModel _SelectedEncoding;
        private ICollectionView _AvailableEncodingsView;
        private string _EncodingFilter;
        private bool _IsModifiable;
        private bool _ShowEncodingLabel = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the EncodingParserOptionsViewModel class.
        /// </summary>
        public EncodingParserOptionsViewModel(EncodingFragment model, IMessenger messenger = null) : base(model, messenger)
        {
            AvailableEncodingViewModels = new ItemsChangedObservableCollection<EncodingItemViewModel>();

            // System encodings are added before the default entry. Both helpers mark their initial
            // item through the field rather than the setter, so building the list does not write
            // back into the model. They test DefinedByUser in opposite ways, so only one of the
            // two helpers can mark an item.
            AddSystemEncodingsToAvailableEncodings();
            AddDefaultEncodingToAvailableEncodings();

            // Attached only after the initial items are added and marked, so those initial
            // IsSelected changes do not run the single-selection handler.
            AvailableEncodingViewModels.ItemPropertyChanged += AvailableEncodingViewModels_ItemPropertyChanged;

            // The filter shows every item while EncodingFilter is null or empty; otherwise it
            // keeps items whose DisplayName contains the filter text, ignoring case.
            AvailableEncodingsView = new ListCollectionView(AvailableEncodingViewModels)
            {
                Filter = entry => entry is EncodingItemViewModel model && (EncodingFilter.IsNullOrEmpty() || model.DisplayName.ContainsIgnoreCase(EncodingFilter)),
                CustomSort = new EncodingItemViewModelComparer()
            };
        }

        #endregion

        #region Properties

        public bool IsModifiable
        {
            get => _IsModifiable;
            set => Set(ref _IsModifiable, value);
        }

        public ItemsChangedObservableCollection<EncodingItemViewModel> AvailableEncodingViewModels
        {
            get => _AvailableEncodingViewModels;
            set => Set(ref _AvailableEncodingViewModels, value);
        }

        public ICollectionView AvailableEncodingsView
        {
            get => _AvailableEncodingsView;
            set => Set(ref _AvailableEncodingsView, value);
        }

        public EncodingItemViewModel SelectedEncoding
        {
            get => _SelectedEncoding;
            set
            {
                // The same instance returns early, so a redundant assignment neither touches the
                // model nor raises a notification.
                if (ReferenceEquals(_SelectedEncoding, value)) return;
                _SelectedEncoding = value;

                // Choosing the default entry only clears DefinedByUser and leaves the previous
                // EncodingName in the model.
                if (_SelectedEncoding.WebName == DefaultEncodingWebName)
                {
                    Model.DefinedByUser = false;
                }
                else
                {
                    Model.DefinedByUser = true;
                    Model.EncodingName = _SelectedEncoding.WebName;
                }

                RaisePropertyChanged();
            }
        }

        public string EncodingFilter
        {
            get => _EncodingFilter;
            set
            {
                // Set returns true only when the text actually changed, and the view may not be
                // assigned yet, so the refresh runs only when both hold.
                if (Set(ref _EncodingFilter, value) && AvailableEncodingsView != null)
                {
                    AvailableEncodingsView.Refresh();
                }
            }
        }

        public bool ShowEncodingLabel
        {
            get => _ShowEncodingLabel;
            set => Set(ref _ShowEncodingLabel, value);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps exactly one item selected. Example: A is selected and the user checks B. The loop
        /// sets A to false, which re-enters this handler; B is still selected, so nothing happens
        /// there, and then SelectedEncoding becomes B. Unchecking the only selected item sets it
        /// back to true. That re-entry clears the others, which are already false, and hits the
        /// same-instance early return in SelectedEncoding.
        /// </summary>
        private void AvailableEncodingViewModels_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EncodingItemViewModel.IsSelected))
            {
                var encodingViewModel = (EncodingItemViewModel)sender;
                if (encodingViewModel.IsSelected)
                {
                    foreach (var viewModel in AvailableEncodingViewModels.Where(viewModel => !ReferenceEquals(viewModel, encodingViewModel)))
                    {
                        viewModel.IsSelected = false;
                    }

                    SelectedEncoding = encodingViewModel;
                }
                else if (AvailableEncodingViewModels.All(viewModel => !viewModel.IsSelected))
                {
                    encodingViewModel.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Each EncodingInfo is turned into an Encoding instance. When the model holds a
        /// user-defined name, the item whose WebName equals EncodingName is marked selected; if
        /// none matches, no system item is marked.
        /// </summary>
        private void AddSystemEncodingsToAvailableEncodings()
        {
            foreach (var encoding in Encoding.GetEncodings())
            {
                var encodingViewModel = new EncodingItemViewModel(encoding.GetEncoding());
                AvailableEncodingViewModels.Add(encodingViewModel);

                if (Model.DefinedByUser && Model.EncodingName == encodingViewModel.WebName)
                {
                    _SelectedEncoding = encodingViewModel;
                    encodingViewModel.IsSelected = true;
                }
            }
        }

        private void AddDefaultEncodingToAvailableEncodings()
        {
            // The entry wraps Encoding.Default, uses the localized "DefaultEncoding" resource as
            // its display name, and carries the sentinel web name.
            var viewModel = EncodingItemViewModel.GetDefaultEncodingItemViewModel(Encoding.Default, ResourceHelper.Get<EncodingParserOptionsViewModel>("DefaultEncoding"), DefaultEncodingWebName);
            AvailableEncodingViewModels.Add(viewModel);

            if (!Model.DefinedByUser)
            {
                _SelectedEncoding = viewModel;
                viewModel.IsSelected = true;
            }
        }

        #endregion
    }
}
