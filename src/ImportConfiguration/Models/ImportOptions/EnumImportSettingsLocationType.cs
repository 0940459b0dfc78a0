/*
 * Kinds of location that import settings can come from; Unknown is first, so it is the default
 * value.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions
{
    public enum EnumImportSettingsLocationType
    {
        Unknown,
        FormatDefault,
        DistributedDefault,
        SystemDefault,
        UserDefault,
        Qdb,
        Filesystem
    }
}
