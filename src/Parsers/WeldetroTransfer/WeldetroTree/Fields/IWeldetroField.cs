namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	/// <summary>
	/// Entry point for visitors over WELDETRO fields.
	/// </summary>
	public interface IWeldetroField
	{
		void Accept(IWeldetroFieldVisitor visitor);
	}
}
