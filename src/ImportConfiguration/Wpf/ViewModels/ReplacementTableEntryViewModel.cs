using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel for the ReplacementTableEntryView.
    /// </summary>
    public class ReplacementTableEntryViewModel : ViewModelBase
    {
        private readonly ReplacementTableEntry _ReplacementTableEntry;
        private bool _IsDuplicated;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplacementTableEntryViewModel" /> class.
        /// </summary>
        /// <param name="entry">The entry.</param>
        public ReplacementTableEntryViewModel(ReplacementTableEntry entry)
        {
            this._ReplacementTableEntry = entry;
        }

        /// <summary>
        /// Gets the replacement table entry.
        /// </summary>
        /// <value>
        /// The replacement table entry.
        /// </value>
        public ReplacementTableEntry ReplacementTableEntry
            => this._ReplacementTableEntry;

        /// <summary>
        /// Gets or sets the match.
        /// </summary>
        /// <value>
        /// The match.
        /// </value>
        public string Match
        {
            get => _ReplacementTableEntry.Match;
            set
            {
                // Equal values return early; null is stored as an empty string.
                if (_ReplacementTableEntry.Match == value)
                    return;
                this._ReplacementTableEntry.Match = value ?? string.Empty;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public string Result
        {
            get => _ReplacementTableEntry.Result;
            set
            {
                // Same rule as Match: unchanged values return early and null becomes an empty
                // string.
                if (_ReplacementTableEntry.Result == value)
                    return;
                this._ReplacementTableEntry.Result = value ?? string.Empty;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the match value is duplicated by any other ReplacementTableEntry.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is duplicated]; otherwise, <c>false</c>.
        /// </value>
        public bool IsDuplicated
        {
            // Set from outside by whoever compares Match values across the table; this entry does
            // not compute it.
            get => _IsDuplicated;
            set => Set(ref _IsDuplicated, value);
        }
    }
}
