/*
 * Event data handing the DmoOutput of a finished output scope to subscribers.
 */
using System;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Engine
{
	public class OutputScopeFinishedEventArgs : EventArgs
	{
		public DmoOutput DmoOutput;

		public OutputScopeFinishedEventArgs(DmoOutput dmoOutput)
		{
			DmoOutput = dmoOutput;
		}
	}
}
