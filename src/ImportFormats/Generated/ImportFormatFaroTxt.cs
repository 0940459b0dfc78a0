/*
 * Defines the FaroTxt import format, which reads .txt files through its own FaroTxtInputFilter;
 * the nested provider creates its single instance when the format register is first built.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatFaroTxt : AbstractImportFormat
    {

        private ImportFormatFaroTxt()
            : base( "FaroTxt", GetFormatInformation(), -1 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "FaroTxtDescription" );
            // This array is separate from StandardFileExtensions below, so a change to the
            // extensions has to be made in both; setting InputFilter stops FormatInformation from
            // building its default SingleInputFilter.
            formatInformationBuilder.InputFilter = new FaroTxtInputFilter( new string[] {".txt"} );
            formatInformationBuilder.StandardFileExtensions = new string[] {".txt"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatFaroTxt>
        {
            protected override ImportFormatFaroTxt CreateFormat()
            {
                return new ImportFormatFaroTxt();
            }
        }
    }
}
