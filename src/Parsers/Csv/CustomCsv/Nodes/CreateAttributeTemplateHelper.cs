/*
 * Reads an attribute name and value through two getter nodes and, when both are non-blank, stores
 * the value as a positional string under that name in the tree's attribute templates. If the name
 * yields a K-value key that the reference configuration assigns to characteristics, and a current
 * characteristic exists, the same entry is also stored on that characteristic.
 */
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;

	public static class CreateAttributeTemplateHelper
	{
		public static void CreateHeaderAttributeTemplate(Context context, IGetContentFlowExecutable variableNameGetterNode, IGetContentFlowExecutable attributeValueGetterNode)
		{
			// Only the name is trimmed; the value keeps its whitespace and is only tested for
			// blankness.
			var variableName = variableNameGetterNode.Run(context)?.Value.Trim();
			if (string.IsNullOrWhiteSpace(variableName))
			{
				return;
			}

			var variableValue = attributeValueGetterNode.Run(context);
			if (string.IsNullOrWhiteSpace(variableValue?.Value))
			{
				return;
			}

			var variableValuePositional = PositionInfoHelper.ToPositionalString(variableValue);

			context.Tree.AttributeTemplates.Replace(variableName, variableValuePositional);

			ushort kValueKey;
			var isKValue = KValueHelper.GetKValueKeyFromAttributeTemplateName(variableName, out kValueKey);
			if (isKValue && context.Scope.CurrentCharacteristic != null && context.ReferenceConfiguration.IsKeyOfType(PiWeb.Api.DataService.Rest.Entity.Characteristic, kValueKey))
			{
				context.Scope.CurrentCharacteristic.AttributeTemplates.Replace(variableName, variableValuePositional);
			}
		}
	}
}
