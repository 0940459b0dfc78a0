/*
 * Edits a column configuration as two child editors, one for the selection type enum and one for
 * the string value. Each child connector reads from all of the model's values and writes to every
 * one of them, so a multi-selection is edited together. Copy and paste move both parts through the
 * clipboard as a pair. The help text shown beside the editor follows the current selection type.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;
using System;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public class ColumnConfigurationPropertyViewModel : PropertyViewModelBase<ColumnConfiguration>
    {
        #region Ctors

        public ColumnConfigurationPropertyViewModel(IPropertyConnector<ColumnConfiguration> model,
                                                       [CanBeNull] IPropertyMetadata metadata = null)
          : base(model, metadata)
        {
            // Localized names for the enum entries are looked up on the ColumnSelectionType type
            // itself.
            SelectionTypeProperty = new EnumPropertyViewModel(
                  new UniversalPropertyConnector<ColumnSelectionType, ColumnConfiguration>(
                  _ => model.Values.Select(config => config.SelectionType),
                  (_, selectionType) => model.Values.ForEach(config => config.SelectionType = selectionType),
                  model),
                  new EnumPropertyMetadataAttribute()
                  {
                      ResourceType = typeof(ColumnSelectionType)
                  });
            // With OnDemand commit, the typed text is written to the models only when a commit is
            // requested, not on every keystroke.
            ValueProperty = new StringPropertyViewModel(new UniversalPropertyConnector<string, ColumnConfiguration>(
                    _ => model.Values.Select(config => config.Value),
                    (_, value) => model.Values.ForEach(config => config.Value = value),
                    model),
                    new StringPropertyMetadataAttribute()
                    {
                        CommitBehavior = CommitBehavior.OnDemand,
                    });

            // Called here so the help text matches the initial selection type as soon as the
            // editor is built.
            Refresh();
        }

        #endregion

        #region Properties

        public EnumPropertyViewModel SelectionTypeProperty { get; }

        public StringPropertyViewModel ValueProperty { get; }

        #endregion

        #region Commands

        /// <summary>
        /// Each delegate serves both as a check and as the action: with performExecute false it
        /// only reports availability, and with true it also acts.
        /// </summary>
        protected override void CommandsRequested(IList<CommandInfo> commands)
        {
            commands.Add(new CommandInfo(CommandInfo.Rules.CanExecute, CanCopy));
            commands.Add(new CommandInfo(CommandInfo.Rules.CanWrite, CanPaste));
        }

        #endregion

        /// <summary>
        /// Pasting is offered only when the clipboard holds both a ColumnSelectionType enum and a
        /// string. A failure while reading the clipboard leaves the model unchanged, and hasData is
        /// still returned.
        /// </summary>
        private bool CanPaste(bool performExecute)
        {
            bool hasData = SerializableClipboardHelper.HasEnum(typeof(ColumnSelectionType)) &&
                SerializableClipboardHelper.HasDataFor<string>();

            if (hasData && performExecute)
            {
                try
                {
                    ColumnSelectionType? selectionType = SerializableClipboardHelper.GetEnum<ColumnSelectionType>();
                    // A null string is turned into an empty value, so the pasted configuration
                    // never carries a null Value.
                    string value = SerializableClipboardHelper.GetData<string>() ?? string.Empty;
                    if (selectionType != null)
                    {
                        Model.Value = new ColumnConfiguration(selectionType.Value, value);
                    }
                }
                catch (Exception)
                {
                }
            }
            return hasData;
        }

        /// <summary>
        /// Copying is offered whenever a configuration is present. Both parts are stored in one
        /// clipboard container, and a null Value stores only the enum.
        /// </summary>
        private bool CanCopy(bool performExecute)
        {
            bool isExecuteable = Model.Value != null;
            if (isExecuteable && performExecute)
            {
                using (SerializableClipboardHelper.IContainer storage = SerializableClipboardHelper.StoreMultipleObjects())
                {
                    storage.AddEnum(Model.Value.SelectionType);
                    if (Model.Value.Value != null)
                    {
                        storage.Add(Model.Value.Value);
                    }
                }
            }
            return isExecuteable;
        }

        #region Methods

        /// <summary>
        /// Shows help only for the column-number and header-cell selection types. Any other type,
        /// or a missing configuration, clears the help.
        /// </summary>
        protected override void RefreshRequested()
        {
            switch (Model.Value?.SelectionType)
            {
                case ColumnSelectionType.ColumnNumber:
                    EditorInfo = EditorInfo.Help(
                        ResourceHelper.Get<ColumnConfigurationPropertyViewModel>("NumberInfoTitle"),
                        ResourceHelper.Get<ColumnConfigurationPropertyViewModel>("NumberInfoDescription"));
                    break;
                case ColumnSelectionType.HeaderRowCellContent:
                    EditorInfo = EditorInfo.Help(
                        ResourceHelper.Get<ColumnConfigurationPropertyViewModel>("HeaderInfoTitle"),
                        ResourceHelper.Get<ColumnConfigurationPropertyViewModel>("HeaderInfoDescription"));
                    break;
                default:
                    EditorInfo = null;
                    break;
            }
        }

        #endregion
    }
}
