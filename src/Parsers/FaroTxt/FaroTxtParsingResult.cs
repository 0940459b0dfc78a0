/*
 * Holds the parsed header together with one combined row list, built by JoinTables from every
 * table whose column count matches the first table. Before JoinTables runs, or when it finds no
 * tables, the column names and rows stay empty, so RowCount is 0.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt.FileHeader;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt.FileTable;


namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt
{
    public class FaroTxtParsingResult
    {
        public FaroTxtParsingResult(FaroTxtFileHeader header)
        {
            Header = header;
            Data = new List<FaroTxtTableRow>();
            ColumnNames = new FaroTxtTableColumnNames();
        }

        public FaroTxtFileHeader Header { get; }

        public FaroTxtTableColumnNames ColumnNames { get; private set; }
        public List<FaroTxtTableRow> Data { get; private set; }

        public int ColumnCount => ColumnNames.Count;
        public int RowCount => Data.Count;

        /// <summary>
        /// The first table sets the column layout. A later table with a different column count is
        /// skipped with an error that names it by 1-based position. For example, with tables of 7,
        /// 7 and 6 columns, only table 3 is skipped.
        /// </summary>
        public void JoinTables(List<FaroTxtTable> tables, ImportLog importLog)
        {
            if (tables.Count == 0)
            {
                importLog.AppendStandardFormatedLogItem(LogState.Warning, "No data tables for parsing found");
                return;
            }

            // The first table's column name list becomes the result's list itself, not a copy of
            // it.
            ColumnNames = tables[0].ColumnNames;
            Data = new List<FaroTxtTableRow>();

            for (var i = 0; i < tables.Count; i++)
            {
                var table = tables[i];

                if (table.ColumnCount != ColumnCount)
                {
                    importLog.AppendStandardFormatedLogItem(LogState.Error, $"Cannot parse table {i + 1}, because number of columns ({table.ColumnCount}) does not match. {ColumnCount} columns needed.");
                    continue;
                }

                Data.AddRange(table.Rows);
            }
        }
    }
}
