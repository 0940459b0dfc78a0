using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel for the PathRuleEditorView.
    /// </summary>
    public class PathRuleEditorViewModel : ViewModelBase<PathRule>
    {
        private bool _IsModifiable;
        private IEnumerable<string> _ValueSuggestions;

        private bool _IsShowingDefaultValue;
        private ReplacementTableViewModel _ReplacementTableViewModel;
        private bool _IsShowingReplacementTable;

        /// <summary>
        /// Initializes a new instance of the <see cref="PathRuleEditorViewModel" /> class.
        /// </summary>
        /// <param name="valueSuggestions">The value suggestions.</param>
        /// <param name="isModifiable">Indicates whether the edit control is modifiable.</param>
        public PathRuleEditorViewModel(IEnumerable<string> valueSuggestions, bool isModifiable)
            : base(new PathRule())
        {
            // The parameterless rule overload starts from a fresh empty PathRule that the caller
            // must add to the fragment's rule list itself.
            ValueSuggestions = valueSuggestions;
            IsModifiable = isModifiable;
            // Created after IsModifiable is set because the IsModifiable setter only forwards to
            // an existing replacement table view model; here the table receives the flag directly.
            this._ReplacementTableViewModel = new ReplacementTableViewModel(Model.ValueMappings, IsModifiable);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PathRuleEditorViewModel" /> class.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="valueSuggestions">The value suggestions.</param>
        /// <param name="isModifiable">Indicates whether the edit control is modifiable.</param>
        public PathRuleEditorViewModel(PathRule rule, IEnumerable<string> valueSuggestions, bool isModifiable)
            : base(rule)
        {
            ValueSuggestions = valueSuggestions;
            IsModifiable = isModifiable;
            // The replacement table edits the rule's own ValueMappings collection, so changes
            // reach the model without copying.
            this._ReplacementTableViewModel = new ReplacementTableViewModel(Model.ValueMappings, isModifiable);
        }

        public PathRule PathRule
        {
            get { return Model; }
        }

        /// <summary>
        /// Indicates whether the edit control is modifiable.
        /// </summary>
        public bool IsModifiable
        {
            get => _IsModifiable;
            set
            {
                // Null during construction, when IsModifiable is assigned before the replacement
                // table exists.
                if (ReplacementTableViewModel != null)
                {
                    ReplacementTableViewModel.IsModifiable = value;
                }
                Set(ref _IsModifiable, value);
            }
        }

        /// <summary>
        /// Gets the value suggestions.
        /// </summary>
        /// <value>
        /// The value suggestions.
        /// </value>
        public IEnumerable<string> ValueSuggestions
        {
            get => _ValueSuggestions;
            set => Set(ref _ValueSuggestions, value);
        }

        /// <summary>
        /// Gets or sets the rule text.
        /// </summary>
        /// <value>
        /// The rule text.
        /// </value>
        public string RuleText
        {
            get => Model.Value;
            set
            {
                // Always notifies, even for an unchanged value; the parent view model reacts to
                // this name to raise its update event.
                Model.Value = value;
                RaisePropertyChanged(nameof(RuleText));
            }
        }

        /// <summary>
        /// Property for toggling direct variable input or prefilled combobox values
        /// </summary>
        /// <value>
        ///     <c>true</c> if the default value visiblity is wanted, otherwise <c>false</c>
        /// </value>
        public bool IsShowingDefaultValue
        {
            get => _IsShowingDefaultValue;
            set => Set(ref _IsShowingDefaultValue, value);
        }

        public string DefaultValue
        {
            get => Model.DefaultValue;
            set
            {
                // ShortInfoDefaultValue is derived from DefaultValue, so both names must be raised
                // or the summary text goes stale.
                Model.DefaultValue = value;
                RaisePropertyChanged(nameof(DefaultValue));
                RaisePropertyChanged(nameof(ShortInfoDefaultValue));
            }
        }

        /// <summary>
        /// Gets or sets the replacement table view model.
        /// </summary>
        /// <value>
        /// The replacement table view model.
        /// </value>
        public ReplacementTableViewModel ReplacementTableViewModel
        {
            get => this._ReplacementTableViewModel;
            set => Set(ref _ReplacementTableViewModel, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is showing replacement table.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is showing replacement table; otherwise, <c>false</c>.
        /// </value>
        public bool IsShowingReplacementTable
        {
            get => _IsShowingReplacementTable;
            set => Set(ref _IsShowingReplacementTable, value);
        }

        /// <summary>
        /// Property to get the textual representation of the default variable value input
        /// </summary>
        /// <value>
        ///     The default value
        /// </value>
        public string ShortInfoDefaultValue => ResourceHelper.Format<PathRuleEditorViewModel>(nameof(ShortInfoDefaultValue), DefaultValue.IsEmpty() ? ResourceHelper.Format<PathRuleEditorViewModel>("NoneDefaultValue") : DefaultValue);
    }
}
