/*
 * Holds the cell tokens of one table row in column order: index 0 is the characteristic name and
 * index 1 the sub characteristic. GetColumn throws ArgumentOutOfRangeException instead of
 * returning null for an index outside the row.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt.FileTable
{
	using System;
	using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
	using System.Collections.Generic;

	public class FaroTxtTableRow : List<GeneralToken<string>>
	{
		public static readonly int CharacteristicColumnIndex = 0;
		public static readonly int SubCharacteristicColumnIndex = 1;

		public GeneralToken<string> CharacteristicColumn => GetColumn(CharacteristicColumnIndex);

		public GeneralToken<string> SubCharacteristicColumn => GetColumn(SubCharacteristicColumnIndex);

		public GeneralToken<string> GetColumn(int index)
		{
			if (index < 0 || index >= Count)
			{
				throw new ArgumentOutOfRangeException("Cannot find column" + index);
			}

			return this[index];
		}
	}
}
