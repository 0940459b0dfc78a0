using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers
{
	/// <summary>
	/// Stores a collection of tokens.
	/// </summary>
	public class TokenCollection
	{
		/// <summary>
		/// Stores the collected fieldvalues that were used as tokens.
		/// </summary>
		public List<GeneralToken<String>> FieldValues = new List<GeneralToken<String>>();
	}
}
