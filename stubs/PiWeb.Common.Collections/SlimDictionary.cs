// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Collections): a dictionary that keeps little memory while small.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections {
	/// <summary>
	/// A dictionary for few entries; it keeps insertion order.
	/// </summary>
	public class SlimDictionary<TKey, TValue> : InsertionOrderedDictionary<TKey, TValue> {
	}
}
