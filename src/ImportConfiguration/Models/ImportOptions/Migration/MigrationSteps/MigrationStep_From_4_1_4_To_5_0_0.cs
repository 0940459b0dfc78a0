/*
 * Upgrades an import configuration in place, working on its Newtonsoft JSON tree: it adds new keys
 * with default values, moves keys to new names and reshapes old structures. DoMigration reads the
 * string ImportFormat and calls format-specific helpers. Each of those helpers first looks up
 * ParserOptions and returns without change if it is not an object. The DmoFragment defaults, the
 * mapping-entry rewrite and the merge-option defaults apply to any format, and the last two run
 * even when ImportFormat is absent. Most helpers add a key only when SelectToken returns null for
 * it, so values a user already set are kept.
 */
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
    public class MigrationStep_From_4_1_4_To_5_0_0 : AbstractMigrationStep
    {
        public MigrationStep_From_4_1_4_To_5_0_0() : base(MigrationVersions.V4_1_4_0, MigrationVersions.V5_0_0_0)
        {
        }

        /// <summary>
        /// ImportFormat is compared by exact, case-sensitive string match, so at most one
        /// format-specific branch runs. An ImportFormat that is an object or array skips all of
        /// them, but the ParserOptions and MergeOptions passes below still run.
        /// </summary>
        protected override void DoMigration(JObject jObject)
        {
            if (jObject.SelectToken(nameof(ImportOptionsBase.ImportFormat)) is JValue importFormatJValue)
            {
                // general migration
                if (importFormatJValue.Value.ToString() == "WeldetroTransfer")
                {
                    MigrateWeldetroTransfer(jObject);
                }
                // DmoFragment defaults are added whenever the fragment exists as an object,
                // whatever the format. This runs before MigrateDmoFormat, so for Dmo
                // configurations both sets of changes land on the same fragment.
                if (jObject.SelectToken($"{nameof(ImportOptions.ParserOptions)}.DmoFragment") is JObject dmoFragment)
                {
                    MigrateDmoFragment(dmoFragment);
                }

                // format specified migration
                if (importFormatJValue.Value.ToString() == "Dmo")
                {
                    MigrateDmoFormat(jObject);
                }
                if (importFormatJValue.Value.ToString() == "Ipn")
                {
                    MigrateIpnFormat(jObject);
                }
                if (importFormatJValue.Value.ToString() == "HolosAscii")
                {
                    MigrateHolosAsciiFormat(jObject);
                }
                if (importFormatJValue.Value.ToString() == "Txt")
                {
                    MigrateEvlelixTxtFormat(jObject);
                }
            }
            if (jObject.SelectToken(nameof(ImportOptions.ParserOptions)) is JObject parserOptionObject)
            {
                MigrateMappingFragment(parserOptionObject);
            }
            if (jObject.SelectToken(nameof(ImportOptionsBase.MergeOptions)) is JObject mergeOptionsObject)
            {
                MigrateMergeOptions(mergeOptionsObject);
            }
        }

        /// <summary>
        /// For WeldetroTransfer, ensures ParserOptions holds a WeldetroFragment carrying the new
        /// defaults; nothing is created when ParserOptions itself is missing.
        /// </summary>
        private void MigrateWeldetroTransfer(JObject jObject)
        {
            if (!(jObject.SelectToken(nameof(ImportOptions.ParserOptions)) is JObject parserOptionsObject))
            {
                return;
            }

            var weldetroFragmentToken = parserOptionsObject.SelectToken("WeldetroFragment");
            var weldetroFragmentObject = weldetroFragmentToken as JObject;
            // A new fragment is created only when the key is absent; a key holding a non-object
            // leaves weldetroFragmentObject null and the fragment is not touched.
            if (weldetroFragmentToken == null)
            {
                weldetroFragmentObject = new JObject();
                parserOptionsObject.Add("WeldetroFragment", weldetroFragmentObject);
            }

            if (weldetroFragmentObject != null)
            {
                MigrateWeldetroFragment(weldetroFragmentObject);
            }
        }

        /// <summary>
        /// Adds each of the nine settings only when absent, so an existing value of any type is
        /// left as it is.
        /// </summary>
        private void MigrateWeldetroFragment(JObject weldetroFragmentObject)
        {
            if (weldetroFragmentObject.SelectToken("AdaptCharacteristicStructure") == null)
            {
                weldetroFragmentObject.Add("AdaptCharacteristicStructure", new JValue(false));
            }
            if (weldetroFragmentObject.SelectToken("IgnoreEmptyAttributeStatements") == null)
            {
                weldetroFragmentObject.Add("IgnoreEmptyAttributeStatements", new JValue(false));
            }
            if (weldetroFragmentObject.SelectToken("UsePartNameKey") == null)
            {
                weldetroFragmentObject.Add("UsePartNameKey", new JValue(false));
            }
            if (weldetroFragmentObject.SelectToken("PartNameKey") == null)
            {
                // The three key numbers are written as 64-bit integers, and their matching
                // Use...NameKey flags all default to false.
                weldetroFragmentObject.Add("PartNameKey", new JValue(1002L));
            }
            if (weldetroFragmentObject.SelectToken("UseCharacteristicNameKey") == null)
            {
                weldetroFragmentObject.Add("UseCharacteristicNameKey", new JValue(false));
            }
            if (weldetroFragmentObject.SelectToken("CharacteristicNameKey") == null)
            {
                weldetroFragmentObject.Add("CharacteristicNameKey", new JValue(2002L));
            }
            if (weldetroFragmentObject.SelectToken("UseGroupNameKey") == null)
            {
                weldetroFragmentObject.Add("UseGroupNameKey", new JValue(false));
            }
            if (weldetroFragmentObject.SelectToken("GroupNameKey") == null)
            {
                weldetroFragmentObject.Add("GroupNameKey", new JValue(5002L));
            }
            if (weldetroFragmentObject.SelectToken("EliminateSingleRootPart") == null)
            {
                weldetroFragmentObject.Add("EliminateSingleRootPart", new JValue(false));
            }
        }

        /// <summary>
        /// Both scoping flags default to true, unlike most defaults added by this step.
        /// </summary>
        private void MigrateDmoFragment(JObject dmoFragment)
        {
            if (dmoFragment.SelectToken("UseOutputScoping") == null)
            {
                dmoFragment.Add("UseOutputScoping", new JValue(true));
            }
            if (dmoFragment.SelectToken("UseScopeInheritance") == null)
            {
                dmoFragment.Add("UseScopeInheritance", new JValue(true));
            }
        }

        /// <summary>
        /// Builds the PidFragment path one level at a time. A level that is missing or of the wrong
        /// type is set through the indexer, which overwrites an existing non-object value instead
        /// of throwing on a duplicate key as Add would. Afterwards
        /// ParserOptions.PidFragment.PidMappings.RegExMapping is an array, while the DmoFragment
        /// part runs only if that fragment already exists as an object.
        /// </summary>
        private void MigrateDmoFormat(JObject jObject)
        {
            if (!(jObject.SelectToken(nameof(ImportOptions.ParserOptions)) is JObject parserOptionObject))
            {
                return;
            }

            if (!(parserOptionObject.SelectToken("PidFragment") is JObject pidFragmentObject))
            {
                pidFragmentObject = new JObject();
                parserOptionObject["PidFragment"] = pidFragmentObject;
            }

            if (pidFragmentObject.SelectToken("EnablePidSearch") == null)
            {
                pidFragmentObject["EnablePidSearch"] = new JValue(false);
            }
            if (pidFragmentObject.SelectToken("PidExpression") == null)
            {
                pidFragmentObject["PidExpression"] = new JValue(string.Empty);
            }
            if (pidFragmentObject.SelectToken("PidPartName") == null)
            {
                pidFragmentObject["PidPartName"] = new JValue("ProgrammID");
            }
            if (!(pidFragmentObject.SelectToken("PidMappings") is JObject pidMappingObject))
            {
                pidMappingObject = new JObject();
                pidFragmentObject["PidMappings"] = pidMappingObject;
            }
            if (!(pidMappingObject.SelectToken("RegExMapping") is JArray regExMappingArray))
            {
                regExMappingArray = new JArray();
                pidMappingObject["RegExMapping"] = regExMappingArray;
            }

            if (!(parserOptionObject.SelectToken("DmoFragment") is JObject dmoFragment))
            {
                return;
            }

            // The old rename dictionary is moved unchanged to the new name
            // CoordinateSystemsMapping. Removing it first keeps the fragment from holding both
            // keys.
            var coordinateSystemRenameDictionaryToken = dmoFragment.SelectToken("CoordinateSystemsRenameDictionary");
            if (coordinateSystemRenameDictionaryToken != null)
            {
                dmoFragment.Remove("CoordinateSystemsRenameDictionary");
                dmoFragment.Add("CoordinateSystemsMapping", coordinateSystemRenameDictionaryToken);
            }
            if(dmoFragment.SelectToken("SeparateTolerances") == null)
            {
                dmoFragment.Add("SeparateTolerances", new JValue(false));
            }
        }

        /// <summary>
        /// For Ipn, creates IpnFragment when absent, makes CustomExtensionMapping an object
        /// (replacing any other value), and defaults IsDataWithHashPrefixIgnored to true.
        /// </summary>
        private void MigrateIpnFormat(JObject jObject)
        {
            if (jObject.SelectToken(nameof(ImportOptions.ParserOptions)) is JObject parserOptionObject)
            {
                var ipnFragmentToken = parserOptionObject.SelectToken("IpnFragment");
                // Unlike the Weldetro and Dmo steps, a non-object IpnFragment is not skipped, and the
                // indexer writes below would fail on a value token.
                if (ipnFragmentToken == null)
                {
                    ipnFragmentToken = new JObject();
                    parserOptionObject.Add("IpnFragment", ipnFragmentToken);
                }

                if (!(ipnFragmentToken.SelectToken("CustomExtensionMapping") is JObject customExtensionMapping))
                {
                    customExtensionMapping = new JObject();
                    ipnFragmentToken["CustomExtensionMapping"] = customExtensionMapping;
                }

                if(ipnFragmentToken.SelectToken("IsDataWithHashPrefixIgnored") == null)
                {
                    ipnFragmentToken["IsDataWithHashPrefixIgnored"] = new JValue(true);
                }
            }
        }

        /// <summary>
        /// Nothing happens unless HolosAsciiFragment exists as an object. The custom extension
        /// mappings are reshaped first, then IgnoreCharacteristics is moved to the name
        /// IgnoreCharacteristicsMapping with its value unchanged.
        /// </summary>
        private void MigrateHolosAsciiFormat(JObject jObject)
        {
            if (jObject.SelectToken(nameof(ImportOptions.ParserOptions)) is JObject parserOptionObject &&
                parserOptionObject.SelectToken("HolosAsciiFragment") is JObject importFormatObject)
            {
                MigrateHolosAsciiFormatCustomExtensionMappings(importFormatObject);

                // The type pattern only rejects null here, so a value of any JSON type is moved.
                if (importFormatObject.SelectToken("IgnoreCharacteristics") is JToken ignoreCharacteristicsToken)
                {
                    importFormatObject.Remove("IgnoreCharacteristics");
                    importFormatObject.Add("IgnoreCharacteristicsMapping", ignoreCharacteristicsToken);
                }
            }
        }

        /// <summary>
        /// Reconciles two forms of the extension map. When CustomExtensionMapping has entries and
        /// CustomExtensionMapping2 is missing or empty, each flat entry is wrapped in an object
        /// under "default": {"abc": "X"} becomes {"abc": {"default": "X"}}. Otherwise, if
        /// CustomExtensionMapping2 has entries, it is renamed to CustomExtensionMapping.
        /// </summary>
        private void MigrateHolosAsciiFormatCustomExtensionMappings(JObject holosAsciiFragmentObject)
        {
            var oldMapping = holosAsciiFragmentObject.SelectToken("CustomExtensionMapping") as JObject;
            var fixedMapping = holosAsciiFragmentObject.SelectToken("CustomExtensionMapping2") as JObject;
            
            if (oldMapping != null && oldMapping.HasValues && (fixedMapping == null || !fixedMapping.HasValues))
            {
                // The new pairs are gathered first and written back after RemoveAll. Adding to
                // oldMapping while enumerating its children would change the collection being
                // iterated, and Add needs the old property names to be gone before they are
                // reused.
                var customExtensionMappings = new System.Collections.Generic.List<System.Tuple<string, JObject>>();
                foreach (var customExtensionMap in oldMapping.Children<JProperty>())
                {
                    customExtensionMappings.Add(
                        System.Tuple.Create(customExtensionMap.Name,
                        new JObject(new JProperty("default", customExtensionMap.Value.ToString()))));
                }
                oldMapping.RemoveAll();
                foreach (var customExtensionMap in customExtensionMappings)
                {
                    oldMapping.Add(customExtensionMap.Item1, customExtensionMap.Item2);
                }
            }
            else if (fixedMapping != null && fixedMapping.HasValues)
            {
                holosAsciiFragmentObject.RenameProperty("CustomExtensionMapping2", "CustomExtensionMapping");
            }
            // Runs whichever branch was taken, or none, so CustomExtensionMapping2 does not
            // survive this step.
            holosAsciiFragmentObject.Remove("CustomExtensionMapping2");
        }

        /// <summary>
        /// For the Txt format, creates ExternalToolsFragment when absent and makes sure it holds an
        /// ExternalToolConfigurations array, replacing a non-array value with an empty one.
        /// </summary>
        private void MigrateEvlelixTxtFormat(JObject jObject)
        {
            if (!(jObject.SelectToken(nameof(ImportOptions.ParserOptions)) is JObject parserOptionObject))
            {
                return;
            }

            var externalToolsFragmentToken = parserOptionObject.SelectToken("ExternalToolsFragment");
            if (externalToolsFragmentToken == null)
            {
                externalToolsFragmentToken = new JObject();
                parserOptionObject.Add("ExternalToolsFragment", externalToolsFragmentToken);
            }

            if (!(externalToolsFragmentToken.SelectToken("ExternalToolConfigurations") is JArray externalToolConfigurations))
            {
                externalToolConfigurations = new JArray();
                externalToolsFragmentToken["ExternalToolConfigurations"] = externalToolConfigurations;
            }
        }

        /// <summary>
        /// Runs only when ParserOptions.MappingFragment is an object whose Mappings is an array.
        /// Each entry is rewritten in place, and entries the rewrite rejects are collected and
        /// removed after the loop. Removing them from the JArray during the foreach would change
        /// the collection being enumerated.
        /// </summary>
        private void MigrateMappingFragment(JObject parserOptionObject)
        {
            if ((parserOptionObject.SelectToken("MappingFragment") as JObject)?.SelectToken("Mappings") is JArray mappingsArray)
            {
                var deletedEntries = new System.Collections.Generic.List<JToken>();
                foreach (var mappingEntryToken in mappingsArray)
                {
                    var interchangableTokens = MigrateMappingFragmentEntry(mappingEntryToken);
                    deletedEntries.AddRange(interchangableTokens);
                }

                foreach (var entryToken in deletedEntries)
                {
                    mappingsArray.Remove(entryToken);
                }
            }
        }

        /// <summary>
        /// Returns the entries to delete, either none or the entry itself. A non-object entry is
        /// kept untouched. An object entry is dropped when its Value is not an object or has no
        /// SimpleValue, which includes a Value that already uses Expr. Otherwise the entry is
        /// converted and an empty list is returned.
        /// </summary>
        private System.Collections.Generic.IEnumerable<JToken> MigrateMappingFragmentEntry(JToken mappingEntryToken)
        {
            var interchangableTokens = new System.Collections.Generic.List<JToken>();

            if (!(mappingEntryToken is JObject mappingEntryObject))
            {
                return interchangableTokens;
            }

            if (!(mappingEntryObject.SelectToken("Value") is JObject valueObject))
            {
                interchangableTokens.Add(mappingEntryObject);
                return interchangableTokens;
            }

            var simpleValue = valueObject.SelectToken("SimpleValue");

            if (simpleValue == null)
            {
                interchangableTokens.Add(mappingEntryObject);
                return interchangableTokens;
            }

            // Example: {"Value": {"SimpleValue": "A1", "CatalogueEntries": []}, "CultureIdent":
            // "de"} becomes {"Value": {"Expr": "A1", "CultureIdent": "de", "TranslationTable":
            // []}, "MappingType": "Simple", "ColumnKey": 0, "NewEntryStrategy": "Create"}.
            // CatalogueEntries is dropped without any replacement.
            valueObject.Remove("SimpleValue");
            valueObject.Remove("CatalogueEntries");
            valueObject.Add("Expr", simpleValue);

            var cultureIdentToken = mappingEntryObject.SelectToken("CultureIdent");
            if (cultureIdentToken != null)
            {
                mappingEntryObject.Remove("CultureIdent");
                valueObject.Add("CultureIdent", cultureIdentToken);
            }

            if (valueObject.SelectToken("TranslationTable") == null)
            {
                valueObject.Add("TranslationTable", new JArray());
            }

            if (mappingEntryObject.SelectToken("MappingType") == null)
            {
                mappingEntryObject.Add("MappingType", new JValue("Simple"));
            }

            if (mappingEntryObject.SelectToken("ColumnKey") == null)
            {
                mappingEntryObject.Add("ColumnKey", new JValue(0L));
            }

            if (mappingEntryObject.SelectToken("NewEntryStrategy") == null)
            {
                mappingEntryObject.Add("NewEntryStrategy", new JValue("Create"));
            }

            return interchangableTokens;
        }

        /// <summary>
        /// Each of the three settings is set to its default when missing, and also when present as
        /// an object or array, because the indexer overwrites whatever is there.
        /// </summary>
        private void MigrateMergeOptions(JObject mergeOptionsObject)
        {
            if (!(mergeOptionsObject.SelectToken("RetainExistingValues") is JValue retainExistingValue))
            {
                retainExistingValue = new JValue(false);
                mergeOptionsObject["RetainExistingValues"] = retainExistingValue;
            }
            if (!(mergeOptionsObject.SelectToken("ExistingItemsAction") is JValue existingItemsAction))
            {
                existingItemsAction = new JValue("None");
                mergeOptionsObject["ExistingItemsAction"] = existingItemsAction;
            }
            if (!(mergeOptionsObject.SelectToken("NewItemsAction") is JValue newItemsAction))
            {
                newItemsAction = new JValue("None");
                mergeOptionsObject["NewItemsAction"] = newItemsAction;
            }
        }
    }
}
