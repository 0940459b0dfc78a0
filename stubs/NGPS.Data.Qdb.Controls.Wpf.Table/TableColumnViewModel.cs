// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table): column descriptions of the WPF data tables.
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table {
	public enum TableColumnType {
		Default
	}

	public class DataGridColumnViewModel {
		public DataGridColumnViewModel(string id, string header) {
			Id = id;
			Header = header;
		}

		public string Id { get; }
		public string Header { get; }
	}

	/// <summary>A column whose cells come from the row by cellSelector, their values by valueSelector, shown as text by the extractor, styled per cell by styleSelector.</summary>
	public class TableColumnViewModel : DataGridColumnViewModel {
		/// <summary>Shows a value as its text.</summary>
		public static Func<object, string> DefaultExtractor { get; } = value => value?.ToString();

		public TableColumnViewModel(string id, string header, TableColumnType type, Func<object, string> extractor, Func<object, object> cellSelector, Func<object, object> valueSelector, Delegate styleSelector)
			: base(id, header) {
			Type = type;
			Extractor = extractor ?? DefaultExtractor;
			CellSelector = cellSelector;
			ValueSelector = valueSelector;
			StyleSelector = styleSelector;
		}

		public TableColumnType Type { get; }
		public Func<object, string> Extractor { get; }
		public Func<object, object> CellSelector { get; }
		public Func<object, object> ValueSelector { get; }
		public Delegate StyleSelector { get; }

		/// <summary>The text of this column in the row.</summary>
		public string GetText(object row) {
			var cell = CellSelector != null ? CellSelector(row) : row;
			return Extractor(cell == null || ValueSelector == null ? cell : ValueSelector(cell));
		}
	}
}
