using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// $Name: the first value of the attribute template with the fixed name given at construction.
	/// </summary>
	public class FixedAttributeMappingSystemVar : AbstractAttributeMappingSystemVar
	{
		private readonly string _TemplateName;

		public FixedAttributeMappingSystemVar(string name, SystemVarCategory category, string title, string templateName) : base(name, category, title)
		{
			_TemplateName = templateName;
		}

		protected override string GetMappingKey(object[] parameters)
		{
			return _TemplateName;
		}

		protected override MatchStrategies GetMatchStrategy()
		{
			return MatchStrategies.Equality;
		}

		protected override int? GetMappingIndex(object[] parameters)
		{
			return 1;
		}
	}
}
