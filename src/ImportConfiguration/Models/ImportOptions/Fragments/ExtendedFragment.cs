/*
 * Holds two switches for Extended import parsing, both on by default.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure the Extended import parsing.
    /// </summary>
    public class ExtendedFragment
    {
        public ExtendedFragment()
        {
            // The chained assignment sets both properties to true.
            CreateMissingCharacteristics = PrependParentCharacteristicNameOnChildren = true;
        }

        public bool PrependParentCharacteristicNameOnChildren { get; set; }
        public bool CreateMissingCharacteristics { get; set; }
    }
}
