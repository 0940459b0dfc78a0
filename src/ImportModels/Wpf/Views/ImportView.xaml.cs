using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

// ReSharper disable once CheckNamespace
namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.Views
{
	/// <summary>
	/// Interaction logic for ImportView.xaml
	/// </summary>
	public partial class ImportView
	{
		/// <summary>
		///   Gets or sets the preferences items.
		/// </summary>
		/// <value>The preferences items.</value>
		public ICollection<MenuItem> PreferencesItems
		{
			get => (ICollection<MenuItem>) this.GetValue(PreferencesItemsProperty);
			set => this.SetValue(PreferencesItemsProperty, value);
		}

		/// <summary>
		/// The preferences items property.
		/// </summary>
		public static readonly DependencyProperty PreferencesItemsProperty = DependencyProperty.Register(nameof(PreferencesItems), typeof(ICollection<MenuItem>), typeof(ImportView), new PropertyMetadata(default(ICollection<MenuItem>)));

		/// <summary>
		/// The is updated item selected property.
		/// </summary>
		static readonly DependencyProperty IsUpdatedItemSelectedProperty = DependencyProperty.Register(nameof(IsUpdatedItemSelected), typeof(bool), typeof(ImportView), new FrameworkPropertyMetadata(false, IsUpdatedItemSelectedPropertyChangedCallback));

		/// <summary>
		/// Gets or sets a value indicating whether this instance [is updated item selected].
		/// </summary>
		/// <value><c>true</c> if this instance is updated item selected; otherwise, <c>false</c>.</value>
		private bool IsUpdatedItemSelected
		{
			get { return (bool) this.GetValue(IsUpdatedItemSelectedProperty); }
			set { this.SetValue(IsUpdatedItemSelectedProperty, value); }
		}

		/// <summary>
		/// Is called when [is updated item selected property changed].
		/// </summary>
		/// <param name="dependencyObject">The dependency object.</param>
		/// <param name="dependencyPropertyChangedEventArgs">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
		static void IsUpdatedItemSelectedPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// WPF runs this only when the value changes, so with the default of false the column
			// keeps its XAML visibility until the bound value first becomes true.
			bool b = (bool) dependencyPropertyChangedEventArgs.NewValue;
			if (b)
			{
				// ReSharper disable once PossibleNullReferenceException
				((ImportView) dependencyObject)._NewValueColumn.Visibility = Visibility.Visible;
			}
			else
			{
				// ReSharper disable once PossibleNullReferenceException
				((ImportView) dependencyObject)._NewValueColumn.Visibility = Visibility.Collapsed;
			}
		}
		
		/// <summary>
		/// The is existing item selected property.
		/// </summary>
		static readonly DependencyProperty IsExistingItemSelectedProperty = DependencyProperty.Register(nameof(IsExistingItemSelected), typeof(bool), typeof(ImportView), new FrameworkPropertyMetadata(false, IsExistingItemSelectedPropertyChangedCallback));

		/// <summary>
		/// Gets or sets a value indicating whether this instance [is existing item selected].
		/// </summary>
		/// <value><c>true</c> if this instance is existing item selected; otherwise, <c>false</c>.</value>
		private bool IsExistingItemSelected
		{
			get { return (bool) this.GetValue(IsExistingItemSelectedProperty); }
			set { this.SetValue(IsExistingItemSelectedProperty, value); }
		}

		/// <summary>
		/// Is called when [is existing item selected property changed].
		/// </summary>
		/// <param name="dependencyObject">The dependency object.</param>
		/// <param name="dependencyPropertyChangedEventArgs">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
		static void IsExistingItemSelectedPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// WPF runs this only when the value changes, so with the default of false the column
			// keeps its XAML visibility until the bound value first becomes true.
			bool b = (bool) dependencyPropertyChangedEventArgs.NewValue;
			if (b)
			{
				// ReSharper disable once PossibleNullReferenceException
				((ImportView) dependencyObject)._OldValueColumn.Visibility = Visibility.Visible;
			}
			else
			{
				// ReSharper disable once PossibleNullReferenceException
				((ImportView) dependencyObject)._OldValueColumn.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImportView" /> class.
		/// </summary>
		public ImportView()
		{
			this.InitializeComponent();
			// These paths resolve against the DataContext, so they take effect only once the
			// factory assigns the view model after construction.
			this.SetBinding(IsExistingItemSelectedProperty, new Binding("PreviewViewModel.IsExistingItemSelected"));
			this.SetBinding(IsUpdatedItemSelectedProperty, new Binding("PreviewViewModel.IsUpdatedItemSelected"));
			this.SetBinding(PreferencesItemsProperty, new Binding("FormatSettingsViewModels"));
			this.DataContextChanged += this.ImportView_OnDataContextChanged;
		}

		/// <summary>
		/// The view side of the view model's messenger: long-running work runs to its end before Send
		/// returns (the view model reads its results right after), forms are shown modally, and a close
		/// request closes the window.
		/// </summary>
		private void ImportView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(e.NewValue is ViewModels.ImportViewModel viewModel))
				return;

			viewModel.ViewMessenger.Register<DoLongRunningMethodMessage>(this, message => message.Method(new TaskNotifier(), new CancelEventArgs()));
			viewModel.ViewMessenger.Register<ShowWindowsFormMessage>(this, message => message.Callback?.Invoke(message.Form, message.Form.ShowDialog()));
			viewModel.ViewMessenger.Register<CloseViewMessage>(this, message => this.Close());
			// The views it requests (invalid strings, change log) and its file dialog; the close request stays with the line above.
			ViewMessageReceiver.Attach(viewModel.ViewMessenger, this);
			// The preview's own requests (all measurement values).
			ViewMessageReceiver.Attach(viewModel.PreviewViewModel.ViewMessenger, this);
		}

		/// <summary>
		///   Occurs when the window's size changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="SizeChangedEventArgs" /> instance containing the event data.</param>
		// ReSharper disable once UnusedMember.Local
		private void ImportView_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Only a first column with a fixed pixel width is adjusted; Star or Auto widths
			// already follow the window, and an empty column list would make the index below fail.
			if (this._MainGrid.ColumnDefinitions.Count == 0 || !this._MainGrid.ColumnDefinitions[0].Width.IsAbsolute)
			{
				return;
			}

			// The space left beside _WindowContent is taken as the overflow to remove from the
			// first column.
			var treeWidth = this._WindowContent.ActualWidth;
			var windowWidth = this._MainGrid.ActualWidth - treeWidth;
			var windowContentWidth = this._MainGrid.ColumnDefinitions[0].Width.Value;

			// The column is shrunk only when that space is positive and the column is at least
			// that wide, so the new width never goes below zero.
			if (DoubleCompareExtensions.IsGreaterThan(windowWidth, 0) && DoubleCompareExtensions.IsGreaterThanOrEqualTo(windowContentWidth, windowWidth))
			{
				// For example, _MainGrid 1000 wide, _WindowContent 700 and column width 400 give a
				// new width of 400 - 300 = 100.
				this._MainGrid.ColumnDefinitions[0].Width = new GridLength(windowContentWidth - windowWidth);
			}
		}

		/// <summary>
		/// Hands the preview the tree's check and expand state, with the preview's paths of interest
		/// expanded, and shows the preview's model in the tree, again whenever a refresh replaces it.
		/// </summary>
		private void PreviewTree_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(e.NewValue is ViewModels.ImportViewModel viewModel))
				return;

			var preview = viewModel.PreviewViewModel;
			preview.CheckedItemsProxy = this._PreviewTree.CheckedItemsProxy;
			preview.ExpandPathsOfInterest(null);
			this.ShowPreviewModel(this, null);
			preview.PropertyChanged += (o, args) =>
			{
				// SetPreview raises this before it sets the new model's display modes, so the tree is
				// built once the refresh has ended.
				if (args.PropertyName == nameof(ViewModels.ImportPreviewViewModel.InspectionPlanModel))
					this.Dispatcher.BeginInvoke(new Action(() => this.ShowPreviewModel(this, null)));
			};
		}

		/// <summary>
		/// The selected item is the preview's current path, which fills the changes and values grids.
		/// </summary>
		private void PreviewTree_OnSelectionChanged(object sender, EventArgs e)
		{
			if (this.DataContext is ViewModels.ImportViewModel viewModel)
				viewModel.PreviewViewModel.CurrentPath = this._PreviewTree.SelectedPaths.FirstOrDefault();
		}

		/// <summary>
		/// Builds the tree again from the preview's model (a filter check box changes what the model
		/// shows, which raises no event); the rebuilt tree has no selection, so neither has the preview.
		/// </summary>
		private void ShowPreviewModel(object sender, RoutedEventArgs e)
		{
			if (!(this.DataContext is ViewModels.ImportViewModel viewModel))
				return;

			this._PreviewTree.Model = viewModel.PreviewViewModel.InspectionPlanModel;
			viewModel.PreviewViewModel.CurrentPath = null;
		}

		/// <summary>
		/// Handles the OnClosing event of the <see cref="ImportView" /> .
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
		// ReSharper disable once UnusedMember.Local
		private void ImportView_OnClosing(object sender, CancelEventArgs e)
		{
			// Without HideOnClose the close goes ahead as normal.
			if (!this.HideOnClose)
			{
				return;
			}

			// Cancelling and hiding keeps the window and its view model alive, so the same
			// instance can be shown again.
			e.Cancel = true;
			this.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance only gets hidden on close.
		/// </summary>
		/// <value>
		///   <c>true</c> if [hide on close]; otherwise, <c>false</c>.
		/// </value>
		public bool HideOnClose;
	}
}
