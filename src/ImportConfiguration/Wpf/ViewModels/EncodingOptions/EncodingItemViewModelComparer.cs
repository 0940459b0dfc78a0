/*
 * Orders encoding list entries: null entries come first, then entries flagged as default ahead of
 * the rest, then display names compared case-insensitively in the current culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.EncodingOptions
{
	/// <summary>
	/// Sorts the encoding list: the default entry first, then by display name.
	/// </summary>
	public class EncodingItemViewModelComparer : IComparer, IComparer<EncodingItemViewModel>
	{
		public int Compare(EncodingItemViewModel x, EncodingItemViewModel y)
		{
			if (ReferenceEquals(x, y))
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;
			if (x.IsDefault != y.IsDefault)
				return x.IsDefault ? -1 : 1;
			return string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// A value that is not an EncodingItemViewModel turns into null here, so it sorts first,
		/// and two such values compare as equal.
		/// </summary>
		public int Compare(object x, object y) => Compare(x as EncodingItemViewModel, y as EncodingItemViewModel);
	}
}
