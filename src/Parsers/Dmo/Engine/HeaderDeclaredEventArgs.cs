/*
 * Event data pairing a header name with its declared positional value; both fields are read-only.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Engine
{
	public class HeaderDeclaredEventArgs : EventArgs
	{
		public readonly string Name;
		public readonly IPositionalString Value;

		public HeaderDeclaredEventArgs(string name, IPositionalString value)
		{
			Name = name;
			Value = value;
		}
	}
}
