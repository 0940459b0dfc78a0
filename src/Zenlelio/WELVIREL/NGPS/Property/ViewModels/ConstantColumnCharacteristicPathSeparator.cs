/*
 * Separator choices for a characteristic path: slash, tab, space, or Other for anything else.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    [TypeConverter(typeof(LocalizableEnumConverter))]
    public enum ConstantColumnCharacteristicPathSeparator
    {
        Slash,
        Tab,
        Space,
        Other
    }
}
