using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{

    /// <summary>
    /// Represents the ViewModel for the JavaScript editor, together with script modules (JavaScript libraries)
    /// </summary>
    public class ScriptSourceViewModel : ViewModelBase<ScriptSourceFragment>
    {
        /// <summary>
        /// Raised only by the execute command; changing ScriptCode does not raise it.
        /// </summary>
        public event EventHandler SaveAndExecuteEvent;

        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="scriptSourceFragment"></param>
        public ScriptSourceViewModel(ScriptSourceFragment scriptSourceFragment) : base(scriptSourceFragment)
        {
            // A private messenger per instance, so views must register on this instance.
            Messenger = new Messenger();
        }
        
        /// <summary>
        /// Command to save and execute the current JavaScript code
        /// </summary>
        public ICommand ExecuteScriptCommand
        {
            get
            {
                return new RelayCommand(ExecuteScript);
            }
        }

        public Messenger Messenger { get; private set; }

        /// <summary>
        /// The JavaScript code to compile and execute
        /// </summary>
        public string ScriptCode
        {
            get { return Model.ScriptCode; }
            set
            {
                // Unchanged text raises no notification, which avoids redundant updates while
                // typing.
                if (!Equals(Model.ScriptCode, value))
                {
                    Model.ScriptCode = value;
                    RaisePropertyChanged(nameof(ScriptCode));
                }
            }
        }

        /// <summary>
        /// This function raises the SaveAndExecuteEvent.
        /// </summary>
        private void ExecuteScript()
        {
            SaveAndExecuteEvent?.Invoke(this, EventArgs.Empty);
        }

    }
}
