namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    #region using...

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Helper class for IpnFragment-specific functions.
    /// </summary>
    public static class IpnFragmentHelper
    {
        /// <summary>
        /// Gets the on ignored data type severity of the fragment.
        /// </summary>
        public static DataTypeSeverity GetOnIgnoredDataTypeSeverity(this IpnFragment fragment)
        {
            if (fragment == null)
            {
                return DataTypeSeverity.Ignore;
            }

            // Enum.TryParse is case-sensitive and also accepts numeric strings, so "1" parses even
            // if it names no member; a null or unknown name falls back to Ignore.
            return Enum.TryParse(fragment.OnIgnoredDataType, out DataTypeSeverity severity)
                ? severity
                : DataTypeSeverity.Ignore;
        }

        /// <summary>
        /// Gets the on other data type severity of the fragment.
        /// </summary>
        public static DataTypeSeverity GetOnOtherDataTypeSeverity(this IpnFragment fragment)
        {
            if (fragment == null)
            {
                return DataTypeSeverity.Ignore;
            }

            // Same fallback as the ignored data type: an unparseable or null setting yields Ignore
            // rather than an exception.
            return Enum.TryParse(fragment.OnOtherDataType, out DataTypeSeverity severity)
                ? severity
                : DataTypeSeverity.Ignore;
        }

        /// <summary>
        /// Gets the custom extension mapping of the fragment.
        /// </summary>
        public static Dictionary<string, string> GetCustomExtensionMapping(this IpnFragment fragment)
        {
            // A fresh case-insensitive copy is returned, so callers can modify it without touching
            // the fragment, and keys differing only in case collapse to the last one read.
            var customExtensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A null fragment is not handled here and throws, unlike the two severity helpers.
            if (fragment.CustomExtensionMapping != null)
            {
                foreach (var customExtensions1 in fragment.CustomExtensionMapping)
                {
                    customExtensions[customExtensions1.Key] = customExtensions1.Value;
                }
            }

            return customExtensions;
        }
    }
}
