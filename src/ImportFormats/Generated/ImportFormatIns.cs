/*
 * Defines the Ins import format for .ins files, created once by the nested provider that the
 * reflection scan finds through its attribute.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatIns : AbstractImportFormat
    {

        private ImportFormatIns()
            : base( "Ins", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            // The dialog filters are sorted by this description, so the localized text decides
            // where this format appears in that list.
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "InsDescription" );
            formatInformationBuilder.StandardFileExtensions = new string[] {".ins"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatIns>
        {
            /// <summary>
            /// The base class stores this result and returns it on every later GetFormat call.
            /// </summary>
            protected override ImportFormatIns CreateFormat()
            {
                return new ImportFormatIns();
            }
        }
    }
}
