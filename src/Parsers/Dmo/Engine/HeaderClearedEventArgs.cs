/*
 * Event data naming the header that was cleared.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Engine
{
	public class HeaderClearedEventArgs : EventArgs
	{
		public readonly string Name;

		public HeaderClearedEventArgs(string name)
		{
			Name = name;
		}
	}
}
