// Stand-in for the WPF text editor ICSharpCode.AvalonEdit (not served here): the editor control with the members the views use.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit {
	public class TextEditorOptions {
		public bool EnableHyperlinks { get; set; } = true;
		public bool EnableEmailHyperlinks { get; set; } = true;
	}

	/// <summary>
	/// Shows and edits the text in a plain text box (no highlighting); its text area's view runs the line
	/// colorizers over the text. The editor itself is not rebuilt.
	/// </summary>
	public class TextEditor : Control {
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(TextEditor),
			new FrameworkPropertyMetadata("", (d, e) => ((TextEditor)d).TextChanged?.Invoke(d, EventArgs.Empty)));

		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(TextEditor));

		public TextEditor() {
			TextArea = new TextArea(this);
			var textBox = new FrameworkElementFactory(typeof(TextBox), "PART_Text");
			textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			textBox.SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding(nameof(IsReadOnly)) { RelativeSource = RelativeSource.TemplatedParent });
			textBox.SetValue(TextBoxBase.AcceptsReturnProperty, true);
			textBox.SetValue(TextBoxBase.AcceptsTabProperty, true);
			textBox.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
			textBox.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
			Template = new ControlTemplate(typeof(TextEditor)) { VisualTree = textBox };
		}

		public string Text {
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value ?? "");
		}

		public bool IsReadOnly {
			get => (bool)GetValue(IsReadOnlyProperty);
			set => SetValue(IsReadOnlyProperty, value);
		}

		public bool ShowLineNumbers { get; set; }
		public TextEditorOptions Options { get; } = new TextEditorOptions();
		public TextArea TextArea { get; }
		public IHighlightingDefinition SyntaxHighlighting { get; set; }

		public event EventHandler TextChanged;

		/// <summary>Scrolls the 1-based line into view.</summary>
		public void ScrollToLine(int line) {
			ApplyTemplate();
			(GetTemplateChild("PART_Text") as TextBox)?.ScrollToLine(Math.Max(0, line - 1));
		}
	}
}

namespace ICSharpCode.AvalonEdit.Editing {
	public class TextArea {
		public TextArea(TextEditor editor) {
			TextView = new Rendering.TextView(editor);
		}

		public Rendering.TextView TextView { get; }
	}
}
