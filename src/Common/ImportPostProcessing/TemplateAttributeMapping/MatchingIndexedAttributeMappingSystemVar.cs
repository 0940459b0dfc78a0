using System;
using System.Globalization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// Match(key, index): the index-th value (1-based, negative counts from the end) of the attribute template whose name matches the key, which may hold the wildcards * and ?.
	/// </summary>
	public class MatchingIndexedAttributeMappingSystemVar : MatchingAttributeMappingSystemVar
	{
		public MatchingIndexedAttributeMappingSystemVar(string name, SystemVarCategory category, string title) : base(name, category, title)
		{
		}

		protected override int? GetMappingIndex(object[] parameters)
		{
			return parameters.Length > 1 && parameters[1] != null ? Convert.ToInt32(parameters[1], CultureInfo.InvariantCulture) : (int?)null;
		}
	}
}
