namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// This helper class provides methods to handle K-Values.  
    /// </summary>
    public static class KValueHelper
    {
        /// <summary>
        /// The cache is static and thread-safe. It stores only successful parses, so invalid names
        /// are parsed again on every call.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ushort> KValueDict = new ConcurrentDictionary<string, ushort>();

        /// <summary>
        /// Gets the K-value key from the given name.
        /// </summary>
        /// <param name="name">The K-Value name.</param>
        /// <param name="result">The K-Value key.</param>
        /// <returns>Returns true if K-Value is K-Value.</returns>
        public static bool GetKValueKeyFromAttributeTemplateName(string name, out ushort result)
        {
            if (KValueDict.TryGetValue(name, out result))
            {
                return true;
            }

            // "K" must be followed by a decimal number between 0 and 65535. For example, "K2110"
            // gives 2110, while "K" alone and "K70000" fail. The parse uses the current culture's
            // number rules.
            if (name.Length >= 2 && name[0] == 'K' && UInt16.TryParse(name.Substring(1, name.Length - 1), out result))
            {
                KValueDict.TryAdd(name, result);
                return true;
            }

            // On failure the out value is reset, because TryParse may have failed after a cache
            // miss.
            result = 0;
            return false;
        }
    }
}
