/*
 * Defines the Prf import format, which uses a PrfInputFilter and lists image extensions next to
 * .prf; the nested provider creates its single instance.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatPrf : AbstractImportFormat
    {

        private ImportFormatPrf()
            : base( "Prf", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "PrfDescription" );
            formatInformationBuilder.InputFilter = new PrfInputFilter();
            // .png and .jpg are listed with .prf, so image files appear under this format's dialog
            // filter and in the all-supported list; PrfInputFilter receives none of these
            // extensions.
            formatInformationBuilder.StandardFileExtensions = new string[] {".prf", ".png", ".jpg"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            // The concrete static type of this picks the target's matching Call overload.
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatPrf>
        {
            protected override ImportFormatPrf CreateFormat()
            {
                return new ImportFormatPrf();
            }
        }
    }
}
