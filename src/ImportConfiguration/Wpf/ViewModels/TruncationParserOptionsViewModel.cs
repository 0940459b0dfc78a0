/*
 * Edits a TruncationFragment through two properties, whose values are copied from the fragment in
 * the constructor.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class TruncationParserOptionsViewModel : ViewModelBase<TruncationFragment>
    {
        /// <summary>
        /// The backing field for ApplyMpNameRuleRegions, which maps to the fragment's
        /// ApplyMpNameRule.
        /// </summary>
        bool _ApplyMpNameRuleRegions;
        string _MpNameRule;

        public TruncationParserOptionsViewModel(TruncationFragment model, IMessenger messenger = null) : base(model, messenger)
        {
            ApplyMpNameRuleRegions = model.ApplyMpNameRule;
            MpNameRule = model.MpNameRule;
        }

        public bool ApplyMpNameRuleRegions
        {
            get => _ApplyMpNameRuleRegions;
            set
            {
                // The fragment is written on every call, before Set, even when the value has not
                // changed.
                Model.ApplyMpNameRule = value;
                Set(ref _ApplyMpNameRuleRegions, value);
            }
        }

        public string MpNameRule
        {
            get => _MpNameRule;
            set
            {
                Model.MpNameRule = value;
                Set(ref _MpNameRule, value);
            }
        }
    }
}
