/*
 * Exposes the CreateMissingCharacteristics option of an InlFragment for binding. The setter writes
 * the model first and then updates the backing field through Set. The constructor copies the
 * fragment's current value through that setter, which also writes it back.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class InlParserOptionsViewModel : ViewModelBase<InlFragment>
    {
        #region Data members

        private bool _CreateMissingCharacteristics;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the InlParserOptionsViewModel class.
        /// </summary>
        public InlParserOptionsViewModel(InlFragment model, IMessenger messenger = null) : base(model, messenger)
        {
            CreateMissingCharacteristics = model.CreateMissingCharacteristics;
        }

        #endregion

        #region Properties

        public bool CreateMissingCharacteristics
        {
            get => _CreateMissingCharacteristics;
            set
            {
                // The model is written on every assignment, even when Set finds no change and
                // raises nothing.
                Model.CreateMissingCharacteristics = value;
                Set(ref _CreateMissingCharacteristics, value);
            }
        }

        #endregion
    }
}
