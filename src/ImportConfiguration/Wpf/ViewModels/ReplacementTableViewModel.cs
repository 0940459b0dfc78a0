using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	/// <summary>
	/// Provides the view model for a replacement table.
	/// </summary>
	public class ReplacementTableViewModel : ViewModelBase
	{
        /// <summary>
        /// Backing list shared with the caller; every add, remove and move below is applied to this
        /// list and to the view-model collection in the same order so the two stay index-aligned.
        /// </summary>
        private readonly List<ReplacementTableEntry> _ReplacementTable;

		#region Define fields

		/// <summary>
		/// The is modifiable
		/// </summary>
		private bool _IsModifiable;

		/// <summary>
		/// The replacement table collection
		/// </summary>
		private ItemsChangedObservableCollection<ReplacementTableEntryViewModel> _ReplacementTableCollection;

		/// <summary>
		/// The selected replacement table entry
		/// </summary>
		private ReplacementTableEntryViewModel _SelectedReplacementTableEntry;

		/// <summary>
		/// The match column header
		/// </summary>
		private string _MatchColumnHeader;

		/// <summary>
		/// The result column header
		/// </summary>
		private string _ResultColumnHeader;

		/// <summary>
		/// The show wildcard tooltip
		/// </summary>
		private bool _ShowWildcardTooltip;

		/// <summary>
		/// Allow duplicated match entries
		/// </summary>
		private bool _AllowDuplicatedMatchEntries;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplacementTableViewModel" /> class.
        /// </summary>
        public ReplacementTableViewModel(List<ReplacementTableEntry> replacementTableEntries, bool isModifiable = false)
        {
            // A null argument yields a private empty list, so edits are then not visible to the
            // caller.
            _ReplacementTable = replacementTableEntries ?? new List<ReplacementTableEntry>();
            InitializeReplacementTableCollection();
            // Detaching before attaching keeps a handler from being registered twice on this
            // collection.
            _ReplacementTableCollection.ItemPropertyChanged -= ReplacementTableItemsPropertyChanged;
            _ReplacementTableCollection.ItemPropertyChanged += ReplacementTableItemsPropertyChanged;
            _ReplacementTableCollection.CollectionChanged -= ReplacementTableCollectionChanged;
            _ReplacementTableCollection.CollectionChanged += ReplacementTableCollectionChanged;

            IsModifiable = isModifiable;

            MatchColumnHeader = ResourceHelper.Get<ReplacementTableViewModel>("MatchHeader");
            ResultColumnHeader = ResourceHelper.Get<ReplacementTableViewModel>("ResultHeader");

            ShowWildcardTooltip = true;

            AllowDuplicatedMatchEntries = true;
        }

        #region Defining commands
        /// <summary>
        /// Gets the new table entry command.
        /// </summary>
        /// <value>
        /// The new table entry command.
        /// </value>
        public ICommand NewTableEntryCommand
        {
            get
            {
                // Each read of a command property builds a new RelayCommand, so bindings should
                // read it once rather than cache state on it.
                return new RelayCommand(ExecuteNewTableEntry);
            }
        }

        /// <summary>
        /// Gets the delete table entries command.
        /// </summary>
        /// <value>
        /// The delete table entries command.
        /// </value>
        public ICommand DeleteTableEntriesCommand
        {
            get
            {
                return new RelayCommand<IList>(ExecuteDeleteTableEntries, CanDeleteTableEntries);
            }
        }

        /// <summary>
        /// Gets the move table entries up command.
        /// </summary>
        /// <value>
        /// The move table entries up command.
        /// </value>
        public ICommand MoveTableEntryUpCommand
        {
            get
            {
                return new RelayCommand<IList>(ExecuteMoveTableEntryUp);
            }
        }

        /// <summary>
        /// Gets the move table entries down command.
        /// </summary>
        /// <value>
        /// The move table entries down command.
        /// </value>
        public ICommand MoveTableEntryDownCommand
        {
            get
            {
                return new RelayCommand<IList>(ExecuteMoveTableEntryDown);
            }
        }

        /// <summary>
        /// Gets the copy selected items command.
        /// </summary>
        /// <value>
        /// The copy selected items command.
        /// </value>
        public ICommand CopySelectedItemsCommand
        {
            get
            {
                return new RelayCommand<IList>(ExecuteCopySelectedItemsCommand, CanCopySelectedItemsCommand);
            }
        }

        /// <summary>
        /// Gets the cut selected items command.
        /// </summary>
        /// <value>
        /// The cut selected items command.
        /// </value>
        public ICommand CutSelectedItemsCommand
        {
            get
            {
                return new RelayCommand<IList>(ExecuteCutSelectedItemsCommand, CanCopySelectedItemsCommand);
            }
        }

        /// <summary>
        /// Gets the paste items command.
        /// </summary>
        /// <value>
        /// The paste items command.
        /// </value>
        public ICommand PasteItemsCommand
        {
            get
            {
                return new RelayCommand(ExecutePasteItemsCommand);
            }
        }
        #endregion

        /// <summary>
        /// Gets the messenger.
        /// </summary>
        /// <value>
        /// The messenger.
        /// </value>
        public IMessenger Messenger
        {
            get { return MessengerInstance; }
        }

		#region Define properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance is modifiable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is modifiable; otherwise, <c>false</c>.
        /// </value>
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
		/// Gets or sets the replacement table collection.
		/// </summary>
		/// <value>
		/// The replacement table collection.
		/// </value>
		public ItemsChangedObservableCollection<ReplacementTableEntryViewModel> ReplacementTableCollection
        {
            get
            {
                return _ReplacementTableCollection;
            }
            set
            {
                Set(ref _ReplacementTableCollection, value);
            }
        }

        /// <summary>
		/// Gets or sets the selected replacement table entry.
		/// </summary>
		/// <value>
		/// The selected replacement table entry.
		/// </value>
		public ReplacementTableEntryViewModel SelectedReplacementTableEntry
        {
            get
            {
                return _SelectedReplacementTableEntry;
            }
            set
            {
                Set(ref _SelectedReplacementTableEntry, value);
            }
        }

        /// <summary>
        /// Gets the replacement table entries count.
        /// </summary>
        /// <value>
        /// The replacement table entries count.
        /// </value>
        public int ReplacementTableEntriesCount
        {
            get
            {
                // Entries whose Match is null or empty are not counted, so a freshly added blank
                // row leaves this count unchanged.
                return _ReplacementTable.Count(entry => !entry.Match.IsNullOrEmpty());
            }
        }

		/// <summary>
		/// Gets or sets the match column header.
		/// </summary>
		/// <value>
		/// The match column header.
		/// </value>
		public string MatchColumnHeader
        {
            get
            {
                return _MatchColumnHeader;
            }
            set
            {
                Set(ref _MatchColumnHeader, value);
            }
        }

		/// <summary>
		/// Gets or sets the result column header.
		/// </summary>
		/// <value>
		/// The result column header.
		/// </value>
		public string ResultColumnHeader
        {
            get
            {
                return _ResultColumnHeader;
            }
            set
            {
                Set(ref _ResultColumnHeader, value);
            }
        }

		/// <summary>
		/// Gets or sets a value indicating whether [show wildcard tooltip].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show wildcard tooltip]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowWildcardTooltip
        {
            get
            {
                return _ShowWildcardTooltip;
            }
            set
            {
                Set(ref _ShowWildcardTooltip, value);
            }
        }

		/// <summary>
		/// Gets or sets the allow duplicated match entries.
		/// </summary>
		/// <value>
		/// The allow duplicated match entries.
		/// </value>
		public bool AllowDuplicatedMatchEntries
        {
            get
            {
                return _AllowDuplicatedMatchEntries;
            }
            set
            {
                Set(ref _AllowDuplicatedMatchEntries, value);
            }
        }
		#endregion

        /// <summary>
        /// Executes the paste items command.
        /// </summary>
        private void ExecutePasteItemsCommand()
        {
	        var clipboardEntries = GetDataFromClipboard();
	        if (clipboardEntries == null)
	        {
		        return;
	        }

	        try
	        {
		        // Entries are appended at the end of the table in clipboard order, not inserted at
		        // the selection.
		        foreach (var entry in clipboardEntries)
		        {
			        AddEntry(entry.Key, entry.Value);
		        }

		        // After pasting cut data the clipboard is cleared so the same cut cannot be pasted
		        // twice.
		        if (clipboardEntries.DataCutted)
		        {
			        ClipboardSecure.Clear();
		        }
	        }
	        catch (Exception e)
	        {
		        Messenger.Send(new DialogMessage(this, ResourceHelper.Format<ReplacementTableViewModel>("PasteError", e.Message))
		        {
			        Icon = MessageBoxImage.Error
		        });
	        }
        }

        /// <summary>
        /// Determines whether this instance can copy selected items command the specified arg.
        /// </summary>
        /// <param name="arg">The selected items.</param>
        /// <returns>
        ///   <c>true</c> if this instance can copy selected items command the specified arg; otherwise, <c>false</c>.
        /// </returns>
        private bool CanCopySelectedItemsCommand(IList arg)
        {
	        // Also guards cut, which shares this predicate with copy.
	        return arg != null && arg.Count > 0;
        }

        /// <summary>
        /// Executes the copy selected items command.
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        private void ExecuteCopySelectedItemsCommand(IList selectedItems)
        {
	        InsertDataIntoClipboard(selectedItems, false);
		}
        /// <summary>
        /// Executes the cut selected items command.
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        private void ExecuteCutSelectedItemsCommand(IList selectedItems)
        {
            // Entries are deleted only when writing to the clipboard succeeded, so a failed cut
            // loses no data.
            if (InsertDataIntoClipboard(selectedItems, true))
            {
                ExecuteDeleteTableEntries(selectedItems);
            }
        }


		/// <summary>
		/// Initializes the replacement table collection.
		/// </summary>
		private void InitializeReplacementTableCollection()
        {
            _ReplacementTableCollection = new ItemsChangedObservableCollection<ReplacementTableEntryViewModel>();
            foreach (var entry in _ReplacementTable)
            {
                _ReplacementTableCollection.Add(new ReplacementTableEntryViewModel(entry));
            }
            RaisePropertyChanged("ReplacementTableCollection");
        }

        /// <summary>
        /// Executes the new replacement table entry command.
        /// </summary>
        private void ExecuteNewTableEntry()
        {
            SelectedReplacementTableEntry = AddEntry(string.Empty, string.Empty);
        }

        /// <summary>
        /// Executes the delete replacement table entries command.
        /// </summary>
        private void ExecuteDeleteTableEntries(IList entries)
        {
            // Selected items are matched against the collection first, so items not in this table
            // are ignored and the enumeration is not the list being removed from.
            var entriesToDelete = ReplacementTableCollection.Where(entries.Contains).ToList();

            foreach (var rte in entriesToDelete)
            {
                // Removal uses the entry object, not an index, so the backing list and the
                // collection may differ in order without removing the wrong row.
                _ReplacementTable.Remove(rte.ReplacementTableEntry);
                ReplacementTableCollection.Remove(rte);
            }
        }

        /// <summary>
        /// Determines whether this instance [can delete table entries] the specified arg.
        /// </summary>
        /// <param name="arg">The arg.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can delete table entries] the specified arg; otherwise, <c>false</c>.
        /// </returns>
        private bool CanDeleteTableEntries(IList arg)
        {
            return arg != null && arg.Count > 0;
        }

        /// <summary>
        /// Execute the move table entry up command.
        /// </summary>
        private void ExecuteMoveTableEntryUp(IList entries)
        {
            if (entries == null || entries.Count <= 0)
            {
                return;
            }

            // Any item not in the collection gets index -1, which sorts first and stops the move
            // loop at once.
            var indexes = entries.Cast<object>().Select(entry => ReplacementTableCollection.IndexOf((ReplacementTableEntryViewModel)entry)).ToList();
            // Ascending order moves the top entry first, so a block of selected rows shifts up
            // together without overtaking one another.
            indexes.Sort();

            foreach (var index in indexes)
            {
                // Once the topmost selected row is already at index 0 nothing is moved; e.g.
                // selected indexes 0 and 3 leave both in place.
                if (index <= 0)
                {
                    break;
                }

                _ReplacementTable.Move(index, index - 1);
                _ReplacementTableCollection.Move(index, index - 1);
            }

            RaisePropertyChanged("ReplacementTableCollection");
            // After moving, the first selected row sits at indexes[0] - 1, which is scrolled into
            // view.
            if (indexes[0] > 0)
            {
                Messenger.Send(new ScrollIntoViewMessage(ReplacementTableCollection[indexes[0] - 1]));
            }
        }

        /// <summary>
        /// Executes the move table entry down command.
        /// </summary>
        private void ExecuteMoveTableEntryDown(IList entries)
        {
            if (entries == null || entries.Count <= 0)
            {
                return;
            }

            var indexes = entries.Cast<object>().Select(entry => ReplacementTableCollection.IndexOf((ReplacementTableEntryViewModel)entry)).ToList();
            indexes.Sort();
            // Descending order moves the bottom entry first so adjacent selected rows do not swap
            // with each other.
            indexes.Reverse();

            foreach (var index in indexes)
            {
                // Stops when the lowest selected row is already last, or on an index of -1 for an
                // item not in the collection.
                if (index >= _ReplacementTableCollection.Count - 1 || index < 0)
                {
                    break;
                }

                _ReplacementTable.Move(index, index + 1);
                _ReplacementTableCollection.Move(index, index + 1);
            }
            RaisePropertyChanged("ReplacementTableCollection");

            // After moving, the first selected row (the highest index) sits at indexes[0] + 1.
            if (indexes[0] < _ReplacementTableCollection.Count - 1)
            {
                Messenger.Send(new ScrollIntoViewMessage(ReplacementTableCollection[indexes[0] + 1]));
            }
        }

        /// <summary>
        /// Replacements the table items property changed.
        /// </summary>
        private void ReplacementTableItemsPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Duplicate marking only runs when duplicates are disallowed and only for changes to
            // Match.
            if (!AllowDuplicatedMatchEntries && propertyChangedEventArgs.PropertyName.Equals("Match"))
            {
                FindDuplicatedEntry(sender as ReplacementTableEntryViewModel);
            }

            RaisePropertyChanged("ReplacementTableCollection");
            RaisePropertyChanged("ReplacementTableEntriesCount");
        }

        /// <summary>
        /// Replacements the table collection changed.
        /// </summary>
        private void ReplacementTableCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("ReplacementTableCollection");
            RaisePropertyChanged("ReplacementTableEntriesCount");
        }

        /// <summary>
        /// Gets the data from clipboard.
        /// </summary>
        /// <returns></returns>
        private ReplacementTableClipboardEntries GetDataFromClipboard()
        {
	        try
	        {
		        // Clipboard text that is not JSON, or any conversion error, gives an empty set; a
		        // JSON null gives null, which the paste treats as nothing to do.
		        return (ReplacementTableClipboardEntries)
			        ((JsonConvert.DeserializeObject(ClipboardSecure.GetText()) as JToken)
				        ?.ToObject(typeof(ReplacementTableClipboardEntries)));

	        }
	        catch(Exception)
	        {
		        return new ReplacementTableClipboardEntries();
	        }
        }

        /// <summary>
        /// Inserts the data into the clipboard.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="cutData">if set to <c>true</c> [cut data].</param>
        /// <returns></returns>
        private bool InsertDataIntoClipboard(IList items, bool cutData)
        {
	        try
	        {
		        // Only the clipboard's COM errors are reported; any other exception propagates to
		        // the caller.
		        ClipboardSecure.SetDataObject(JsonConvert.SerializeObject(new ReplacementTableClipboardEntries(items, cutData)));
				return true;
	        }
	        catch (COMException e)
	        {
		        Messenger.Send(new DialogMessage(this, ResourceHelper.Format<ReplacementTableViewModel>("CopyError", e.Message))
		        {
			        Icon = MessageBoxImage.Error
		        });
	        }
	        return false;
        }

        /// <summary>
        /// Adds a entry to the table.
        /// </summary>
        /// <param name="match">The match.</param>
        /// <param name="result">The result.</param>
        /// <returns>Return the created entry.</returns>
        private ReplacementTableEntryViewModel AddEntry(string match, string result)
        {
            var newEntry = new ReplacementTableEntry(match, result);
            var viewModel = new ReplacementTableEntryViewModel(newEntry);
            // The model entry and its view model are added in the same order so both lists keep
            // matching positions.
            _ReplacementTable.Add(newEntry);
            ReplacementTableCollection.Add(viewModel);
            return viewModel;
        }

        /// <summary>
        /// Finds the duplicated entry and mark them.
        /// </summary>
        private void FindDuplicatedEntry(ReplacementTableEntryViewModel entry)
        {
            if (entry == null)
            {
                return;
            }

            // reset the duplicated-state for each entry
            foreach (var loopEntry in ReplacementTableCollection)
            {
                loopEntry.IsDuplicated = false;
            }

            // The first entry of each match (case-sensitive, ordinal) stays unmarked and every later
            // one is marked, so the mappings that skip marked entries keep one entry per match.
            var matches = new HashSet<string>();
            foreach (var entryLoop in ReplacementTableCollection)
            {
                entryLoop.IsDuplicated = !matches.Add(entryLoop.Match);
            }
        }
	}

    /// <summary>
    /// the clipboard contains of multiple config items
    /// </summary>
    public class ReplacementTableClipboardEntries : MultiDictionary<string, string>
    {
	    /// <summary>
        /// default constructor necessary for deserializing it from a string
        /// </summary>
        public ReplacementTableClipboardEntries()
	    {
			DataCutted = false;
		}

        /// <summary>
        /// Custom constructor
        /// </summary>
        /// <param name="items">selected items as <see cref="IList"/></param>
        /// <param name="dataCutted">true if data cut the data are to remove</param>
        public ReplacementTableClipboardEntries(IList items, bool dataCutted)
	    {
		    DataCutted = dataCutted;
		    // Items that are not entry view models are skipped silently.
		    foreach (var item in items.OfType<ReplacementTableEntryViewModel>())
		    {
			    Add(item.Match, item.Result);
		    }
	    }

	    /// <summary>
	    /// Read-only and set only in the constructors.
	    /// </summary>
	    public bool DataCutted { get; }
    }
}
