/*
 * Keeps an editable list of JavaScript modules in step with the modules list of a
 * ScriptModulesFragment and reports each change. The constructor wraps every existing model module
 * in a ScriptModuleViewModel and only then hooks the collection's change handler. After that, adds
 * from AddModule and removals from DeleteSelectedModule are copied into Model.Modules, and each
 * one is followed by SaveAndExecuteEvent. New modules come from an open-file dialog request sent
 * over the view model's own Messenger. ScriptModuleViewModel supplies a name, a size text and a
 * preview tooltip for each entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    /// <summary>
    /// Represents the ViewModel for script modules (JavaScript librarys).
    /// </summary>
    public class ScriptModulesViewModel : ViewModelBase<ScriptModulesFragment>
    {
        /// <summary>
        /// Raised once per collection change event, so choosing three files in one dialog raises it
        /// three times.
        /// </summary>
        public event EventHandler SaveAndExecuteEvent;

        private ScriptModuleViewModel _SelectedModule;
        private ObservableCollection<ScriptModuleViewModel> _Modules;

        public Messenger Messenger { get; private set; }

        public ScriptModulesViewModel(ScriptModulesFragment scriptModulesFragment) : base(scriptModulesFragment)
        {
            // The messenger is created per instance, so a view has to register with this one to
            // receive the file dialog request sent by AddModule.
            Messenger = new Messenger();
            _Modules = new ObservableCollection<ScriptModuleViewModel>();
            foreach (var module in scriptModulesFragment.Modules)
            {
                _Modules.Add(new ScriptModuleViewModel(module));
            }

            // Subscribing only after the initial fill keeps the modules already in the fragment
            // from being added to Model.Modules a second time and from raising
            // SaveAndExecuteEvent.
            _Modules.CollectionChanged += Modules_CollectionChanged;
        }

        /// <summary>
        /// Command to add a new javascript module
        /// </summary>
        public ICommand AddModuleCommand
        {
            get
            {
                return new RelayCommand(AddModule);
            }
        }

        /// <summary>
        /// Command to delete the current javascript module
        /// </summary>
        public ICommand DeleteModuleCommand
        {
            get
            {
                return new RelayCommand(DeleteSelectedModule, () => SelectedModule != null);
            }
        }
        
        /// <summary>
        /// The selected javascript module
        /// </summary>
        public ScriptModuleViewModel SelectedModule
        {
            get
            {
                return _SelectedModule;
            }

            set
            {
                Set(ref _SelectedModule, value);
            }
        }

        /// <summary>
        /// A list of all javascript modules
        /// </summary>
        public IEnumerable<ScriptModuleViewModel> Modules
        {
            get { return _Modules; }
        }
        
        /// <summary>
        /// Add a new module to the available javascript modules.
        /// </summary>
        private void AddModule()
        {
            // Runs when the dialog answers, and only a result of true adds anything. Each chosen
            // file becomes a module named by its file name with extension and holding its whole
            // text. Errors from File.ReadAllText are not caught here.
            Action<bool?, string[]> fileSelected = (res, files) =>
            {
                if (res == true)
                {
                    foreach (var filePath in files)
                    {
                        var name = Path.GetFileName(filePath);
                        var script = File.ReadAllText(filePath);
                        _Modules.Add(new ScriptModuleViewModel(new ScriptModule { Name = name, Script = script }));
                    }
                }
            };
            var msg = new OpenFileDialogMessage(this, fileSelected)
            {
                MultiSelect = true,
                Title = ResourceHelper.Get<ScriptModulesViewModel>("SelectJavaScriptModules_Caption")
            };
            Messenger.Send(msg);
        }

        /// <summary>
        /// Delete the currently selected javascript module
        /// </summary>
        private void DeleteSelectedModule()
        {
            if (SelectedModule != null)
            {
                _Modules.Remove(SelectedModule);
            }
        }

        /// <summary>
        /// Needed to sync the ObservableCollection with the collection from the configuration file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Modules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are copied into the model list, matched by the wrapped
            // ScriptModule object. Other actions change nothing there but still raise the event
            // below.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ScriptModuleViewModel newItem in e.NewItems)
                    {
                        Model.Modules.Add(newItem.Model);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ScriptModuleViewModel oldItem in e.OldItems)
                    {
                        Model.Modules.Remove(oldItem.Model);
                    }
                    break;
            }

            SaveAndExecuteEvent?.Invoke(this, EventArgs.Empty);
        }

    }

    /// <summary>
    /// Represents a single javascript module
    /// </summary>
    public class ScriptModuleViewModel : ViewModelBase<ScriptModule>
    {

        public ScriptModuleViewModel(ScriptModule module) : base(module)
        {
        }

        /// <summary>
        /// The name of the module
        /// </summary>
        public string Name
        {
            get { return Model.Name; }
        }
                
        /// <summary>
        /// The size of the module's script
        /// </summary>
        public string Size
        {
            get
            {
                // Uses the script's character count. Below 1024*1024*1024 it is shown in KB,
                // rounded to a whole number with the default to-even midpoint rule: 2560
                // characters give 2.5, shown as 2 KB. From that count on it is shown in MB with
                // two decimals.
                var size = Model.Script.Length;
                if (size < 1024 * 1024 * 1024)
                {
                    return string.Format("{0} KB", Math.Round(size / 1024.0, 0));
                }
                else
                {
                    return string.Format("{0} MB", Math.Round(size / (1024.0 * 1024), 2));
                }
            }
        }

        /// <summary>
        /// A tooltip which contains the first few lines of a module's script
        /// </summary>
        public string Tooltip
        {
            get
            {
                var builder = new StringBuilder();
                if (string.IsNullOrEmpty(Model.Script) == false)
                {
                    var linesToRead = 20;
                    var counter = 0;
                    using (StringReader stringReader = new StringReader(Model.Script))
                    {
                        var line = stringReader.ReadLine();
                        while (line != null)
                        {
                            // counter is compared before it is incremented, so the lines read at
                            // counts 0 to 19 are kept and the 21st line ends the loop.
                            if ((counter++) == linesToRead || line.StartsWith("*/")) break;

                            if (line.StartsWith("(function")) break;

                            builder.AppendLine(line);
                            line = stringReader.ReadLine();
                        }
                    }
                    
                }

                return builder.ToString();
            }
        }

    }
}
