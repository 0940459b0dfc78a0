/*
 * Groups the settings for building header data from data rows and for locating the header and data
 * rows. GeneralHeaderSynthesisConfiguration picks a HeaderSynthesisMode and always holds one
 * configuration for each of the three methods. Those methods are separate name and value columns,
 * one shared column split at a separator character, and one shared column matched by a regular
 * expression. Each sub-configuration can also carry a name post-processing expression.
 * GeneralSynthesisConfiguration separately records the header row, the data start row and how the
 * data end row is chosen.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	public class CommonColumnRegExSynthesisConfiguration
	{
		/// <summary>
		/// By default the pattern is "[a-zA-Z]+", the name is taken from result position 1 and the
		/// value from position 2. The mode is always reset to Match, since the constructor has no
		/// parameter for it.
		/// </summary>
		public CommonColumnRegExSynthesisConfiguration( int column = 1, string regEx = "[a-zA-Z]+", int namePositionInResult = 1, int valuePositionInResult = 2 )
		{
			Column = column;
			RegEx = regEx;
			NamePositionInResult = namePositionInResult;
			ValuePositionInResult = valuePositionInResult;
			Mode = CommonColumnRegExMode.Match;
			// The post-processing expression starts empty and the flag starts false, so
			// post-processing is off until both are set.
			NameSysVarExpression = String.Empty;
		}

		public int Column { get; set; }

		public string RegEx { get; set; }

		public int NamePositionInResult { get; set; }

		public int ValuePositionInResult { get; set; }

		public bool UseSysVarNamePostProcessing { get; set; }
		public String NameSysVarExpression { get; set; }

		public CommonColumnRegExMode Mode { get; set; }
	}

	public class CommonColumnSeparatorSynthesisConfiguration
	{
		/// <summary>
		/// By default the first column is split at ':'; the post-processing flag starts false with
		/// an empty expression.
		/// </summary>
		public CommonColumnSeparatorSynthesisConfiguration( int column = 1, char separator = ':' )
		{
			Separator = separator;
			Column = column;
			NameSysVarExpression = String.Empty;
		}

		public char Separator { get; set; }

		public int Column { get; set; }
		public bool UseSysVarNamePostProcessing { get; set; }
		public String NameSysVarExpression { get; set; }
	}

	public class GeneralHeaderSynthesisConfiguration
	{
		public GeneralHeaderSynthesisConfiguration( int dataStartRowNumber = 1, int dataEndRowNumber = 1 )
		{
			DataStartRowNumber = dataStartRowNumber;
			DataEndRowNumber = dataEndRowNumber;
			// The mode starts as None, while all three method configurations are still created
			// with their own default values. Switching modes therefore never finds a null
			// sub-configuration.
			HeaderSynthesisMode = HeaderSynthesisMode.None;
			SeparateColumnsSynthesisConfiguration = new SeparateColumnsSynthesisConfiguration(1, 2);
			CommonColumnSeparatorSynthesisConfiguration = new CommonColumnSeparatorSynthesisConfiguration(1, ':');
			CommonColumnRegExSynthesisConfiguration = new CommonColumnRegExSynthesisConfiguration(1, "[a-zA-Z]+", 1, 2);
		}

		public int DataStartRowNumber { get; set; }

		public int DataEndRowNumber { get; set; }

		public HeaderSynthesisMode HeaderSynthesisMode { get; set; }

		public SeparateColumnsSynthesisConfiguration SeparateColumnsSynthesisConfiguration { get; set; }

		public CommonColumnSeparatorSynthesisConfiguration CommonColumnSeparatorSynthesisConfiguration { get; set; }

		public CommonColumnRegExSynthesisConfiguration CommonColumnRegExSynthesisConfiguration { get; set; }
	}

	public class GeneralSynthesisConfiguration
	{
		/// <summary>
		/// The defaults are a custom header row of 1, data starting at row 2 and the end type
		/// LastRow. The custom end row number 3 is stored alongside but is not selected by the
		/// default end type.
		/// </summary>
		public GeneralSynthesisConfiguration( ColumnHeaderType columnHeaderType = ColumnHeaderType.CustomRowNumber, int customColumnHeaderRowNumber = 1, int dataStartRowNumber = 2, int customDataEndRowNumber =3, DataEndRowNumberType dataEndRowNumberType = DataEndRowNumberType.LastRow )
		{
			ColumnHeaderType = columnHeaderType;
			CustomColumnHeaderRowNumber = customColumnHeaderRowNumber;
			DataStartRowNumber = dataStartRowNumber;
			CustomDataEndRowNumber = customDataEndRowNumber;
			DataEndRowNumberType = dataEndRowNumberType;
		}

		public ColumnHeaderType ColumnHeaderType { get; set; }

		public int CustomColumnHeaderRowNumber { get; set; }

		public int DataStartRowNumber { get; set; }

		public DataEndRowNumberType DataEndRowNumberType { get; set; }

		public int CustomDataEndRowNumber { get; set; }
	}
}
