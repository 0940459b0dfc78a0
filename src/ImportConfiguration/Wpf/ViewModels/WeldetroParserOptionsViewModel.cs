using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel for the Weldetro option configurations.
    /// </summary>
    public class WeldetroParserOptionsViewModel : ViewModelBase<WeldetroFragment>
    {
        private bool _UsePartNameKey;
        private bool _UseCharacteristicNameKey;
        private bool _EliminateSingleRootPart;
        private ushort _PartNameKey;
        private ushort _CharacteristicNameKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="WeldetroParserOptionsViewModel" /> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="messenger">An instance of messenger.</param>
        public WeldetroParserOptionsViewModel(WeldetroFragment model, IMessenger messenger = null)
            : base(model, messenger)
        {
            // The backing fields start at default, so copying the model values through the setters
            // loads them; each setter also writes the same value back to the model.
            UsePartNameKey = model.UsePartNameKey;
            PartNameKey = model.PartNameKey;
            UseCharacteristicNameKey = model.UseCharacteristicNameKey;
            CharacteristicNameKey = model.CharacteristicNameKey;
            EliminateSingleRootPart = model.EliminateSingleRootPart;
        }

        /// <summary>
        /// Gets or sets a value indicating whether part name key should be used.
        /// </summary>
        /// <value>
        /// <c>true</c> if part name key should be used; otherwise, <c>false</c>.
        /// </value>
        public bool UsePartNameKey
        {
            get => _UsePartNameKey;
            set
            {
                // The model is written before Set, so it is updated even when the value is
                // unchanged and no notification is raised.
                Model.UsePartNameKey = value;
                Set(ref _UsePartNameKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the part name key.
        /// </summary>
        /// <value>
        /// The part name key.
        /// </value>
        public ushort PartNameKey
        {
            get => _PartNameKey;
            set
            {
                // Key kept in a ushort, so it ranges from 0 to 65535.
                Model.PartNameKey = value;
                Set(ref _PartNameKey, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether characteristic name key should be used.
        /// </summary>
        /// <value>
        /// <c>true</c> if characteristic name key should be used; otherwise, <c>false</c>.
        /// </value>
        public bool UseCharacteristicNameKey
        {
            get => _UseCharacteristicNameKey;
            set
            {
                Model.UseCharacteristicNameKey = value;
                Set(ref _UseCharacteristicNameKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the characteristic name key.
        /// </summary>
        /// <value>
        /// The characteristic name key.
        /// </value>
        public ushort CharacteristicNameKey
        {
            get => _CharacteristicNameKey;
            set
            {
                Model.CharacteristicNameKey = value;
                Set(ref _CharacteristicNameKey, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a single root part should be eliminated.
        /// </summary>
        /// <value>
        /// <c>true</c> if a single root part should be eliminated; otherwise, <c>false</c>.
        /// </value>
        public bool EliminateSingleRootPart
        {
            get => _EliminateSingleRootPart;
            set
            {
                // Model first, then field and notification, like the other options in this class.
                Model.EliminateSingleRootPart = value;
                Set(ref _EliminateSingleRootPart, value);
            }
        }
    }
}
