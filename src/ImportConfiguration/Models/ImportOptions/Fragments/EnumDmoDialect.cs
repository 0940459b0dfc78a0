/*
 * Selects a DMO dialect: Plain or one of four named variants.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
	public enum EnumDmoDialect
	{
		Plain,
		SYRIRO,
		Evlelix,
		ZentaTo,
		Bravarex
	}
}
