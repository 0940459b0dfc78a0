// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.IO): a named filter of file extensions for file dialogs.
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO {
	public class FileExtensionFilter {
		public enum CommonFilter {
			/// <summary>"All files (*.*)"</summary>
			AllFiles,
			/// <summary>The same filter as <see cref="AllFiles"/>.</summary>
			AllFilesFilter
		}

		public FileExtensionFilter(string name, string extension, bool showExtensions) : this(name, new[] { extension }, showExtensions) {
		}

		/// <param name="extensions">Extensions with leading dot (".csv") or patterns ("*.*").</param>
		/// <param name="showExtensions">Whether the shown name lists the patterns, e.g. "CSV files (*.csv)".</param>
		public FileExtensionFilter(string name, IEnumerable<string> extensions, bool showExtensions) {
			Name = name;
			Extensions = extensions.ToList().AsReadOnly();
			ShowExtensions = showExtensions;
		}

		public static FileExtensionFilter Create(CommonFilter filter) {
			return new FileExtensionFilter("All files", "*.*", true);
		}

		public string Name { get; }

		public IReadOnlyList<string> Extensions { get; }

		public bool ShowExtensions { get; }

		/// <summary>The filter in the "name|patterns" form of file dialogs, e.g. "CSV files (*.csv)|*.csv".</summary>
		public override string ToString() {
			var patterns = string.Join(";", Extensions.Select(e => e.StartsWith("*") ? e : "*" + e).Distinct());
			return (ShowExtensions ? $"{Name} ({patterns})" : Name) + "|" + patterns;
		}
	}
}
