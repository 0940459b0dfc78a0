// Stand-in for the WPF text editor ICSharpCode.AvalonEdit (not served here): reads a highlighting definition (.xshd).
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd {
	public static class HighlightingLoader {
		/// <summary>Reads the definition; the stand-in keeps its name and its XML.</summary>
		public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver) {
			var document = XDocument.Load(reader);
			return new XshdDefinition((string)document.Root?.Attribute("name"), document);
		}

		private class XshdDefinition : IHighlightingDefinition {
			public XshdDefinition(string name, XDocument xshd) {
				Name = name;
				Xshd = xshd;
			}

			public string Name { get; }
			public XDocument Xshd { get; }
		}
	}
}
