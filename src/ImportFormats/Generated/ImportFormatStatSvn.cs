/*
 * Defines the StatSvn import format for .statsvn files, which is registered through its nested
 * provider but marked as disabled.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatStatSvn : AbstractImportFormat
    {

        private ImportFormatStatSvn()
            : base( "StatSvn", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "StatSvnDescription" );
            formatInformationBuilder.StandardFileExtensions = new string[] {".statsvn"};
            // A disabled format stays in the register and in KnownFormats, but
            // GetAllFormatExtensionFilters skips it and GetFormat returns null for it when
            // onlyEnabled is true.
            formatInformationBuilder.IsDisabled = true;
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatStatSvn>
        {
            /// <summary>
            /// Runs once under the base class lock; the instance is created even though the format
            /// is disabled.
            /// </summary>
            protected override ImportFormatStatSvn CreateFormat()
            {
                return new ImportFormatStatSvn();
            }
        }
    }
}
