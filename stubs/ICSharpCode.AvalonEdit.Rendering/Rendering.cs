// Stand-in for the WPF text editor ICSharpCode.AvalonEdit (not served here): the text view and the line colorizers it runs.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering {
	/// <summary>Formatting of a run of text.</summary>
	public class VisualLineElementTextRunProperties {
		public Typeface Typeface { get; private set; } = new Typeface(new FontFamily("Consolas"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
		public Brush ForegroundBrush { get; private set; }
		public Brush BackgroundBrush { get; private set; }

		public void SetTypeface(Typeface typeface) {
			Typeface = typeface;
		}

		public void SetForegroundBrush(Brush brush) {
			ForegroundBrush = brush;
		}

		public void SetBackgroundBrush(Brush brush) {
			BackgroundBrush = brush;
		}
	}

	/// <summary>A run of a shown line, from document offset <see cref="StartOffset"/> to <see cref="EndOffset"/>.</summary>
	public class VisualLineElement {
		public VisualLineElement(int startOffset, int endOffset) {
			StartOffset = startOffset;
			EndOffset = endOffset;
		}

		public int StartOffset { get; }
		public int EndOffset { get; }
		public VisualLineElementTextRunProperties TextRunProperties { get; } = new VisualLineElementTextRunProperties();
	}

	public interface IVisualLineTransformer {
		/// <summary>Formats the parts of the line; the formatted runs are added to <paramref name="elements"/>.</summary>
		void Transform(DocumentLine line, IList<VisualLineElement> elements);
	}

	/// <summary>Colors parts of each line; subclasses call <see cref="ChangeLinePart"/> from <see cref="ColorizeLine"/>.</summary>
	public abstract class DocumentColorizingTransformer : IVisualLineTransformer {
		private DocumentLine _CurrentLine;
		private IList<VisualLineElement> _Elements;

		public void Transform(DocumentLine line, IList<VisualLineElement> elements) {
			_CurrentLine = line;
			_Elements = elements;
			try {
				ColorizeLine(line);
			} finally {
				_CurrentLine = null;
				_Elements = null;
			}
		}

		protected abstract void ColorizeLine(DocumentLine line);

		/// <summary>Formats the document range; it must lie within the current line.</summary>
		protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action) {
			if (startOffset < _CurrentLine.Offset || startOffset > _CurrentLine.EndOffset)
				throw new ArgumentOutOfRangeException(nameof(startOffset));
			if (endOffset < startOffset || endOffset > _CurrentLine.EndOffset)
				throw new ArgumentOutOfRangeException(nameof(endOffset));
			var element = new VisualLineElement(startOffset, endOffset);
			action(element);
			_Elements.Add(element);
		}
	}

	/// <summary>Shows the editor's text; <see cref="Redraw"/> runs the line transformers over every line.</summary>
	public class TextView {
		private readonly TextEditor _Editor;

		public TextView(TextEditor editor) {
			_Editor = editor;
		}

		public IList<IVisualLineTransformer> LineTransformers { get; } = new List<IVisualLineTransformer>();

		/// <summary>The formatted runs of the last redraw.</summary>
		public IList<VisualLineElement> FormattedElements { get; } = new List<VisualLineElement>();

		public void Redraw() {
			FormattedElements.Clear();
			var text = _Editor.Text;
			int offset = 0, lineNumber = 1;
			while (true) {
				var end = text.IndexOf('\n', offset);
				var length = (end < 0 ? text.Length : end) - offset;
				if (length > 0 && text[offset + length - 1] == '\r')
					length--;
				var line = new DocumentLine(lineNumber, offset, length);
				foreach (var transformer in LineTransformers)
					transformer.Transform(line, FormattedElements);
				if (end < 0)
					break;
				offset = end + 1;
				lineNumber++;
			}
		}
	}
}
