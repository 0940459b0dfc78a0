using System;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats
{
    /// <summary>
    /// Every class implementing the <see cref="IImportFormatProvider"/> interface and having the
    /// <see cref="ImportFormatProviderAttribute"/> attribute will be automagically collected to
    /// build the import format register.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class )]
    public class ImportFormatProviderAttribute : Attribute
    {
    }
}
