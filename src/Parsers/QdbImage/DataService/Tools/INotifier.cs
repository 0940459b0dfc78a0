namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.QdbImage.DataService.Tools
{
	/// <summary>
	/// Receives the progress messages of the <see cref="QdbArchive"/> loaders.
	/// </summary>
	public interface INotifier
	{
		void Message(string statusMessage);
	}
}
