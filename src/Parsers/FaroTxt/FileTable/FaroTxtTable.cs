/*
 * A table is the list of its column header tokens plus its rows. ColumnCount is derived from the
 * header, so rows never affect it.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt.FileTable
{
    public class FaroTxtTable
    {
        #region Constructors

        public FaroTxtTable()
        {
            ColumnNames = new FaroTxtTableColumnNames();
            Rows = new List<FaroTxtTableRow>();
        }
        #endregion
        #region Properties

        public int ColumnCount => ColumnNames.Count;
        public List<FaroTxtTableRow> Rows { get; }

        public FaroTxtTableColumnNames ColumnNames { get; }

        public void AddRow(FaroTxtTableRow row) => Rows.Add(row);
        public void AddColumn(GeneralToken<string> column) => ColumnNames.Add(column);
        #endregion
    }

    /// <summary>
    /// A plain list of column header tokens with no added members.
    /// </summary>
    public class FaroTxtTableColumnNames : List<GeneralToken<string>>
    {

    }
}
