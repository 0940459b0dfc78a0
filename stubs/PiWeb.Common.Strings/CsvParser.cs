// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Strings): reads a CSV text into a string matrix and a DataTable.
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings {
	/// <summary>
	/// Fields are separated by ';', ',' or tab (the one found most often in the first line) and may be
	/// quoted with '"' (a doubled quote is a quote; quoted fields may span lines).
	/// </summary>
	public static class CsvParser {
		private static readonly char[] _Separators = { ';', ',', '\t' };

		/// <summary>The rows of the text; parsing stops early when <paramref name="e"/> is cancelled.</summary>
		public static string[][] ParseAsStringArray(string csvText, CancelEventArgs e) {
			var text = csvText ?? string.Empty;
			var separator = DetectSeparator(text);
			var rows = new List<string[]>();
			var row = new List<string>();
			var field = new StringBuilder();
			var quoted = false;
			var fieldStarted = false;

			for (var i = 0; i < text.Length; i++) {
				var c = text[i];
				if (quoted) {
					if (c == '"') {
						if (i + 1 < text.Length && text[i + 1] == '"') {
							field.Append('"');
							i++;
						} else {
							quoted = false;
						}
					} else {
						field.Append(c);
					}
				} else if (c == '"') {
					quoted = true;
					fieldStarted = true;
				} else if (c == separator) {
					row.Add(field.ToString());
					field.Clear();
					fieldStarted = true;
				} else if (c == '\r' || c == '\n') {
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
						i++;
					if (fieldStarted || field.Length > 0 || row.Count > 0) {
						row.Add(field.ToString());
						rows.Add(row.ToArray());
					}
					row.Clear();
					field.Clear();
					fieldStarted = false;
					if (e != null && e.Cancel)
						return rows.ToArray();
				} else {
					field.Append(c);
					fieldStarted = true;
				}
			}
			if (fieldStarted || field.Length > 0 || row.Count > 0) {
				row.Add(field.ToString());
				rows.Add(row.ToArray());
			}
			return rows.ToArray();
		}

		/// <summary>
		/// A table of string columns; with <paramref name="firstRowIsHeader"/> the first row names
		/// the columns (repeated or empty names get a number), otherwise they are "Column1", ….
		/// </summary>
		public static DataTable StringArrayToDataTable(string[][] rows, bool firstRowIsHeader) {
			var table = new DataTable();
			if (rows == null || rows.Length == 0)
				return table;

			var width = rows.Max(r => r.Length);
			var header = firstRowIsHeader ? rows[0] : new string[0];
			for (var col = 0; col < width; col++) {
				var name = col < header.Length && !string.IsNullOrEmpty(header[col]) ? header[col] : "Column" + (col + 1);
				var unique = name;
				for (var n = 2; table.Columns.Contains(unique); n++)
					unique = name + n;
				table.Columns.Add(unique, typeof(string));
			}

			foreach (var row in rows.Skip(firstRowIsHeader ? 1 : 0)) {
				var values = new object[width];
				for (var col = 0; col < width; col++)
					values[col] = col < row.Length ? row[col] : null;
				table.Rows.Add(values);
			}
			return table;
		}

		private static char DetectSeparator(string text) {
			var end = text.IndexOfAny(new[] { '\r', '\n' });
			var firstLine = end < 0 ? text : text.Substring(0, end);
			return _Separators.OrderByDescending(s => firstLine.Count(c => c == s)).First();
		}
	}
}
