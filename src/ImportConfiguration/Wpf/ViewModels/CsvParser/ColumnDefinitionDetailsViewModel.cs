using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
	/// <summary>
	/// One column definition of the custom CSV layout; the property grid edits its model directly.
	/// </summary>
	public class ColumnDefinitionDetailsViewModel : ViewModelBase<ColumnDefinitionConfiguration>
	{
		public ColumnDefinitionDetailsViewModel(ColumnDefinitionConfiguration model) : base(model)
		{
		}

		/// <summary>The column's kind; the column list groups and sorts by it.</summary>
		public ColumnDefinitionType SelectedColumnDefinitionType
		{
			get => Model.ColumnDefinitionType;
			set
			{
				if (Model.ColumnDefinitionType == value)
					return;
				Model.ColumnDefinitionType = value;
				RaisePropertyChanged();
			}
		}
	}
}
