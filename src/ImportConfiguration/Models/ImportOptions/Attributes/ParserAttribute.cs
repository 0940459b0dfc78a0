using System;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Attributes
{
	/// <summary>
	/// Marks a parser options class with the name of the parser definition it configures
	/// (one of <see cref="Constants.ParserDefinitionNames"/>).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ParserAttribute : Attribute
	{
		public ParserAttribute(string parserDefinitionName)
		{
			ParserDefinitionName = parserDefinitionName;
		}

		public string ParserDefinitionName { get; }
	}
}
