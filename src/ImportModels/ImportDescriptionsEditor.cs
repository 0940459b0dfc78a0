/*
 * Keeps an editable copy of the import options for each description, in insertion order, so
 * options can be changed without touching their sources. Adding a description stores
 * CopyImportOptions of its source, and all edits go to those copies, either through enumeration or
 * through ReplaceSettingsForFormat. CommitImportOptionsChanges then rebuilds each description on a
 * source overlaid with its edited copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
    public class ImportDescriptionsEditor : IEnumerable<ImportOptionsBase>
    {
        public ImportDescriptionsEditor([NotNull] IEnumerable<ImportDescription> importDescriptions)
        {
            if (importDescriptions == null) { throw new ArgumentNullException("importDescriptions"); }

            foreach (ImportDescription importDescription in importDescriptions)
            {
                Add(importDescription);
            }
        }

        /// <summary>
        /// After a commit these keys are new ImportDescription instances. Lookups with earlier
        /// instances then depend on ImportDescription's equality.
        /// </summary>
        public IEnumerable<ImportDescription> ImportDescriptions()
        {
            return _DescriptionsMap.Keys;
        }

        public void CommitImportOptionsChanges()
        {
            InsertionOrderedDictionary<ImportDescription, ImportOptionsBase> newDescriptionsMap
                = new InsertionOrderedDictionary<ImportDescription, ImportOptionsBase>();

            foreach (KeyValuePair<ImportDescription, ImportOptionsBase> kvp in _DescriptionsMap)
            {
                ImportOptionsSource importOptionsSource = kvp.Key.ImportOptionsSource;

                // The same options object is kept as the value for the new key, so later edits
                // still go to that copy and a later commit overlays them again.
                ImportDescription correlatingDescription = new ImportDescription(kvp.Key.InputGroup, importOptionsSource.CopyAndOverlay(kvp.Value));
                newDescriptionsMap.Add(correlatingDescription, kvp.Value);
            }

            // The map is swapped whole after the loop because its keys cannot be replaced while it
            // is being enumerated. Iterating in order keeps the original insertion order.
            _DescriptionsMap = newDescriptionsMap;
        }

        private void Add([NotNull] ImportDescription description)
        {
            _DescriptionsMap.Add(description, description.ImportOptionsSource.CopyImportOptions());
        }

        public void Remove([NotNull] ImportDescription description)
        {
            _DescriptionsMap.Remove(description);
        }

        [ContractAnnotation("description:null => false")]
        public bool ContainsDescription(ImportDescription description)
        {
            return _DescriptionsMap.ContainsKey(description);
        }

        [ContractAnnotation("description:null => false", true)]
        public bool TryGetImportOptions(ImportDescription description, out ImportOptionsBase options)
        {
            return _DescriptionsMap.TryGetValue(description, out options);
        }

        public int Count { get { return _DescriptionsMap.Count; } }

        public IEnumerator<ImportOptionsBase> GetEnumerator()
        {
            return _DescriptionsMap.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies newSettings by JSONAssign into every stored option whose format is the same
        /// instance as newSettings' format. The objects are changed in place, and the sources are
        /// untouched until CommitImportOptionsChanges runs.
        /// </summary>
        public void ReplaceSettingsForFormat(ImportOptionsBase newSettings)
        {
            AbstractImportFormat importFormat = newSettings.ImportFormat;

            foreach (KeyValuePair<ImportDescription, ImportOptionsBase> kvp in _DescriptionsMap)
            {
                if (ReferenceEquals(kvp.Value.ImportFormat, importFormat))
                {
                    kvp.Value.JSONAssign(newSettings);
                }
            }
        }

        private InsertionOrderedDictionary<ImportDescription, ImportOptionsBase> _DescriptionsMap
            = new InsertionOrderedDictionary<ImportDescription, ImportOptionsBase>();
    }
}
