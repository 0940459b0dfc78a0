using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
	/// <summary>
	/// One cell of the CSV preview table with its highlight state. Cells are chained in file order
	/// through <see cref="Next"/>.
	/// </summary>
	public class CsvCellViewModel : ViewModelBase<CsvCell>
	{
		private CellType _CellType;

		public CsvCellViewModel(CsvCell model) : base(model)
		{
		}

		public string Value => Model?.Value;

		public CellType CellType
		{
			get => _CellType;
			set => Set(ref _CellType, value);
		}

		/// <summary>The cell that follows this one in the file, or null for the last cell.</summary>
		public CsvCellViewModel Next { get; set; }

		/// <summary>
		/// The style of a preview cell: its background shows the cell's highlight state.
		/// </summary>
		public static Style GetStyle(object cell)
		{
			var style = new Style(typeof(DataGridCell));
			Brush background = GetBackground((cell as CsvCellViewModel)?.CellType ?? CellType.Default);
			if (background != null)
				style.Setters.Add(new Setter(Control.BackgroundProperty, background));
			return style;
		}

		private static Brush GetBackground(CellType cellType)
		{
			switch (cellType)
			{
				case CellType.Keyword:
					return Brushes.LightSkyBlue;
				case CellType.Measurement:
					return Brushes.LightGreen;
				case CellType.Selection:
					return Brushes.Orange;
				default:
					return null;
			}
		}
	}
}
