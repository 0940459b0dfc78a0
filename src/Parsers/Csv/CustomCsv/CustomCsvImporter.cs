/*
 * Turns CSV text into an inspection plan tree: it parses the text with the configured separators
 * and text qualifier, checks the configured row and column layout against the parsed table, and
 * runs a flow of nodes chosen by the configured layout. BuildInspectionPlan drives this.
 * CreateContext parses the table, creates the root part and stores the data-row selection on the
 * context, and then the layout's flow builder produces a node that fills the context's tree. Hard
 * problems raise CsvConfigurationException, while softer ones are only written to the import log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Builder;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv
{
    public class CustomCsvImporter
    {
        /// <summary>
        /// Only stores its arguments; parsing and checking wait until BuildInspectionPlan or
        /// CreateContext is called.
        /// </summary>
        public CustomCsvImporter(string csvData, string sourceName, CsvParserOptions parserOptions, Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration referenceConfiguration, ImportLog importLog)
        {
            this._CsvData = csvData;
            this._SourceName = sourceName;
            this._CsvParserOptions = parserOptions;
            this._ReferenceConfiguration = referenceConfiguration;
            this._ImportLog = importLog;
        }

        /// <summary>
        /// Runs the whole import. CreateContext sits inside the try, so configuration errors raised
        /// while parsing or building the selection are caught here too. The
        /// InvalidOperationException for an unknown layout is not caught and reaches the caller.
        /// </summary>
        public InspectionPlanTreeItem BuildInspectionPlan()
        {
            try
            {
                // The context must exist before the flow runs, because the table, selection and
                // tree that the nodes work on all live in it.
                var synthesisContext = CreateContext();
                var flowBuilder = CreateFlowBuilder(_CsvParserOptions.CustomCsvFragment);
                var synthesisNode = flowBuilder.Build();
                synthesisNode.Run(synthesisContext);

                return synthesisContext.Tree;
            }
            catch (CsvConfigurationException csvConfigurationException)
            {
                _ImportLog.AppendStandardFormatedLogItem(LogState.Error, $"Cancelled import due to CSV import configuration error. {csvConfigurationException.Message}");
                // On failure the caller still gets a tree item, a part with an empty name, rather
                // than null; the reason is found only in the log.
                return new InspectionPlanTreeItem(InspectionPlanItemType.Part, "");
            }
            catch (CsvFlowException csvFlowException)
            {
                _ImportLog.AppendStandardFormatedLogItem(LogState.Error, $"The import was cancelled. {csvFlowException.Message}");
                return new InspectionPlanTreeItem(InspectionPlanItemType.Part, "");
            }
        }

        /// <summary>
        /// Parses the table first, because the selection step clamps and compares row and column
        /// numbers against its height and width.
        /// </summary>
        public Context CreateContext()
        {
            var csvTable = GetCsvTable();
            var rootTreeItem = CreateInitializedRootPart();
            var context = new Context(csvTable, rootTreeItem, _ReferenceConfiguration, _ImportLog);
            InitializeSynthesisContextSelection(context);

            return context;
        }

        private CsvTable GetCsvTable()
        {
            var settings = CreateSettingsFromCsvCustomFormatSettings(_CsvParserOptions.CustomCsvFragment.CustomCsvFormatSettings);
            var csvParser = new CsvParser(_CsvData, settings);
            return csvParser.Parse();
        }

        /// <summary>
        /// Names the root part after the source without directory or extension, so a source of
        /// 'plans/line1.csv' gives 'line1'. A null, empty or blank name falls back to 'Root'.
        /// </summary>
        private InspectionPlanTreeItem CreateInitializedRootPart()
        {
            var fileName = Path.GetFileNameWithoutExtension(_SourceName);

            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = "Root";
            }

            var itemName = new BasicPositionalString(fileName);
            return new InspectionPlanTreeItem(InspectionPlanItemType.Part, itemName);
        }

        /// <summary>
        /// Converts the configuration's 1-based row numbers to 0-based indices and checks them
        /// against the table. It stores the resulting data area as the context's selection before
        /// the header and attribute-column checks run.
        /// </summary>
        private void InitializeSynthesisContextSelection(Context synthesisContext)
        {
            var generalSynthesisConfiguration = _CsvParserOptions.CustomCsvFragment.GeneralSynthesisConfiguration;

            // A start number of zero or less means the first row; a start of 5 becomes index 4.
            var dataStartRow = generalSynthesisConfiguration.DataStartRowNumber > 0 ? generalSynthesisConfiguration.DataStartRowNumber - 1 : 0;

            // Without a custom end row the data runs to the last row of the table. For an empty
            // table this gives -1, so the start check below throws.
            var dataEndRow = generalSynthesisConfiguration.DataEndRowNumberType == DataEndRowNumberType.CustomRow
                ? generalSynthesisConfiguration.CustomDataEndRowNumber - 1
                : synthesisContext.Table.TableHeight - 1;

            // An end past the table is not an error. With 50 rows and a custom end of 80, index 79
            // is logged as row '80' against '50' and then clamped to 49.
            if (dataEndRow > synthesisContext.Table.TableHeight - 1)
            {
                _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Configured end row number '{dataEndRow + 1}' of data table is greater than maximum row number '{synthesisContext.Table.TableHeight}'.");
                dataEndRow = synthesisContext.Table.TableHeight - 1;
            }

            if (dataStartRow > dataEndRow)
            {
                throw new CsvConfigurationException($"Start row number '{dataStartRow + 1}' of data table is greater than end row number '{dataEndRow + 1}'.");
            }

            // The custom column-header row number is 1-based but is compared with the 0-based
            // start index, so it must lie strictly before the first data row. With data starting
            // at row 3 (index 2), header row 2 passes and row 3 throws.
            if (generalSynthesisConfiguration.ColumnHeaderType == ColumnHeaderType.CustomRowNumber)
            {
                if (generalSynthesisConfiguration.CustomColumnHeaderRowNumber > dataStartRow)
                {
                    throw new CsvConfigurationException($"The defined line {generalSynthesisConfiguration.CustomColumnHeaderRowNumber} for column headers must not be within the data table from line {dataStartRow + 1} to {dataEndRow + 1}.");
                }
            }

            // The row range is given the index one past the last data row, and the column range
            // spans every column of the table.
            var dataTableRange = new Range(dataStartRow, dataEndRow + 1);
            var dataTableColumnRange = new Range(0, synthesisContext.Table.TableWidth);
            synthesisContext.Scope.Selection = new Selection(new List<Range> { dataTableRange }, new List<Range> { dataTableColumnRange });

            // Header checks run after the selection is stored and receive the data end index after
            // clamping.
            CheckHeaderSynthesisConfiguration(synthesisContext, dataStartRow, dataEndRow);

            var basicCsvLayout = _CsvParserOptions.CustomCsvFragment.GetBasicCsvLayout();

            // Only the column definitions of the active layout are checked; any layout other than
            // OneMeasuredValuePerRow is treated here as OneMeasurementPerRow.
            if (basicCsvLayout == BasicCsvLayout.OneMeasuredValuePerRow)
            {
                CheckAttributeColumnsConfiguration(_CsvParserOptions.CustomCsvFragment.OneMeasuredValuePerRowConfiguration.ColumnDefinitions);
            }
            else
            {
                CheckAttributeColumnsConfiguration(_CsvParserOptions.CustomCsvFragment.OneMeasurementPerRowConfiguration.ColumnDefinitions);
            }
        }

        /// <summary>
        /// Checks the header area above the data table; when header synthesis is switched off,
        /// nothing is checked.
        /// </summary>
        private void CheckHeaderSynthesisConfiguration(Context synthesisContext, int dataTableStartRowIndex, int dataTableEndRowIndex)
        {
            var generalHeaderSynthesisConfiguration = _CsvParserOptions.CustomCsvFragment.GeneralHeaderSynthesisConfiguration;

            if (generalHeaderSynthesisConfiguration.HeaderSynthesisMode == HeaderSynthesisMode.None)
            {
                return;
            }

            // Header rows default to the first two rows: an unset start becomes index 0 and an
            // unset end becomes index 1, which means rows 1 to 2.
            var headerStartRowIndex = generalHeaderSynthesisConfiguration.DataStartRowNumber > 0 ? generalHeaderSynthesisConfiguration.DataStartRowNumber - 1 : 0;
            var headerEndRowIndex = generalHeaderSynthesisConfiguration.DataEndRowNumber > 0 ? generalHeaderSynthesisConfiguration.DataEndRowNumber - 1 : 1;

            CheckGeneralHeaderConfiguration(synthesisContext, headerStartRowIndex, headerEndRowIndex, dataTableStartRowIndex, dataTableEndRowIndex);

            // After the general row checks, each mode checks its own column settings; any other
            // mode gets only the general checks.
            if (generalHeaderSynthesisConfiguration.HeaderSynthesisMode == HeaderSynthesisMode.SeparateColumns)
            {
                CheckSeparateHeaderColumnsConfiguration(synthesisContext, generalHeaderSynthesisConfiguration.SeparateColumnsSynthesisConfiguration);
            }
            else if (generalHeaderSynthesisConfiguration.HeaderSynthesisMode == HeaderSynthesisMode.CommonColumnBySeparator)
            {
                CheckCommonColumnsBySeparatorConfiguration(synthesisContext, generalHeaderSynthesisConfiguration.CommonColumnSeparatorSynthesisConfiguration, headerStartRowIndex, headerEndRowIndex);
            }
            else if (generalHeaderSynthesisConfiguration.HeaderSynthesisMode == HeaderSynthesisMode.CommonColumnByRegEx)
            {
                CheckCommonColumnsByRegExSeparatorConfiguration(synthesisContext, generalHeaderSynthesisConfiguration.CommonColumnRegExSynthesisConfiguration, headerStartRowIndex, headerEndRowIndex);
            }
        }

        /// <summary>
        /// Throws when the header rows are reversed or reach into the data table. Warns when the
        /// header end lies past the table or when the header area covers the configured
        /// column-header row.
        /// </summary>
        private void CheckGeneralHeaderConfiguration(Context synthesisContext, int headerStartRowIndex, int headerEndRowIndex, int dataTableStartRowIndex, int dataTableEndRowIndex)
        {
            if (headerStartRowIndex > headerEndRowIndex)
            {
                throw new CsvConfigurationException($"Start row number '{headerStartRowIndex + 1}' of header is greater than end row number '{headerEndRowIndex + 1}'.");
            }

            if (headerEndRowIndex >= dataTableStartRowIndex)
            {
                throw new CsvConfigurationException($"End row number '{headerEndRowIndex + 1}' of header intersects with start row number '{dataTableStartRowIndex + 1}' of data table.");
            }

            if (headerEndRowIndex > synthesisContext.Table.TableHeight - 1)
            {
                _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Configured end row number '{headerEndRowIndex + 1}' of header is greater than maximum row number '{synthesisContext.Table.TableHeight}'.");
                headerEndRowIndex = synthesisContext.Table.TableHeight - 1;
            }

            if (headerStartRowIndex > headerEndRowIndex)
            {
                throw new CsvConfigurationException($"Start row number '{headerStartRowIndex + 1}' of header is greater than end row number '{headerEndRowIndex + 1}'.");
            }

            if (headerEndRowIndex >= dataTableStartRowIndex)
            {
                throw new CsvConfigurationException($"End row number '{headerEndRowIndex + 1}' of header intersects with start row number '{dataTableStartRowIndex + 1}' of data table.");
            }

            // Warns without stopping when the header area reaches the row holding the column
            // headers. For example, header rows 1 to 3 (end index 2) with column headers in row 3
            // (index 2) give 2 >= 2.
            if (_CsvParserOptions.CustomCsvFragment.GeneralSynthesisConfiguration.ColumnHeaderType == ColumnHeaderType.CustomRowNumber
                && headerEndRowIndex >= _CsvParserOptions.CustomCsvFragment.GeneralSynthesisConfiguration.CustomColumnHeaderRowNumber - 1)
            {
                _ImportLog.AppendStandardFormatedLogItem(LogState.Warning,
                    $"Header section from row '{headerStartRowIndex + 1}' to row '{headerEndRowIndex + 1}' contains column headers of data section defined in row " +
                    $"'{_CsvParserOptions.CustomCsvFragment.GeneralSynthesisConfiguration.CustomColumnHeaderRowNumber}'");
            }
        }

        /// <summary>
        /// Checks only attribute columns and logs problems without throwing, so a missing type is
        /// reported as an error in the log while the import goes on.
        /// </summary>
        private void CheckAttributeColumnsConfiguration(IEnumerable<ColumnDefinitionConfiguration> columnDefinitions)
        {
            foreach (var columnDefinition in columnDefinitions)
            {
                if (columnDefinition.ColumnDefinitionType != ColumnDefinitionType.Attribute)
                {
                    continue;
                }

                if (!columnDefinition.ColumnAttributeTypes.Any())
                {
                    _ImportLog.AppendStandardFormatedLogItem(LogState.Error, $"No attribute type configured for column '{columnDefinition.Column.Value}'.");
                }

                if (columnDefinition.ColumnAttributeTypes.Count > 1)
                {
                    _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Multiple attribute types are selected for column '{columnDefinition.Column.Value}'. It is recommended to select a unique type.");
                }

                // Applies when the column has a fixed target name that yields a K-value whose
                // entity the reference configuration knows. It then warns if none of the
                // configured attribute types matches that entity's type.
                if (!columnDefinition.TargetName.FixedValue.IsNullOrEmpty()
                    && KValueHelper.GetKValueKeyFromAttributeTemplateName(columnDefinition.TargetName.FixedValue, out var kValue)
                    && TryGetTypeByKValue(kValue, out var attributeType)
                    && columnDefinition.ColumnAttributeTypes.All(type => type != attributeType))
                {
                    _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"The configured type(s) '{string.Join(" | ", columnDefinition.ColumnAttributeTypes.Select(type => type))}' in column '{columnDefinition.Column.Value}' do not match the type '{attributeType}' of K-Value '{kValue}'.");
                }
            }
        }

        /// <summary>
        /// Maps a K-value to the attribute type of the first entity that claims it, checked in the
        /// order characteristic, part, measurement, measured value. Returns false, with the
        /// characteristic type as the out value, when no entity claims it.
        /// </summary>
        private bool TryGetTypeByKValue(ushort kValue, out ColumnAttributeType type)
        {
            type = ColumnAttributeType.CharacteristicAttribute;

            if (_ReferenceConfiguration.IsKeyOfType(Entity.Characteristic, kValue))
            {
                type = ColumnAttributeType.CharacteristicAttribute;
                return true;
            }

            if (_ReferenceConfiguration.IsKeyOfType(Entity.Part, kValue))
            {
                type = ColumnAttributeType.PartAttribute;
                return true;
            }

            if (_ReferenceConfiguration.IsKeyOfType(Entity.Measurement, kValue))
            {
                type = ColumnAttributeType.MeasurementAttribute;
                return true;
            }

            if (_ReferenceConfiguration.IsKeyOfType(Entity.Value, kValue))
            {
                type = ColumnAttributeType.MeasuredValueAttribute;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the separate name and value columns of header synthesis, which are given as
        /// 1-based numbers.
        /// </summary>
        private void CheckSeparateHeaderColumnsConfiguration(Context synthesisContext, SeparateColumnsSynthesisConfiguration separateColumnsSynthesisConfiguration)
        {
            // Unset positions default to columns 1 and 2 (indices 0 and 1).
            var nameColumnPositionIndex = separateColumnsSynthesisConfiguration.NameColumnPosition > 0
                ? separateColumnsSynthesisConfiguration.NameColumnPosition - 1
                : 0;

            var valueColumnPositionIndex =
                separateColumnsSynthesisConfiguration.ValueColumnPosition > 0
                    ? separateColumnsSynthesisConfiguration.ValueColumnPosition - 1
                    : 1;

            // Equal columns throw, for example name and value both set to 3. A column past the
            // table width also throws: value column 4 in a 2-column table gives index 3 > 1.
            if (nameColumnPositionIndex == valueColumnPositionIndex)
            {
                throw new CsvConfigurationException($"Name column number '{nameColumnPositionIndex + 1}' and value column number '{valueColumnPositionIndex + 1}' must be differnt .");
            }

            if (nameColumnPositionIndex > synthesisContext.Table.TableWidth - 1)
            {
                throw new CsvConfigurationException($"Name column number '{nameColumnPositionIndex + 1}' of header is greater than available columns '{synthesisContext.Table.TableWidth}'.");
            }

            if (valueColumnPositionIndex > synthesisContext.Table.TableWidth - 1)
            {
                throw new CsvConfigurationException($"Value column number '{valueColumnPositionIndex + 1}' of header is greater than available columns '{synthesisContext.Table.TableWidth}'.");
            }
        }

        /// <summary>
        /// Same check as the regex variant: the 1-based column defaults to the first column, must
        /// exist in the table, and is then checked row by row in the header area.
        /// </summary>
        private void CheckCommonColumnsBySeparatorConfiguration(Context synthesisContext, CommonColumnSeparatorSynthesisConfiguration commonColumnSeparatorSynthesisConfiguration, int headerStartRowIndex, int headerEndRowIndex)
        {
            var columnIndex = commonColumnSeparatorSynthesisConfiguration.Column > 0
                ? commonColumnSeparatorSynthesisConfiguration.Column - 1
                : 0;

            if (columnIndex > synthesisContext.Table.TableWidth - 1)
            {
                throw new CsvConfigurationException($"Column number '{columnIndex + 1}' of header is greater than available columns '{synthesisContext.Table.TableWidth}'.");
            }

            CheckColumnConfiguration(synthesisContext, headerStartRowIndex, headerEndRowIndex, columnIndex);
        }

        private void CheckCommonColumnsByRegExSeparatorConfiguration(Context synthesisContext, CommonColumnRegExSynthesisConfiguration commonColumnRegExSynthesisConfiguration, int headerStartRowIndex, int headerEndRowIndex)
        {
            var columnIndex = commonColumnRegExSynthesisConfiguration.Column > 0
                ? commonColumnRegExSynthesisConfiguration.Column - 1
                : 0;

            if (columnIndex > synthesisContext.Table.TableWidth - 1)
            {
                throw new CsvConfigurationException($"Column number '{columnIndex + 1}' of header is greater than available columns '{synthesisContext.Table.TableWidth}'.");
            }

            CheckColumnConfiguration(synthesisContext, headerStartRowIndex, headerEndRowIndex, columnIndex);
        }

        /// <summary>
        /// Only warns for header rows too short to contain the column, because the rows of the
        /// parsed table can differ in length.
        /// </summary>
        private void CheckColumnConfiguration(Context synthesisContext, int headerStartRowIndex, int headerEndRowIndex, int columnIndex)
        {
            // The end index is exclusive here, so the rows examined run from the start index up to
            // the one before the end index.
            for (var currentHeaderRowIndex = headerStartRowIndex; currentHeaderRowIndex < headerEndRowIndex; currentHeaderRowIndex++)
            {
                var row = synthesisContext.Table.GetRow(currentHeaderRowIndex);

                if (columnIndex >= row.Count)
                {
                    synthesisContext.ImportLog.AppendStandardFormatedLogItem(LogState.Warning,
                        $"Column number '{columnIndex + 1}' on row number '{currentHeaderRowIndex + 1}' in header area does not exist.");
                }
            }
        }

        /// <summary>
        /// Picks the flow builder for the configured layout. Each builder receives its layout's own
        /// configuration together with the general and header synthesis settings and the log.
        /// </summary>
        private IFlowBuilder CreateFlowBuilder(CustomCsvFragment customCsvFragment)
        {
            var basicCsvLayout = customCsvFragment.GetBasicCsvLayout();

            switch (basicCsvLayout)
            {
                case BasicCsvLayout.OneMeasurementPerRow:
                {
                    var flowBuilder = new OneMeasurementPerRowFlowBuilder(
                        customCsvFragment.OneMeasurementPerRowConfiguration,
                        customCsvFragment.GeneralSynthesisConfiguration,
                        customCsvFragment.GeneralHeaderSynthesisConfiguration,
                        _ImportLog);
                    return flowBuilder;
                }
                case BasicCsvLayout.OneMeasuredValuePerRow:
                {
                    var flowBuilder = new OneMeasuredValuePerRowFlowBuilder(
                        customCsvFragment.OneMeasuredValuePerRowConfiguration,
                        customCsvFragment.GeneralSynthesisConfiguration,
                        customCsvFragment.GeneralHeaderSynthesisConfiguration,
                        _ImportLog);
                    return flowBuilder;
                }
            }

            // Reached only for a layout value that neither case handles.
            throw new InvalidOperationException($"Unknown basis csv layout: {basicCsvLayout}");
        }
        /// <summary>
        /// Builds the parser settings from the characters of the checked separators, the text
        /// qualifier character and whether consecutive separators are considered.
        /// </summary>
        private Settings CreateSettingsFromCsvCustomFormatSettings(CustomCsvFormatSettings customCsvFormatSettings)
        {
            return new Settings(
                new List<char>(customCsvFormatSettings.Separators.GetCheckedSeparators().Select(separator => separator.Separator)),
                GetTextQualifier(customCsvFormatSettings.TextQualifier),
                customCsvFormatSettings.ConsiderConsecutiveSeparator);
        }
        
        /// <summary>
        /// Maps the qualifier option to its character, and None yields '\0'. An unsupported value
        /// throws CsvConfigurationException, which BuildInspectionPlan catches because parsing runs
        /// inside CreateContext.
        /// </summary>
        private char GetTextQualifier(TextQualifierType type)
        {
            var textQualifier = '\0';

            switch (type)
            {
                case TextQualifierType.QuotationMark:
                    textQualifier = '\"';
                    break;
                case TextQualifierType.SingleQuotationMark:
                    textQualifier = '\'';
                    break;
                case TextQualifierType.None:
                    break;
                default:
                    throw new CsvConfigurationException($"Text qualifier '{type}' is not supported.");
            }

            return textQualifier;
        }

        #region Fields

        /// <summary>
        /// All inputs are set once by the constructor and only read afterwards.
        /// </summary>
        private readonly string _CsvData;
        private readonly string _SourceName;
        private readonly CsvParserOptions _CsvParserOptions;
        private readonly Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration _ReferenceConfiguration;
        private readonly ImportLog _ImportLog;

        #endregion
    }
}
