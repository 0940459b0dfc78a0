/*
 * Turns import logs into a flat list of entry view models for a WPF log view, and tracks which
 * entry is selected and the most severe state seen. Both SetLogEntries overloads clear Entries,
 * add one ImportLogEntryViewModel per log entry through AddImportMessages, and then call
 * SetWorstLogState. SetWorstLogState publishes the worst state and selects the first entry if
 * nothing was selected yet. Selecting an entry through CurrentIndex rebuilds CurrentMessage from
 * that entry's text and file list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Models;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Wpf.Views;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Wpf.ViewModels
{
    public class ImportLogViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// -1 means no selection; SetWorstLogState only moves the index to 0 while it is still -1.
        /// </summary>
        private int _CurrentIndex = -1;
        private ObservableCollection<ImportLogEntryViewModel> _Entries = new ObservableCollection<ImportLogEntryViewModel>();
        private string _CurrentMessage;
        private LogState? _WorstLogState;

        public int CurrentIndex
        {
            get { return _CurrentIndex; }
            set
            {
                if (value == _CurrentIndex)
                {
                    return;
                }

                _CurrentIndex = value;

                this.RaisePropertyChanged(@"CurrentIndex");

                // An index outside Entries yields an empty message. Because the setter returns
                // early on an unchanged value, the message is rebuilt only when the index actually
                // changes.
                if (CurrentIndex >= 0 && Entries.Count > CurrentIndex)
                {
                    // Example: FileNames "a.dfq;b.dfq" gives the message text, a blank line, the
                    // localized file name header with a colon, then a.dfq and b.dfq on separate
                    // lines.
                    var filenames = Entries[_CurrentIndex].FileNames.Replace(";", Environment.NewLine);
                    CurrentMessage = Entries[_CurrentIndex].Message + Environment.NewLine + Environment.NewLine + (ResourceHelper.Get<ImportLogView>("LogHeaderFileName") + ":") + Environment.NewLine + filenames;
                }
                else
                {
                    CurrentMessage = string.Empty;
                }
            }
        }

        public string CurrentMessage
        {
            get { return _CurrentMessage; }
            set
            {
                if (value == _CurrentMessage)
                {
                    return;
                }

                _CurrentMessage = value;
                this.RaisePropertyChanged(@"CurrentMessage");
            }
        }

        public ObservableCollection<ImportLogEntryViewModel> Entries
        {
            get { return _Entries; }
            set
            {
                // Equals here is reference equality for the collection, so only assigning a
                // different collection instance notifies.
                if (Equals(value, _Entries))
                {
                    return;
                }

                _Entries = value;
                this.RaisePropertyChanged(@"Entries");
            }
        }

        public LogState? WorstLogState
        {
            get { return _WorstLogState; }
            set
            {
                if (value == _WorstLogState)
                {
                    return;
                }

                _WorstLogState = value;
                this.RaisePropertyChanged(@"WorstLogState");
            }
        }

        public void SetLogEntries(IEnumerable<UploadLogInformation> uploadLogs)
        {
            Entries.Clear();
            // Info is the floor: LogState values are compared by their enum order, and a higher
            // value counts as worse.
            LogState worstLogState = LogState.Info;

            foreach (var uploadLog in uploadLogs)
            {
                // Each upload log contributes the values of its ImportLogs collection, tagged with
                // that log's own source file names.
                var maxLogState = AddImportMessages(uploadLog.ImportLogs.Values, uploadLog.SourceFilenames);

                if (maxLogState > worstLogState)
                {
                    worstLogState = maxLogState;
                }
            }

            SetWorstLogState(worstLogState);
        }

        public void SetLogEntries(IEnumerable<ImportLog> importLogs, IEnumerable<string> fileNames)
        {
            Entries.Clear();
            var worstLogState = AddImportMessages(importLogs, fileNames);

            SetWorstLogState(worstLogState);
        }

        /// <summary>
        /// Returns the highest state among the added entries, or Info if there are none or all are
        /// lower.
        /// </summary>
        private LogState AddImportMessages(IEnumerable<ImportLog> importLogs, IEnumerable<string> fileNames)
        {
            var worstLogState = LogState.Info;

            var filenameArray = fileNames.ToArray();
            var stringBuilder = new StringBuilder();

            for (var i = 0; i < filenameArray.Length; i++)
            {
                // Directories are dropped and the names joined with ";", so C:\in\a.dfq and
                // C:\in\b.dfq become "a.dfq;b.dfq".
                stringBuilder.Append(Path.GetFileName(filenameArray[i]));

                if (i < filenameArray.Length - 1)
                {
                    stringBuilder.Append(";");
                }
            }

            string filenameString = stringBuilder.ToString();

            foreach (var uploadLog in importLogs)
            {
                foreach (var statusMessage in uploadLog.LogEntries)
                {
                    // Every entry of every log in this call gets the same file list, and the log's
                    // caption as its category.
                    var viewModel = new ImportLogEntryViewModel
                    {
                        Message = statusMessage.Message,
                        Status = statusMessage.State,
                        FileNames = Path.GetFileName(filenameString),
                        Category = uploadLog.Caption
                    };

                    Entries.Add(viewModel);

                    if (statusMessage.State > worstLogState)
                    {
                        worstLogState = statusMessage.State;
                    }
                }
            }

            return worstLogState;
        }

        private void SetWorstLogState(LogState maxLogState)
        {
            // With no entries the worst state is null rather than Info. An index kept from an
            // earlier load is left unchanged here.
            WorstLogState = Entries.Count > 0 ? maxLogState : (LogState?)null;

            if (Entries.Count > 0 && CurrentIndex == -1)
            {
                CurrentIndex = 0;
            }
        }
    }
}
