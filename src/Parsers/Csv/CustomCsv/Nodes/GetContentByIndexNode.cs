using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using CsvParser = Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	/// <summary>
	///     Get the content depending on row and column index.
	///     If no row or column will be defined, the active context will be used, there last(!) element of the row or column index will be used.
	/// </summary>
	public class GetContentByIndexNode : IGetContentFlowExecutable
	{
		private readonly int? _RowIndex;
		private readonly int? _ColumnIndex;

		public GetContentByIndexNode(int? rowIndex = null, int? columnIndex = null)
		{
			// Indices are zero-based; the messages speak of 1-based numbers as shown to the user.
			if (rowIndex.HasValue && rowIndex.Value < 0)
			{
				throw new CsvConfigurationException("The row number can not be less than 1.");
			}
			if (columnIndex.HasValue && columnIndex.Value < 0)
			{
				throw new CsvConfigurationException("The column number can not be less than 1.");
			}

			_RowIndex = rowIndex;
			_ColumnIndex = columnIndex;
		}

		public CsvParser.CsvCell Run(Context context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// If no row was set, use the last row of current context selection
			var rowIndex = !_RowIndex.HasValue && context.Scope.Selection != null && !context.Scope.Selection.GetRowIndices().IsEmpty()
				? context.Scope.Selection.GetRowIndices().Last()
				: _RowIndex;

			// If no column was set, use the last column of current context selection
			var columnIndex = !_ColumnIndex.HasValue && context.Scope.Selection != null && !context.Scope.Selection.GetColumnIndices().IsEmpty()
				? context.Scope.Selection.GetColumnIndices().Last()
				: _ColumnIndex;

			// Check if row index and column index are valid
			if (rowIndex.HasValue && rowIndex.Value >= 0 && rowIndex.Value < context.Table.TableHeight && columnIndex.HasValue && columnIndex.Value >= 0 && columnIndex.Value < context.Table.TableWidth && columnIndex.Value < context.Table.GetRow(rowIndex.Value).Count)
			{
				return context.Table.GetCell(rowIndex.Value, columnIndex.Value);
			}

			return null;
		}
	}
}
