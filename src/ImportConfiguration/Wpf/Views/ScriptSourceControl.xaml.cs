/*
 * Shows an AvalonEdit script editor with JavaScript syntax coloring loaded from an embedded
 * resource. It copies text both ways with the ScriptSourceViewModel in DataContext: when the
 * DataContext changes, the view model's ScriptCode goes into the editor, and each text change
 * writes the editor text back into ScriptCode.
 */
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views
{
	/// <summary>
	/// Interaction logic for ScriptSourceControl.xaml
	/// </summary>
	public partial class ScriptSourceControl : UserControl
	{
		public ScriptSourceControl()
		{
			InitializeComponent();

			// The resource name is this type's namespace plus ".JavaScript-Mode.xshd", so the file
			// must be embedded under that namespace. Both using blocks dispose the stream and
			// reader once the definition is loaded.
			using (var highlightingStream = ResourceHelper.GetEmbeddedResourceStream(
				GetType().Assembly, GetType().Namespace + ".JavaScript-Mode.xshd"))
			using (var xshdReader = new System.Xml.XmlTextReader(highlightingStream))
			{
				TextEditor.SyntaxHighlighting = HighlightingLoader.Load(xshdReader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
			}
		}

		/// <summary>
		/// Determines whether the user is able to modify the script
		/// </summary>
		public bool IsModifiable
		{
			get { return (bool)GetValue(IsModifiableProperty); }
			set { SetValue(IsModifiableProperty, value); }
		}

		/// <summary>
		/// Dependency property of the IsModifiable property.
		/// </summary>
		public static readonly DependencyProperty IsModifiableProperty =
			DependencyProperty.Register("IsModifiable", typeof(bool), typeof(ScriptSourceControl), new PropertyMetadata(false));

		private void OnImportOptionsChanged()
		{
			RaiseEvent(new RoutedEventArgs(ImportOptionsGUIService.ImportOptionsGUIInputEvent));
		}

		private void TextEditor_OnTextChanged(object sender, System.EventArgs e)
		{
			if (DataContext is ScriptSourceViewModel dataContext)
			{
				// The whole text is copied on every change, and a DataContext of any other type is
				// ignored.
				dataContext.ScriptCode = this.TextEditor.Text;
			}
		}

		private void ScriptSourceControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (DataContext is ScriptSourceViewModel dataContext)
			{
				this.TextEditor.Text = dataContext.ScriptCode;
			}
		}
	}
}
