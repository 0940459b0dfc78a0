/*
 * Turns CSV import configuration objects into trees of flow nodes. A column definition becomes a
 * block that first selects columns and then, for each selected column, creates an attribute
 * template: its name comes from a fixed value or a header-row cell, and its value comes from the
 * cell content. A header synthesis configuration becomes one of three header-template nodes, or
 * null when header synthesis is off. One-based row and column numbers from the configuration are
 * converted to zero-based indices by subtracting one before they reach the nodes. Setup problems
 * are written to the import log as warnings and replaced by empty names or by selecting no column,
 * while unknown enum values throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.NodesConfiguration;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Builder
{
    /// <summary>
    /// A static class containing methods to build flow nodes from given configurations.
    /// </summary>
    public static class FlowBuilderHelper
    {
        /// <summary>
        /// Create an attribute template block node from the given columnDefinitionConfiguration and the genereal synthesis configuration.
        /// </summary>
        public static IFlowExecutable CreateCreateAttributeTemplateBlockNode(ColumnDefinitionConfiguration columnDefinitionConfiguration, GeneralSynthesisConfiguration generalSynthesisConfiguration, ImportLog importLog)
        {
            // Column selection uses the definition's own header-row setting together with the
            // general settings, so a header-row problem can turn this into a SelectNoColumnNode,
            // in which case the loop below gets no columns.
            var selectColumnsNode = CreateSelectColumnsNode(columnDefinitionConfiguration.Column, columnDefinitionConfiguration.ColumnHeaderRow, generalSynthesisConfiguration, importLog);
            var createAtrributeTemplateForSelectedColumnNode = CreateCreateAttributeTemplateForSelectedColumnNode(columnDefinitionConfiguration, generalSynthesisConfiguration, importLog);
            // The per-column loop has the template node as its only child, and the block lists the
            // selection node before the loop.
            var forEachColumnNode = new ForEachColumnNode(new List<IFlowExecutable>() { createAtrributeTemplateForSelectedColumnNode });
            return new BlockNode(new List<IFlowExecutable>() { selectColumnsNode, forEachColumnNode });
        }
        /// <summary>
        /// Create CreateAttributeTemplateNode from the given columnDefinitionConfiguration and the genereal synthesis configuration. 
        /// </summary>
        private static IFlowExecutable CreateCreateAttributeTemplateForSelectedColumnNode(ColumnDefinitionConfiguration columnDefinitionConfiguration, GeneralSynthesisConfiguration generalSynthesisConfiguration, ImportLog importLog)
        {
            var nameNode = CreateNameNode(columnDefinitionConfiguration, generalSynthesisConfiguration, importLog);
            // Both index arguments are left null here, unlike the header-name and separate-column
            // value nodes, which pass a row or a column index.
            var valueNode = new GetContentByIndexNode(null, null);
            return new CreateAttributeTemplateNode(GetAttributTypesByColumnDefinitionConfiguration(columnDefinitionConfiguration), nameNode, valueNode);
        }
        /// <summary>
        /// Returns attribut types by given column definition configuration.
        /// </summary>
        private static IEnumerable<ColumnAttributeType> GetAttributTypesByColumnDefinitionConfiguration(ColumnDefinitionConfiguration column)
        {
            // For measured-value and characteristic-name definitions, the configured
            // ColumnAttributeTypes are ignored and a one-element list is built instead. For
            // example, a MeasuredValue column yields just MeasuredValueAttribute.
            if (column.ColumnDefinitionType == ColumnDefinitionType.MeasuredValue)
            {
                return new List<ColumnAttributeType>(){ ColumnAttributeType.MeasuredValueAttribute};
            }
            
            if (column.ColumnDefinitionType == ColumnDefinitionType.CharacteristicName)
            {
                // Any characteristic name type other than Part maps to CharacteristicAttribute.
                return new List<ColumnAttributeType>() { (column.ColumnCharacteristicNameConfiguration.ColumnCharacteristicNameType == ColumnCharacteristicNameType.Part) ? ColumnAttributeType.PartAttribute : ColumnAttributeType.CharacteristicAttribute };
            }

            // For all other definition types, the configured sequence is returned as the same
            // instance, without building a new list.
            return column.ColumnAttributeTypes;
        }

        /// <summary>
        /// Create a IGetContentFlowExecutable for target name node.
        /// </summary>
        public static IGetContentFlowExecutable CreateNameNode(ColumnDefinitionConfiguration columnDefinitionConfiguration, GeneralSynthesisConfiguration generalSynthesisConfiguration, ImportLog importLog)
        {
            // In every warning below, MeasuredValue definitions are reported as a characteristic
            // name and all other definition types as a variable name.
            switch (columnDefinitionConfiguration.TargetName.Type)
            {
                case NameType.FixedValue:

                    // A null, empty or whitespace-only fixed name is logged as a warning and
                    // turned into an empty-string node, so the import goes on without throwing.
                    if (string.IsNullOrWhiteSpace(columnDefinitionConfiguration.TargetName.FixedValue))
                    {
                        var warning = columnDefinitionConfiguration.ColumnDefinitionType == ColumnDefinitionType.MeasuredValue?$"The custom name for the characteristic of the column {columnDefinitionConfiguration.Column.Value} is empty.":$"The custom variable name of the column {columnDefinitionConfiguration.Column.Value} is empty.";
                        importLog.AppendStandardFormatedLogItem(LogState.Warning, warning);
                        return new GetFixedValueNode(string.Empty);
                    }

                    // Indexing the first character is possible because the check above ruled out
                    // null and empty strings. A leading digit only adds a warning: for example,
                    // "5mm" is logged and then still returned unchanged by the next statement.
                    if (char.IsNumber(columnDefinitionConfiguration.TargetName.FixedValue[0]))
                    {
                        var warning = columnDefinitionConfiguration.ColumnDefinitionType == ColumnDefinitionType.MeasuredValue ? $"The custom name for the characteristic of the column {columnDefinitionConfiguration.Column.Value} must begin with a letter." : $"The custom variable name of the column {columnDefinitionConfiguration.Column.Value} must begin with a letter.";
                        importLog.AppendStandardFormatedLogItem(LogState.Warning, warning);
                    }

                    return new GetFixedValueNode(columnDefinitionConfiguration.TargetName.FixedValue);

                case NameType.HeaderRowCellContent:
                    // A Default header row defers to the general setting. When that setting says
                    // there is no column header, no row exists to read the name from, so an empty
                    // name is used.
                    if (columnDefinitionConfiguration.ColumnHeaderRow.Type == ColumnHeaderRowType.Default && generalSynthesisConfiguration.ColumnHeaderType == ColumnHeaderType.NoColumnHeader)
                    {
                        var warning = columnDefinitionConfiguration.ColumnDefinitionType == ColumnDefinitionType.MeasuredValue ? $"The configuration for column {columnDefinitionConfiguration.Column.Value} define the column header as characteristic name but no row number is defined for column headers." : $"The configuration for column {columnDefinitionConfiguration.Column.Value} define the column header as variable name but no row number is defined for column headers.";
                        importLog.AppendStandardFormatedLogItem(LogState.Warning, warning);
                        return new GetFixedValueNode(string.Empty);
                    }

                    if (columnDefinitionConfiguration.ColumnHeaderRow.Type == ColumnHeaderRowType.Custom)
                    {
                        // The validity result is discarded here. An invalid custom row only adds a
                        // warning and is still used below, whereas CreateSelectColumnsNode falls
                        // back to selecting no column in the same case.
                        IsValidCustomHeaderRow(columnDefinitionConfiguration.ColumnHeaderRow, generalSynthesisConfiguration, importLog);
                    }

                    // Converts the one-based header row to a row index. For example, a custom row
                    // 3 becomes index 2, and a default setup with general header row 1 becomes
                    // index 0. The column index is left null.
                    return new GetContentByIndexNode(columnDefinitionConfiguration.ColumnHeaderRow.Type == ColumnHeaderRowType.Custom ? columnDefinitionConfiguration.ColumnHeaderRow.CustomRowNumber - 1 : generalSynthesisConfiguration.CustomColumnHeaderRowNumber - 1, null);
                 default:
                    throw new InvalidOperationException($"Unknown name type: {columnDefinitionConfiguration.TargetName.Type}");
            }
        }

        /// <summary>
        /// Create a IFlowExecutable for selecting the column by column configuration.
        /// </summary>
        public static IFlowExecutable CreateSelectColumnsNode(ColumnConfiguration columnConfiguration, ColumnHeaderRowConfiguration columnHeaderRowConfiguration, GeneralSynthesisConfiguration generalSynthesisConfiguration, ImportLog importLog)
        {
            switch (columnConfiguration.SelectionType)
            {
                case ColumnSelectionType.ColumnNumber:
                    // The configured column value is passed to the node as it is, with no
                    // one-based adjustment made here.
                    return new SelectColumnsByIndexRangeNode(columnConfiguration.Value);

                case ColumnSelectionType.HeaderRowCellContent:
                    // This is the same missing-header check as in CreateNameNode. Here Value is
                    // the header text to look for, and no column is selected.
                    if (columnHeaderRowConfiguration.Type == ColumnHeaderRowType.Default && generalSynthesisConfiguration.ColumnHeaderType == ColumnHeaderType.NoColumnHeader)
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Warning, $"A column with column header '{columnConfiguration.Value}' is configured but no row number is defined for column headers.");
                        return new SelectNoColumnNode();
                    }

                    // Because of short-circuit evaluation, the range check and its warning run
                    // only for custom header rows.
                    if (columnHeaderRowConfiguration.Type == ColumnHeaderRowType.Custom && !IsValidCustomHeaderRow(columnHeaderRowConfiguration, generalSynthesisConfiguration, importLog))
                    {
                        return new SelectNoColumnNode();
                    }

                    // The header row becomes zero-based in the same way as in CreateNameNode, and
                    // columns are matched against the configured header text.
                    return new SelectColumnsByHeaderNode(columnHeaderRowConfiguration.Type == ColumnHeaderRowType.Custom ? columnHeaderRowConfiguration.CustomRowNumber - 1 :      generalSynthesisConfiguration.CustomColumnHeaderRowNumber - 1, columnConfiguration.Value);

                default:
                    throw new InvalidOperationException($"Unknown column selection type: {columnConfiguration.SelectionType}");
            }
        }

        /// <summary>
        /// Checks, whether the custom header row lies outside of the configured data table.
        /// </summary>
        private static bool IsValidCustomHeaderRow(ColumnHeaderRowConfiguration columnHeaderRowConfiguration, GeneralSynthesisConfiguration generalSynthesisConfiguration, ImportLog importLog)
        {
            // Header rows after this value lie within the data table.
            var wrongtIndexStart = (generalSynthesisConfiguration.DataStartRowNumber > 0) ? (generalSynthesisConfiguration.DataStartRowNumber - 1): 0;

            // The last row of the data table. Without a custom end row the data table has no defined end.
            var wrongtIndexEnd = (generalSynthesisConfiguration.DataEndRowNumberType == DataEndRowNumberType.CustomRow) ? (generalSynthesisConfiguration.CustomDataEndRowNumber) : int.MaxValue;

            // The comparison uses one-based row numbers. For example, with data starting at row 5
            // and a custom end at row 20, header rows 5 to 20 are rejected and row 3 is accepted.
            // Without a custom end, every row from 5 upward is rejected. When the data start is 0
            // or less, every positive row up to the end is rejected.
            if (columnHeaderRowConfiguration.CustomRowNumber > wrongtIndexStart && columnHeaderRowConfiguration.CustomRowNumber <= wrongtIndexEnd)
            {
                // Adding one back to the start value reports the configured data start row.
                importLog.AppendStandardFormatedLogItem(LogState.Warning, $"The custom column header line {columnHeaderRowConfiguration.CustomRowNumber} must not be within the data table beginning with line {wrongtIndexStart + 1}.");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Create a IFlowExecutable for creating attribute templates for headers by the given configuration.
        /// </summary>
        public static IFlowExecutable CreateHeaderAttributeTemplatesNode(GeneralHeaderSynthesisConfiguration configuration)
        {
            // Callers must handle a null result, which is what None produces.
            switch (configuration.HeaderSynthesisMode)
            {
                case HeaderSynthesisMode.None:
                    return null;

                case HeaderSynthesisMode.SeparateColumns:
                    return CreateHeaderAttributeTemplatesBySeperateColumnsNode(configuration);

                case HeaderSynthesisMode.CommonColumnBySeparator:
                    return CreateHeaderAttributeTemplatesByCommonColumnSeparatorNode(configuration);

                case HeaderSynthesisMode.CommonColumnByRegEx:
                    return CreateHeaderAttributeTemplatesByCommonColumnRegExNode(configuration);

                default:
                    throw new InvalidOperationException($"Unknown header synthesis mode: {configuration.HeaderSynthesisMode}");
            }
        }

        /// <summary>
        /// Create CreateHeaderAttributeTemplatesBySeperateColumnsNode. 
        /// </summary>
        private static CreateHeaderAttributeTemplatesBySeperateColumnsNode CreateHeaderAttributeTemplatesBySeperateColumnsNode(GeneralHeaderSynthesisConfiguration configuration)
        {
            // The one-based name and value column positions become zero-based. The name content is
            // wrapped in a system-variable expression node only when post-processing is enabled.
            var nameNode = GetContentNodeForAttributeCreationNode(configuration.SeparateColumnsSynthesisConfiguration.NameColumnPosition - 1,configuration.SeparateColumnsSynthesisConfiguration.UseSysVarNamePostProcessing, configuration.SeparateColumnsSynthesisConfiguration.NameSysVarExpression);
            var valueNode = new GetContentByIndexNode(null, configuration.SeparateColumnsSynthesisConfiguration.ValueColumnPosition - 1);

            // The header block's one-based start and end rows are both converted to zero-based
            // indices for the node.
            return new CreateHeaderAttributeTemplatesBySeperateColumnsNode(configuration.DataStartRowNumber - 1, configuration.DataEndRowNumber - 1, nameNode, valueNode);
        }

        /// <summary>
        /// Create CreateHeaderAttributeTemplatesByCommonColumnSeparatorNode. 
        /// </summary>
        private static CreateHeaderAttributeTemplatesByCommonColumnSeparatorNode CreateHeaderAttributeTemplatesByCommonColumnSeparatorNode(GeneralHeaderSynthesisConfiguration configuration)
        {
            // When post-processing is off, the expression is passed as null, whereas the
            // separate-columns path handles the same choice by wrapping the node.
            string sysVarNameExpression = configuration.CommonColumnSeparatorSynthesisConfiguration.UseSysVarNamePostProcessing ? configuration.CommonColumnSeparatorSynthesisConfiguration.NameSysVarExpression : null;

            return new CreateHeaderAttributeTemplatesByCommonColumnSeparatorNode(configuration.DataStartRowNumber - 1, configuration.DataEndRowNumber - 1, 
                configuration.CommonColumnSeparatorSynthesisConfiguration.Column - 1,configuration.CommonColumnSeparatorSynthesisConfiguration.Separator,
                sysVarNameExpression);
        }

        /// <summary>
        /// Create CreateHeaderAttributeTemplatesByCommonColumnRegExNode. 
        /// </summary>
        private static CreateHeaderAttributeTemplatesByCommonColumnRegExNode CreateHeaderAttributeTemplatesByCommonColumnRegExNode(GeneralHeaderSynthesisConfiguration configuration)
        {
            string sysVarNameExpression = configuration.CommonColumnRegExSynthesisConfiguration.UseSysVarNamePostProcessing ? configuration.CommonColumnRegExSynthesisConfiguration.NameSysVarExpression : null;

            // The name and value positions in the regex result become zero-based; for example,
            // positions 1 and 2 become 0 and 1. The common column and the row range below are
            // converted in the same way.
            var nodeConfiguration =  new CommonColumnRegExNodeConfiguration(configuration.CommonColumnRegExSynthesisConfiguration.RegEx,
                configuration.CommonColumnRegExSynthesisConfiguration.Mode, configuration.CommonColumnRegExSynthesisConfiguration.NamePositionInResult - 1,
                configuration.CommonColumnRegExSynthesisConfiguration.ValuePositionInResult - 1);

            return new CreateHeaderAttributeTemplatesByCommonColumnRegExNode(configuration.DataStartRowNumber - 1, configuration.DataEndRowNumber - 1,
                configuration.CommonColumnRegExSynthesisConfiguration.Column - 1, nodeConfiguration, sysVarNameExpression);
        }

        /// <summary>
        /// Reads the cell at the given column index, with no row index. When useSyseVar is true,
        /// that node is wrapped together with the expression in a GetContentBySysVarExpressionNode;
        /// otherwise the expression argument is ignored.
        /// </summary>
        private static IGetContentFlowExecutable GetContentNodeForAttributeCreationNode(int columnIndex, bool useSyseVar, string sysVar)
        {
            var getContentNode = new GetContentByIndexNode(null, columnIndex);
            if (useSyseVar)
            {
                return new GetContentBySysVarExpressionNode(getContentNode, sysVar);
            }
            return getContentNode;
        }

    }
}
