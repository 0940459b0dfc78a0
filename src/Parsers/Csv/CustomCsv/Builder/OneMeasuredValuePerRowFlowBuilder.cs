/*
 * Builds the tree of flow nodes that imports a CSV file in which each row holds one measured
 * value, checking the column configuration as it goes. Build returns a block with three steps:
 * create header attribute templates, run the per-row nodes, then create characteristic entity
 * roles. The per-row nodes build the inspection plan path from the characteristic-name columns,
 * create a measured value, optionally attach a value attribute taken from the measured-value
 * columns, and create attribute templates for every column definition. If any column is marked as
 * a measurement key, the row loop is wrapped in a group node fed by those columns' contents. The
 * four fields are set once in the constructor and only read afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Builder
{
    public class OneMeasuredValuePerRowFlowBuilder : IFlowBuilder
    {
        /// <summary>
        /// Supplies ColumnDefinitions, which nearly every builder method filters by type or flag;
        /// definition order decides node order.
        /// </summary>
        private readonly OneMeasuredValuePerRowConfiguration _ImportModeConfiguration;
        private readonly GeneralSynthesisConfiguration _GeneralSynthesisConfiguration;
        private readonly GeneralHeaderSynthesisConfiguration _GeneralHeaderSynthesisConfiguration;

        private readonly ImportLog _ImportLog;

        public OneMeasuredValuePerRowFlowBuilder(
            OneMeasuredValuePerRowConfiguration configuration,
            GeneralSynthesisConfiguration generalSynthesisConfiguration,
            GeneralHeaderSynthesisConfiguration generalHeaderSynthesisConfiguration,
            ImportLog importLog
        )
        {
            _ImportModeConfiguration = configuration;
            _GeneralSynthesisConfiguration = generalSynthesisConfiguration;
            _GeneralHeaderSynthesisConfiguration = generalHeaderSynthesisConfiguration;
            _ImportLog = importLog;
        }

        /// <summary>
        /// The three children run in list order, so header templates exist before any row is
        /// processed and entity roles are created after all rows.
        /// </summary>
        private IFlowExecutable CreateFlowTree()
        {
            var flowExecutables = new List<IFlowExecutable>();
            var headerAttributeTemplates = FlowBuilderHelper.CreateHeaderAttributeTemplatesNode( _GeneralHeaderSynthesisConfiguration );
            flowExecutables.Add( headerAttributeTemplates );
            var forEachRowNode = new ForEachRowNode( CreateForEachRowNodes(), true );
            // The returned root is either the bare row loop or a group node wrapping it, depending
            // on the measurement-key columns.
            var flowRoot = CreateFlowRoot( forEachRowNode );
            flowExecutables.Add( flowRoot );
            flowExecutables.Add( new CreateCharacteristicEntityRolesNode() );
            return new BlockNode( flowExecutables );
        }

        private IFlowExecutable CreateFlowRoot( ForEachRowNode forEachRowNode )
        {
            // When no column has MeasurementKey.IsMeasurementKey set, the rows are iterated
            // without grouping.
            var measurementKeyColumnDefinitions = _ImportModeConfiguration.ColumnDefinitions.Where( conf => conf.MeasurementKey.IsMeasurementKey ).ToList();
            if( measurementKeyColumnDefinitions.IsEmpty() )
                return forEachRowNode;
            return CreateForEachRowGroupNode( forEachRowNode, measurementKeyColumnDefinitions );
        }

        private ForEachRowGroupNode CreateForEachRowGroupNode( ForEachRowNode forEachRowNode, List<ColumnDefinitionConfiguration> measurementKeyColumnDefinitions )
        {
            // Each key column gets its own content-list getter, and AppendListsNode joins them in
            // ColumnDefinitions order, so two key columns give the group node one combined list.
            var contentGetterNode = new AppendListsNode( measurementKeyColumnDefinitions.Select( columnDefinition => CreateGetContentListBlockNode( columnDefinition.Column, columnDefinition.ColumnHeaderRow ) ).ToList() );
            return new ForEachRowGroupNode( new List<IFlowExecutable> {forEachRowNode}, contentGetterNode );
        }

        /// <summary>
        /// Order matters: the inspection plan entities are created before the measured value, then
        /// the optional value attribute block, then the per-column attribute templates.
        /// </summary>
        private List<IFlowExecutable> CreateForEachRowNodes()
        {
            var flowExecutables = new List<IFlowExecutable>();
            var createInspectionPlanTreeNode = CreateInspectionPlanTreeNode();
            flowExecutables.Add( createInspectionPlanTreeNode );
            var createMeasuredValueNode = new CreateMeasuredValueNode( null );
            flowExecutables.Add( createMeasuredValueNode );
            var createMeasuredValueBlockNode = CreateMeasuredValueBlockNode();
            if( createMeasuredValueBlockNode != null )
                flowExecutables.Add( createMeasuredValueBlockNode );
            // Every column definition gets an attribute template block, whatever its
            // ColumnDefinitionType, including characteristic-name and measured-value columns.
            flowExecutables.AddRange( _ImportModeConfiguration.ColumnDefinitions.Select( columnDefinition => FlowBuilderHelper.CreateCreateAttributeTemplateBlockNode( columnDefinition, _GeneralSynthesisConfiguration, _ImportLog ) ) );
            return flowExecutables;
        }

        /// <summary>
        /// Returns null when no column is of type MeasuredValue, and CreateForEachRowNodes then
        /// leaves the block out.
        /// </summary>
        private IFlowExecutable CreateMeasuredValueBlockNode()
        {
            var columnDefinitions = _ImportModeConfiguration.ColumnDefinitions.Where( conf => conf.ColumnDefinitionType == ColumnDefinitionType.MeasuredValue ).ToList();
            if( columnDefinitions.IsEmpty() )
                return null;
            // With several measured-value columns, all their content lists are appended and passed
            // through GetLastNotEmptyNode.
            var contentGetter = CreateGetLastNotEmptyContentNode( columnDefinitions );
            var getFixedValueNode = new GetFixedValueNode( "K1" );
            // The attribute key comes from a fixed-value node rather than a column, while its
            // content comes from the measured-value columns.
            var createAttributeTemplateNode = new CreateAttributeTemplateNode( new[] {ColumnAttributeType.MeasuredValueAttribute}, getFixedValueNode, contentGetter );
            return new BlockNode( new List<IFlowExecutable> {createAttributeTemplateNode} );
        }

        /// <summary>
        /// Checks three rules before building and throws CsvConfigurationException on the first one
        /// broken: at least one characteristic-name column, the first such column is not an
        /// Extension, and at least one is a Characteristic. For example, columns typed Part then
        /// Extension pass the first two checks but fail the third.
        /// </summary>
        private CreateInspectionPlanTreeNode CreateInspectionPlanTreeNode()
        {
            var characteristicColumnDefinitions = _ImportModeConfiguration.ColumnDefinitions.Where( conf => conf.ColumnDefinitionType == ColumnDefinitionType.CharacteristicName ).ToList();
            if( characteristicColumnDefinitions.IsEmpty() )
                throw new CsvConfigurationException( "No column with characteristic names were defined." );
            if( characteristicColumnDefinitions.First().ColumnCharacteristicNameConfiguration.ColumnCharacteristicNameType == ColumnCharacteristicNameType.Extension )
                throw new CsvConfigurationException( "The first characteristic column cannot be an extension. Only parts and characteristics are allowed" );
            if( characteristicColumnDefinitions.All( column => column.ColumnCharacteristicNameConfiguration.ColumnCharacteristicNameType != ColumnCharacteristicNameType.Characteristic ) )
                throw new CsvConfigurationException( "There must be at least one column which represents a characteristic." );
            var createEntityNodes = new List<IFlowExecutable>();
            // One entity node per characteristic-name column, in configuration order, so earlier
            // columns form the upper levels of the path.
            foreach( var columnDefinition in characteristicColumnDefinitions )
            {
                var contentGetterNode = CreateGetContentListBlockNode( columnDefinition, columnDefinition.ColumnHeaderRow );
                var getEntityContentNode = CreateGetInspectionPlanEntityGetterNode( columnDefinition, contentGetterNode );
                createEntityNodes.Add( CreateEntityNode( columnDefinition, getEntityContentNode ) );
            }

            return new CreateInspectionPlanTreeNode( createEntityNodes );
        }

        /// <summary>
        /// Builds one content-list getter per given column and appends their results before taking
        /// the last non-empty entry.
        /// </summary>
        private IGetContentFlowExecutable CreateGetLastNotEmptyContentNode( List<ColumnDefinitionConfiguration> columnDefinitions )
        {
            return new GetLastNotEmptyNode( new AppendListsNode( columnDefinitions.Select( definition => CreateGetContentListBlockNode( definition.Column, definition.ColumnHeaderRow ) ).ToList() ) );
        }

        /// <summary>
        /// Plain column getter with no SysVar expression or extension mapping, used for
        /// measurement-key and measured-value columns.
        /// </summary>
        private IGetContentListFlowExecutable CreateGetContentListBlockNode( ColumnConfiguration columnConfiguration, ColumnHeaderRowConfiguration columnHeaderRowConfiguration )
        {
            var selectColumnsNode = FlowBuilderHelper.CreateSelectColumnsNode( columnConfiguration, columnHeaderRowConfiguration, _GeneralSynthesisConfiguration, _ImportLog );
            var getContentByIndexNode = new GetContentByIndexNode();
            var getForEachColumnNode = new GetForEachColumnNode( null, getContentByIndexNode );
            return new GetContentListBlockNode( new List<IFlowExecutable> {selectColumnsNode}, getForEachColumnNode );
        }

        /// <summary>
        /// Characteristic-name variant: the selected columns are read by index, optionally passed
        /// through the configured SysVar expression, and for Extension columns then through the
        /// extension mapping.
        /// </summary>
        private IGetContentListFlowExecutable CreateGetContentListBlockNode( ColumnDefinitionConfiguration columnDefinitionConfiguration, ColumnHeaderRowConfiguration columnHeaderRowConfiguration )
        {
            var columnCharacteristicNameConfiguration = columnDefinitionConfiguration.ColumnCharacteristicNameConfiguration;

            var selectColumnsNode = FlowBuilderHelper.CreateSelectColumnsNode( columnDefinitionConfiguration.Column, columnHeaderRowConfiguration, _GeneralSynthesisConfiguration, _ImportLog );
            var getContentByIndexNode = new GetContentByIndexNode();
            IGetContentListFlowExecutable getForEachColumnNode;
            if( columnCharacteristicNameConfiguration.UseSysVarExpr )
            {
                // The expression node wraps the index getter, so the expression is applied to the
                // raw cell content.
                var getContentBySysVarExpressionNode = new GetContentBySysVarExpressionNode( getContentByIndexNode, columnCharacteristicNameConfiguration.SysVarExpr );
                getForEachColumnNode = CreateGetForEachColumnNode( columnCharacteristicNameConfiguration, getContentBySysVarExpressionNode );
            }
            else
                getForEachColumnNode = CreateGetForEachColumnNode( columnCharacteristicNameConfiguration, getContentByIndexNode );

            return new GetContentListBlockNode( new List<IFlowExecutable> {selectColumnsNode}, getForEachColumnNode );
        }

        /// <summary>
        /// Only Extension columns get the replacement step using CustomExtensionMapping; Part and
        /// Characteristic columns use the content getter as given.
        /// </summary>
        private GetForEachColumnNode CreateGetForEachColumnNode( ColumnCharacteristicNameConfiguration configuration, IGetContentFlowExecutable contentGetterNode )
        {
            if( configuration.ColumnCharacteristicNameType == ColumnCharacteristicNameType.Extension )
            {
                var getReplacedCellContentNode = new GetReplacedCellContentNode( contentGetterNode, configuration.CustomExtensionMapping );
                return new GetForEachColumnNode( null, getReplacedCellContentNode );
            }

            return new GetForEachColumnNode( null, contentGetterNode );
        }

        /// <summary>
        /// Extension columns are never split; other columns are split only when at least one
        /// separator is checked, otherwise the getter is returned unchanged.
        /// </summary>
        private IGetContentListFlowExecutable CreateGetInspectionPlanEntityGetterNode( ColumnDefinitionConfiguration columnConfiguration, IGetContentListFlowExecutable contentGetterNode )
        {
            if( columnConfiguration.ColumnCharacteristicNameConfiguration.ColumnCharacteristicNameType == ColumnCharacteristicNameType.Extension )
                return contentGetterNode;
            var columnCharacteristicNamePathSeparatorConfiguration = columnConfiguration.ColumnCharacteristicNameConfiguration.ColumnCharacteristicNamePathSeparatorConfiguration;
            var checkedSeparators = columnCharacteristicNamePathSeparatorConfiguration.Separators.GetCheckedSeparators();
            if( !checkedSeparators.Any() )
                return contentGetterNode;
            var separators = checkedSeparators.Select( checkedSeparator => checkedSeparator.Separator ).ToList();

            // The escape character may not also be a separator; for example, escape '\' with
            // separators '/' and '\' throws, while disabling UseEscapeCharacter lets the same
            // separators pass.
            if( columnCharacteristicNamePathSeparatorConfiguration.UseEscapeCharacter && separators.Contains( columnCharacteristicNamePathSeparatorConfiguration.EscapeCharacter ) )
                throw new CsvConfigurationException( $"The escape character '{columnCharacteristicNamePathSeparatorConfiguration.EscapeCharacter}' is not allowed to appear in the path separators used. " +
                                                     "Select another escape character, deactivate the use of the escape character or deactivate the corresponding path separator." );

            // The split node receives the escape settings even when UseEscapeCharacter is false.
            return new SplitContentBySeparatorsNode( contentGetterNode, separators, columnCharacteristicNamePathSeparatorConfiguration.UseEscapeCharacter, columnCharacteristicNamePathSeparatorConfiguration.EscapeCharacter );
        }

        private IFlowExecutable CreateEntityNode( ColumnDefinitionConfiguration columnConfiguration, IGetContentListFlowExecutable contentGetterNode )
        {
            var columnCharacteristicNameType = columnConfiguration.ColumnCharacteristicNameConfiguration.ColumnCharacteristicNameType;
            switch( columnCharacteristicNameType )
            {
                case ColumnCharacteristicNameType.Part:
                    return new CreatePartsNode( contentGetterNode );
                case ColumnCharacteristicNameType.Characteristic:
                    return new CreateCharacteristicsNode( contentGetterNode );
                // Any type other than Part or Characteristic, which is Extension here, creates
                // extension nodes.
                default:
                    return new CreateExtensionsNode( contentGetterNode );
            }
        }

        /// <summary>
        /// Creates a new tree on each call; configuration errors surface here as
        /// CsvConfigurationException rather than in the constructor.
        /// </summary>
        public IFlowExecutable Build()
        {
            return CreateFlowTree();
        }
    }
}
