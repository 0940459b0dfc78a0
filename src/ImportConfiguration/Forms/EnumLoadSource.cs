/*
 * Three choices of where to load from: file, ancestor or default.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms
{
    public enum EnumLoadSource
    {
        LoadFromFile,
        LoadFromAncestor,
        LoadDefault
    }
}
