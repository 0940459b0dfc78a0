/*
 * Runs a password prompt for import configurations. The user's PasswordEntry is checked with
 * StringHashTools.ComparePasswordToHash against the stored ConfigurationPassword of a
 * DatabaseAccessSettings. A match sends CloseViewMessage(true); cancelling sends
 * CloseViewMessage(false). Any failure sets IsWrongPassword, which makes the IDataErrorInfo
 * indexer report an error for PasswordEntry. Editing the entry clears the flag again.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

using GalaSoft.MvvmLight.CommandWpf;

using log4net;

using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.AccessSettings;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class ImportConfigurationAuthenticationViewModel : ViewModelBase<DatabaseAccessSettings>, IDataErrorInfo
    {
        #region Data members

        private static readonly ILog Log = LogManager.GetLogger("ImportConfigurationAuthenticationViewModel");

        /// <summary>
        /// Refers to the same settings object passed to the base constructor; ConfigurationPassword
        /// reads and writes through it.
        /// </summary>
        private readonly DatabaseAccessSettings _DatabaseAccessSettings;
        private string _PasswordEntry;
        private bool _IsWrongPassword;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ImportConfigurationAuthenticationViewModel class.
        /// </summary>
        public ImportConfigurationAuthenticationViewModel(DatabaseAccessSettings accessSettings) : base(accessSettings)
        {
            _DatabaseAccessSettings = accessSettings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the OkCommand
        /// </summary>
        public ICommand OkCommand => new RelayCommand(ExecuteOk);

        /// <summary>
        /// Gets the CancelCommand
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(ExecuteCancel);

        /// <summary>
        /// Gets the Messenger
        /// </summary>
        public IMessenger Messenger => MessengerInstance;

        public string ConfigurationPassword
        {
            get => _DatabaseAccessSettings.ConfigurationPassword;
            set
            {
                if (_DatabaseAccessSettings.ConfigurationPassword == value) return;
                _DatabaseAccessSettings.ConfigurationPassword = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the PasswordEntry
        /// </summary>
        public string PasswordEntry
        {
            get => _PasswordEntry;
            set
            {
                // The error flag is cleared only when the entry text actually changed.
                if (Set(ref _PasswordEntry, value)) IsWrongPassword = false;
            }
        }

        /// <summary>
        /// Gets the IsWrongPassword
        /// </summary>
        public bool IsWrongPassword
        {
            get => _IsWrongPassword;
            set
            {
                // Raising PasswordEntry when the flag turns true makes the binding query the
                // indexer again, so the error appears on the entry field.
                if (Set(ref _IsWrongPassword, value) && _IsWrongPassword)
                {
                    RaisePropertyChanged(nameof(PasswordEntry));
                }
            }
        }

        #endregion Properties

        #region Private Methods

        private void ExecuteOk()
        {
            // An empty entry or an empty stored value counts as a wrong password, so OK cannot
            // close the view unless both are present.
            if (!_PasswordEntry.IsNullOrEmpty() && !ConfigurationPassword.IsNullOrEmpty())
            {
                try
                {
                    IsWrongPassword = !StringHashTools.ComparePasswordToHash(_PasswordEntry, ConfigurationPassword);
                }
                catch (ArgumentException e)
                {
                    Log.Warn("Hashed password for import configurations seems to be invalid.", e);
                    IsWrongPassword = true;
                }

                // The view is closed with true only after a successful comparison; otherwise it
                // stays open showing the error.
                if (!IsWrongPassword)
                {
                    Messenger.Send(new CloseViewMessage(true));
                }
            }
            else
            {
                IsWrongPassword = true;
            }
        }

        private void ExecuteCancel()
        {
            Messenger.Send(new CloseViewMessage(false));
        }

        /// <summary>
        /// No object-level error is ever reported; only the per-property indexer is used.
        /// </summary>
        public string Error => null;

        /// <summary>
        /// Returns an error only for PasswordEntry, and only while IsWrongPassword is set; every
        /// other property, and that one otherwise, gets null.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                string output = null;

                if (propertyName == nameof(PasswordEntry) && IsWrongPassword)
                {
                    output = "Wrong password";
                }
                return output;
            }
        }

        #endregion Private Methods
    }
}
