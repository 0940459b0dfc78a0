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

	/// <summary>A column whose cells come from the row by cellSelector, and whose shown value from the cell by valueSelector.</summary>
	public class TableColumnViewModel : DataGridColumnViewModel {
		/// <summary>Shows the cell itself.</summary>
		public static Func<object, object> DefaultExtractor { get; } = cell => cell;

		public TableColumnViewModel(string id, string header, TableColumnType type, Func<object, object> extractor, Func<object, object> cellSelector, Func<object, object> valueSelector, Delegate styleSelector)
			: base(id, header) {
			Type = type;
			Extractor = extractor ?? DefaultExtractor;
			CellSelector = cellSelector;
			ValueSelector = valueSelector;
			StyleSelector = styleSelector;
		}

		public TableColumnType Type { get; }
		public Func<object, object> Extractor { get; }
		public Func<object, object> CellSelector { get; }
		public Func<object, object> ValueSelector { get; }
		public Delegate StyleSelector { get; }

		public object GetValue(object row) {
			var cell = CellSelector != null ? CellSelector(row) : row;
			return ValueSelector != null ? ValueSelector(Extractor(cell)) : Extractor(cell);
		}
	}
}
