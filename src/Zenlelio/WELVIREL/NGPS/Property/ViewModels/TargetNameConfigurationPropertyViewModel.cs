/*
 * Property-grid view model for TargetNameConfiguration values. An editor for the name type and an
 * editor for the fixed value both read from and write to all selected configurations. The fixed
 * value editor is flagged visible when any selected configuration uses FixedValue, and copy and
 * paste carry the type and the fixed value through the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels {
	public class TargetNameConfigurationPropertyViewModel : PropertyViewModelBase<TargetNameConfiguration> {
		private bool _ShowFixedValue;

		public TargetNameConfigurationPropertyViewModel(IPropertyConnector<TargetNameConfiguration> model, [CanBeNull] IPropertyMetadata metadata = null)
			: base(model, metadata) {

			// The setter fans the chosen NameType out to every selected configuration; the getter
			// yields one type per configuration.
			TypeProperty = new EnumPropertyViewModel(
				new UniversalPropertyConnector<NameType, TargetNameConfiguration>(
					_ => model.Values.Select(config => config.Type),
					(_, type) => model.Values.ForEach(config => config.Type = type),
					this.Model
				),
				new EnumPropertyMetadataAttribute() {
					ResourceType = typeof(NameType)
				}
			);

			FixedValueProperty = new StringPropertyViewModel(
				new UniversalPropertyConnector<string, TargetNameConfiguration>(
					_ => model.Values.Select(config => config.FixedValue),
					(_, fixedValue) => model.Values.ForEach(config => config.FixedValue = fixedValue),
					this.Model
				)
			);
			this.Refresh();
		}

		public bool ShowFixedValue {
			get => _ShowFixedValue;
			set => Set(ref _ShowFixedValue, value);
		}

		public EnumPropertyViewModel TypeProperty { get; }
		public StringPropertyViewModel FixedValueProperty { get; }

		protected override void RefreshRequested() {
			// Any, not All: with a mixed selection the fixed value editor stays visible.
			this.ShowFixedValue = this.Model.Values.Any(config => config.Type == NameType.FixedValue);
		}

		protected override void CommandsRequested(IList<CommandInfo> commands) {
			commands.Add(new CommandInfo(CommandInfo.Rules.AlwaysEnabled, CanCopy));
			commands.Add(new CommandInfo(CommandInfo.Rules.PasteRequiresEnabled, CanPaste));
		}

		/// <summary>
		/// Requires an enum plus a string on the clipboard. A null string becomes empty, and a
		/// missing enum value skips the assignment, leaving the model unchanged.
		/// </summary>
		private bool CanPaste(bool performExecute) {
			var hasData = SerializableClipboardHelper.HasEnum(typeof(NameType)) && SerializableClipboardHelper.HasDataFor<string>();
			if(hasData && performExecute) {
				try {
					var nameType = SerializableClipboardHelper.GetEnum<NameType>();
					var fixedValue = SerializableClipboardHelper.GetData<string>() ?? string.Empty;
					if(nameType.HasValue) {
						this.Model.Value = new TargetNameConfiguration(nameType.Value, fixedValue);
					}
				} catch(Exception) { }
			}
			return hasData;
		}

		/// <summary>
		/// A null FixedValue is stored as an empty string, so the pair written always matches the
		/// enum-plus-string shape that CanPaste checks for.
		/// </summary>
		private bool CanCopy(bool performExecute) {
			var canCopy = this.Model.Value != null;
			if(canCopy && performExecute) {
				using(var container = SerializableClipboardHelper.StoreMultipleObjects()) {
					container.AddEnum(this.Model.Value.Type);
					container.Add(this.Model.Value.FixedValue ?? string.Empty);
				}
			}
			return canCopy;
		}
	}
}
