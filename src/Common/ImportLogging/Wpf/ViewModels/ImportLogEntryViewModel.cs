/*
 * Holds one import log line for display in a WPF view: its category, the affected file names, the
 * message text and its severity. Each property setter returns early when the new value equals the
 * stored one, and otherwise stores it and raises PropertyChanged with the property's name, so
 * bound controls refresh only on real changes.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Wpf.ViewModels
{
    public class ImportLogEntryViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private string _Category;
        private string _FileNames;
        private string _Message;
        private LogState _Status;

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        public string Category
        {
            get
            {
                return _Category;
            }

            set
            {
                // String equality here compares contents, so assigning an equal text raises no
                // notification.
                if (value == _Category)
                {
                    return;
                }

                _Category = value;
                // The name passed must match the property name exactly, or bindings to Category
                // will not refresh.
                this.RaisePropertyChanged("Category");
            }
        }

        /// <summary>
        /// Gets or sets the filenames.
        /// </summary>
        public string FileNames
        {
            get
            {
                return _FileNames;
            }

            set
            {
                if (value == _FileNames)
                {
                    return;
                }

                _FileNames = value;
                // ImportLogViewModel fills this with a ";"-joined list of bare file names and
                // later splits it back into lines.
                this.RaisePropertyChanged("FileNames");
            }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message
        {
            get
            {
                return _Message;
            }

            set
            {
                if (value == _Message)
                {
                    return;
                }

                _Message = value;
                this.RaisePropertyChanged("Message");
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public LogState Status
        {
            get
            {
                return _Status;
            }

            set
            {
                if (value == _Status)
                {
                    return;
                }

                _Status = value;
                this.RaisePropertyChanged("Status");
            }
        }
    }
}
