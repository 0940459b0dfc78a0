/*
 * Defines the HolosAscii import format with a dedicated input filter and two extensions, created
 * once through the nested provider and registered under "HolosAscii".
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatHolosAscii : AbstractImportFormat
    {

        private ImportFormatHolosAscii()
            : base( "HolosAscii", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "HolosAsciiDescription" );
            // HolosAsciiInputFilter gets no extension list, so .nom and .act below are not passed
            // to it; they only feed the extension filters built by ImportFormatCollection.
            formatInformationBuilder.InputFilter = new HolosAsciiInputFilter();
            formatInformationBuilder.StandardFileExtensions = new string[] {".nom", ".act"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            // The concrete static type of this selects the target's matching Call overload.
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatHolosAscii>
        {
            protected override ImportFormatHolosAscii CreateFormat()
            {
                return new ImportFormatHolosAscii();
            }
        }
    }
}
