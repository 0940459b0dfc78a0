// Stand-in for the WPF text editor ICSharpCode.AvalonEdit (not served here): the editor control with the members the views use.
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit {
	public class TextEditorOptions {
		public bool EnableHyperlinks { get; set; } = true;
		public bool EnableEmailHyperlinks { get; set; } = true;
	}

	/// <summary>Holds the text; its text area's view runs the line colorizers over it. The editing UI itself is not rebuilt.</summary>
	public class TextEditor : Control {
		private string _Text = "";

		public TextEditor() {
			TextArea = new TextArea(this);
		}

		public string Text {
			get => _Text;
			set {
				_Text = value ?? "";
				TextChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool IsReadOnly { get; set; }
		public bool ShowLineNumbers { get; set; }
		public TextEditorOptions Options { get; } = new TextEditorOptions();
		public TextArea TextArea { get; }
		public IHighlightingDefinition SyntaxHighlighting { get; set; }

		/// <summary>The first shown line (1-based) after the last <see cref="ScrollToLine"/>.</summary>
		public int FirstVisibleLine { get; private set; } = 1;

		public event EventHandler TextChanged;

		public void ScrollToLine(int line) {
			FirstVisibleLine = Math.Max(1, line);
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
