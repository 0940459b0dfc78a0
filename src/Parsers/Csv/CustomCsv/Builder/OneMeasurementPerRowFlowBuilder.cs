/*
 * Builds the node tree that drives a one-measurement-per-row import. The tree holds a header
 * attribute template node, then a per-row loop that creates a measurement. Inside the loop are one
 * block per measured-value column definition, then one block per attribute column definition. Each
 * measured-value block first selects its columns, then, for each selected column, creates a
 * characteristic, a measured value and a measured-value attribute template. The configurations and
 * log are stored once in the constructor and only read while building.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Builder
{
	/// <summary>
	/// Create IFlowExecutable tree based on configuration for ImportMode OneMeasurementPerRow
	/// </summary>
	public class OneMeasurementPerRowFlowBuilder : IFlowBuilder
	{
		/// <summary>
		/// Set only in the constructor; every node created by this builder reads from these same
		/// instances.
		/// </summary>
		private readonly OneMeasurementPerRowConfiguration _ImportModeConfiguration;
		private readonly GeneralSynthesisConfiguration _GeneralSynthesisConfiguration;
		private readonly GeneralHeaderSynthesisConfiguration _GeneralHeaderSynthesisConfiguration;
		private readonly ImportLog _ImportLog;

		/// <summary>
		/// ctor
		/// </summary>
		public OneMeasurementPerRowFlowBuilder(OneMeasurementPerRowConfiguration configuration,
			GeneralSynthesisConfiguration generalSynthesisConfiguration, GeneralHeaderSynthesisConfiguration generalHeaderSynthesisConfiguration, ImportLog importLog)
		{
			_ImportModeConfiguration = configuration;
			_GeneralSynthesisConfiguration = generalSynthesisConfiguration;
			_GeneralHeaderSynthesisConfiguration = generalHeaderSynthesisConfiguration;
			_ImportLog = importLog;
		}

		/// <summary>
		/// Create IFlowExecutable
		/// </summary>
		/// <returns>Flowtree for execution</returns>
		private IFlowExecutable CreateFlowTree()
		{
			var result = new List<IFlowExecutable>();
			// The header attribute template node comes before the row loop in the outer block's
			// list.
			var headerAttributeTemplatesNode = FlowBuilderHelper.CreateHeaderAttributeTemplatesNode(_GeneralHeaderSynthesisConfiguration);
			result.Add(headerAttributeTemplatesNode);
			// CreateMeasurementNode is first in the row body, ahead of every column block.
			var forEachRowContent = new List<IFlowExecutable>
			{
				new CreateMeasurementNode()
			};
			// Measured-value blocks follow configuration order and come before all attribute
			// blocks. If no definition has a matching type, nothing is added, and the row body
			// holds only CreateMeasurementNode.
			forEachRowContent.AddRange(_ImportModeConfiguration.ColumnDefinitions.Where(column => column.ColumnDefinitionType == ColumnDefinitionType.MeasuredValue)
				.Select(CreateMeasuredValueBlockNode));
			forEachRowContent.AddRange(_ImportModeConfiguration.ColumnDefinitions.Where(column => column.ColumnDefinitionType == ColumnDefinitionType.Attribute)
				.Select(columnDefinition => FlowBuilderHelper.CreateCreateAttributeTemplateBlockNode(columnDefinition, _GeneralSynthesisConfiguration, _ImportLog)));
			// The per-row body is wrapped in a single BlockNode, so the loop receives a
			// one-element list.
			var forEachRow = new ForEachRowNode(new List<IFlowExecutable> {new BlockNode(forEachRowContent)}, true);
			result.Add(forEachRow);
			return new BlockNode(result);
		}

		/// <summary>
		/// Creates a BlockNode containing (nested) nodes to process the given [measuredValueColumnDefinition]
		/// </summary>
		public IFlowExecutable CreateMeasuredValueBlockNode(ColumnDefinitionConfiguration measuredValueColumnDefinition)
		{
			// A new attribute template node is built for every measured-value definition, so no
			// node is shared between blocks.
			var createMeasuredValueAttributeTemplateNestedNode = CreateCreateMeasuredValueAttributeTemplateNode();
			var forEachColumnNode = new ForEachColumnNode(new List<IFlowExecutable>
			{
				new CreateCharacteristicNode(FlowBuilderHelper.CreateNameNode(measuredValueColumnDefinition, _GeneralSynthesisConfiguration, _ImportLog)),
				new CreateMeasuredValueNode(),
				createMeasuredValueAttributeTemplateNestedNode
			});

			// Column selection uses the definition's column and header row, and is placed before
			// the per-column loop in the returned block.
			var selectColumnsNode = FlowBuilderHelper.CreateSelectColumnsNode(measuredValueColumnDefinition.Column, measuredValueColumnDefinition.ColumnHeaderRow,
				_GeneralSynthesisConfiguration, _ImportLog);

			return new BlockNode(new List<IFlowExecutable> {selectColumnsNode, forEachColumnNode});
		}

		private static IFlowExecutable CreateCreateMeasuredValueAttributeTemplateNode()
		{
			// The attribute name is always the fixed value "K1". Only the content varies, and it
			// comes from GetContentByIndexNode.
			var nameValueNode = new GetFixedValueNode("K1");
			var getContentByIndex = new GetContentByIndexNode();
			var measuredValueAttribute = new CreateAttributeTemplateNode(new[] {ColumnAttributeType.MeasuredValueAttribute}, nameValueNode, getContentByIndex);

			return measuredValueAttribute;
		}

		/// <summary>
		/// Creates the Flow to import a given file.
		/// </summary>
		public IFlowExecutable Build()
		{
			// Each call builds a new tree from the stored configurations.
			return CreateFlowTree();
		}
	}
}
