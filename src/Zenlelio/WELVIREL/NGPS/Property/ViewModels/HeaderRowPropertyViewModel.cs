/*
 * Property-grid view model that edits ColumnHeaderRowConfiguration values, possibly several
 * selected at once. Two child view models, one for the row type and one for the custom row number,
 * read from and write to every selected configuration through connectors. RefreshRequested
 * recomputes whether the number editor is shown, and the copy and paste commands move the type and
 * number through the clipboard as an enum followed by a string.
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
	public class HeaderRowPropertyViewModel : PropertyViewModelBase<ColumnHeaderRowConfiguration> {
		private bool _ShowCustomHeaderRowNumber;

		public HeaderRowPropertyViewModel(IPropertyConnector<ColumnHeaderRowConfiguration> model, [CanBeNull] IPropertyMetadata metadata = null)
			: base(model, metadata) {

			// The getter yields one type per selected configuration; the setter writes the chosen
			// type into all of them, so a multi-selection edit applies to every entry.
			TypeProperty = new ColumnHeaderTypePropertyViewModel(
				new UniversalPropertyConnector<ColumnHeaderRowType, ColumnHeaderRowConfiguration>(
					_ => model.Values.Select(config => config.Type),
					(_, type) => model.Values.ForEach(config => config.Type = type),
					this.Model
				),
				new EnumPropertyMetadataAttribute() {
					ResourceType = typeof(ColumnHeaderRowType)
				}
			);

			// MinValue 1 limits the editor to row numbers of 1 or above.
			CustomHeaderRowNumberProperty = new NumericValuePropertyViewModel(
				new UniversalPropertyConnector<int, ColumnHeaderRowConfiguration>(
					_ => model.Values.Select(config => config.CustomRowNumber),
					(_, customNumber) => model.Values.ForEach(config => config.CustomRowNumber = customNumber),
					this.Model
				),
				new NumericPropertyMetadataAttribute() {
					MinValue = 1,
				}
			);
			this.Refresh();
		}

		/// <summary>
		/// Any, not All: one Custom entry among three selected configurations is enough to show the
		/// number editor.
		/// </summary>
		protected override void RefreshRequested() {
			this.ShowCustomHeaderRowNumber = this.Model.Values.Any(config => config.Type == ColumnHeaderRowType.Custom);
		}

		protected override void CommandsRequested(IList<CommandInfo> commands) {
			commands.Add(new CommandInfo(CommandInfo.Rules.AlwaysEnabled, CanCopy));
			commands.Add(new CommandInfo(CommandInfo.Rules.PasteRequiresEnabled, CanPaste));
		}

		/// <summary>
		/// Paste is offered only when the clipboard holds both the enum and a string. On execute,
		/// text that fails Int32.TryParse leaves the model unchanged, and exceptions are swallowed.
		/// </summary>
		private bool CanPaste(bool performExecute) {
			var hasData = SerializableClipboardHelper.HasEnum(typeof(ColumnHeaderRowType)) && SerializableClipboardHelper.HasDataFor<string>();
			if(hasData && performExecute) {
				try {
					var type = SerializableClipboardHelper.GetEnum<ColumnHeaderRowType>();
					var customRowNumber = SerializableClipboardHelper.GetData<string>();
					if(!customRowNumber.IsNullOrEmpty() && Int32.TryParse(customRowNumber, out int customRowNumberValue)) {
						this.Model.Value = new ColumnHeaderRowConfiguration(type.Value, customRowNumberValue);
					}
				} catch(Exception) { }
			}
			return hasData;
		}

		/// <summary>
		/// Copy needs a current Model.Value and stores the type, then the row number as text, which
		/// is the pair and order CanPaste reads back.
		/// </summary>
		private bool CanCopy(bool performExecute) {
			var canCopy = this.Model.Value != null;
			if(canCopy && performExecute) {
				using(var container = SerializableClipboardHelper.StoreMultipleObjects()) {
					container.AddEnum(this.Model.Value.Type);
					container.Add(this.Model.Value.CustomRowNumber.ToString());
				}
			}
			return canCopy;
		}

		public ColumnHeaderTypePropertyViewModel TypeProperty { get; }
		public NumericValuePropertyViewModel CustomHeaderRowNumberProperty { get; }

		public bool ShowCustomHeaderRowNumber {
			get => _ShowCustomHeaderRowNumber;
			set => Set(ref _ShowCustomHeaderRowNumber, value);
		}
	}
}
