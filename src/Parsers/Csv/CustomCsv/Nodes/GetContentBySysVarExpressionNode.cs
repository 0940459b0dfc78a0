using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    /// <summary>
    /// Runs an inner getter and, when its value is not blank, replaces the value with the result of
    /// a system-variable expression while keeping the source token for position reporting.
    /// </summary>
    public class GetContentBySysVarExpressionNode : IGetContentFlowExecutable
    {
        // Private fields ################################################################################################

        /// <summary>
        /// IGetContentFlowExecutable that defines the flow to get content value for defined column.
        /// </summary>
        private readonly IGetContentFlowExecutable _SingleContentGetterNode;

        /// <summary>
        /// Defines the expression by which a SysVar shall be returned as result of node operation.
        /// </summary>
        private readonly string _SysVarExpression;

        /// <summary>
        /// Defines a list of <see cref="SysVar"/>s.
        /// </summary>
        private readonly SystemVarCollection _SystemVars = SystemVarCollectionHelper.CreateStandardCollection();

        /// <summary>
        /// Behavioral constructor.
        /// </summary>
        public GetContentBySysVarExpressionNode(IGetContentFlowExecutable singleContentGetterNode = null, string sysVarExpression = null)
        {
            _SingleContentGetterNode = singleContentGetterNode;
            _SysVarExpression = sysVarExpression;
        }

        // IGetContentFlowExecutable Members #############################################################################

        /// <summary>
        /// Execute the logic of node and return content of before defined cell.
        /// </summary>
        /// <returns>CsvCell of query. Null if nothing is found.</returns>
        public CsvCell Run(Context context)
        {
            CsvCell cell = _SingleContentGetterNode.Run(context);
            // A null cell or a blank value skips evaluation and is passed through unchanged, so
            // the expression never sees an empty "Value".
            return !string.IsNullOrWhiteSpace(cell?.Value) ? GetCellBySysVar(cell) : cell;
        }

        /// <summary>
        /// The cell's text is exposed to the expression as the string variable "Value"; the result
        /// replaces the value but the token still points at the original text in the file.
        /// </summary>
        public CsvCell GetCellBySysVar(CsvCell cell)
        {
            SystemVarCollection addSysVars = new SystemVarCollection();
            addSysVars.Add(new SimpleSystemVar("Value", SystemVarDataType.String, cell.Value));

            SystemVarCollection newVarCollection = addSysVars;
            // The per-cell collection is given first, so "Value" sits ahead of the standard
            // collection.
            CompoundSystemVarCollection mergedVarCollection = new CompoundSystemVarCollection(newVarCollection, _SystemVars);

            // A null or empty expression result becomes an empty cell with no token, which drops
            // the source position.
            string sysVarResult = Convert.ToString(SystemExpressionEngine.ThreadInstance.ParseAndEval(mergedVarCollection, null, _SysVarExpression));

            if (string.IsNullOrEmpty(sysVarResult))
            {
                return new CsvCell(string.Empty);
            }

            CsvToken token = cell.CsvToken;
            if (token == null)
            {
                // Without a token, a new one is built from the original cell value so error
                // reports still show what was read.
                return new CsvCell(sysVarResult, new CsvToken(cell.Value));
            }

            // The token is copied field by field, so the new cell carries the original position,
            // line and length, not those of the evaluated text.
            return new CsvCell(sysVarResult, new CsvToken(token.Value, token.Position, token.LinePosition, token.LineNumber, token.Length));
        }
    }
}
