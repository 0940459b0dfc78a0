namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels
{
	/// <summary>
	/// Selects the standard preview or the Valvivia specific one.
	/// </summary>
	public enum PreviewMode
	{
		Standard,
		Valvivia
	}
}
