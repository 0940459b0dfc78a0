/*
 * Defines the MDM import format, which reads .xml files through an MdmInputFilter and is created
 * once by its nested provider.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatMDM : AbstractImportFormat
    {

        private ImportFormatMDM()
            : base( "MDM", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "MdmDescription" );
            // The filter's array is separate from StandardFileExtensions, so both must change
            // together; .xml is also claimed by LegacyHgvXml.
            formatInformationBuilder.InputFilter = new MdmInputFilter( new string[] {".xml"} );
            formatInformationBuilder.StandardFileExtensions = new string[] {".xml"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            // Passing this as its concrete type lets the target choose the Call overload for MDM.
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatMDM>
        {
            protected override ImportFormatMDM CreateFormat()
            {
                return new ImportFormatMDM();
            }
        }
    }
}
