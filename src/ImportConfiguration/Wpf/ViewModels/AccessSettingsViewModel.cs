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
    /// <summary>
    /// View model for the access password dialog. It checks the current password against the stored
    /// hash and sets a new password that must be entered twice the same way. It also reports errors
    /// for the entry fields through IDataErrorInfo.
    /// </summary>
    public class AccessSettingsViewModel : ViewModelBase<DatabaseAccessSettings>, IDataErrorInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(nameof(AccessSettingsViewModel));

        #region Functions

        private readonly DatabaseAccessSettings _AccessSettings;
        private bool _IsWrongCurrentPassword;
        private bool _IsWrongNewPassword;

        public AccessSettingsViewModel(DatabaseAccessSettings accessSettings) : base(accessSettings)
        {
            _AccessSettings = accessSettings;
        }

        #endregion Functions

        #region Commands

        /// <summary>
        /// Creates a command which executes on click on Ok button. Ok button must be set as IsDefault.
        /// </summary>
        public ICommand OkCommand => new RelayCommand(ExecuteOk);

        /// <summary>
        /// Creates a command which executes on click on Cancel button. Cancel button must be set as IsCancel.
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(ExecuteCancel);

        /// <summary>
        /// A global wide working messenger channel.
        /// </summary>
        public IMessenger Messenger => MessengerInstance;

        #endregion Commands

        #region Properties

        /// <summary>
        /// The hashed database access password.
        /// </summary>
        public string ConfigurationPassword
        {
            get => _AccessSettings.ConfigurationPassword;
            set
            {
                if (_AccessSettings.ConfigurationPassword == value)
                    return;

                _AccessSettings.ConfigurationPassword = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The entered plain password.
        /// </summary>
        private string _PasswordEntry = string.Empty;

        /// <summary>
        /// The entered plain password.
        /// </summary>
        public string PasswordEntry
        {
            get => _PasswordEntry;
            set
            {
                // Any edit of the entry clears the wrong-password state. The error stays shown
                // only until the user types again.
                if (Set(ref _PasswordEntry, value))
                    IsWrongCurrentPassword = false;
            }
        }

        /// <summary>
        /// The entered plain password.
        /// </summary>
        private string _FirstNewPasswordEntry = string.Empty;

        /// <summary>
        /// The entered plain password.
        /// </summary>
        public string FirstNewPasswordEntry
        {
            get => _FirstNewPasswordEntry;
            set
            {
                if (Set(ref _FirstNewPasswordEntry, value))
                    IsWrongNewPassword = false;
            }
        }

        /// <summary>
        /// The entered plain password.
        /// </summary>
        private string _SecondNewPasswordEntry = string.Empty;

        /// <summary>
        /// The entered plain password.
        /// </summary>
        public string SecondNewPasswordEntry
        {
            get => _SecondNewPasswordEntry;
            set
            {
                if (Set(ref _SecondNewPasswordEntry, value))
                    IsWrongNewPassword = false;
            }
        }

        /// <summary>
        /// Indicates whether the current password for changing access settings was wrong.
        /// </summary>
        public bool IsWrongCurrentPassword
        {
            get => _IsWrongCurrentPassword;
            set
            {
                // The current-password entry is re-notified only when the flag turns true, so WPF
                // queries the error indexer again and shows the error. Clearing the flag happens
                // through the entry setter, which raises its own change.
                if (Set(ref _IsWrongCurrentPassword, value) && _IsWrongCurrentPassword)
                    RaisePropertyChanged(nameof(PasswordEntry));
            }
        }

        /// <summary>
        /// Indicates whether the new password for changing access settings does not match.
        /// </summary>
        public bool IsWrongNewPassword
        {
            get => _IsWrongNewPassword;
            set
            {
                // Both new-password fields are re-notified, so the mismatch error appears on, or
                // clears from, both boxes together.
                if (Set(ref _IsWrongNewPassword, value))
                {
                    RaisePropertyChanged(nameof(FirstNewPasswordEntry));
                    RaisePropertyChanged(nameof(SecondNewPasswordEntry));
                }
            }
        }

        /// <summary>
        /// Indicates whether this is the first password for changing access settings.
        /// </summary>
        public bool IsFirstPassword => !IsWrongNewPassword && !ConfigurationPasswordExists;

        /// <summary>
        /// Indicates whether a password for changing access settings exists.
        /// </summary>
        public bool ConfigurationPasswordExists
        {
            get
            {
                // A password only counts as existing when the settings file exists and the stored
                // hash is not the hash of an empty string. An empty hash, or one that matches an
                // empty password, makes the dialog behave as if this were the first password.
                if (_AccessSettings.AccessSettingsFileExists && !ConfigurationPassword.IsNullOrEmpty())
                {
                    try
                    {
                        // An ArgumentException thrown here is caught below, so a malformed stored
                        // hash never escapes the getter.
                        if (!StringHashTools.ComparePasswordToHash(string.Empty, ConfigurationPassword))
                            return true;
                    }
                    catch (ArgumentException e)
                    {
                        // An unparsable hash is logged and treated as no password, so the dialog
                        // falls through to setting a new one.
                        Log.Warn("Hashed password for import configurations seems to be invalid.", e);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the connection name
        /// </summary>
        public string ConnectionName => _AccessSettings.ConnectionName;

        #endregion Properties

        #region Methods

        private void ExecuteOk()
        {
            if (ConfigurationPasswordExists)
            {
                try
                {
                    // If the stored hash cannot be parsed, the current password is treated as
                    // wrong, so the dialog stays open and no new password is set.
                    IsWrongCurrentPassword = !StringHashTools.ComparePasswordToHash(_PasswordEntry, ConfigurationPassword);
                }
                catch (ArgumentException e)
                {
                    Log.Warn("Hashed password for import configurations seems to be invalid.", e);
                    IsWrongCurrentPassword = true;
                }

                if (IsWrongCurrentPassword)
                {
                    return;
                }
            }
            // This step runs when no password exists or the current one matched. Two empty entries
            // count as equal, so an empty new password is accepted.
            if (string.Equals(_FirstNewPasswordEntry, _SecondNewPasswordEntry))
            {
                // The settings' setter stores and writes the hash of this entry, as the getter
                // expects.
                _AccessSettings.ConfigurationPassword = _FirstNewPasswordEntry;
                Messenger.Send(new CloseViewMessage(true));
            }
            else
            {
                IsWrongNewPassword = true;
            }
        }

        private void ExecuteCancel()
        {
            Messenger.Send(new CloseViewMessage(false));
        }

        #endregion Methods

        #region IDataErrorInfo implementation

        /// <summary>
        /// No support for error messages for object.
        /// </summary>
        public string Error => null;

        /// <summary>
        /// Indexer to get correct error message for property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Error message or <c>null</c>.</returns>
        public string this[string propertyName]
        {
            get
            {
                var result = (string)null;

                // The three checks are independent because each one tests a different property
                // name. At most one of them can set the result.
                if (propertyName == nameof(PasswordEntry) && IsWrongCurrentPassword)
                    result = "Wrong password";
                if (propertyName == nameof(FirstNewPasswordEntry) && IsWrongNewPassword)
                    result = "Passwords do not match";
                if (propertyName == nameof(SecondNewPasswordEntry) && IsWrongNewPassword)
                    result = "Passwords do not match";

                return result;
            }
        }

        #endregion IDataErrorInfo implementation
    }
}
