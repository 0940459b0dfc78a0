/*
 * Defines the Inl import format with one extension and the default input filter, created once by
 * its nested provider and registered under "Inl".
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatInl : AbstractImportFormat
    {

        private ImportFormatInl()
            : base( "Inl", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "InlDescription" );
            // An unset InputFilter makes FormatInformation build a SingleInputFilter over .inl.
            formatInformationBuilder.StandardFileExtensions = new string[] {".inl"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatInl>
        {
            /// <summary>
            /// Runs at most once, under the base class lock, while no instance is stored yet.
            /// </summary>
            protected override ImportFormatInl CreateFormat()
            {
                return new ImportFormatInl();
            }
        }
    }
}
