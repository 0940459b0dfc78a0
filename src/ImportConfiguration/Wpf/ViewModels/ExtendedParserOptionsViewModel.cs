/*
 * Exposes two boolean options of an ExtendedFragment for binding. Each setter writes the model
 * first and then updates its backing field through Set, which raises the change notification. The
 * constructor copies the model's current values through those same setters, so the fields start in
 * step with the model, which gets its own values written back.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class ExtendedParserOptionsViewModel : ViewModelBase<ExtendedFragment>
    {
        #region Data members

        private bool _CreateMissingCharacteristics;
        private bool _PrependParentCharacteristicNameOnChildren;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ExtendedParserOptionsViewModel class.
        /// </summary>
        public ExtendedParserOptionsViewModel(ExtendedFragment model, IMessenger messenger = null) : base(model, messenger)
        {
            // Uses the setters rather than the fields so that the backing fields and notifications
            // are set up the same way as for a user edit.
            PrependParentCharacteristicNameOnChildren = model.PrependParentCharacteristicNameOnChildren;
            CreateMissingCharacteristics = model.CreateMissingCharacteristics;
        }

        #endregion

        #region Properties

        public bool CreateMissingCharacteristics
        {
            get => _CreateMissingCharacteristics;
            set
            {
                // The model is written every time, even when Set finds the value unchanged and
                // raises nothing.
                Model.CreateMissingCharacteristics = value;
                Set(ref _CreateMissingCharacteristics, value);
            }
        }

        public bool PrependParentCharacteristicNameOnChildren
        {
            get => _PrependParentCharacteristicNameOnChildren;
            set
            {
                Model.PrependParentCharacteristicNameOnChildren = value;
                Set(ref _PrependParentCharacteristicNameOnChildren, value);
            }
        }

        #endregion
    }
}
