/*
 * Exposes four options of a HolosEvlelixFragment as bindable booleans. Each setter writes the
 * model first and then updates its backing field through Set. ImportNamedSections is stored
 * inverted, as the model's ApplySectionNameWhiteList. The constructor reads the model's current
 * values and assigns them through the setters, which initializes the fields and writes the same
 * values back.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class HolosEvlelixParserOptionsViewModel : ViewModelBase<HolosEvlelixFragment>
    {
        #region Data members

        private bool _CreateSubpartPerLabel;
        private bool _UseSpecialExtensionRule;
        private bool _IgnoreMeasurementPointsWithoutCharacteristics;
        private bool _ImportNamedSections;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the HolosEvlelixParserOptionsViewModel class.
        /// </summary>
        public HolosEvlelixParserOptionsViewModel(HolosEvlelixFragment model, IMessenger messenger = null) : base(model, messenger)
        {
            // Reads from the base class's Model, which holds the fragment passed to the base
            // constructor.
            CreateSubpartPerLabel = Model.CreateSubpartPerLabel;
            UseSpecialExtensionRule = Model.UseSpecialExtensionRule;
            IgnoreMeasurementPointsWithoutCharacteristics = Model.IgnoreMeasurementPointsWithoutCharacteristics;
            // Inverted on load: ApplySectionNameWhiteList true shows as ImportNamedSections false.
            ImportNamedSections = !Model.ApplySectionNameWhiteList;
        }

        #endregion

        #region Properties

        public bool CreateSubpartPerLabel
        {
            get => _CreateSubpartPerLabel;
            set
            {
                Model.CreateSubpartPerLabel = value;
                Set(ref _CreateSubpartPerLabel, value);
            }
        }

        public bool UseSpecialExtensionRule
        {
            get => _UseSpecialExtensionRule;
            set
            {
                Model.UseSpecialExtensionRule = value;
                Set(ref _UseSpecialExtensionRule, value);
            }
        }

        public bool IgnoreMeasurementPointsWithoutCharacteristics
        {
            get => _IgnoreMeasurementPointsWithoutCharacteristics;
            set
            {
                Model.IgnoreMeasurementPointsWithoutCharacteristics = value;
                Set(ref _IgnoreMeasurementPointsWithoutCharacteristics, value);
            }
        }

        public bool ImportNamedSections
        {
            get => _ImportNamedSections;
            set
            {
                // Inverted on save: checking ImportNamedSections writes ApplySectionNameWhiteList
                // false, and unchecking it writes true.
                Model.ApplySectionNameWhiteList = !value;
                Set(ref _ImportNamedSections, value);
            }
        }

        #endregion
    }
}
