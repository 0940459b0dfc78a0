/*
 * Reads a fixed block of header rows in one column and turns each non-empty row's cell into a
 * result array with a configured regular expression; configured positions in that array give an
 * attribute name and value. Each valid pair goes through CreateAttributeTemplateHelper as
 * fixed-value nodes that keep the cell's position. Run works inside a pushed scope whose selection
 * it narrows row by row. Rows with bad regex results are logged and skipped, while a wrongly
 * shaped selection or an unsupported mode throws.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.NodesConfiguration;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreateHeaderAttributeTemplatesByCommonColumnRegExNode : IFlowExecutable
	{
		private readonly int _HeaderRowStartIndex;
		private readonly int _HeaderRowEndIndex;
		private readonly int _ColumnIndex;
		/// <summary>
		/// Optional; when set, it wraps only the name node in a GetContentBySysVarExpressionNode
		/// and never the value.
		/// </summary>
		private readonly string _NameSysVarExpression;
		private readonly CommonColumnRegExNodeConfiguration _CommonColumnRegExNodeConfiguration;

		public CreateHeaderAttributeTemplatesByCommonColumnRegExNode(int headerRowStartIndex, int headerRowEndIndex, int columnIndex, CommonColumnRegExNodeConfiguration regExNodeConfiguration, string nameSysVarExpression = null)
		{
			_HeaderRowStartIndex = headerRowStartIndex;
			_HeaderRowEndIndex = headerRowEndIndex;
			_ColumnIndex = columnIndex;
			_NameSysVarExpression = nameSysVarExpression;
			_CommonColumnRegExNodeConfiguration = regExNodeConfiguration ?? throw new ArgumentNullException(nameof(regExNodeConfiguration));
		}

		/// <summary>
		/// Requires exactly one selected row and one selected column. Splitting "Gauge=A1" on "="
		/// gives ["Gauge", "A1"], so name index 0 and value index 1 pass, while a value index of 2
		/// would log position '3' out of range '2'. Each logged failure returns false, and result
		/// may still be filled.
		/// </summary>
		private bool RegEx(Context context, out string[] result, out CsvCell selectedCell)
		{
			selectedCell = null;
			result = new string[] { };

			var rows = context.Scope.Selection.GetRowIndices();
			var columns = context.Scope.Selection.GetColumnIndices();

			if (rows.Count != 1)
			{
				throw new CsvFlowException($"Invalid selected rows {rows.Count}. There should be only one row selected.");
			}
			if (columns.Count != 1)
			{
				throw new CsvFlowException($"Invalid selected columns {columns.Count}. There should be only one column selected.");
			}

			// A row too short to reach the column returns false without logging, leaving result
			// empty and the cell null.
			if (context.Table.GetRow(rows[0]).Count <= columns[0])
			{
				return false;
			}
			selectedCell = context.Table.GetCell(rows[0], columns[0]);
			var regExPattern = _CommonColumnRegExNodeConfiguration.RegEx;

			result = ApplyRegExExpression(_CommonColumnRegExNodeConfiguration.Mode, selectedCell.Value, regExPattern);

			var resultLength = result.Length;

			if (resultLength < 2)
			{
				context.ImportLog.AppendStandardFormatedLogItem(PiWeb.Common.Logging.Import.LogState.Error, "Appling regex '" + regExPattern + "' on cell '" + selectedCell.Value + "' failed." +
					"The result '" + string.Join("; ", result.Select(s => s)) + "' needs at least 2 entries.", selectedCell.CsvToken?.LineNumber, selectedCell.CsvToken?.Position);
				return false;
			}
			if (_CommonColumnRegExNodeConfiguration.NameIndexInResult >= resultLength)
			{
				context.ImportLog.AppendStandardFormatedLogItem(PiWeb.Common.Logging.Import.LogState.Error, $"Position '{_CommonColumnRegExNodeConfiguration.NameIndexInResult + 1}' for variable name is out of range of result length '{resultLength}'. " +
					"Cell '" + selectedCell.Value + "' with regex '" + regExPattern + "' leads to following result: '" + string.Join("; ", result.Select(s => s)) + "'", selectedCell.CsvToken?.LineNumber, selectedCell.CsvToken?.Position);
				return false;
			}
			if (_CommonColumnRegExNodeConfiguration.ValueIndexInResult >= resultLength)
			{
				context.ImportLog.AppendStandardFormatedLogItem(PiWeb.Common.Logging.Import.LogState.Error, $"Position '{_CommonColumnRegExNodeConfiguration.ValueIndexInResult + 1}' for variable value is out of range of result '{resultLength}'. " +
					"Cell '" + selectedCell.Value + "' with regex '" + regExPattern + "' leads to following result: '" + string.Join("; ", result.Select(s => s)) + "'", selectedCell.CsvToken?.LineNumber, selectedCell.CsvToken?.Position);
				return false;
			}

			return true;
		}

		private string[] ApplyRegExExpression(CommonColumnRegExMode mode, string value, string regEx)
		{
			// The pattern is compiled anew on each call, and an invalid pattern throws from the
			// Regex constructor.
			var regExObject = new Regex(regEx);
			switch (mode)
			{
				case CommonColumnRegExMode.Match:
					// Match mode keeps the whole text of each match in order and ignores groups.
					// For example, \d+ on "12 to 34" gives ["12", "34"].
					var matches = regExObject.Matches(value);

					var result = new string[matches.Count];
					for (var matchNumb = 0; matchNumb < matches.Count; matchNumb++)
					{
						result[matchNumb] = matches[matchNumb].ToString();
					}
					return result;
				case CommonColumnRegExMode.Split:
					return regExObject.Split(value);
				default:
					throw new CsvConfigurationException($"The selected mode '{mode}' is not supported.");
			}
		}

		/// <summary>
		/// The new cell carries a copy of the source token, whose text and position are those of
		/// the whole cell, but its value is the extracted substring.
		/// </summary>
		private IGetContentFlowExecutable GetNodeForAttributeCreation(string value, CsvToken token, string sysExpression = null)
		{
			// create duplicate, because every node must know own anchor.
			IGetContentFlowExecutable node = token == null
				? (IGetContentFlowExecutable)new GetFixedValueNode(value)
				: new GetFixedCellNode(new CsvCell(value, new CsvToken(token.Value, token.Position, token.LinePosition, token.LineNumber, token.Length)));
			if (string.IsNullOrWhiteSpace(sysExpression))
			{
				return node;                
			}
			else
			{
				return new GetContentBySysVarExpressionNode(node, sysExpression);
			}
		}

		public void Run(Context context)
		{
			//set temporary scope
			context.PushScope();
			// The end index is passed to Range plus one, and the selection covers only the
			// configured column.
			var headerRange = new Range(_HeaderRowStartIndex, _HeaderRowEndIndex + 1);
			var columnRange = new Range(_ColumnIndex);
			context.Scope.Selection = new Selection(new[] { headerRange }, new[] { columnRange });
			
			// The row indices are taken once, so narrowing the selection inside the loop does not
			// change which rows are visited.
			var rowIndexUnderHeader = context.Scope.Selection.GetRowIndices();
			foreach (var rowIndex in rowIndexUnderHeader)
			{
				//skip empty rows
				if (context.Table.GetRow(rowIndex).All(cell => string.IsNullOrWhiteSpace(cell.Value)))
				{
					continue;
				}
				// Narrows the selection to the current row so that RegEx finds exactly one row
				// selected.
				context.Scope.Selection = SelectionHelper.GetCurrentSelectionForSingleRow(rowIndex, context.Scope.Selection);

				string[] result;
				CsvCell resultCell;

				if (RegEx(context, out result, out resultCell))
				{
					// Both nodes share the cell's token, so the name and the value report the same
					// file position.
					var nameNode = GetNodeForAttributeCreation(result[_CommonColumnRegExNodeConfiguration.NameIndexInResult], resultCell.CsvToken, _NameSysVarExpression);
					var valueNode = GetNodeForAttributeCreation(result[_CommonColumnRegExNodeConfiguration.ValueIndexInResult], resultCell.CsvToken);
					CreateAttributeTemplateHelper.CreateHeaderAttributeTemplate(context, nameNode, valueNode);
				}
			}
			context.PopScope();
		}
	}
}
