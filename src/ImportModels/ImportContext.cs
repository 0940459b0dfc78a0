/*
 * Holds what an import needs besides the data itself: the target path, default attributes, an
 * external log and global variables. Every constructor requires the target path and rejects null
 * for each argument it takes. Values a constructor does not take fall back to shared empty
 * read-only dictionaries, and each instance gets its own database log. The getters only return the
 * stored objects, so nothing is copied on read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
    /// <summary>
    /// Default implementation of <see cref="IImportContext"/>.
    /// </summary>
    public class ImportContext : IImportContext
    {
        /// <summary>
        /// One shared empty instance serves every context built without default attributes, so
        /// GetDefaultAttributes returns an empty dictionary rather than null.
        /// </summary>
        private static readonly IReadOnlyDictionary<ushort, object> _EmptyAttributes = new ReadOnlyDictionary<ushort, object>(new Dictionary<ushort, object>());
        /// <summary>
        /// Shared the same way for contexts built without global variables, so GetGlobalVariables
        /// also never returns null.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> _EmptyVariables = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());

        private readonly PathInformation _TargetPath;
        private readonly IReadOnlyDictionary<ushort, object> _DefaultAttributes = _EmptyAttributes;
        /// <summary>
        /// Created per instance with a localized message. The constructors that take an external
        /// log pass its entries into this log rather than keeping the list.
        /// </summary>
        private readonly ImportLog _ExternalLog = new ImportLog(ImportLogType.Database, ResourceHelper.Get<ImportContext>("DatabaseMessage"));
        private readonly IReadOnlyDictionary<string, string> _GlobalVariables = _EmptyVariables;

        public ImportContext(PathInformation targetPath)
        {
            if (targetPath == null)
            {
                throw new System.ArgumentNullException("targetPath");
            }

            _TargetPath = targetPath;
        }

        public ImportContext(PathInformation targetPath, Dictionary<ushort, object> defaultAttributes)
        {
            if (targetPath == null)
            {
                throw new System.ArgumentNullException("targetPath");
            }

            if (defaultAttributes == null)
            {
                throw new System.ArgumentNullException("defaultAttributes");
            }

            _TargetPath = targetPath;
            // The caller's dictionary is stored by reference, so later changes to it show through
            // GetDefaultAttributes.
            _DefaultAttributes = defaultAttributes;
        }

        public ImportContext(PathInformation targetPath, Dictionary<ushort, object> defaultAttributes, List<LogEntry> externalLog)
        {
            if (targetPath == null)
            {
                throw new System.ArgumentNullException("targetPath");
            }

            if (defaultAttributes == null)
            {
                throw new System.ArgumentNullException("defaultAttributes");
            }

            if (externalLog == null)
            {
                throw new System.ArgumentNullException("externalLog");
            }

            _TargetPath = targetPath;
            _DefaultAttributes = defaultAttributes;
            // The list itself is not kept; only its entries are handed to AddAll on this context's
            // own log.
            _ExternalLog.AddAll(externalLog);
        }

        public ImportContext(PathInformation targetPath, Dictionary<ushort, object> defaultAttributes, List<LogEntry> externalLog, Dictionary<string, string> globalVariables)
        {
            if (targetPath == null)
            {
                throw new System.ArgumentNullException("targetPath");
            }

            if (defaultAttributes == null)
            {
                throw new System.ArgumentNullException("defaultAttributes");
            }

            if (externalLog == null)
            {
                throw new System.ArgumentNullException("externalLog");
            }

            if (globalVariables == null)
            {
                throw new System.ArgumentNullException("globalVariables");
            }

            _TargetPath = targetPath;
            _DefaultAttributes = defaultAttributes;
            _ExternalLog.AddAll(externalLog);
            // Stored by reference like the default attributes.
            _GlobalVariables = globalVariables;
        }

        public IReadOnlyDictionary<ushort, object> GetDefaultAttributes()
        {
            return _DefaultAttributes;
        }

        public PathInformation GetTargetPath()
        {
            return _TargetPath;
        }

        public ImportLog GetExternalLog()
        {
            return _ExternalLog;
        }

        public IReadOnlyDictionary<string, string> GetGlobalVariables()
        {
            return _GlobalVariables;
        }
    }
}
