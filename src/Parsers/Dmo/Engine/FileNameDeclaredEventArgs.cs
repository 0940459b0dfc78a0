/*
 * Event data carrying the positional file name that was declared.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Engine
{
	public class FileNameDeclaredEventArgs : EventArgs
	{
		public IPositionalString FileName;

		public FileNameDeclaredEventArgs(IPositionalString fileName)
		{
			FileName = fileName;
		}
	}
}
