using System;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Attributes
{
	/// <summary>
	/// Marks a parser options class as belonging to a parser that can be provided as a plugin.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ParserPluginAttribute : Attribute
	{
		public ParserPluginAttribute(bool isPlugin)
		{
			IsPlugin = isPlugin;
		}

		public bool IsPlugin { get; }
	}
}
