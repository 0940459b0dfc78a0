// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views): the host's window listing a MeasurementValuesViewModel's measured values, one row per value, read-only.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views {
	public class MeasurementValuesView : Window {
		public MeasurementValuesView() {
			Title = "Measurement values";
			Width = 600;
			Height = 400;
			var grid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = false, Margin = new Thickness(4) };
			foreach (var column in new[] { "Time", "Characteristic", "Value" })
				grid.Columns.Add(new DataGridTextColumn { Header = column, Binding = new Binding(column) });
			DataContextChanged += (sender, e) => grid.ItemsSource = (e.NewValue as MeasurementValuesViewModel)?.Measurements
				.SelectMany(measurement => (measurement.Characteristics ?? new DataCharacteristic[0]).Select(value => new {
					Time = measurement.GetAttributeValue(AttributeIndex.Date),
					Characteristic = value.Path?.ToString(),
					Value = value.Value?.GetAttributeValue(AttributeIndex.Value)
				})).ToList();
			var close = new Button { Content = "Close", IsCancel = true, MinWidth = 75, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
			var panel = new DockPanel();
			DockPanel.SetDock(close, Dock.Bottom);
			panel.Children.Add(close);
			panel.Children.Add(grid);
			Content = panel;
		}
	}
}
