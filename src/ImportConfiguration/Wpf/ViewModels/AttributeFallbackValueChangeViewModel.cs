/*
 * Edits one template attribute fallback value in a dialog, holding the key, raw value and catalog
 * selection in fields and writing them back to the model only when saving. Each constructor copies
 * the model's state, then resolves the attribute definition for the current key. Catalog
 * attributes load that catalog's entries and preselect the one matching the stored entry number;
 * other attributes keep their plain definition for type and length checks. Changing the attribute,
 * key, value or catalog entry re-raises the computed validation and display properties. Save and
 * cancel both close the view through a messenger message carrying true or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    internal partial class AttributeFallbackValueChangeViewModel : ViewModelBase<TemplateAttributeFallbackValueViewModel>
    {
        #region Members

        private bool _IsModifiable;
        private TemplateAttributeFallbackValueViewModel _AttributeFallbackValue;
        /// <summary>
        /// Assigned only by the second constructor and only for a new fallback value; otherwise it
        /// stays null.
        /// </summary>
        private readonly ObservableCollection<TemplateAttributeFallbackValueViewModel> _CurrentFallbackValues;
        private ushort _Key;
        private AttributeViewModel _SelectedAttribute;
        private string _Value;
        /// <summary>
        /// Entry number read from the model; every definition lookup uses it to preselect a catalog
        /// entry, and nothing in the view updates it.
        /// </summary>
        private short _CatalogEntryNumber;
        private CatalogEntry _SelectedCatalogEntry;
        private Dictionary<ushort, AbstractAttributeDefinition> _AttributesDefinitions;
        private ObservableCollection<AttributeViewModel> _Attributes;
        private bool _IsCatalogAttribute;
        private ObservableCollection<CatalogEntry> _CatalogEntries;
        private Dictionary<Guid, CatalogEntry[]> _CatalogEntriesDict;
        /// <summary>
        /// Not cleared when a catalog attribute is resolved, so every getter that reads it checks
        /// IsCatalogAttribute first.
        /// </summary>
        private AttributeDefinition _AttributeDefinition;
        /// <summary>
        /// InitializeMembers sets this to ExistingFallbackValue; only the second constructor can
        /// change it to NewFallbackValue, which hides the unknown-key text.
        /// </summary>
        private AttributeFallbackValueStatus _FallbackValueStatus;

        #endregion Members

        #region Functions

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeFallbackValueChangeViewModel"/> class.
        /// </summary>
        /// <param name="model">The corresponding instance of <see cref="TemplateAttributeFallbackValueViewModel"/>.</param>
        public AttributeFallbackValueChangeViewModel(TemplateAttributeFallbackValueViewModel model) : base(model)
        {
            // Members are copied first so that UpdateAttributeInformation resolves the model's own
            // key.
            InitializeMembers(model);
            InitializeKeyList();
            UpdateAttributeInformation();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeFallbackValueChangeViewModel"/> class.
        /// </summary>
        /// <param name="model">The corresponding instance of <see cref="TemplateAttributeFallbackValueViewModel"/>.</param>
        public AttributeFallbackValueChangeViewModel(TemplateAttributeFallbackValueViewModel model, AttributeFallbackValueStatus valueStatus, ObservableCollection<TemplateAttributeFallbackValueViewModel> currentFallbackValues)
            : base(model)
        {
            InitializeMembers(model);
            InitializeKeyList();

            // Must come after InitializeMembers, which resets the status to ExistingFallbackValue.
            _FallbackValueStatus = valueStatus;

            if (_FallbackValueStatus == AttributeFallbackValueStatus.NewFallbackValue)
            {
                _CurrentFallbackValues = currentFallbackValues;
                if (_CurrentFallbackValues != null)
                {
                    // Picks the first listed attribute whose key no current fallback value uses;
                    // with attribute keys 1, 2 and 3 and existing values for 1 and 3, key 2 is
                    // chosen.
                    var firstFreeAttribute = _Attributes.FirstOrDefault(attribute => _CurrentFallbackValues.All(att => att.Key != attribute.Key));
                    if (firstFreeAttribute != null)
                    {
                        // _Key is set first, so the SelectedAttribute setter passes an unchanged
                        // key to SelectedKey and triggers no refresh; the single refresh happens
                        // after this block.
                        _Key = firstFreeAttribute.Key;
                        SelectedAttribute = firstFreeAttribute;
                    }
                }
            }

            UpdateAttributeInformation();
        }

        #endregion Functions

        #region Properties

        /// <summary>
        /// A global wide working messenger channel.
        /// </summary>
        public IMessenger Messenger => MessengerInstance;

        /// <summary>
        /// Status showing whether sheet of properties are changeable.
        /// </summary>
        public bool IsModifiable
        {
            get
            {
                return _IsModifiable;
            }
            set
            {
                Set(ref _IsModifiable, value);
            }
        }

        /// <summary>
        /// Collection with listed properties from service.
        /// </summary>
        public ObservableCollection<AttributeViewModel> Attributes
        {
            get
            {
                return _Attributes;
            }
        }

        /// <summary>
        /// Selected/displayed property from view.
        /// </summary>
        public AttributeViewModel SelectedAttribute
        {
            get
            {
                return _SelectedAttribute;
            }
            set
            {
                // Forwards the new attribute's key to SelectedKey, which re-resolves the
                // definition and re-raises validation.
                if (Set(ref _SelectedAttribute, value))
                    SelectedKey = _SelectedAttribute.Key;
            }
        }

        /// <summary>
        /// Selected/displayed property key from view.
        /// </summary>
        public ushort SelectedKey
        {
            get
            {
                return _Key;
            }
            set
            {
                // Only a real key change triggers the lookup and notifications.
                if (Set(ref _Key, value))
                {
                    UpdateAttributeInformation();
                    RaiseValidationProperties();
                }
            }
        }

        /// <summary>
        /// Flag telling whether is selected/displayed property a catalog property.
        /// </summary>
        public bool IsCatalogAttribute
        {
            get
            {
                return _IsCatalogAttribute;
            }
            set
            {
                Set(ref _IsCatalogAttribute, value);
            }
        }

        /// <summary>
        /// Value of currently selected/displayed record.
        /// </summary>
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Identical text returns early so no notifications are raised.
                if (_Value == value)
                    return;

                _Value = value.ToString(CultureInfo.InvariantCulture);
                // Validation properties derive from _Value, so they are raised along with the
                // value itself.
                RaiseValidationProperties();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Property for validtion of attribute key.
        /// </summary>
        public string InvalidAttributeText
        {
            get
            {
                var firstOrDefault = _Attributes.FirstOrDefault(att => att.Key == _Key);
                // A key missing from the list is shown only for existing values; an existing value
                // with key 999 not in the list yields "999", while a new value yields an empty
                // string.
                if (firstOrDefault == null && _FallbackValueStatus != AttributeFallbackValueStatus.NewFallbackValue)
                {
                    return _Key.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// Collection with listed catalogs from service.
        /// </summary>
        public ObservableCollection<CatalogEntry> CatalogEntries
        {
            get
            {
                return _CatalogEntries;
            }
        }

        /// <summary>
        /// Selected/displayed catalog entry from view
        /// </summary>
        public CatalogEntry SelectedCatalogEntry
        {
            get
            {
                return _SelectedCatalogEntry;
            }
            set
            {
                if (Set(ref _SelectedCatalogEntry, value))
                    RaiseValidationProperties();
            }
        }

        /// <summary>
        /// Property for validtion of catalog entry key.
        /// </summary>
        public string InvalidCatalogEntryText
        {
            get
            {
                // Without a selected entry, the raw text is shown; for catalog attributes this is
                // the entry number copied by InitializeMembers.
                if (SelectedCatalogEntry != null)
                    return "";
                return _Value;
            }
        }

        /// <summary>
        /// String containing type of selected/displayed property.
        /// </summary>
        public string AttributeValueType
        {
            get
            {
                // Catalog attributes show a localized "Catalog", a missing definition shows "/",
                // and otherwise the attribute type's localized name is shown.
                if (IsCatalogAttribute)
                    return ResourceHelper.Get<AttributeFallbackValueChangeViewModel>("Catalog");
                if (_AttributeDefinition == null)
                    return "/";

                return ResourceHelper.Get<AttributeType>(_AttributeDefinition.Type.ToString());
            }
        }

        /// <summary>
        ///String containing length of selected/displayed property.
        /// </summary>
        public string LengthText
        {
            get
            {
                // "/" stands for no usable limit: a catalog attribute, no definition, a length of
                // 0 or no length specified.
                if (IsCatalogAttribute || _AttributeDefinition == null)
                    return "/";
                if (_AttributeDefinition.Length == 0)
                    return "/";
                if (!_AttributeDefinition.LengthSpecified)
                    return "/";

                return _AttributeDefinition.Length.ToString();
            }
        }

        /// <summary>
        /// Property telling whether can be data key set.
        /// </summary>
        public bool IsValidValue
        {
            get
            {
                // A catalog value is valid once an entry is selected; any other value must pass
                // both the type and length checks.
                if (IsCatalogAttribute)
                    return _SelectedCatalogEntry != null;
                return ValidateValueType() && ValidateValueLength();
            }
        }

        /// <summary>
        /// Property telling whether passed length is valid for selected/displayed property.
        /// </summary>
        public bool IsValidLength
        {
            get
            {
                // Catalog attributes always pass here; IsValidValue then depends only on the
                // selected entry.
                return IsCatalogAttribute || ValidateValueLength();
            }
        }

        /// <summary>
        /// Property telling whether selected/displayed property type correspond with assigned data.
        /// </summary>
        public bool IsValidType
        {
            get
            {
                return IsCatalogAttribute || ValidateValueType();
            }
        }

        /// <summary>
        /// Property which is returning <c>true</c> when type of selected/displayed property is string.
        /// </summary>
        public bool IsString
        {
            get
            {
                if (IsCatalogAttribute || _AttributeDefinition == null)
                    return false;

                return _AttributeDefinition.Type == AttributeType.String;
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Creates a command which saves the changes to the fallback value and closes the view.
        /// </summary>
        public ICommand SaveChangesCommand => new RelayCommand(ExecuteSaveChanges);

        /// <summary>
        /// Creates a command which executes sheet of properties changes cancellation
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(ExecuteCancel);

        #endregion Commands

        #region Methods

        private void InitializeMembers(TemplateAttributeFallbackValueViewModel fallbackValue)
        {
            _AttributeFallbackValue = fallbackValue;
            _CatalogEntriesDict = fallbackValue.CatalogsEntries;
            _Key = fallbackValue.Key;
            _Value = fallbackValue.RawValue;
            _IsCatalogAttribute = fallbackValue.IsCatalogEntryNumber;
            _CatalogEntryNumber = fallbackValue.CatalogEntryNumber;

            _FallbackValueStatus = AttributeFallbackValueStatus.ExistingFallbackValue;

            // Catalog values are edited as their entry number, so entry number 5 becomes the text
            // "5" and replaces the raw value.
            if (_IsCatalogAttribute)
            {
                _Value = fallbackValue.CatalogEntryNumber.ToString();
            }

        }

        private void GetCatalogEntries(Guid catalog)
        {
            // A fresh collection replaces the old one rather than being cleared, so the change
            // notification at the end is what rebinds the view.
            _CatalogEntries = new ObservableCollection<CatalogEntry>();

            CatalogEntry[] catalogEntries;

            // A catalog id missing from the dictionary leaves the collection empty, and no entry
            // can be selected.
            if (_CatalogEntriesDict.TryGetValue(catalog, out catalogEntries))
            {
                foreach (CatalogEntry catalogEntry in catalogEntries)
                {
                    _CatalogEntries.Add(catalogEntry);
                }
            }

            RaisePropertyChanged(() => CatalogEntries);
        }

        private void UpdateAttributeInformation()
        {
            AbstractAttributeDefinition abstractAttributeDefinition;

            // A key with no definition returns early, leaving the catalog flag, entries and
            // previous definition as they were.
            if (!_AttributesDefinitions.TryGetValue(_Key, out abstractAttributeDefinition))
                return;

            var catalogAttributeDefinition = abstractAttributeDefinition as CatalogAttributeDefinition;
            if (catalogAttributeDefinition != null)
            {
                IsCatalogAttribute = true;

                GetCatalogEntries(catalogAttributeDefinition.Catalog);

                // Selects the entry whose key equals the model's entry number, or null when none
                // matches.
                SelectedCatalogEntry = _CatalogEntries.FirstOrDefault(ent => ent.Key == _CatalogEntryNumber);
            }
            else
            {
                // Yields null for a definition that is neither a catalog nor an
                // AttributeDefinition, which makes the type and length checks fail.
                _AttributeDefinition = abstractAttributeDefinition as AttributeDefinition;
                IsCatalogAttribute = false;
            }
        }

        private void ExecuteSaveChanges()
        {
            // Only here does the buffered state reach the model; until this point, edits stay in
            // this view model's fields.
            _AttributeFallbackValue.Key = _Key;

            if (IsCatalogAttribute)
            {
                // Stores the selected entry's key as invariant-culture text, or an empty string
                // when nothing is selected.
                _AttributeFallbackValue.Value = _SelectedCatalogEntry != null ? _SelectedCatalogEntry.Key.ToString(CultureInfo.InvariantCulture) : "";

            }
            else
            {
                _AttributeFallbackValue.Value = _Value;
            }

            _AttributeFallbackValue.IsCatalogEntryNumber = IsCatalogAttribute;

            Messenger.Send(new CloseViewMessage(true));
        }

        private bool MatchesSelectedKey(AttributeViewModel att)
        {
            return att.Key == _Key;
        }

        /// <summary>
        /// Sends a false result and leaves the model untouched, since nothing was written to it.
        /// </summary>
        private void ExecuteCancel()
        {
            Messenger.Send(new CloseViewMessage(false));
        }

        private bool ValidateValueLength()
        {
            if (_AttributeDefinition == null)
                return false;
            // Passes when no length is specified, when the length is 0 (treated as unlimited), or
            // when the text fits; with length 10, an 11-character value fails.
            return !_AttributeDefinition.LengthSpecified || _Value.Length <= _AttributeDefinition.Length || _AttributeDefinition.Length == 0;
        }

        private bool ValidateValueType()
        {
            if (_AttributeDefinition == null)
                return false;
            var result = false;

            // Int32 and DateTime parse with the current culture; Double values are checked with
            // Single.TryParse; any type not listed leaves the result false.
            switch (_AttributeDefinition.Type)
            {
                case AttributeType.String:
                    // Any text is a valid string; only the length check can reject it.
                    result = true;
                    break;

                case AttributeType.Int32:
                    int intValue;
                    result = Int32.TryParse(_Value, out intValue);
                    break;

                case AttributeType.Double:
                    float floatValue;
                    result = Single.TryParse(_Value, out floatValue);
                    break;

                case AttributeType.DateTime:
                    DateTime dateTimeValue;
                    result = DateTime.TryParse(_Value, CultureInfo.CurrentCulture, DateTimeStyles.None, out dateTimeValue);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Method for raising change notification of validty properties.
        /// </summary>
        private void RaiseValidationProperties()
        {
            // Every property raised here is computed from the key, value, selected entry or
            // definition, so all of them are re-raised whenever one of those changes.
            RaisePropertyChanged(() => IsValidValue);
            RaisePropertyChanged(() => LengthText);
            RaisePropertyChanged(() => AttributeValueType);
            RaisePropertyChanged(() => IsValidLength);
            RaisePropertyChanged(() => IsValidType);
            RaisePropertyChanged(() => IsString);
            RaisePropertyChanged(() => InvalidCatalogEntryText);
            RaisePropertyChanged(() => InvalidAttributeText);
        }
        #endregion Methods
    }
}
