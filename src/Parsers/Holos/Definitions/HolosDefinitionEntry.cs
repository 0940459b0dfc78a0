/*
 * Describes one definition entry, identified either by a numeric element index or by a string key,
 * with an optional target tolerance, target variable name and token operator.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Definitions
{
	public class HolosDefinitionEntry
	{
		public readonly ushort ElementIndex;
		public readonly string Content;
		public readonly EnumHolosTolerances? TargetTolerance;
		public readonly string VariableName;
		public readonly ITokenOperator<string> TokenOperator;

		public HolosDefinitionEntry(ushort index, EnumHolosTolerances? tolerance = null, string targetPropertyName = null, string targetBlockName = null, ITokenOperator<string> @operator = null)
		{
			this.ElementIndex = index;
			this.TargetTolerance = tolerance;
			// The property name takes precedence; the block name is used only when no property
			// name is given.
			this.VariableName = targetPropertyName ?? targetBlockName;
			this.TokenOperator = @operator;
		}

		public HolosDefinitionEntry(string key, EnumHolosTolerances? tolerance = null, string targetPropertyName = null, ITokenOperator<string> @operator = null)
		{
			// An entry built from a key leaves ElementIndex at 0, and an entry built from an index
			// leaves Content null.
			this.Content = key;
			this.TargetTolerance = tolerance;
			this.VariableName = targetPropertyName;
			this.TokenOperator = @operator;
		}
	}
}
