/*
 * Writes one attribute template onto whichever current scope entities the configured column
 * attribute types select, taking its name and value from two getter nodes. Run reads and checks
 * the pair and converts the value once to a positional string. It then either takes the combined
 * measurement and measured-value branch or hands each type to AddOrReplaceAttributeTemplates.
 * Entities missing from scope are skipped without error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreateAttributeTemplateNode : IFlowExecutable
	{
		#region NodeRepresentations

		private readonly IGetContentFlowExecutable _VariableNameGetterNode;
		private readonly IGetContentFlowExecutable _AttributeValueGetterNode;
		/// <summary>
		/// Stored as given and enumerated again on every Run, so its order decides the order of the
		/// writes.
		/// </summary>
		private readonly IEnumerable<ColumnAttributeType> _AttributeTypes;

		#endregion

		public CreateAttributeTemplateNode(IEnumerable<ColumnAttributeType> attributeTypes, IGetContentFlowExecutable variableNameGetterNode, IGetContentFlowExecutable attributeValueGetterNode)
		{
			if (variableNameGetterNode == null)
			{
				throw new ArgumentNullException(nameof(variableNameGetterNode));
			}

			if (attributeValueGetterNode == null)
			{
				throw new ArgumentNullException(nameof(attributeValueGetterNode));
			}

			if (attributeTypes == null)
			{
				throw new ArgumentNullException(nameof(attributeTypes));
			}

			_AttributeTypes = attributeTypes;
			_VariableNameGetterNode = variableNameGetterNode;
			_AttributeValueGetterNode = attributeValueGetterNode;
		}

		public void Run(Context context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// A blank name or value makes Run a no-op rather than an error, so empty cells are
			// simply ignored.
			var variableName = _VariableNameGetterNode.Run(context)?.Value.Trim();
			if (string.IsNullOrWhiteSpace(variableName))
			{
				return;
			}

			var variableValue = _AttributeValueGetterNode.Run(context);
			if (string.IsNullOrWhiteSpace(variableValue?.Value))
			{
				return;
			}

			var variableValuePositional = PositionInfoHelper.ToPositionalString(variableValue);

			// the following is a special case where kvalue definition for measurement and measuredValue must be handled extra
			if (_AttributeTypes.Count() == 2 && _AttributeTypes.Contains(ColumnAttributeType.MeasurementAttribute) && _AttributeTypes.Contains(ColumnAttributeType.MeasuredValueAttribute))
			{
				context.Scope.CurrentMeasuredValue?.AttributeTemplates.Replace(variableName, variableValuePositional);
				context.Scope.CurrentMeasurement?.AttributeTemplates.Replace(variableName, variableValuePositional);

				AddForMeasurementAndMeasuredValueKvalueAttributeTemplate(context, variableName, variableValuePositional);

				// Returning here keeps the loop below from writing the measurement and measured
				// value a second time.
				return;
			}

			foreach (var type in _AttributeTypes)
			{
				AddOrReplaceAttributeTemplates(context, type, variableName, variableValuePositional);
			}
		}

		/// <summary>
		/// Null scope entities are skipped by the null-conditional call; only a type outside the
		/// four handled cases throws.
		/// </summary>
		private void AddOrReplaceAttributeTemplates(Context context, ColumnAttributeType type, string variableName, IPositionalString variableValue)
		{
			switch (type)
			{
				case ColumnAttributeType.PartAttribute:
					context.Scope.CurrentPart?.AttributeTemplates.Replace(variableName, variableValue);
					break;
				case ColumnAttributeType.MeasurementAttribute:
					context.Scope.CurrentMeasurement?.AttributeTemplates.Replace(variableName, variableValue);
					break;
				case ColumnAttributeType.CharacteristicAttribute:
					context.Scope.CurrentCharacteristic?.AttributeTemplates.Replace(variableName, variableValue);
					break;
				case ColumnAttributeType.MeasuredValueAttribute:
					context.Scope.CurrentMeasuredValue?.AttributeTemplates.Replace(variableName, variableValue);
					break;
				default:
					throw new InvalidOperationException($"Cannot create attribute template '{variableName}' with value '{variableValue.GetValue()}'. Unknwon attribute type '{type}.");
			}
		}

		/// <summary>
		/// Forwards the template upward only when the name parses as a K-value key. The
		/// characteristic and part checks are independent, so the entry lands on each current
		/// entity whose type the reference configuration reports for that key.
		/// </summary>
		private void AddForMeasurementAndMeasuredValueKvalueAttributeTemplate(Context context, string variableName, IPositionalString variableValue)
		{
			ushort kValueKey;
			var isKValue = KValueHelper.GetKValueKeyFromAttributeTemplateName(variableName, out kValueKey);
			if (!isKValue)
			{
				return;
			}

			if (context.Scope.CurrentCharacteristic != null && context.ReferenceConfiguration.IsKeyOfType(Entity.Characteristic, kValueKey))
			{
				context.Scope.CurrentCharacteristic.AttributeTemplates.Replace(variableName, variableValue);
			}

			if (context.Scope.CurrentPart != null && context.ReferenceConfiguration.IsKeyOfType(Entity.Part, kValueKey))
			{
				context.Scope.CurrentPart.AttributeTemplates.Replace(variableName, variableValue);
			}
		}
	}
}
