/*
 * Backs an editor for an ordered list of path rules held in a PathRuleFragment, keeping a parallel
 * collection of PathRuleEditorViewModel objects whose entry at each index wraps the fragment's
 * rule at the same index. Adding, removing, drag-and-drop reordering and assigning a new fragment
 * update both lists together and attach or detach one shared property-changed handler. The
 * fragment's parent-part policy string and the pair ImportStrategy and RulesOnImportPartByUser
 * mirror each other: a new fragment's policy is read into the two properties, and changing either
 * property writes the matching policy back. Rule edits, list changes and policy changes end in
 * ViewModelUpdated, raised on the thread that created the instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class PathRulesControlViewModel : ViewModelBase, IDropTarget
    {
        /// <summary>
        /// Captured once; OnViewModelChanged raises ViewModelUpdated only on this dispatcher's
        /// thread.
        /// </summary>
        private readonly Dispatcher _CurrentDispatcher;
        private PathRuleFragment _PathRuleFragment;
        private ObservableCollection<PathRuleEditorViewModel> _PathRuleModels;
        private PathRuleEditorViewModel _CurrentPathRuleViewModel;
        /// <summary>
        /// Kept equal to the PathRule of CurrentPathRuleViewModel by that property's setter;
        /// ExecuteAddRule reads it to add the new rule to the fragment.
        /// </summary>
        private PathRule _CurrentPathRule;
        private bool _IsModifiable;
        private bool _RulesOnImportPartByUser;
        private ImportStrategyType _ImportStrategy;

        /// <summary>
        /// Handed to each PathRuleEditorViewModel when it is created; assigning a new list
        /// afterwards does not reach editors that already exist.
        /// </summary>
        public IEnumerable<string> ValueSuggestions { get; set; } = new List<string>();

        public PathRulesControlViewModel()
        {
            _PathRuleModels = new ObservableCollection<PathRuleEditorViewModel>();
            RemoveRuleCommand = new RelayCommand<PathRuleEditorViewModel>(ExecuteRemoveRule);
            _PathRuleFragment = new PathRuleFragment();
            // Must be captured before InitUsingUserPathRules below, because that call sets
            // ImportStrategy and RulesOnImportPartByUser, whose setters can call
            // OnViewModelChanged and read this dispatcher.
            _CurrentDispatcher = Dispatcher.CurrentDispatcher;

            // The new fragment's policy is turned into ImportStrategy and RulesOnImportPartByUser,
            // which may also write the policy back and raise ViewModelUpdated.
            InitUsingUserPathRules(_PathRuleFragment.GetParentPartPolicy());
        }

        /// <summary>
        /// A new command instance is built on each read; it can run whenever the rule collection is
        /// not null.
        /// </summary>
        public ICommand AddRuleCommand => new RelayCommand(ExecuteAddRule, () => _PathRuleModels != null);

        public RelayCommand<PathRuleEditorViewModel> RemoveRuleCommand { get; }

        public ImportStrategyType ImportStrategy
        {
            get => _ImportStrategy;
            set
            {
                // Set returns true only when the value changes, so reassigning the same strategy
                // writes no policy and raises no event.
                if (Set(ref _ImportStrategy, value))
                {
                    // For example ByUser with RulesOnImportPartByUser true gives
                    // BuildHierarchyOnImportRoot and ImportPartFile gives AlwaysCreateParentPart;
                    // any other strategy leaves the policy as it is but still raises
                    // ViewModelUpdated.
                    if (_ImportStrategy == ImportStrategyType.ByUser && RulesOnImportPartByUser)
                    {
                        UpdatePathRuleFragmentPolicy(CreateParentPartPolicy.BuildHierarchyOnImportRoot);
                    }
                    else if (_ImportStrategy == ImportStrategyType.ByUser && !RulesOnImportPartByUser)
                    {
                        UpdatePathRuleFragmentPolicy(CreateParentPartPolicy.BuildHierarchyOnRoot);
                    }
                    else if (_ImportStrategy == ImportStrategyType.ImportPart)
                    {
                        UpdatePathRuleFragmentPolicy(CreateParentPartPolicy.CreateParentPartForRootImportOnly);
                    }
                    else if (_ImportStrategy == ImportStrategyType.ImportPartFile)
                    {
                        UpdatePathRuleFragmentPolicy(CreateParentPartPolicy.AlwaysCreateParentPart);
                    }

                    OnViewModelChanged();
                }
            }
        }

        public PathRuleEditorViewModel CurrentPathRuleViewModel
        {
            get => _CurrentPathRuleViewModel;
            set
            {
                if (Set(ref _CurrentPathRuleViewModel, value))
                {
                    // The null-conditional keeps _CurrentPathRule null when the selection is
                    // cleared, as ExecuteRemoveRule does once the last rule is gone.
                    _CurrentPathRule = _CurrentPathRuleViewModel?.PathRule;
                }
            }
        }

        public bool IsModifiable
        {
            get => _IsModifiable;
            set
            {
                if (Set(ref _IsModifiable, value))
                {
                    // Pushes the new state into each editor, which in turn passes it to its
                    // replacement table.
                    foreach (PathRuleEditorViewModel ruleViewModel in PathRuleModels)
                    {
                        ruleViewModel.IsModifiable = value;
                    }
                }
            }
        }

        public bool RulesOnImportPartByUser
        {
            get => _RulesOnImportPartByUser;
            set
            {
                if (Set(ref _RulesOnImportPartByUser, value))
                {
                    // Changing this flag rewrites the policy only when the strategy is ByUser.
                    if (_ImportStrategy == ImportStrategyType.ByUser)
                    {
                        UpdatePathRuleFragmentPolicy(value ? CreateParentPartPolicy.BuildHierarchyOnImportRoot : CreateParentPartPolicy.BuildHierarchyOnRoot);
                    }
                    OnViewModelChanged();
                }
            }
        }

        public ObservableCollection<PathRuleEditorViewModel> PathRuleModels
        {
            get => _PathRuleModels;
            // A null assignment is replaced with an empty collection; this setter only swaps the
            // list and neither subscribes handlers nor aligns it with the fragment's rules.
            set => _PathRuleModels = value ?? new ObservableCollection<PathRuleEditorViewModel>();
        }

        public PathRuleFragment PathRuleFragment
        {
            get => _PathRuleFragment;
            set
            {
                // Detaches the handler from the outgoing editors and their replacement tables so
                // they can no longer raise ViewModelUpdated once they stop matching the fragment.
                foreach (PathRuleEditorViewModel ruleViewModel in PathRuleModels)
                {
                    ruleViewModel.PropertyChanged -= PathRulesEditorViewModelOnPropertyChanged;
                    ruleViewModel.ReplacementTableViewModel.PropertyChanged -= PathRulesEditorViewModelOnPropertyChanged;
                }

                _PathRuleFragment = value ?? new PathRuleFragment();
                // With equal counts each editor is replaced at its index and keeps its two
                // expander flags, e.g. three editors and a three-rule fragment keep which panels
                // were open; a different count clears the list and every flag starts at its
                // default.
                if (PathRuleModels.Count == _PathRuleFragment.Rules.Count)
                {
                    for (int i = 0; i < PathRuleModels.Count; i++)
                    {
                        PathRuleEditorViewModel newRule = new PathRuleEditorViewModel(_PathRuleFragment.Rules[i], ValueSuggestions, IsModifiable)
                        {
                            IsShowingDefaultValue = PathRuleModels[i].IsShowingDefaultValue,
                            IsShowingReplacementTable = PathRuleModels[i].IsShowingReplacementTable
                        };
                        PathRuleModels[i] = newRule;

                        newRule.PropertyChanged += PathRulesEditorViewModelOnPropertyChanged;
                        newRule.ReplacementTableViewModel.PropertyChanged += PathRulesEditorViewModelOnPropertyChanged;
                    }
                }
                else
                {
                    PathRuleModels.Clear();
                    foreach (PathRule rule in _PathRuleFragment.Rules)
                    {
                        PathRuleEditorViewModel newRule = new PathRuleEditorViewModel(rule, ValueSuggestions, IsModifiable);
                        PathRuleModels.Add(newRule);

                        newRule.PropertyChanged += PathRulesEditorViewModelOnPropertyChanged;
                        newRule.ReplacementTableViewModel.PropertyChanged += PathRulesEditorViewModelOnPropertyChanged;
                    }
                }

                // Re-reads the new fragment's policy so the strategy and flag match it; when this
                // changes either of them it also raises ViewModelUpdated.
                InitUsingUserPathRules(_PathRuleFragment.GetParentPartPolicy());
            }
        }

        /// <summary>
        /// Occurs when view model is updated.
        /// </summary>
        public event EventHandler ViewModelUpdated;

        /// <summary>
        /// Stores the enum member's name as the fragment's Policy string; a value outside the four
        /// handled members leaves Policy unchanged.
        /// </summary>
        private void UpdatePathRuleFragmentPolicy(CreateParentPartPolicy type)
        {
            switch (type)
            {
                case CreateParentPartPolicy.AlwaysCreateParentPart:
                    _PathRuleFragment.Policy = CreateParentPartPolicy.AlwaysCreateParentPart.ToString();
                    break;
                case CreateParentPartPolicy.BuildHierarchyOnRoot:
                    _PathRuleFragment.Policy = CreateParentPartPolicy.BuildHierarchyOnRoot.ToString();
                    break;
                case CreateParentPartPolicy.BuildHierarchyOnImportRoot:
                    _PathRuleFragment.Policy = CreateParentPartPolicy.BuildHierarchyOnImportRoot.ToString();
                    break;
                case CreateParentPartPolicy.CreateParentPartForRootImportOnly:
                    _PathRuleFragment.Policy = CreateParentPartPolicy.CreateParentPartForRootImportOnly.ToString();
                    break;
            }
        }

        private void ExecuteAddRule()
        {
            // Assigning the selection first also sets _CurrentPathRule to the new editor's newly
            // created PathRule, which the fragment then receives, so both lists grow by the same
            // rule at the same index.
            CurrentPathRuleViewModel = new PathRuleEditorViewModel(ValueSuggestions, IsModifiable);
            PathRuleModels.Add(CurrentPathRuleViewModel);
            PathRuleFragment.Rules.Add(_CurrentPathRule);

            CurrentPathRuleViewModel.PropertyChanged += PathRulesEditorViewModelOnPropertyChanged;
            CurrentPathRuleViewModel.ReplacementTableViewModel.PropertyChanged += PathRulesEditorViewModelOnPropertyChanged;

            OnViewModelChanged();
        }

        private void ExecuteRemoveRule(PathRuleEditorViewModel rule)
        {
            // An editor not in the list yields -1, and nothing is removed or raised.
            int index = PathRuleModels.IndexOf(rule);
            if (index < 0)
            {
                return;
            }

            PathRuleModels.Remove(rule);
            // The fragment loses the wrapped rule as well, keeping the two lists aligned.
            PathRuleFragment.Rules.Remove(rule.PathRule);

            rule.PropertyChanged -= PathRulesEditorViewModelOnPropertyChanged;
            rule.ReplacementTableViewModel.PropertyChanged -= PathRulesEditorViewModelOnPropertyChanged;

            // With three rules, removing index 2 selects the new last rule at index 1, while
            // removing index 0 or 1 selects the rule that moved into that index; removing the only
            // rule clears the selection.
            if (PathRuleModels.Count > 0)
            {
                if (index >= PathRuleModels.Count)
                {
                    CurrentPathRuleViewModel = PathRuleModels[index - 1];
                }
                else
                {
                    CurrentPathRuleViewModel = PathRuleModels[index == 0 ? 0 : index];
                }
            }
            else
            {
                CurrentPathRuleViewModel = null;
            }

            OnViewModelChanged();
        }

        /// <summary>
        /// Shared by every editor and its replacement table; only text, default value and mapping
        /// changes are passed on as ViewModelUpdated, while IsModifiable or the expander flags
        /// raise nothing.
        /// </summary>
        private void PathRulesEditorViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // "ReplacementTableCollection" comes from the replacement table view model, which
            // shares this handler and raises it for every change of the rule's value mappings.
            if (propertyChangedEventArgs.PropertyName == nameof(PathRuleEditorViewModel.RuleText) ||
                propertyChangedEventArgs.PropertyName == nameof(PathRuleEditorViewModel.DefaultValue) ||
                propertyChangedEventArgs.PropertyName == "ReplacementTableCollection")
            {
                OnViewModelChanged();
            }
        }

        /// <summary>
        /// ImportStrategy is set before the flag, so for BuildHierarchyOnImportRoot a change to
        /// ByUser may first write BuildHierarchyOnRoot while the flag is still false, and setting
        /// the flag to true then writes BuildHierarchyOnImportRoot; any other policy value leaves
        /// both properties untouched.
        /// </summary>
        private void InitUsingUserPathRules(CreateParentPartPolicy option)
        {
            if (option == CreateParentPartPolicy.CreateParentPartForRootImportOnly)
            {
                ImportStrategy = ImportStrategyType.ImportPart;
                RulesOnImportPartByUser = false;
            }
            else if (option == CreateParentPartPolicy.BuildHierarchyOnImportRoot)
            {
                ImportStrategy = ImportStrategyType.ByUser;
                RulesOnImportPartByUser = true;
            }
            else if (option == CreateParentPartPolicy.BuildHierarchyOnRoot)
            {
                ImportStrategy = ImportStrategyType.ByUser;
                RulesOnImportPartByUser = false;
            }
            else if (option == CreateParentPartPolicy.AlwaysCreateParentPart)
            {
                ImportStrategy = ImportStrategyType.ImportPartFile;
                RulesOnImportPartByUser = false;
            }
        }

        private void OnViewModelChanged()
        {
            // Called from another thread, it re-enters itself synchronously through the dispatcher
            // and returns, so the event is raised once, on the dispatcher's thread.
            if (!_CurrentDispatcher.CheckAccess())
            {
                _CurrentDispatcher.Invoke(OnViewModelChanged);
                return;
            }

            _CurrentDispatcher.Invoke(() => ViewModelUpdated?.Invoke(this, EventArgs.Empty));
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // InsertIndex counts positions before the dragged item leaves the list, so a later
            // target shifts down by one: dragging index 1 to insert index 3 yields 2, while insert
            // index 1 or 2 yields 1, which is no move and shows no insert adorner.
            int sourceIndex = dropInfo.DragInfo.SourceIndex;
            int targetIndex = dropInfo.InsertIndex;
            if (targetIndex > sourceIndex)
            {
                targetIndex--;
            }

            if (targetIndex != sourceIndex)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            int sourceIndex = dropInfo.DragInfo.SourceIndex;
            int targetIndex = dropInfo.InsertIndex;
            if (targetIndex > sourceIndex)
            {
                targetIndex--;
            }

            if (targetIndex != sourceIndex)
            {
                // Both lists move the same indices, so editor i still wraps rule i.
                PathRuleModels.Move(sourceIndex, targetIndex);
                PathRuleFragment.Rules.Move(sourceIndex, targetIndex);
                OnViewModelChanged();
            }
        }
    }
}
