/*
 * Drops the Win32 WM_KILLFOCUS message, so the base ListView never handles losing keyboard focus;
 * every other message passes through.
 */
using System;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms
{
	public class ListViewExt : ListView
	{
		private const Int32 WM_KILLFOCUS = 0x0008;

		protected override void WndProc(ref Message m)
		{
			if (m.Msg != ListViewExt.WM_KILLFOCUS)
			{
				base.WndProc(ref m);
			}
		}
	}
}
