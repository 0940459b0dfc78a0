/*
 * Defines the legacy CSV import format with a CsvInputFilter over .csv and .zcsv and the legacy
 * flag set; its nested provider supplies the single instance to the format register.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatLegacyCsv : AbstractImportFormat
    {

        private ImportFormatLegacyCsv()
            : base( "LegacyCsv", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "CsvDescription" );
            // The filter receives its own array literal, so it and StandardFileExtensions below
            // must be kept equal by hand.
            formatInformationBuilder.InputFilter = new CsvInputFilter( new string[] {".csv", ".zcsv"} );
            formatInformationBuilder.StandardFileExtensions = new string[] {".csv", ".zcsv"};
            // The flag is stored unchanged in FormatInformation.IsLegacyFormat.
            formatInformationBuilder.IsLegacyFormat = true;
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            // The concrete static type of this selects the target's matching Call overload.
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatLegacyCsv>
        {
            protected override ImportFormatLegacyCsv CreateFormat()
            {
                return new ImportFormatLegacyCsv();
            }
        }
    }
}
