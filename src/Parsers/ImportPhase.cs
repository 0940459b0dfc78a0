namespace Zenlelio.WELVIREL.Qdb.Import.Parsers
{
	/// <summary>
	/// Finished means the parser has no further description items to deliver.
	/// </summary>
	public enum ImportPhase
	{
		Running, // indicates that the parser is currently extracting next description item or EOF
		Finished
	}
}
