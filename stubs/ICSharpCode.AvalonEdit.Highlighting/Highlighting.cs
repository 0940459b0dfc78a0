// Stand-in for the WPF text editor ICSharpCode.AvalonEdit (not served here): syntax highlighting definitions.
namespace ICSharpCode.AvalonEdit.Highlighting {
	public interface IHighlightingDefinition {
		string Name { get; }
	}

	public interface IHighlightingDefinitionReferenceResolver {
		IHighlightingDefinition GetDefinition(string name);
	}

	/// <summary>The registered highlighting definitions (none are registered in this stand-in).</summary>
	public class HighlightingManager : IHighlightingDefinitionReferenceResolver {
		public static HighlightingManager Instance { get; } = new HighlightingManager();

		public IHighlightingDefinition GetDefinition(string name) {
			return null;
		}
	}
}
