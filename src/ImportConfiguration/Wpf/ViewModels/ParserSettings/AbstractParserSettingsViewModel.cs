/*
 * Holds the list of groups shown on a parser settings screen and sets the order in which that
 * screen is built. The base constructor calls Init. Init stores the import options, configuration
 * and catalogs, creates an empty group list, an observer bound to this instance, and a factory
 * that shares that observer. It then calls the derived SetParserOptions. Each derived constructor
 * next calls CreateParserSettings, which adds groups through CreateParserSettingGroup, includes
 * the common groups and ends with SortGroups.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.Factories;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public abstract class AbstractParserSettingsViewModel : ViewModelBase
    {
        private List<ParserSettingGroup> _Groups;

        private bool _HasChangedSettings;
        protected ImportOptionsBase ImportOptions;

        protected Configuration Configuration;
        protected CatalogCollection CatalogCollection;

        /// <summary>
        /// Created in Init with this instance. The factory gets the same observer, and every group
        /// made by CreateParserSettingGroup is registered with it.
        /// </summary>
        protected ParserSettingGroupObserver GroupObserver;

        protected OptionsViewModelFactory OptionsViewModelFactory;

        public List<ParserSettingGroup> Groups
        {
            get { return _Groups; }
            set { Set(ref _Groups, value); }
        }

        public bool HasChangedSettings
        {
            get { return _HasChangedSettings; }
            set { Set(ref _HasChangedSettings, value); }
        }

        protected AbstractParserSettingsViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
        {
            Init(importOptions, configuration, catalogCollection);
        }

        /// <summary>
        /// Sets the flag on this view model and on each group now in Groups. A group added later
        /// keeps its own value.
        /// </summary>
        public void SetHasChangedParserSettings(bool value)
        {
            HasChangedSettings = value;

            foreach (var parserSettingGroup in Groups)
                parserSettingGroup.HasChangedSettings = value;
        }

        public void SortGroups()
        {
            // Uses the default comparer of ParserSettingGroup, so the final order comes from that
            // comparison and not from the order of creation. List.Sort is not stable, so groups
            // that compare equal may change places.
            Groups.Sort();
        }

        public void CreateAndAddCommonParserSettingsViews()
        {
            // The merging view model and the catalogs view model both receive the same
            // MergeOptions property.
            CreateParserSettingGroup(ParserSettingsGroupNames.ImportMerging).Add(OptionsViewModelFactory.CreateMergeOptionsViewModel(ImportOptions.MergeOptions, Configuration));
            CreateParserSettingGroup(ParserSettingsGroupNames.CatalogsOptions).Add(OptionsViewModelFactory.CreateCatalogsOptionsViewModel(ImportOptions.MergeOptions, CatalogCollection));
            CreateParserSettingGroup(ParserSettingsGroupNames.Comment).Add(OptionsViewModelFactory.CreateCommentViewModel(ImportOptions.CommentFragment));
        }

        public ParserSettingGroup CreateParserSettingGroup(ParserSettingsGroupNames groupName)
        {
            // Nothing checks for an existing group with this name. Each call appends a new group
            // and registers it with the observer.
            var newGroup = new ParserSettingGroup(groupName);
            Groups.Add(newGroup);

            GroupObserver.RegisterGroup(newGroup);

            return newGroup;
        }

        public abstract void CreateParserSettings();
        protected abstract void SetParserOptions(ImportOptionsBase importOptions);

        /// <summary>
        /// Init is public and can run again. Each call replaces Groups, the observer and the
        /// factory with new ones, so Groups stays empty until CreateParserSettings runs again.
        /// </summary>
        public void Init(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
        {
            HasChangedSettings = false;

            ImportOptions = importOptions;

            Configuration = configuration;
            CatalogCollection = catalogCollection;
            Groups = new List<ParserSettingGroup>();
            GroupObserver = new ParserSettingGroupObserver(this);
            OptionsViewModelFactory = new OptionsViewModelFactory(GroupObserver);

            // This runs last so that the derived class sees the stored options. When Init is
            // called from the base constructor, the body of the derived constructor has not run
            // yet.
            SetParserOptions(importOptions);
        }
    }
}
