/*
 * Reads pipe-delimited tables from a line reader into FaroTxtTable objects. Each table is found by
 * its "+--" border line, which is followed by a header row of column names and then data rows up
 * to the next "+--" line or the end of input. Faulty header or data rows are reported to the
 * ImportLog and skipped so reading goes on. A table is kept only when its header has at least two
 * columns and at least one row passed the checks. Reported line numbers are the token's line plus
 * one.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt.FileTable
{
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;
	using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
	using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
	using System.Collections.Generic;

	public class FaroTxtTableReader
	{
		private const char Delimeter = '|';
		/// <summary>
		/// A header with fewer columns causes the whole table to be discarded.
		/// </summary>
		public const int MinimumColumnCount = 2;
		private readonly LineCountingReader _Reader;
		private readonly ImportLog _ImportLog;
		/// <summary>
		/// When true, data rows may leave the second (sub characteristic) column empty.
		/// </summary>
		private readonly bool _AllowEmptySubCharacteristics;

		public FaroTxtTableReader(LineCountingReader reader, ImportLog importLog, bool allowEmptySubCharacteristics)
		{
			_AllowEmptySubCharacteristics = allowEmptySubCharacteristics;
			_Reader = reader;
			_ImportLog = importLog;
		}

		public List<FaroTxtTable> Read()
		{
			List<FaroTxtTable> tables = new List<FaroTxtTable>();

			GeneralToken<string> line = _Reader.ReadLineToken();
			while (line != null)
			{
				line = ReadToNextTable(line);

				if (line == null)
				{
					break;
				}

				FaroTxtTable table = this.ReadTable(line);
				if (table != null && table.Rows.Count > 0)
				{
					tables.Add(table);
				}

				// ReadTableContent stopped on a "+--" line it already consumed, so reading resumes
				// after that line and ReadToNextTable then searches for the next border.
				line = this._Reader.ReadLineToken();
			}

			return tables;
		}

		private GeneralToken<string> ReadToNextTable(GeneralToken<string> fromLine)
		{
			GeneralToken<string> line = fromLine;
			// Lines before the first border and any text between tables are passed over without
			// being parsed.
			while (line != null && !line.Value.StartsWith("+--", System.StringComparison.CurrentCulture))
			{
				line = this._Reader.ReadLineToken();
			}

			return line;
		}

		private FaroTxtTable ReadTable(GeneralToken<string> tableBegin)
		{
			if (!tableBegin.Value.StartsWith("+--", System.StringComparison.CurrentCulture))
			{
				this._ImportLog.AppendStandardFormatedLogItem(LogState.Error, "A data table must start with +--");
			}

			GeneralToken<string> line = this._Reader.ReadLineToken();

			// There is no table when input ends right after the border, or when the header line is
			// blank or does not start with '|'.
			if (line == null || !this.CheckTableHeader(line))
			{
				return null;
			}

			LineLexingContext lineContext = line.ToLineLexingContext();
			// Skips indentation and the opening '|' so the header splits into column names only.
			lineContext.TrimLeft();
			lineContext.MoveStartIndex(1);

			FaroTxtTable table = new FaroTxtTable();

			if (!this.ReadHeader(lineContext, table))
			{
				return null;
			}

			this.ReadTableContent(table);

			return table;
		}

		private bool CheckTableHeader(GeneralToken<string> line)
		{
			// The header is checked on the line as read, so it must begin with '|' in its first
			// column, while data rows are left-trimmed before the same check.
			return !this.CheckRowIsEmptyOrWhiteSpace(line.Value, line.Line + 1, true) && this.CheckRowBegin(line.Value, line.Line + 1);
		}

		/// <summary>
		/// Splits the rest of the header at each '|': " A | B |" gives columns A and B, because the
		/// final '|' is stepped over and leaves the context empty, so a trailing pipe adds no empty
		/// column.
		/// </summary>
		private bool ReadHeader(LineLexingContext lineContext, FaroTxtTable table)
		{
			while (!lineContext.IsEmpty())
			{
				GeneralToken<string> token = this.ConsumeStringToDivider(lineContext, Delimeter);

				if (!lineContext.IsEmpty())
				{
					lineContext.MoveStartIndex(1);
				}

				table.AddColumn(token);
			}

			int lineNumber = lineContext.GetLineNumber() + 1;

			if (table.ColumnCount < MinimumColumnCount)
			{
				this._ImportLog.AppendStandardFormatedLogItem(LogState.Error, @"Cannot import table from line " + lineNumber + ". A table must contain at minimum " + MinimumColumnCount + " columns.");
				return false;
			}

			return true;
		}
		
		private void ReadTableContent(FaroTxtTable table)
		{
			GeneralToken<string> line = this._Reader.ReadLineToken();

			while (line != null && !line.Value.StartsWith("+--", System.StringComparison.CurrentCulture))
			{
				LineLexingContext lineContext = line.ToLineLexingContext();
				int lineNumber = lineContext.GetLineNumber() + 1;
				lineContext.TrimLeft();
			  

				// Whitespace-only lines reach this point because GetNextDataLine skips only empty
				// lines; they are dropped without a log entry.
				if (this.CheckRowIsEmptyOrWhiteSpace(lineContext.ToString(), lineNumber, false))
				{
					//Jump Over empty Rows
					line = this.GetNextDataLine();
					continue;
				}

				if (!this.CheckRowBegin(lineContext.ToString(), lineNumber))
				{
					line = this.GetNextDataLine();
					continue;
				}

				lineContext.MoveStartIndex(1);

				// A row is added only when every needed column is filled and its cell count equals
				// the header's column count.
				if (this.ReadRowToEnd(lineContext, lineNumber, out FaroTxtTableRow faroTxtTableRow) && this.CheckRow(faroTxtTableRow, table.ColumnCount, lineNumber))
				{
					table.AddRow(faroTxtTableRow);
				}

				line = this.GetNextDataLine();
			}
		}

		/// <summary>
		/// Stops at the first cell that fails CheckNeededColumn and returns false, leaving the row
		/// partly filled. Adjacent pipes yield an empty cell, so "| |x|" fails on its empty first
		/// cell.
		/// </summary>
		private bool ReadRowToEnd(LineLexingContext lineContext, int currentLineNumber, out FaroTxtTableRow row)
		{
			row = new FaroTxtTableRow();
			int currentRowIndex = 0;
			bool environmentOk = true;
			while (!lineContext.IsEmpty())
			{
				GeneralToken<string> cell = this.ConsumeStringToDivider(lineContext, Delimeter);
				if (!lineContext.IsEmpty())
				{
					lineContext.MoveStartIndex(1);
				}

				environmentOk = this.CheckNeededColumn(currentRowIndex, cell.Value, currentLineNumber);
				if (!environmentOk)
				{
					break;
				}

				row.Add(cell);
				currentRowIndex++;
			}

			return environmentOk;
		}

		/// <summary>
		/// Tokenizes the same way as the header reader: the token starts at the first non-blank
		/// character, and its length is that of the trimmed text.
		/// </summary>
		private GeneralToken<string> ConsumeStringToDivider(LineLexingContext context, char divider)
		{
			context.Trim();

			int end = 0;
			for (; end < context.GetLength(); end++)
			{
				if (context[end] == divider)
				{
					break;
				}
			}

			int begin = context.GetAbsolutePosition();
			int beginLinePosition = context.GetLinePosition();

			string value = context.Substring(0, end).Trim();
			context.MoveStartIndex(end);

			return context.TokenProvider.Create<string>(begin, context.GetLineNumber(), value.Length, beginLinePosition, value);
		}

		private GeneralToken<string> GetNextDataLine()
		{
			GeneralToken<string> line = this._Reader.ReadLineToken();
			while (line != null && line.Value.IsNullOrEmpty())
			{
				line = this._Reader.ReadLineToken();
			}
			return line;
		}

		private bool CheckRow(FaroTxtTableRow row, int columnCount, int lineNumber)
		{
			if (row.Count != columnCount)
			{
				this._ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Cannot import line " + lineNumber + " because the number of columns " + row.Count + " do not match with " + columnCount);
				return false;
			}

			// The count already equals the header's two or more columns here, so GetColumn cannot
			// throw.
			if (row.CharacteristicColumn.Value.IsNullOrEmpty())
			{
				this._ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Cannot import line " + lineNumber + " because the first column does not contain any data.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Column 0 must always be filled, and column 1 must be filled unless empty sub
		/// characteristics are allowed; other columns may be empty.
		/// </summary>
		private bool CheckNeededColumn(int columnIndex, string value, int lineNumber)
		{
			bool notNeededColumn = (value.IsNullOrEmpty() || string.IsNullOrWhiteSpace(value));

			if (columnIndex == FaroTxtTableRow.CharacteristicColumnIndex && notNeededColumn)
			{
				this._ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Cannot import line " + lineNumber + " because characteristic name is empty.");
				return false;
			}

			if (columnIndex == FaroTxtTableRow.SubCharacteristicColumnIndex && notNeededColumn && !this._AllowEmptySubCharacteristics)
			{
				this._ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Cannot import line " + lineNumber + " because sub characteristic name is empty.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true for a blank row; only a blank header row is logged as an error, while blank
		/// data rows are skipped silently.
		/// </summary>
		private bool CheckRowIsEmptyOrWhiteSpace(string row, int lineNumber, bool isHeadRow)
		{
			if (isHeadRow)
			{
				if (row.IsNullOrEmpty() || string.IsNullOrWhiteSpace(row))
				{
					this._ImportLog.AppendStandardFormatedLogItem(LogState.Error, "The table head at line " + lineNumber + " cannot be empty. ");
					return true;
				}
			}

			if (!isHeadRow)
			{
				if (row.IsNullOrEmpty() || string.IsNullOrWhiteSpace(row))
				{
					return true;
				}
			}

			return false;
		}

		private bool CheckRowBegin(string row, int lineNumber)
		{
			if (row.StartsWith(Delimeter.ToString(), System.StringComparison.CurrentCulture))
			{
				return true;
			}

			this._ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Cannot import line " + lineNumber + " because row does not begin with character '|'.");
			return false;
		}
	}
}
