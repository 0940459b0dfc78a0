/*
 * Turns header rows whose chosen column holds text of the form name, separator, value into header
 * attribute templates. Run pushes a scope, selects the configured header rows and the single
 * configured column, skips fully blank rows, narrows the selection to each remaining row and asks
 * Split to cut that cell at the separator. Split returns cells whose tokens carry shifted file
 * positions. Each cell is wrapped in a getter node, the name optionally through a system-variable
 * expression, and both go to CreateAttributeTemplateHelper. Popping the scope at the end keeps the
 * header selection from reaching later nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using CsvParser = Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreateHeaderAttributeTemplatesByCommonColumnSeparatorNode : IFlowExecutable
	{
		private readonly int _HeaderRowStartIndex;
		private readonly int _HeaderRowEndIndex;
		private readonly int _ColumnIndex;
		private readonly char _Separator;
		private readonly string _NameSysVarExpression;

		public CreateHeaderAttributeTemplatesByCommonColumnSeparatorNode(int headerRowStartIndex, int headerRowEndIndex, int columnIndex, char separator, string nameSysVarExpression = null)
		{
			_HeaderRowStartIndex = headerRowStartIndex;
			_HeaderRowEndIndex = headerRowEndIndex;
			_ColumnIndex = columnIndex;
			_Separator = separator;
			_NameSysVarExpression = nameSysVarExpression;
		}

		#region Private

		/// <summary>
		/// Returns false, leaving both outputs as empty cells, in four cases: the row is too short
		/// for the column, the cell is blank, no separator exists (a warning is logged), or the
		/// name part is blank (an error is logged). Both outputs are assigned at the start because
		/// C# requires out parameters to be set before any return.
		/// </summary>
		private bool Split(Context context, out CsvParser.CsvCell nameCell, out CsvParser.CsvCell valueCell)
		{
			var nameString = string.Empty;
			var valueString = string.Empty;
			nameCell = new CsvParser.CsvCell(nameString);
			valueCell = new CsvParser.CsvCell(valueString);

			var selectedRowIndices = context.Scope.Selection.GetRowIndices();
			var selectedColumnIndices = context.Scope.Selection.GetColumnIndices();
			if (selectedRowIndices.Count != 1)
			{
				throw new CsvFlowException($"Invalid selected rows {selectedRowIndices.Count}. There should be only one row selected.");
			}
			if (selectedColumnIndices.Count != 1)
			{
				throw new CsvFlowException($"Invalid selected columns {selectedColumnIndices.Count}. There should be only one column selected.");
			}

			// No cell content to handle if column not available.
			if (selectedColumnIndices[0] >= context.Table.GetRow(selectedRowIndices[0]).Count)
			{
				return false;
			}

			var cell = context.Table.GetCell(selectedRowIndices[0], selectedColumnIndices[0]);
			if (string.IsNullOrWhiteSpace(cell?.Value))
			{
				return false;
			}

			var cellString = cell.Value;
			// Only the first separator counts, so with ':' the cell "Time: 10:30" gives the name
			// "Time" and the value "10:30".
			var separatorIndex = cellString.IndexOf(_Separator, 0);
			if (separatorIndex < 0)
			{
				context.ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"No separator '{_Separator}' found for splitting name and value.", cell.CsvToken?.LineNumber, cell.CsvToken?.Position, null);
				return false;
			}

			nameString = cellString.Substring(0, separatorIndex);
			if (string.IsNullOrWhiteSpace(nameString))
			{
				context.ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Detected header variable without name", cell.CsvToken?.LineNumber, cell.CsvToken?.Position, null);
				return false;
			}
			nameCell = CreateCsvCell(nameString, nameString, 0, cell.CsvToken);

			// Only the value loses leading whitespace; the name keeps any spaces before the
			// separator. For "Operator: Smith" with ':' the separator sits at 8, the value string
			// is " Smith", the cell value is "Smith", and its token starts 9 characters after the
			// source token.
			valueString = cellString.Substring(separatorIndex + 1);
			var trimmedValueString = valueString.TrimStart();
			valueCell = CreateCsvCell(trimmedValueString, valueString, separatorIndex + 1, cell.CsvToken);

			return true;
		}

		/// <summary>
		/// When the source cell has a token, the new token keeps its line number and is shifted by
		/// positionToAdd. Its text and length come from originValue, so a trimmed value still
		/// reports the untrimmed span. Without a source token the cell carries no position.
		/// </summary>
		private CsvParser.CsvCell CreateCsvCell(string value, string originValue, int positionToAdd, CsvParser.CsvToken originCsvToken)
		{
			if (originCsvToken != null)
			{
				var newCsvToken = CreateCsvToken(originValue, originCsvToken.Position + positionToAdd, positionToAdd, originCsvToken.LineNumber);
				return CreateCsvCellByToken(value, newCsvToken);
			}
			return new CsvParser.CsvCell(value);
		}

		private CsvParser.CsvToken CreateCsvToken(string newValue, int newPosition, int newLinePosition, int lineNumber)
		{
			return new CsvParser.CsvToken(newValue, newPosition, newLinePosition, lineNumber, newValue.Length);
		}

		private CsvParser.CsvCell CreateCsvCellByToken(string value, CsvParser.CsvToken token)
		{
			return new CsvParser.CsvCell(value, token);
		}

		/// <summary>
		/// A blank expression yields a plain fixed-cell getter; otherwise that getter is handed to
		/// GetContentBySysVarExpressionNode together with the expression.
		/// </summary>
		private IGetContentFlowExecutable GetNodeForAttributeCreation(CsvParser.CsvCell cell, string sysExpression = null)
		{
			if (!string.IsNullOrWhiteSpace(sysExpression))
			{
				return new GetContentBySysVarExpressionNode(new GetFixedCellNode(cell), sysExpression);
			}
			return new GetFixedCellNode(cell);
		}

		#endregion

		public void Run(Context context)
		{
			context.PushScope();

			context.Scope.Selection = new Selection(new List<Range>
			{
				new Range(_HeaderRowStartIndex, _HeaderRowEndIndex + 1) // Define header rows to iterate
			}, new List<Range>
			{
				new Range(_ColumnIndex) // Only one column to handle
			});

			foreach (var row in context.Scope.Selection.GetRowIndices())
			{
				// Only non-empty rows
				if (context.Table.GetRow(row).All(cell => string.IsNullOrWhiteSpace(cell.Value)))
				{
					continue;
				}

				// Narrowing the selection to this row gives Split the one-row, one-column
				// selection it requires.
				context.Scope.Selection = SelectionHelper.GetCurrentSelectionForSingleRow(row, context.Scope.Selection);

				if (Split(context, out var nameCell, out var valueCell))
				{
					// Only the name goes through the configured system-variable expression; the
					// value is always a plain fixed cell.
					var nameNode = GetNodeForAttributeCreation(nameCell, _NameSysVarExpression);
					var valueNode = GetNodeForAttributeCreation(valueCell);
					CreateAttributeTemplateHelper.CreateHeaderAttributeTemplate(context, nameNode, valueNode);
				}
			}

			context.PopScope();
		}
	}
}
