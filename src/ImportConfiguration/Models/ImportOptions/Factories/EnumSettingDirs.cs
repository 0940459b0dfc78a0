/*
 * Three setting directory levels: user, system and distributed defaults.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories {
	public enum EnumSettingDirs {
		UserDefault,
		SystemDefault,
		DistributedDefault
	}
}
