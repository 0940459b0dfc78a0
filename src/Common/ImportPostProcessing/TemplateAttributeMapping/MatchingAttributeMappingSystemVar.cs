using System;
using System.Globalization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// Match(key): the first value of the attribute template whose name matches the key, which may hold the wildcards * and ?.
	/// </summary>
	public class MatchingAttributeMappingSystemVar : AbstractAttributeMappingSystemVar
	{
		public MatchingAttributeMappingSystemVar(string name, SystemVarCategory category, string title) : base(name, category, title)
		{
		}

		protected override string GetMappingKey(object[] parameters)
		{
			return parameters.Length > 0 ? Convert.ToString(parameters[0], CultureInfo.InvariantCulture) : null;
		}

		protected override MatchStrategies GetMatchStrategy()
		{
			return MatchStrategies.Wildcard;
		}

		protected override int? GetMappingIndex(object[] parameters)
		{
			return 1;
		}
	}
}
