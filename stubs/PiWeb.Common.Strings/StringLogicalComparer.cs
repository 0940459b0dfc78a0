// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Strings): compares strings with their digit runs as numbers ("P2" before "P10").
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings {
	public class StringLogicalComparer : IComparer<string> {
		public static StringLogicalComparer Default { get; } = new StringLogicalComparer();

		public int Compare(string x, string y) {
			if (ReferenceEquals(x, y))
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;

			int i = 0, j = 0;
			while (i < x.Length && j < y.Length) {
				if (char.IsDigit(x[i]) && char.IsDigit(y[j])) {
					int si = i, sj = j;
					while (i < x.Length && char.IsDigit(x[i]))
						i++;
					while (j < y.Length && char.IsDigit(y[j]))
						j++;
					var a = x.Substring(si, i - si).TrimStart('0');
					var b = y.Substring(sj, j - sj).TrimStart('0');
					if (a.Length != b.Length)
						return a.Length.CompareTo(b.Length);
					var result = string.CompareOrdinal(a, b);
					if (result != 0)
						return result;
				} else {
					var result = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
					if (result != 0)
						return result;
					i++;
					j++;
				}
			}
			return (x.Length - i).CompareTo(y.Length - j);
		}
	}
}
