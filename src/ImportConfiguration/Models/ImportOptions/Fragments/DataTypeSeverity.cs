/*
 * Severity levels, rising from Ignore through Info and Warning to Error.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments {
	public enum DataTypeSeverity
	{
		Ignore,
		Info,
		Warning,
		Error
	}
}
