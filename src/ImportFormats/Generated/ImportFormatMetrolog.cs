/*
 * Defines the Metrolog import format for .txt files with the default input filter, registered once
 * through its nested provider under "Metrolog".
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatMetrolog : AbstractImportFormat
    {

        private ImportFormatMetrolog()
            : base( "Metrolog", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "MetrologDescription" );
            // FaroTxt and Txt also claim .txt; each of these formats gets its own dialog filter
            // entry, and .txt goes into the all-supported list once per format.
            formatInformationBuilder.StandardFileExtensions = new string[] {".txt"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatMetrolog>
        {
            /// <summary>
            /// The stored result is reused for every later GetFormat call.
            /// </summary>
            protected override ImportFormatMetrolog CreateFormat()
            {
                return new ImportFormatMetrolog();
            }
        }
    }
}
