// Stand-in for the maker's UI controls library (Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid): column descriptions for a data grid bound to row view models.
using System;
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid {
	public enum TableColumnType {
		Default
	}

	public abstract class DataGridColumnViewModel {
		protected DataGridColumnViewModel(string name, string header) {
			Name = name;
			Header = header;
		}

		public string Name { get; }
		public string Header { get; }
	}

	/// <summary>A column whose cells are selected from each row, their values from the cells, shown as text with a style per cell.</summary>
	public class TableColumnViewModel : DataGridColumnViewModel {
		/// <summary>Shows a value as its string.</summary>
		public static readonly Func<object, string> DefaultExtractor = value => value?.ToString();

		public TableColumnViewModel(string name, string header, TableColumnType columnType, Func<object, string> extractor,
			Func<object, object> cellSelector, Func<object, object> valueSelector, Func<object, Style> styleSelector) : base(name, header) {
			ColumnType = columnType;
			Extractor = extractor ?? DefaultExtractor;
			CellSelector = cellSelector;
			ValueSelector = valueSelector;
			StyleSelector = styleSelector;
		}

		public TableColumnType ColumnType { get; }
		public Func<object, string> Extractor { get; }
		public Func<object, object> CellSelector { get; }
		public Func<object, object> ValueSelector { get; }
		public Func<object, Style> StyleSelector { get; }

		/// <summary>The text of this column in the row.</summary>
		public string GetText(object row) {
			var cell = CellSelector(row);
			return Extractor(cell == null ? null : ValueSelector(cell));
		}
	}
}
