using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel for the qdb image option configurations.
    /// </summary>
    public class QdbImageParserOptionsViewModel : ViewModelBase<QdbImageFragment>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QdbImageParserOptionsViewModel" /> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="messenger">An instance of messenger.</param>
        public QdbImageParserOptionsViewModel(QdbImageFragment model, IMessenger messenger = null)
            : base(model, messenger)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether root characteristic is created as sub-part.
        /// </summary>
        /// <value>
        /// <c>true</c> if [create root as subpart]; otherwise, <c>false</c>.
        /// </value>
        public bool CreateRootAsSubpart
        {
            get => Model.CreateRootAsSubpart;
            set
            {
                // Notifies on every assignment, changed or not, because the value lives only in
                // the model.
                Model.CreateRootAsSubpart = value;
                RaisePropertyChanged(nameof(CreateRootAsSubpart));
            }
        }
    }
}
