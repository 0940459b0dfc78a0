/*
 * Defines the TestDummy import format for .dummy files, created once by its nested provider and
 * registered under "TestDummy".
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatTestDummy : AbstractImportFormat
    {

        private ImportFormatTestDummy()
            : base( "TestDummy", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "TestDummyImportDescription" );
            formatInformationBuilder.StandardFileExtensions = new string[] {".dummy"};
            // False is already the field's default, so the format stays enabled and appears in the
            // dialog filters like any other format.
            formatInformationBuilder.IsDisabled = false;
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatTestDummy>
        {
            /// <summary>
            /// The base class stores this result and returns it on every later call.
            /// </summary>
            protected override ImportFormatTestDummy CreateFormat()
            {
                return new ImportFormatTestDummy();
            }
        }
    }
}
