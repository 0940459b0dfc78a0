/*
 * Names the columns that hold the name and the value when header data is built from separate
 * columns. The defaults are columns 1 and 2.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	public class SeparateColumnsSynthesisConfiguration
	{
		public SeparateColumnsSynthesisConfiguration( int nameColumnPosition = 1, int valueColumnPosition = 2)
		{
			NameColumnPosition = nameColumnPosition;
			ValueColumnPosition = valueColumnPosition;
			NameSysVarExpression = string.Empty;
		}

		public int NameColumnPosition { get; set; }

		public int ValueColumnPosition { get; set; }

		/// <summary>
		/// The flag defaults to false and the expression to an empty string, so name
		/// post-processing is off until both are set.
		/// </summary>
		public bool UseSysVarNamePostProcessing { get; set; }
		public String NameSysVarExpression { get; set; }
	}
}
