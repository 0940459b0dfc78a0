namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	/// <summary>
	/// Kinds of elements in the WELDETRO tree.
	/// </summary>
	public enum WeldetroElementType
	{
		Part,
		Characteristic,
		Group
	}
}
