/*
 * Defines the Txt import format, which reads .txt and .ftxt through a TxtInputFilter; its nested
 * provider supplies the one registered instance.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatTxt : AbstractImportFormat
    {

        private ImportFormatTxt()
            : base( "Txt", GetFormatInformation(), -2 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "TxtDescription" );
            // This array is separate from StandardFileExtensions below and must be kept equal to
            // it by hand; .txt is also claimed by FaroTxt and Metrolog.
            formatInformationBuilder.InputFilter = new TxtInputFilter( new string[] {".txt", ".ftxt"} );
            formatInformationBuilder.StandardFileExtensions = new string[] {".txt", ".ftxt"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            // Overload resolution on the concrete type picks the target's handler for this format.
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatTxt>
        {
            protected override ImportFormatTxt CreateFormat()
            {
                return new ImportFormatTxt();
            }
        }
    }
}
