/*
 * Carries a regular expression pattern, a CommonColumnRegExMode, and two indexes into the match
 * result for name and value. All are set once in the constructor and are read-only afterwards.
 */
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.NodesConfiguration
{
	public class CommonColumnRegExNodeConfiguration
	{
		public CommonColumnRegExNodeConfiguration(string regEx, CommonColumnRegExMode mode, int nameIndexInResult, int valueIndexInResult)
		{
			RegEx = regEx;
			Mode = mode;
			NameIndexInResult = nameIndexInResult;
			ValueIndexInResult = valueIndexInResult;
		}

		public string RegEx { get; }
		public int NameIndexInResult { get; }
		public int ValueIndexInResult { get; }
		public CommonColumnRegExMode Mode { get; }
	}
}
