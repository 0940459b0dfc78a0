// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels): which entities of a merge a preview shows.
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	[Flags]
	public enum MerginModelDisplayModes {
		None = 0,
		OnlyNew = 1,
		OnlyModified = 2,
		OnlyUnchangedInFile = 4,
		OnlyUnchangedNotInFile = 8,
		OnlyDropped = 16
	}
}
