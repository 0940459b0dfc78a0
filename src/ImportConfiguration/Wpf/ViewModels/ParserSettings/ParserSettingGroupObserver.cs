/*
 * Tracks which settings groups the user has edited. Groups are added with RegisterGroup. The
 * OnPropertyChanged methods are handlers with event-handler signatures, each for one kind of
 * editor view model. Each handler filters out property names that do not count as edits and
 * otherwise calls RaiseChangedSettings with the sender. RaiseChangedSettings finds the first
 * registered group that contains the sender and sets HasChangedSettings to true on that group and
 * on the owning settings view model. Nothing here sets either flag back to false. A sender that
 * belongs to no registered group leaves both flags untouched.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public class ParserSettingGroupObserver
    {
        /// <summary>
        /// The owning settings view model, whose HasChangedSettings flag is raised together with
        /// the group's flag.
        /// </summary>
        readonly AbstractParserSettingsViewModel _ParserSettings;
        /// <summary>
        /// Kept in registration order, and duplicates are allowed. A view model is only matched to
        /// groups registered before its change arrives.
        /// </summary>
        readonly List<ParserSettingGroup>        _RegisteredGroups = new List<ParserSettingGroup>();

        public ParserSettingGroupObserver(AbstractParserSettingsViewModel parserSettings)
        {
            _ParserSettings = parserSettings;
        }

        public void RegisterGroup(ParserSettingGroup group)
        {
            _RegisteredGroups.Add(group);
        }

        /// <summary>
        /// This is a blacklist, so any other property name counts as an edit. That includes a null
        /// PropertyName, which equals none of the three excluded names.
        /// </summary>
        public void MergeOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(MergeOptionsViewModel.ExtendExistingMeasurementsSummary))
                return;
            if (propertyChangedEventArgs.PropertyName == nameof(MergeOptionsViewModel.IsModifiable))
                return;
            if (propertyChangedEventArgs.PropertyName == nameof(MergeOptionsViewModel.ExtendExistingMeasurementsKeysIsChanging))
                return;

            RaiseChangedSettings(sender);
        }

        public void MappingViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // This is a whitelist: only the three named properties count. A null PropertyName
            // matches none of them and is therefore ignored.
            if (propertyChangedEventArgs.PropertyName != nameof(MappingViewModel.MappingEntries)
                && propertyChangedEventArgs.PropertyName != nameof(MappingViewModel.UseAutomap)
                && propertyChangedEventArgs.PropertyName != nameof(MappingViewModel.MappingFragment))
                return;

            RaiseChangedSettings(sender);
        }

        public void CatalogsOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Changing the selected catalog is treated as navigation, not as an edit.
            if (propertyChangedEventArgs.PropertyName == nameof(CatalogsOptionsViewModel.CurrentCatalog))
                return;

            // Every other property name is an edit, including a null PropertyName.
            RaiseChangedSettings(sender);
        }

        public void AttributeFallbackValuesViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // This is a whitelist with a single entry. A change to any other property, or a null
            // PropertyName, is ignored.
            if (propertyChangedEventArgs.PropertyName != nameof(AttributeFallbackValuesViewModel.AttributeFallbackValuesCollection))
                return;

            RaiseChangedSettings(sender);
        }

        /// <summary>
        /// The argument is a plain EventArgs, so no property name is available and every raised
        /// event marks the group as changed.
        /// </summary>
        public void PathRulesControlViewModelOnPropertyChanged(object sender, System.EventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        public void CustomExtensionMappingViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a replacement of ReplacementTableViewModel counts. Other property changes, and
            // a null PropertyName, are ignored.
            if (args.PropertyName != nameof(CustomExtensionMappingViewModel.ReplacementTableViewModel))
                return;

            RaiseChangedSettings(sender);
        }

        public void DmoParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        public void EncodingParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        public void ExtendedParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        public void FaroTxtParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        public void ConcatenationViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // IsModifiable changes are ignored. Every other property name, null included, counts
            // as an edit.
            if (args.PropertyName == nameof(ConcatenationViewModel.IsModifiable))
                return;

            RaiseChangedSettings(sender);
        }

        public void CsvParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(CsvParserOptionsViewModel.IsModifiable))
                return;

            RaiseChangedSettings(sender);
        }

        public void InlParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        public void InsParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        public void HolosEvlelixParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        /// <summary>
        /// Typed as EventArgs, so there is no filtering and every event counts.
        /// </summary>
        public void MetrologParserOptionsViewModel_OnPropertyChanged(object sender, System.EventArgs propertyChangedEventArgs)
        {
            RaiseChangedSettings(sender);
        }

        public void WeldetroParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        public void QdbImageParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        public void TruncationParserOptionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RaiseChangedSettings(sender);
        }

        public void CommentViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only IsModifiable is excluded. Everything else, including a null PropertyName, sets
            // the flags.
            if (propertyChangedEventArgs.PropertyName == nameof(CommentViewModel.IsModifiable))
                return;

            RaiseChangedSettings(sender);
        }

        /// <summary>
        /// Takes EventArgs and flags on every event.
        /// </summary>
        public void ExternalToolsViewModel_OnPropertyChanged(object sender, System.EventArgs e)
        {
            RaiseChangedSettings(sender);
        }

        public void MandatoryFieldsViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            RaiseChangedSettings(sender);
        }

        /// <summary>
        /// Searches groups in registration order and returns the first group whose FindViewModel
        /// gives a non-null result. If a view model sits in two groups, only the earlier-registered
        /// group is ever flagged. Returns null when no group holds it.
        /// </summary>
        public ParserSettingGroup FindGroupByViewModel(object viewModel)
        {
            foreach (ParserSettingGroup group in _RegisteredGroups)
            {
                if (group.FindViewModel(viewModel) != null)
                    return group;
            }

            return null;
        }

        public void RaiseChangedSettings(object viewModel)
        {
            ParserSettingGroup parserSettingGroup = FindGroupByViewModel(viewModel);

            // For an unknown sender, neither flag changes, so edits from view models outside
            // registered groups are never reported.
            if (parserSettingGroup != null)
            {
                // The group's flag and the owner's flag are always raised together. For example,
                // an edit inside the Mapping group sets Mapping's flag and the overall flag, while
                // the other groups' flags stay as they were.
                parserSettingGroup.HasChangedSettings = true;
                _ParserSettings.HasChangedSettings      = true;
            }
        }
    }
}
