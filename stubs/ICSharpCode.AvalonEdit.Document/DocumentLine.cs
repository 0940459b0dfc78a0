// Stand-in for the WPF text editor ICSharpCode.AvalonEdit (not served here): a line of the document.
namespace ICSharpCode.AvalonEdit.Document {
	public class DocumentLine {
		public DocumentLine(int lineNumber, int offset, int length) {
			LineNumber = lineNumber;
			Offset = offset;
			Length = length;
		}

		/// <summary>1-based.</summary>
		public int LineNumber { get; }

		/// <summary>Offset of the line start in the document.</summary>
		public int Offset { get; }

		public int Length { get; }
		public int EndOffset => Offset + Length;
	}
}
