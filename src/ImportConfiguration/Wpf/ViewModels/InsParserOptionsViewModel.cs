/*
 * Exposes the CreatePosCharacteristicsWithoutTolerance option of an InsFragment for binding. The
 * setter writes the model first and then updates the backing field through Set. The constructor
 * copies the fragment's current value through that setter, which also writes it back.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class InsParserOptionsViewModel : ViewModelBase<InsFragment>
    {
        #region Data members

        private bool _CreatePosCharacteristicsWithoutTolerance;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the InsParserOptionsViewModel class.
        /// </summary>
        public InsParserOptionsViewModel(InsFragment model, IMessenger messenger = null) : base(model, messenger)
        {
            // Assigning through the setter rather than the field also raises the first change
            // notification for the initial value.
            CreatePosCharacteristicsWithoutTolerance = model.CreatePosCharacteristicsWithoutTolerance;
        }

        #endregion

        #region Properties

        public bool CreatePosCharacteristicsWithoutTolerance
        {
            get => _CreatePosCharacteristicsWithoutTolerance;
            set
            {
                // The model is written on every assignment, even when Set finds no change and
                // raises nothing.
                Model.CreatePosCharacteristicsWithoutTolerance = value;
                Set(ref _CreatePosCharacteristicsWithoutTolerance, value);
            }
        }

        #endregion
    }
}
