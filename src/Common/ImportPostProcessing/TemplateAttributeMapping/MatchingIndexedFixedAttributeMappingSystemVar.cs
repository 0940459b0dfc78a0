using System;
using System.Globalization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// $Name(index): the index-th value (1-based, negative counts from the end) of the attribute template with the fixed name given at construction.
	/// </summary>
	public class MatchingIndexedFixedAttributeMappingSystemVar : FixedAttributeMappingSystemVar
	{
		public MatchingIndexedFixedAttributeMappingSystemVar(string name, SystemVarCategory category, string title, string templateName) : base(name, category, title, templateName)
		{
		}

		protected override int? GetMappingIndex(object[] parameters)
		{
			return parameters.Length > 0 && parameters[0] != null ? Convert.ToInt32(parameters[0], CultureInfo.InvariantCulture) : (int?)null;
		}
	}
}
