/*
 * Holds a title, a message and a list of file names for display, and raises property change
 * notifications through the MVVM Light base class. Setting Filenames also rebuilds FilenamesText,
 * which joins the names with newlines. FilenamesText has a private setter, so only Filenames can
 * change it and the two stay in step. Each setter returns early when the new value equals the
 * current one, so repeating an assignment raises no notification.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels
{
    public class InvalidStringsViewModel : ViewModelBase
    {
        #region Properties
        private string _Title;

        public string Title
        {
            get { return _Title; }
            set
            {
                if (value == _Title)
                    return;
                _Title = value;
                RaisePropertyChanged(nameof (Title));
            }
        }

        private string _Message;
        public string Message
        {
            get { return _Message; }
            set
            {
                if (value == _Message)
                    return;
                _Message = value;
                RaisePropertyChanged(nameof (Message));
            }
        }

        private IEnumerable<string> _Filenames;
        public IEnumerable<string> Filenames
        {
            get { return _Filenames; }
            set
            {
                // Equals on sequences compares references unless the sequence type overrides it,
                // so a new sequence holding the same names still counts as a change and rebuilds
                // the text.
                if (Equals(value, _Filenames))
                    return;
                _Filenames = value;
                RaisePropertyChanged(nameof (Filenames));
                // A null Filenames gives an empty text, and ["a.txt", "b.txt"] gives a.txt and
                // b.txt on two lines. The text is set after the Filenames notification, so
                // Filenames listeners still see the old text.
                FilenamesText = Filenames != null ? string.Join(Environment.NewLine, Filenames) : "";
            }
        }

        private string _FilenamesText;
        public string FilenamesText
        {
            get { return _FilenamesText; }
            private set
            {
                if (value == _FilenamesText)
                    return;
                _FilenamesText = value;
                RaisePropertyChanged(nameof (FilenamesText));
            }
        }
        #endregion

        #region Constructors
        public InvalidStringsViewModel()
        {
        }

        /// <summary>
        /// Assigns through the setters so FilenamesText is built as well.
        /// </summary>
        public InvalidStringsViewModel(string title, string message, IEnumerable<string> filenames)
        {
            Title = title;
            Message = message;
            Filenames = filenames;
        }
        #endregion
    }
}
