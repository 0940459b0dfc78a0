// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Collections): a list that keeps little memory while small.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections {
	/// <summary>
	/// A list that starts without any backing storage (capacity grows from one).
	/// </summary>
	public class SlimList<T> : List<T> {
		public SlimList() : base(0) {
		}
	}
}
