/*
 * Presents a WPF editing surface over one or more import MergeOptions at once, so a single set of
 * checkboxes and combo boxes can read and write all of them. Each bool? property collapses the
 * per-option values into one common value, or null when they differ, and a non-null assignment is
 * written into every option. The measurement-key section builds one entry view model per attribute
 * key and derives a summary text from the entries' states. SetMergeOptions and SetConfiguration
 * both end in Update, which rebuilds those entries and then announces that every property has
 * changed.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
    using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

    /// <summary>
    /// Options are edited in place through the shared _MergeOptionsList, so the caller's
    /// MergeOptions objects receive every change made here.
    /// </summary>
    public class MergeOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the measurement attribute definitions used to build key entries, and is handed
        /// to the attribute filter dialog.
        /// </summary>
        private Configuration _CurrentConfiguration;
        /// <summary>
        /// The options being edited together; getters read it and setters write through to each
        /// element.
        /// </summary>
        private IReadOnlyCollection<MergeOptions> _MergeOptionsList;
        /// <summary>
        /// Entries sorted by key, rebuilt by BuildExtendExistingMeasurementEntries;
        /// CreateSummaryText reads it, so it must be assigned before the summary is computed.
        /// </summary>
        private List<MeasurementKeyEntryViewModel> _ExtendExistingMeasurementEntries;
        private bool _IsModifiable;
        private string _ExtendExistingMeasurementsSummary;
        /// <summary>
        /// Set when any entry raises PropertyChanged; cleared when the list is rebuilt or a
        /// key-editing batch starts, and flushed as one list notification when the batch ends.
        /// </summary>
        private bool _ExtendExistingMeasurementsEntriesUpdatePending;
        /// <summary>
        /// True while a batch of key selections is in progress, so per-entry changes are not
        /// reported to the view one at a time.
        /// </summary>
        private bool _ExtendExistingMeasurementsKeysIsChanging;

        /// <summary>
        /// The order here matters: the option list must be assigned before SetConfiguration,
        /// because SetConfiguration runs Update and BuildExtendExistingMeasurementEntries reads
        /// both the options and the configuration.
        /// </summary>
        public MergeOptionsViewModel()
        {
            ViewMessenger = new Messenger();
            // Starts with a single default MergeOptions, so the editor has something to bind to
            // before SetMergeOptions is called.
            _MergeOptionsList = new ReadOnlyList<MergeOptions>(new MergeOptions());
            SetConfiguration(new Configuration());
        }

        /// <summary>
        /// Each read of the property creates a new RelayCommand bound to the same private method.
        /// </summary>
        public ICommand ShowAttributesToUpdateCommand => new RelayCommand(ShowAttributesToUpdate);

        public ICommand CheckAllAttributesCommand => new RelayCommand(CheckAllAttributes);

        public Messenger ViewMessenger { get; private set; }

        /// <summary>
        /// Empty list yields true, because no option fails the test; otherwise one option lacking
        /// Update for parts or characteristics, or lacking the new-entry filter, yields false.
        /// </summary>
        public bool AreAllAttributesUpdated
        {
            get
            {
                bool result = true;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.PartAttributeMergeBehavior != AttributeMergeBehavior.Update ||
                        mo.CharacteristicAttributeMergeBehavior != AttributeMergeBehavior.Update ||
                        !mo.UseAttributeFilterForNewEntries)
                    {
                        result = false;

                        break;
                    }
                }

                return result;
            }
        }

        public bool IsModifiable
        {
            get => _IsModifiable;
            set => Set(ref _IsModifiable, value);
        }

        /// <summary>
        /// Follows the tri-state pattern used by all the bool? properties below: the getter returns
        /// the shared value, or null when options disagree, and the setter writes through and
        /// notifies only if some option actually changed.
        /// </summary>
        public bool? ParseRawData
        {
            get
            {
                // With no options the getter reports true rather than the null CollapseValues
                // would return for an empty sequence.
                if (_MergeOptionsList.Count <= 0)
                {
                    return true;
                }

                return CollapseValues(_MergeOptionsList.Select(mo => mo.ParseRawData));
            }

            set
            {
                // A null assignment, for example from a checkbox cycling into its indeterminate
                // state, is ignored, so mixed values are kept as they are.
                if (!value.HasValue)
                {
                    return;
                }

                // For options [true, false] set to true, only the second changes, notify becomes
                // true and one PropertyChanged is raised.
                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.ParseRawData != value.Value)
                    {
                        mo.ParseRawData = value.Value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same collapse and write-through rules as ParseRawData, applied to the manual tolerance
        /// input flag.
        /// </summary>
        public bool? RespectAttributeManualToleranceInput
        {
            get
            {
                if (_MergeOptionsList.Count <= 0)
                {
                    return true;
                }

                return CollapseValues(_MergeOptionsList.Select(mo => mo.RespectAttributeManualToleranceInput));
            }

            set
            {
                if (!value.HasValue)
                {
                    return;
                }

                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.RespectAttributeManualToleranceInput != value.Value)
                    {
                        mo.RespectAttributeManualToleranceInput = value.Value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same collapse and write-through rules as ParseRawData.
        /// </summary>
        public bool? ImportLeftCharacteristics
        {
            get
            {
                if (_MergeOptionsList.Count <= 0)
                {
                    return true;
                }

                return CollapseValues(_MergeOptionsList.Select(mo => mo.ImportLeftCharacteristics));
            }

            set
            {
                if (!value.HasValue)
                {
                    return;
                }

                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.ImportLeftCharacteristics != value.Value)
                    {
                        mo.ImportLeftCharacteristics = value.Value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same collapse and write-through rules as ParseRawData.
        /// </summary>
        public bool? ImportRightCharacteristics
        {
            get
            {
                if (_MergeOptionsList.Count <= 0)
                {
                    return true;
                }

                return CollapseValues(_MergeOptionsList.Select(mo => mo.ImportRightCharacteristics));
            }

            set
            {
                if (!value.HasValue)
                {
                    return;
                }

                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.ImportRightCharacteristics != value.Value)
                    {
                        mo.ImportRightCharacteristics = value.Value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same collapse and write-through rules as ParseRawData.
        /// </summary>
        public bool? CreateNewParts
        {
            get
            {
                if (_MergeOptionsList.Count <= 0)
                {
                    return true;
                }

                return CollapseValues(_MergeOptionsList.Select(mo => mo.CreateNewParts));
            }

            set
            {
                if (!value.HasValue)
                {
                    return;
                }

                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.CreateNewParts != value.Value)
                    {
                        mo.CreateNewParts = value.Value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Lists every ItemsAction value, in the order Enum.GetValues returns them, as the combo
        /// box choices.
        /// </summary>
        public IEnumerable<ItemsAction> AvailableNewItemsActions => Enum.GetValues(typeof(ItemsAction)).OfType<ItemsAction>();

        /// <summary>
        /// Unlike the bool? properties this is not collapsed: with differing options the getter
        /// shows the first option's action, and with no options it shows None.
        /// </summary>
        public ItemsAction SelectedNewPartsAction
        {
            get
            {
                if (_MergeOptionsList.Count <= 0)
                {
                    return ItemsAction.None;
                }

                return _MergeOptionsList.Select(mo => mo.NewPartsAction).First();
            }

            // No null guard is needed because the value is a plain enum; assigning it makes every
            // option carry the same action.
            set
            {
                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.NewPartsAction != value)
                    {
                        mo.NewPartsAction = value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same collapse and write-through rules as ParseRawData.
        /// </summary>
        public bool? CreateNewCharacteristics
        {
            get
            {
                if (_MergeOptionsList.Count <= 0)
                {
                    return true;
                }

                return CollapseValues(_MergeOptionsList.Select(mo => mo.CreateNewCharacteristics));
            }

            set
            {
                if (!value.HasValue)
                {
                    return;
                }

                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.CreateNewCharacteristics != value.Value)
                    {
                        mo.CreateNewCharacteristics = value.Value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Behaves like SelectedNewPartsAction: it reads the first option and writes all of them.
        /// </summary>
        public ItemsAction SelectedNewCharacteristicsAction
        {
            get
            {
                if (_MergeOptionsList.Count <= 0)
                {
                    return ItemsAction.None;
                }

                return _MergeOptionsList.Select(mo => mo.NewCharacteristicsAction).First();
            }

            set
            {
                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.NewCharacteristicsAction != value)
                    {
                        mo.NewCharacteristicsAction = value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same collapse and write-through rules as ParseRawData.
        /// </summary>
        public bool? UpdateExistingItems
        {
            get
            {
                if (_MergeOptionsList.Count <= 0)
                {
                    return true;
                }

                return CollapseValues(_MergeOptionsList.Select(mo => mo.UpdateExistingItems));
            }

            set
            {
                if (!value.HasValue)
                {
                    return;
                }

                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.UpdateExistingItems != value.Value)
                    {
                        mo.UpdateExistingItems = value.Value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        public IEnumerable<ItemsAction> AvailableExistingItemsActions => Enum.GetValues(typeof(ItemsAction)).OfType<ItemsAction>();

        /// <summary>
        /// Behaves like SelectedNewPartsAction: it reads the first option and writes all of them.
        /// </summary>
        public ItemsAction SelectedExistingItemsAction
        {
            get
            {
                if (_MergeOptionsList.Count <= 0)
                {
                    return ItemsAction.None;
                }

                return _MergeOptionsList.Select(mo => mo.ExistingItemsAction).First();
            }

            set
            {
                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.ExistingItemsAction != value)
                    {
                        mo.ExistingItemsAction = value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same collapse and write-through rules as ParseRawData.
        /// </summary>
        public bool? ParseMeasurements
        {
            get
            {
                if (_MergeOptionsList.Count <= 0)
                {
                    return true;
                }

                return CollapseValues(_MergeOptionsList.Select(mo => mo.ParseMeasurements));
            }

            set
            {
                if (!value.HasValue)
                {
                    return;
                }

                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.ParseMeasurements != value.Value)
                    {
                        mo.ParseMeasurements = value.Value;
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        public IEnumerable<OverwriteExistingValues> AvailableOverwriteExistingValues => Enum.GetValues(typeof(OverwriteExistingValues)).OfType<OverwriteExistingValues>();

        /// <summary>
        /// Falls back to Never in two cases, when there are no options and when the options hold
        /// different values.
        /// </summary>
        public OverwriteExistingValues SelectedOverwriteExistingValues
        {
            get
            {
                OverwriteExistingValues overwriteExistingValues = OverwriteExistingValues.Never;
                if (_MergeOptionsList.Count > 0)
                {
                    // Options [Never, Never] give Never; options holding two different values
                    // collapse to null, and the ?? then yields Never.
                    overwriteExistingValues = CollapseValues(_MergeOptionsList.Select(mo => mo.GetOverwriteExistingValuesEnum())) ?? OverwriteExistingValues.Never;
                }

                return overwriteExistingValues;
            }

            // The options store this setting as a string, so the enum is written and compared
            // through its ToString name.
            set
            {
                bool notify = false;
                foreach (MergeOptions mo in _MergeOptionsList)
                {
                    if (mo.OverwriteExistingValues != value.ToString())
                    {
                        mo.OverwriteExistingValues = value.ToString();
                        notify = true;
                    }
                }

                if (notify)
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// True if at least one option has one or more keys; the loop keeps running after a match,
        /// which does not change the result.
        /// </summary>
        public bool AreExtendExistingMeasurementKeysSelected
        {
            get
            {
                bool result = false;
                foreach (MergeOptions mergeOptions in _MergeOptionsList)
                {
                    if (mergeOptions.GetExtendExistingMeasurementsKeys().Count > 0)
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The setter is private and compares by reference, so each list built by
        /// BuildExtendExistingMeasurementEntries raises a notification.
        /// </summary>
        public List<MeasurementKeyEntryViewModel> ExtendExistingMeasurementEntries
        {
            get => _ExtendExistingMeasurementEntries;
            private set
            {
                if (Equals(value, _ExtendExistingMeasurementEntries))
                {
                    return;
                }

                _ExtendExistingMeasurementEntries = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Also announces AreExtendExistingMeasurementKeysSelected, because the summary is
        /// recomputed whenever entry selections change, and that flag depends on the same
        /// selections.
        /// </summary>
        public string ExtendExistingMeasurementsSummary
        {
            get => _ExtendExistingMeasurementsSummary;
            set
            {
                if (value == _ExtendExistingMeasurementsSummary)
                {
                    return;
                }

                _ExtendExistingMeasurementsSummary = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(AreExtendExistingMeasurementKeysSelected));
            }
        }

        /// <summary>
        /// Brackets a batch of key edits: setting true clears any pending flag, and setting false
        /// raises a single ExtendExistingMeasurementEntries notification if any entry changed in
        /// between.
        /// </summary>
        public bool ExtendExistingMeasurementsKeysIsChanging
        {
            get => _ExtendExistingMeasurementsKeysIsChanging;

            set
            {
                if (value.Equals(_ExtendExistingMeasurementsKeysIsChanging))
                {
                    return;
                }

                _ExtendExistingMeasurementsKeysIsChanging = value;

                if (!_ExtendExistingMeasurementsKeysIsChanging)
                {
                    if (_ExtendExistingMeasurementsEntriesUpdatePending)
                    {
                        // No event is raised for each changed entry in the list, so raise an event that the whole list has changed.
                        RaisePropertyChanged(nameof(ExtendExistingMeasurementEntries));
                        _ExtendExistingMeasurementsEntriesUpdatePending = false;
                    }
                }
                else
                {
                    // Changes made before the batch started are dropped here, so only changes made
                    // during this batch trigger the flush when it ends.
                    _ExtendExistingMeasurementsEntriesUpdatePending = false;
                }

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilds the key entries first so that the all-properties notification, which uses
        /// string.Empty, sees the new list and summary.
        /// </summary>
        public void Update()
        {
            BuildExtendExistingMeasurementEntries();

            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Replaces the edited set; the previous options are no longer touched by this view model.
        /// </summary>
        public void SetMergeOptions(IEnumerable<MergeOptions> options)
        {
            _MergeOptionsList = new ReadOnlyList<MergeOptions>(options);

            Update();
        }

        public void SetConfiguration(Configuration configuration)
        {
            _CurrentConfiguration = configuration;

            Update();
        }

        /// <summary>
        /// Each option may select a different set of keys; the list of every option's set is shared
        /// with each entry, so an entry can judge its state across all options.
        /// </summary>
        private void BuildExtendExistingMeasurementEntries()
        {
            // Note: _MergeOptionsList can contain several options with different sets of keys.
            List<ISet<ushort>> selectedSets = new List<ISet<ushort>>(_MergeOptionsList.Select(mo => mo.ExtendExistingMeasurementsKeys));

            // Keys already present in this dictionary are never added twice; keys in the
            // configuration's measurement attributes must be distinct, or Dictionary.Add throws.
            Dictionary<ushort, MeasurementKeyEntryViewModel> entries = new Dictionary<ushort, MeasurementKeyEntryViewModel>();

            // First, build view models for configured entries.
            foreach (AbstractAttributeDefinition definition in _CurrentConfiguration.MeasurementAttributes)
            {
                // Configured attributes are added first, with their description and the true flag,
                // so a key that is both configured and selected gets the configured entry.
                var viewModel = new MeasurementKeyEntryViewModel(definition.Key, definition.Description, true, selectedSets);
                viewModel.PropertyChanged += ExtendExistingMeasurementEntriesChanged;

                entries.Add(definition.Key, viewModel);
            }

            // Next, build entries for keys, which are no longer in the configuration.
            foreach (ushort selectedKey in _MergeOptionsList.SelectMany(mo => mo.ExtendExistingMeasurementsKeys))
            {
                // Example: configured keys 4 and 7, option A selecting {7, 9} and option B
                // selecting {9}; only 9 reaches this branch, and only once, giving entries 4, 7
                // and 9.
                if (!entries.ContainsKey(selectedKey))
                {
                    // Keys still selected in some option but absent from the configuration keep an
                    // entry, with a placeholder description and the false flag, so the user can
                    // see them.
                    var viewModel = new MeasurementKeyEntryViewModel(selectedKey, "<no description>", false, selectedSets);
                    viewModel.PropertyChanged += ExtendExistingMeasurementEntriesChanged;

                    entries.Add(selectedKey, viewModel);
                }
            }

            // Ordered by key, so the view and the summary list entries in ascending key order.
            List<MeasurementKeyEntryViewModel> list = new List<MeasurementKeyEntryViewModel>(entries.Values.OrderBy(model => model.Key));
            ExtendExistingMeasurementEntries = list;
            // The new list already reflects every option, so no change is left pending from the
            // old entries.
            _ExtendExistingMeasurementsEntriesUpdatePending = false;

            CreateSummaryText();
        }

        /// <summary>
        /// Any property change on any entry refreshes the summary at once; the list notification
        /// itself waits until a batch of key edits ends.
        /// </summary>
        private void ExtendExistingMeasurementEntriesChanged(object sender, PropertyChangedEventArgs args)
        {
            CreateSummaryText();

            _ExtendExistingMeasurementsEntriesUpdatePending = true;
        }

        /// <summary>
        /// Aggregate uses null as a marker: once an Inconsistent entry is seen the accumulator
        /// stays null, so any disagreement between options makes the whole summary read as varying.
        /// </summary>
        private void CreateSummaryText()
        {
            List<string> selectedKeys = _ExtendExistingMeasurementEntries
                .OrderBy(entry => entry.Key)
                .Aggregate(
                    new List<string>(),
                    (list, elem) =>
                    {
                        if (list == null || elem.State == MeasurementKeyEntryState.Inconsistent)
                        {
                            return null;
                        }

                        // Only Active entries contribute text; entries in any other
                        // non-inconsistent state are left out.
                        if (elem.State == MeasurementKeyEntryState.Active)
                        {
                            list.Add(elem.DisplayString);
                        }

                        return list;
                    });

            // Three outcomes: null gives the varying resource text, an empty list gives the
            // do-not-merge text, and otherwise the display strings are joined. For example,
            // entries 4 Active, 7 in another state and 9 Active give the two strings for 4 and 9
            // separated by "; ".
            if (selectedKeys == null)
            {
                ExtendExistingMeasurementsSummary = ResourceHelper.Get<Resources>("ExtendExistingMeasurementsSummaryVarying");
            }
            else if (selectedKeys.Count == 0)
            {
                ExtendExistingMeasurementsSummary = ResourceHelper.Get<Resources>("ExtendExistingMeasurementsSummaryDoNotMerge");
            }
            else
            {
                ExtendExistingMeasurementsSummary = string.Join("; ", selectedKeys);
            }
        }

        /// <summary>
        /// The dialog receives the same option list and may modify it, so on a true dialog result
        /// every property is re-announced to refresh the displayed values.
        /// </summary>
        private void ShowAttributesToUpdate()
        {
            // IsModifiable is copied in, so the dialog uses the same editable or read-only mode as
            // this view.
            var viewModel = new AttributeFilterViewModel(_CurrentConfiguration, _MergeOptionsList) { IsModifiable = IsModifiable };
            ViewMessenger.Send(new RequestViewMessage(viewModel, dialogResult =>
            {
                if (dialogResult == true)
                {
                    RaisePropertyChanged(string.Empty);
                }
            }, true));
        }

        /// <summary>
        /// Does nothing when every option already updates all attributes; otherwise it sets Update
        /// for parts and characteristics and enables the new-entry filter on each option, then
        /// re-announces all properties at once.
        /// </summary>
        private void CheckAllAttributes()
        {
            if (AreAllAttributesUpdated)
            {
                return;
            }

            foreach (MergeOptions mo in _MergeOptionsList)
            {
                mo.SetAttributeMergeBehavior(InspectionPlanEntity.Part, AttributeMergeBehavior.Update, null);
                mo.SetAttributeMergeBehavior(InspectionPlanEntity.Characteristic, AttributeMergeBehavior.Update, null);
                mo.UseAttributeFilterForNewEntries = true;
            }

            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Returns the common value when every element is equal, and null when the sequence is
        /// empty or any element differs. Example: [true, true, true] gives true, while [true,
        /// false, true] gives null, found at the second element.
        /// </summary>
        private static T? CollapseValues<T>(IEnumerable<T> values) where T : struct
        {
            IEnumerator<T> enumerator = values.GetEnumerator();

            if (!enumerator.MoveNext())
            {
                return null;
            }

            T first = enumerator.Current;
            T? result = first;

            while (enumerator.MoveNext())
            {
                // Comparing against the first element is enough: if all elements equal the first,
                // they all equal each other.
                if (!first.Equals(enumerator.Current))
                {
                    result = null;
                    break;
                }
            }

            return result;
        }
    }
}
