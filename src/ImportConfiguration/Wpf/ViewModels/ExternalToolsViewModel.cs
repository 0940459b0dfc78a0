/*
 * Edits the first entry of an ExternalToolsFragment's ExternalToolConfigurations list: whether the
 * tool is used, the tool's path and its arguments. Getters fall back to false or an empty string
 * when the list is null or empty. Setters update entry zero and raise a change only on a real
 * difference; when no entry exists, they replace the list with a new one-element list. The browse
 * command sends an OpenFileDialogMessage through the messenger. Its callback turns the first
 * chosen file into a path relative to the current working directory when the file lies beneath it,
 * then stores the result through ExternalToolPath.
 */
using System;
using System.IO;
using System.Windows.Input;

using GalaSoft.MvvmLight.CommandWpf;

using log4net;

using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class ExternalToolsViewModel : ViewModelBase<ExternalToolsFragment>
    {
        #region Data members

        private static readonly ILog Log = LogManager.GetLogger(nameof(ExternalToolsViewModel));

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ExternalToolsViewModel class.
        /// </summary>
        public ExternalToolsViewModel(ExternalToolsFragment model, IMessenger messenger = null) : base(model, messenger) { }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the CommandBrowseExternalTool
        /// </summary>
        public ICommand BrowseExternalToolCommand => new RelayCommand(ExecuteBrowseExternalTool);

        /// <summary>
        /// Gets the messenger
        /// </summary>
        public IMessenger Messenger => MessengerInstance;

        /// <summary>
        /// Gets the UseExternalTool
        /// </summary>
        public bool UseExternalTool
        {
            get
            {
                if (Model.ExternalToolConfigurations.IsNullOrEmpty()) return false;

                // Only index zero is ever read or written; any further configurations in the list
                // are left untouched.
                return Model.ExternalToolConfigurations[0].IsToolUsed;
            }

            set
            {
                if (!Model.ExternalToolConfigurations.IsNullOrEmpty())
                {
                    if (Model.ExternalToolConfigurations[0].IsToolUsed != value)
                    {
                        Model.ExternalToolConfigurations[0].IsToolUsed = value;
                        RaisePropertyChanged();
                    }
                }
                else
                {
                    // The new entry sets only IsToolUsed. For example, with an empty list, setting
                    // UseExternalTool to true creates one entry whose ToolPath and ToolArguments
                    // keep their initializer defaults.
                    Model.ExternalToolConfigurations = new System.Collections.Generic.List<ExternalToolsFragment.ExternalToolConfiguration>
                    {
                        new ExternalToolsFragment.ExternalToolConfiguration
                        {
                            IsToolUsed = value
                        }
                    };
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the ExternalToolPath
        /// </summary>
        public string ExternalToolPath
        {
            get
            {
                // An empty string is returned when there is no configuration, so bindings never
                // see the missing list.
                if (Model.ExternalToolConfigurations.IsNullOrEmpty()) return string.Empty;

                return Model.ExternalToolConfigurations[0].ToolPath;
            }

            set
            {
                if (!Model.ExternalToolConfigurations.IsNullOrEmpty())
                {
                    // A plain string inequality, so a change that differs only in letter case
                    // still counts as a change.
                    if (Model.ExternalToolConfigurations[0].ToolPath != value)
                    {
                        Model.ExternalToolConfigurations[0].ToolPath = value;
                        RaisePropertyChanged();
                    }
                }
                else
                {
                    // The new entry sets only ToolPath, so IsToolUsed and ToolArguments keep their
                    // defaults.
                    Model.ExternalToolConfigurations = new System.Collections.Generic.List<ExternalToolsFragment.ExternalToolConfiguration>
                    {
                        new ExternalToolsFragment.ExternalToolConfiguration
                        {
                            ToolPath = value
                        }
                    };
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the ExternalToolArguments
        /// </summary>
        public string ExternalToolArguments
        {
            get
            {
                if (Model.ExternalToolConfigurations.IsNullOrEmpty()) return string.Empty;

                return Model.ExternalToolConfigurations[0].ToolArguments;
            }

            set
            {
                if (!Model.ExternalToolConfigurations.IsNullOrEmpty())
                {
                    if (Model.ExternalToolConfigurations[0].ToolArguments != value)
                    {
                        Model.ExternalToolConfigurations[0].ToolArguments = value;
                        RaisePropertyChanged();
                    }
                }
                else
                {
                    // The new entry sets only ToolArguments, so IsToolUsed and ToolPath keep their
                    // defaults.
                    Model.ExternalToolConfigurations = new System.Collections.Generic.List<ExternalToolsFragment.ExternalToolConfiguration>
                    {
                        new ExternalToolsFragment.ExternalToolConfiguration
                        {
                            ToolArguments = value
                        }
                    };
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        #region Private Methods

        private void ExecuteBrowseExternalTool()
        {
            // The dialog's bool result is ignored; the callback acts whenever at least one file is
            // returned, and only the first file is used.
            Action<bool?, string[]> browseFileCallback = (result, files) =>
            {
                if (files != null && files.Length > 0)
                {
                    var relativeFilePath = GetRelativeFilePath(files[0]);
                    // Assigning through the property updates the model and raises the change
                    // notification.
                    ExternalToolPath = relativeFilePath;
                }
            };

            // The .exe filter comes before the all-files filter. The dialog is requested by
            // message, so whoever handles OpenFileDialogMessage decides when the callback runs.
            var msg = new OpenFileDialogMessage(this, browseFileCallback)
            {
                Title = ResourceHelper.Get<ExternalToolsControl>("BrowseToolCaption"),
                Filters = new[]
                {
                    new FileExtensionFilter(ResourceHelper.Get<ExternalToolsControl>("ToolExtensionFilterName"), new[] { @".exe" }, true),
                    FileExtensionFilter.Create(FileExtensionFilter.CommonFilter.AllFiles)
                }
            };

            MessengerInstance.Send(msg);
        }

        /// <summary>
        /// Example: with working directory C:\Tools\App and the file C:\Tools\App\bin\x.exe, the
        /// canonical prefix C:\TOOLS\APP\ matches and the result is .\bin\x.exe. A file outside
        /// that directory is returned as given. Any exception is logged at debug level, and the
        /// input is returned unchanged.
        /// </summary>
        private static string GetRelativeFilePath(string absoluteFilePath)
        {
            try
            {
                var currentWorkingDirectory = new DirectoryInfo(Directory.GetCurrentDirectory());
                var absoluteFileInfo = new FileInfo(absoluteFilePath);

                var currentWorkingDirectoryFullPath = currentWorkingDirectory.FullName;
                var absolutePathFileFullPath = absoluteFileInfo.FullName;

                // The separator is appended after trimming, so a sibling such as C:\Tools\AppData
                // does not count as lying under C:\Tools\App. A root like C:\ trims to C: and
                // becomes C:\ again.
                var canonicalDirectory = BuildCanonicalName(currentWorkingDirectoryFullPath) + Path.DirectorySeparatorChar;
                // The prefix test uses the uppercased forms, so it ignores letter case while still
                // comparing ordinally.
                if (!BuildCanonicalName(absolutePathFileFullPath).StartsWith(canonicalDirectory, StringComparison.Ordinal)) return absoluteFilePath;

                // The tail is cut from the non-uppercased full path, so the returned relative path
                // keeps the file's original casing.
                return @"." + BuildName(absolutePathFileFullPath).Substring(BuildName(currentWorkingDirectoryFullPath).Length);
            }
            catch (Exception ex)
            {
                Log.Debug($@"Failed getting absolute file path {absoluteFilePath} relative to the current working directory.", ex);
                return absoluteFilePath;
            }
        }

        /// <summary>
        /// Full path with trailing separators of either kind removed and converted to invariant
        /// uppercase, used only for the prefix comparison.
        /// </summary>
        private static string BuildCanonicalName(string path) => Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant();
        /// <summary>
        /// Same normalization without uppercasing, used to cut the relative tail.
        /// </summary>
        private static string BuildName(string path) => Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        #endregion
    }
}
