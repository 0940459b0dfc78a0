/*
 * Describes one changed item as a key, an old value, a new value and a change state, with change
 * notifications from MVVM Light. Each setter returns early when the value equals the current
 * field. The three string setters store an empty string in place of null.
 */
using GalaSoft.MvvmLight;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels
{
    public class ItemChangedViewModel : ViewModelBase
    {
        #region Properties
        private ChangeState _ChangeState;
        public ChangeState ChangeState
        {
            get { return _ChangeState; }
            set
            {
                if (value == _ChangeState)
                    return;
                _ChangeState = value;
                RaisePropertyChanged(nameof (ChangeState));
            }
        }

        private string _Key;
        public string Key
        {
            get { return _Key; }
            set
            {
                if (value == _Key)
                    return;
                // The early return runs before null is replaced. So null becomes empty only when
                // the field already holds a non-null value, and a field that is still null stays
                // null. The parameterless constructor therefore leaves Key null.
                _Key = value ?? string.Empty;
                RaisePropertyChanged(nameof (Key));
            }
        }

        private string _NewValue;
        public string NewValue
        {
            get { return _NewValue; }
            set
            {
                if (value == _NewValue)
                    return;
                _NewValue = value ?? string.Empty;
                RaisePropertyChanged(nameof (NewValue));
            }
        }

        private string _OldValue;
        public string OldValue
        {
            get { return _OldValue; }
            set
            {
                if (value == _OldValue)
                    return;
                _OldValue = value ?? string.Empty;
                RaisePropertyChanged(nameof (OldValue));
            }
        }
        #endregion

        /// <summary>
        /// Passes nulls and Unchanged to the main constructor. Because of the early return in the
        /// setters, the three strings stay null here.
        /// </summary>
        public ItemChangedViewModel() : this(null, null, null, ChangeState.Unchanged)
        {
        }

        /// <summary>
        /// Assigns through the setters, so a non-null key and values are stored as given and null
        /// ones are handled as in the setters.
        /// </summary>
        public ItemChangedViewModel(string key, string oldValue, string newValue, ChangeState changeState)
        {
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
            ChangeState = changeState;
        }
    }
}
