/*
 * Backs the editor for one import mapping entry, reading and writing that entry's target role,
 * attribute key, catalog column choice, concatenation settings, value expression, culture and
 * replacement table. Most properties pass straight through to the wrapped MappingEntry and raise
 * change notifications only when the stored value actually differs. Choosing a target role
 * rebuilds the attribute list, which may change the selected attribute. Each newly selected
 * attribute then refreshes the concatenation flags and rebuilds the catalog column choices,
 * restoring the column already stored in the entry where it still fits. Changes to the replacement
 * table's collection are passed on as changes to the table and to its entry count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	public partial class MappingDetailsViewModel : ViewModelBase<MappingEntry>
	{
        #region member variables



	    private bool _IsModifiable;

	    private MappingEntry _MappingEntry;
        private int _MappingEntryIndex;
        private readonly Configuration _Configuration;
        private readonly CatalogCollection _Catalogs;
	    /// <summary>
	    /// Attribute definitions by key, used to decide whether the selected attribute is a catalog
	    /// attribute and which catalog it refers to.
	    /// </summary>
	    private Dictionary<UInt16, AbstractAttributeDefinition> _AttrKeyDefMapForAllEntities;
	    /// <summary>
	    /// Attribute definitions by key, used only to decide whether the selected attribute may use
	    /// concatenation.
	    /// </summary>
	    private Dictionary<UInt16, AbstractAttributeDefinition> _AttrKeyDefMapForAttributeConcatenation;
        private ObservableCollection<string> _TargetRoles;
        private ObservableCollection<AttributeViewModel> _Attributes;
        /// <summary>
        /// Attribute lists per entity; UpdateAttributes reads them by the entities of the selected
        /// target role.
        /// </summary>
        private Dictionary<Entity, ObservableCollection<AttributeViewModel>> _EntityAttributesCollection;
        private AttributeViewModel _SelectedAttribute;
	    private ObservableCollection<string> _ValueSuggestions;
        private readonly ReplacementTableViewModel _ReplacementTableViewModel;
        private ObservableCollection<CatalogColumnViewModel> _CatalogColumns;
        /// <summary>
        /// Written directly by UpdateCatalogColumns without going through the property setter, so
        /// rebuilding the list does not overwrite the entry's mapping type or column key.
        /// </summary>
        private CatalogColumnViewModel _SelectedCatalogColumn;
        private bool _IsCatalogAttribute;
        private bool _IsAttributeConcatenationEnabled;

        #endregion member variables

        #region constructor

        /// <summary>
        /// The index is only stored and exposed. Every suggestion is copied into a new collection,
        /// so later changes to the source sequence are not seen.
        /// </summary>
        public MappingDetailsViewModel([NotNull] MappingEntry mapping, Int32 index, IEnumerable<String> tags, Configuration configuration, CatalogCollection catalogs, IEnumerable<String> suggestions, [NotNull] IEnumerable<MappingCultureItem> cultures)
            : base(mapping)
        {
            if (mapping == null)
            {
                throw new ArgumentNullException("mapping");
            }

            _MappingEntry = mapping;
            _MappingEntryIndex = index;
            _Configuration = configuration;
            _Catalogs = catalogs;
            TargetRoles = new ObservableCollection<string>(tags);
            CatalogColumns = new ObservableCollection<CatalogColumnViewModel>();
            InitializeAttributeKeys();
            ValueSuggestions = new ObservableCollection<String>();

            foreach (String suggestion in suggestions)
            {
                ValueSuggestions.Add(suggestion);
            }
            Cultures = cultures;

            _ReplacementTableViewModel = new ReplacementTableViewModel(_MappingEntry.Value.TranslationTable, false);
            // Unsubscribing before subscribing leaves exactly one handler attached, even if this
            // sequence runs more than once.
            _ReplacementTableViewModel.PropertyChanged -= ReplacementTableEntriesChanged;
            _ReplacementTableViewModel.PropertyChanged += ReplacementTableEntriesChanged;
        }

	    

        #endregion constructor

        #region properties

        public PiWeb.UI.Messaging.IMessenger Messenger
        {
            get { return MessengerInstance; }
        }

        public bool IsModifiable
		{
			get { return _IsModifiable; }
			set
			{
				// The replacement table is updated only when the flag really changes, which keeps
				// both editors equally editable.
				if( Set( ref _IsModifiable, value, "IsModifiable" ) )
				{
				    ReplacementTableViewModel.IsModifiable = value;
				}
			}
		}

        public MappingEntry MappingEntry
        {
            get { return _MappingEntry; }
            set
            {
                if (Set(ref _MappingEntry, value, "MappingEntry"))
                {
                    // An empty property name tells WPF bindings that every property may have
                    // changed, because nearly all of them read from the replaced entry.
                    RaisePropertyChanged(string.Empty);
                }
            }
        }

        public Int32 MappingEntryIndex
        {
            get { return _MappingEntryIndex; }
            set { Set(ref _MappingEntryIndex, value, "MappingEntryIndex"); }
        }

		public Boolean Active
		{
			get
			{
				return _MappingEntry.Active;
			}
			set
			{
				if (_MappingEntry.Active == value)
				{
					return;
				}
				_MappingEntry.Active = value;
				RaisePropertyChanged("Active");
			}
		}

		public ObservableCollection<String> TargetRoles
		{
			get { return _TargetRoles; }
			set
			{
				Set( ref _TargetRoles, value, "TargetRoles" );
			}
		}

		public String SelectedTargetTag
		{
			get
			{
				return _MappingEntry.TargetTag;
			}
			set
			{
				// Rebuilding the attributes before raising the notification means bindings already
				// see the new list, and possibly a new selected attribute, for the new role.
				if (_MappingEntry.TargetTag != value)
				{
					_MappingEntry.TargetTag = value;
					UpdateAttributes();
					RaisePropertyChanged("SelectedTargetTag");
				}
			}
		}

		public Boolean MultipleTargetRoles
		{
			get { return TargetRoles.Count > 1; }
		}

		public ObservableCollection<AttributeViewModel> Attributes
		{
			get { return _Attributes; }
			set
			{
				Set( ref _Attributes, value, "Attributes" );
			}
		}

		public AttributeViewModel SelectedAttribute
		{
			get
			{
				return _SelectedAttribute;
			}
			set
			{
				// A null selection leaves the entry's attribute key and the dependent state
				// untouched.
				if (Set(ref _SelectedAttribute, value, "SelectedAttribute") && _SelectedAttribute != null)
				{
			        // This runs before the entry's attribute key is overwritten.
			        // UpdateCatalogColumns compares against the old key to tell whether the stored
			        // column still belongs to this attribute.
			        UpdatePropertiesForSelectedAttribute();
                    _MappingEntry.AttributeKey = _SelectedAttribute.Key;
                }
			}
		}

        public ObservableCollection<CatalogColumnViewModel> CatalogColumns
        {
            get { return _CatalogColumns; }
            set { Set(ref _CatalogColumns, value, "CatalogColumns"); }
        }

        public CatalogColumnViewModel SelectedCatalogColumn
        {
            get
            {
                return _SelectedCatalogColumn;
            }
            set
            {
                // Only the Attribute mode keeps a real column key; every other mode stores 0. For
                // example, picking column 7 stores ColumnKey 7 and type "Column", while picking
                // Index stores 0 and "Index".
                if (value != null)
                {
                    switch (value.CatalogColumnMode)
                    {
                        case CatalogColumnMode.Legacy:
                            MappingEntry.ColumnKey = 0;
                            MappingEntry.MappingType = "Simple";
                            break;
                        case CatalogColumnMode.Default:
                            MappingEntry.ColumnKey = 0;
                            MappingEntry.MappingType = "Default";
                            break;
                        case CatalogColumnMode.Index:
                            MappingEntry.ColumnKey = 0;
                            MappingEntry.MappingType = "Index";
                            break;
                        case CatalogColumnMode.Attribute:
                            MappingEntry.ColumnKey = value.Key;
                            MappingEntry.MappingType = "Column";
                            break;
                    }
                }
                else
                {
                    // Clearing the selection falls back to the same values as the Default mode.
                    MappingEntry.ColumnKey = 0;
                    MappingEntry.MappingType = "Default";
                }

                // After any explicit choice, the Legacy entry disappears unless it is the one
                // chosen, so it can no longer be selected again once the user has moved away from
                // it.
                RemoveHiddenEntry(value);
                Set(ref _SelectedCatalogColumn, value, "SelectedCatalogColumn");
            }
        }

	    /// <summary>
	    /// Deletes from the live collection while moving forward. The entry that shifts into a
	    /// removed slot is not rechecked in the same pass.
	    /// </summary>
	    private void RemoveHiddenEntry(CatalogColumnViewModel currentColumn)
	    {
            for (int i = 0; i < _CatalogColumns.Count; i++)
	        {
                if (_CatalogColumns[i] != currentColumn && _CatalogColumns[i].CatalogColumnMode == CatalogColumnMode.Legacy)
                {
                    _CatalogColumns.RemoveAt(i);
                }
            }
	    }

        public bool IsCatalogAttribute
        {
            get { return _IsCatalogAttribute; }
            set { Set(ref _IsCatalogAttribute, value, "IsCatalogAttribute"); }
        }

        public bool IsAttributeConcatenationApplied
        {
            get
            {
                return _MappingEntry.IsAttributeConcatenationApplied;
            }
            set
            {
                if (_MappingEntry.IsAttributeConcatenationApplied != value)
                {
                    _MappingEntry.IsAttributeConcatenationApplied = value;
                    RaisePropertyChanged("IsAttributeConcatenationApplied");
                }
            }
        }

        public string AttributeConcatenationSeparator
        {
            get
            {
                return _MappingEntry.AttributeConcatenationSeparator;
            }
            set
            {
                if (_MappingEntry.AttributeConcatenationSeparator != value)
                {
                    _MappingEntry.AttributeConcatenationSeparator = value;
                    RaisePropertyChanged("AttributeConcatenationSeparator");
                }
            }
        }

        public bool IsAttributeConcatenationEnabled
        {
            get { return _IsAttributeConcatenationEnabled; }
            set { Set(ref _IsAttributeConcatenationEnabled, value, "IsAttributeConcatenationEnabled"); }
        }

        public ObservableCollection<String> ValueSuggestions
        {
            get
            {
                return _ValueSuggestions;
            }
            private set
            {
                Set(ref _ValueSuggestions, value, "ValueSuggestions");
            }
        }

        public String StringValue
		{
			get { return _MappingEntry.Value.Expr; }
			set
			{
				if (MappingEntry.Value.Expr != value)
				{
					_MappingEntry.Value.Expr = value;
					RaisePropertyChanged( "StringValue" );
				}
			}
		}

		public IEnumerable<MappingCultureItem> Cultures { get; set; }

		public MappingCultureItem SelectedCulture
		{
			get { return _MappingEntry.Value.CultureIdent; }
			set
			{
                if (_MappingEntry.Value.CultureIdent.Equals(value))
				{
					return;
				}
                MappingEntry.Value.CultureIdent = value;
                RaisePropertyChanged("SelectedCulture");
			}
		}

	    public ReplacementTableViewModel ReplacementTableViewModel
	    {
	        get { return _ReplacementTableViewModel; }
	    }

	    public int TranslationTableEntriesCount
	    {
	        // Only entries with a non-empty Match are counted. For example, three rows of which
	        // one has a blank match give 2.
	        get { return _MappingEntry.Value.TranslationTable.Count(entry => !entry.Match.IsNullOrEmpty()); }
	    }

        #endregion properties

        #region methods

        /// <summary>
        /// StandardEntityRoles.RoleToEntityMapping is indexed with the current target tag, so that
        /// tag must be a key there.
        /// </summary>
        private void UpdateAttributes()
        {
			IList<Entity> entities = StandardEntityRoles.RoleToEntityMapping[SelectedTargetTag];
			if ( entities.IsMultiple() )
			{
				// A role that spans several entities gets a new combined collection in entity
				// order. A single-entity role reuses that entity's stored collection instance
				// directly.
				BulkObservableCollection<AttributeViewModel> collection = new BulkObservableCollection<AttributeViewModel>();
				foreach ( Entity entity in entities )
				{
					collection.AddRange( _EntityAttributesCollection[entity] );
				}
				Attributes = collection;
			}
			else
			{
				Attributes = _EntityAttributesCollection[entities.First()];
			}

		    // The current selection survives a role change if it is still in the new list.
		    // Otherwise the first attribute is chosen through the setter, which updates the entry
		    // and the dependent state.
		    if (SelectedAttribute == null || !Attributes.Contains(SelectedAttribute))
		    {
                SelectedAttribute = Attributes.First();
            }
		}

	    private void UpdatePropertiesForSelectedAttribute()
	    {
	        UpdateAttributeConcatenationProperties();
	        UpdateCatalogColumns();
	    }

	    private void UpdateAttributeConcatenationProperties()
	    {
	        // Starts disabled, so an attribute missing from the concatenation map stays disabled
	        // while the entry's existing concatenation values are left as they are.
	        IsAttributeConcatenationEnabled = false;

	        AbstractAttributeDefinition abstractAttributeDefinition;
	        if (_AttrKeyDefMapForAttributeConcatenation.TryGetValue(_SelectedAttribute.Key, out abstractAttributeDefinition))
	        {
	            if (abstractAttributeDefinition is AttributeDefinition && ((AttributeDefinition)abstractAttributeDefinition).Type == AttributeType.AlphaNumeric)
	            {
	                IsAttributeConcatenationEnabled = true;
	            }
	            else
	            {
	                // A known attribute that is not alphanumeric has concatenation switched off
	                // and its separator emptied in the entry itself, not only in the view.
	                IsAttributeConcatenationApplied = false;
	                AttributeConcatenationSeparator = string.Empty;
	            }
	        }
	    }
	    
        private void UpdateCatalogColumns()
        {
            IsCatalogAttribute = false;

            // The list is emptied first, so an attribute with no known definition ends up with no
            // column choices. In that case the selection and its change notification are left as
            // they were.
            CatalogColumns.Clear();
            AbstractAttributeDefinition abstractAttributeDefinition;
            if (_AttrKeyDefMapForAllEntities.TryGetValue(_SelectedAttribute.Key, out abstractAttributeDefinition))
            {
                CatalogAttributeDefinition catalogAttributeDefinition = abstractAttributeDefinition as CatalogAttributeDefinition;
                if (catalogAttributeDefinition != null)
                {
                    IsCatalogAttribute = true;
                    
                    // Default, Legacy and Index are always offered first for a catalog attribute;
                    // real catalog columns follow.
                    CatalogColumnViewModel defaultCatalogColumnViewModel = new CatalogColumnViewModel(CatalogColumnMode.Default, 0, ResourceHelper.Get<MappingDetailsViewModel>("DefaultCatalogColumn"));
                    CatalogColumns.Add(defaultCatalogColumnViewModel);

                    CatalogColumnViewModel legacyCatalogColumnViewModel = new CatalogColumnViewModel(CatalogColumnMode.Legacy, 0, ResourceHelper.Get<MappingDetailsViewModel>("LegacyCatalogColumn"));
                    CatalogColumns.Add(legacyCatalogColumnViewModel);
                    
                    CatalogColumnViewModel indexColumnViewModel = new CatalogColumnViewModel(CatalogColumnMode.Index, 0, ResourceHelper.Get<MappingDetailsViewModel>("CatalogIndexColumn"));
                    CatalogColumns.Add(indexColumnViewModel);

                    // "Default" and "Simple" map to their own entries. Any other type, including
                    // "Column", starts at Index and may be replaced below when a matching catalog
                    // column is found.
                    switch (_MappingEntry.MappingType)
                    {
                        case "Default":
                            _SelectedCatalogColumn = defaultCatalogColumnViewModel;
                            break;

                        case "Simple":
                            _SelectedCatalogColumn = legacyCatalogColumnViewModel;
                            break;
                    
                        default:
                            _SelectedCatalogColumn = indexColumnViewModel;
                            break;
                    }
                    // Removes the Legacy entry unless the stored mapping type selected it.
                    RemoveHiddenEntry(_SelectedCatalogColumn);

                    Guid selectedCatalogUuid = catalogAttributeDefinition.Catalog;
                    // An unknown catalog leaves only the fixed entries, with the selection chosen
                    // above.
                    Catalog catalog = _Catalogs.FirstOrDefault(cat => cat.Uuid == selectedCatalogUuid);
                    if (catalog != null)
                    {
                        ushort[] catalogColumnKeys = catalog.ValidAttributes;

                        foreach (ushort columnKey in catalogColumnKeys)
                        {
                            AbstractAttributeDefinition catalogColumnDefinition = _Configuration.GetDefinitions(Entity.Catalog).FirstOrDefault(att => att.Key == columnKey);
                            CatalogColumnViewModel catalogColumnViewModel = null;

                            if (catalogColumnDefinition != null)
                            {
                                catalogColumnViewModel = new CatalogColumnViewModel(CatalogColumnMode.Attribute, columnKey, catalogColumnDefinition.Description);
                            }
                            else
                            { //attribute which is unknown in the current configuration
                                // Column keys without a definition in the current configuration
                                // are still listed, with an empty description and the extra flag
                                // set, so a stored key remains visible.
                                catalogColumnViewModel = new CatalogColumnViewModel(CatalogColumnMode.Attribute, columnKey, "", true);
                            }

                            CatalogColumns.Add(catalogColumnViewModel);
                            // The stored column is restored only while the entry still points to
                            // the same attribute. If the attribute was just changed, the entry
                            // keeps its old key here, so the match fails and the default choice
                            // stays.
                            if (columnKey == _MappingEntry.ColumnKey && SelectedAttribute.Key == _MappingEntry.AttributeKey)
                            {
                                _SelectedCatalogColumn = catalogColumnViewModel;
                            }
                        }
                    }
                }
                else
                {
                    // The list was cleared above, so this gives null for attributes that are not
                    // catalog attributes.
                    _SelectedCatalogColumn = CatalogColumns.FirstOrDefault();
                }

                // Raised by hand because the backing field was assigned directly.
                RaisePropertyChanged("SelectedCatalogColumn");
            }
        }

        #endregion methods

        #region event handler

        private void ReplacementTableEntriesChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only replacement of the table's collection is passed on. Other property changes of
            // the table view model are ignored here.
            if (propertyChangedEventArgs.PropertyName == "ReplacementTableCollection")
            {
                RaisePropertyChanged("ReplacementTableViewModel");
                RaisePropertyChanged("TranslationTableEntriesCount");
            }
        }

        #endregion event handler

    }
}
