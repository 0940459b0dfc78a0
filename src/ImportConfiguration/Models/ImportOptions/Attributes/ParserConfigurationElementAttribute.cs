using System;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Attributes
{
	/// <summary>
	/// Marks a property of a parser options class as one of the parser's configuration elements
	/// (fragments).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public sealed class ParserConfigurationElementAttribute : Attribute
	{
	}
}
