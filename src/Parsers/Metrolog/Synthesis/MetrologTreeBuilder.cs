/*
 * Turns the lexed Metrolog tokens into an inspection plan tree under a given root part and fills
 * one measurement. BuildTree reuses the root's first measurement or adds one, and copies the
 * header entries onto it as attributes. It then creates one feature item per distinct name in
 * field 1 and one direction child per row. Position attributes and limits are derived only after
 * that, because that step reads attribute templates written by the rows. Each row field is stored
 * under its column title, under a mapped fixed variable name where one exists, and under a ColumnN
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog.Lexing;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog.Synthesis {

    public static class MetrologTreeBuilder {

        public static void BuildTree(InspectionPlanTreeItem rootPart, MetrologLexingResult lexingResult, MetrologParserOptions parserOptions, ImportLog importLog) {
            MeasurementTreeItem measurement = GetMeasurement(rootPart);

            SynthesisHeaderVariables(measurement, lexingResult.HeaderEntries);
            SynthesiseTableEntries(rootPart, measurement, lexingResult, parserOptions, importLog);
            SupplementInspectionPlanItems(rootPart, parserOptions.MetrologFragment);
        }

        private static MeasurementTreeItem GetMeasurement(InspectionPlanTreeItem rootPart) {
            // When the root already has measurements, the first one receives all values from this
            // file.
            MeasurementTreeItem measurement = rootPart.GetMeasurements().FirstOrDefault();
            if (measurement == null) { //if no measurement exists already, a new one is created
                measurement = new MeasurementTreeItem();
                rootPart.AddMeasurement(measurement);
            }

            return measurement;
        }

        private static void SynthesisHeaderVariables(MeasurementTreeItem measurement, InsertionOrderedDictionary<GeneralToken<string>, GeneralToken<string>> headerEntries) {
            foreach (KeyValuePair<GeneralToken<string>, GeneralToken<string>> headerEntry in headerEntries) {
                // Keys are used by their text only, so a key repeated in the header is passed to
                // Replace again with the later line's value.
                measurement.AttributeTemplates.Replace(headerEntry.Key.Value, headerEntry.Value);
            }
        }

        private static void SynthesiseTableEntries(InspectionPlanTreeItem rootPart, MeasurementTreeItem measurement, MetrologLexingResult lexingResult, MetrologParserOptions parserOptions, ImportLog importLog) {
            foreach (TokenCollection tableLineEntries in lexingResult.TableEntries) {
                //create feature item:
                GeneralToken<string> featureName = tableLineEntries.FieldValues[1];
                // Rows that share a feature name in field 1 share one feature item.
                InspectionPlanTreeItem featureItem = CreateFeatureItem(rootPart, featureName, lexingResult.TableHeaderValues);

                //create direction item (template for all received results)
                GeneralToken<string> originalDirectionName = tableLineEntries.FieldValues[2];
                // Field 2 goes through the custom mapping first, and the unmapped token is still
                // passed on for its text and file positions.
                string directionName = GetDirectionName(parserOptions, originalDirectionName);
                InspectionPlanTreeItem directionItem = GetLeafItem(featureItem, tableLineEntries, directionName, originalDirectionName, parserOptions, importLog);

                //create results at measured value items
                if (directionItem != null) {
                    // Only rows with a leaf item get a measured value and attributes. A row whose
                    // direction is blank while empty directions are not allowed gets neither.
                    MeasurementValueTreeItem measuredValue = new MeasurementValueTreeItem();
                    measurement.MeasurementValues[directionItem] = measuredValue;
                    // All nonblank fields of the row go onto the leaf, which is the feature itself
                    // when empty directions are allowed.
                    CreateAttributeTemplates(tableLineEntries, directionItem, lexingResult.TableHeaderValues);
                }
            }
        }

        private static InspectionPlanTreeItem CreateFeatureItem(InspectionPlanTreeItem rootPart, GeneralToken<string> featureName, TokenCollection tableHeaderValues) {
            //if feature does not exist yet, create new feature item
            InspectionPlanTreeItem featureItem;
            // The lookup is by name text. The first row with a feature name creates a
            // Characteristic with role Feature, whose attributes come from column index 1 only;
            // later rows with that name add only file positions.
            if (!rootPart.TryGetChild(featureName.Value, out featureItem)) {
                featureItem = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, featureName);
                featureItem.AddEntityRole("Feature");
                AddAttributeTemplates(featureItem, featureName, tableHeaderValues, 1);
                rootPart.AddChild(featureItem);
            }
            else { //else append file position informations to token position informations
                // Positions are appended both to the item and to its FeatureName attribute, so
                // both point at every row that mentions the feature.
                featureItem.FilePositionInfos.AddRange(featureName.GetAbsoluteFilePositions());
                featureItem.AttributeTemplates.AppendFilePositions("FeatureName", featureName.GetAbsoluteFilePositions());
            }

            return featureItem;
        }

        private static string GetDirectionName(MetrologParserOptions parserOptions, GeneralToken<string> originalDirectionName) {
            // Blank names skip the mapping and are returned unchanged, and GetLeafItem then treats
            // them as empty.
            if (string.IsNullOrWhiteSpace(originalDirectionName.Value))
                return originalDirectionName.Value;

            string directionName;
            // The mapping is matched on the exact original text, and unmapped names pass through.
            // For example, with 'X' mapped to 'PosX', 'X' becomes 'PosX' and 'Y' stays 'Y'.
            if (!parserOptions.DirectionMappingFragment.CustomDirectionMapping.TryGetValue(originalDirectionName.Value, out directionName))
                directionName = originalDirectionName.Value;

            return directionName;
        }

        private static InspectionPlanTreeItem GetLeafItem(InspectionPlanTreeItem featureItem, TokenCollection tableLineEntries, string directionName, GeneralToken<string> originalDirectionName, MetrologParserOptions parserOptions, ImportLog importLog) {
            InspectionPlanTreeItem directionItem = null;

            // A blank name here comes either from a blank file field or from a mapping to blank
            // text. The warning text assumes the mapping case.
            if (string.IsNullOrWhiteSpace(directionName)) {
                if (parserOptions.MetrologFragment.AllowEmptyDirectionColumn) { //if empty directon name is handled as measurement item
                    directionItem = featureItem;
                }
                else {
                    importLog.AppendStandardFormatedLogItem(LogState.Warning,
                                                          $"The direction name '{originalDirectionName}' for the direction item in line {tableLineEntries.FieldValues[0].Line + 1} was mapped to an empty string or white spaces. Therefore this direction is not imported.");
                }
            }
            else {
                directionItem = CreateDirectionItem(directionName, originalDirectionName, featureItem, parserOptions.MetrologFragment.PrependParentCharacteristicNameOnChildren);
            }

            return directionItem;
        }

        private static InspectionPlanTreeItem CreateDirectionItem(string directionName, GeneralToken<string> originalDirectionName, InspectionPlanTreeItem featureItem, bool prependParentCharacteristicNameOnChildren) {
            string directionItemName = directionName;
            if (prependParentCharacteristicNameOnChildren) {
                // With prepending, feature 'Bore1' and direction 'X' give the child name
                // 'Bore1.X'; without it the name is just 'X'.
                directionItemName = featureItem.Name + '.' + directionName;
            }

            // A new child is created for every row, even when the feature already has a child for
            // the same direction.
            InspectionPlanTreeItem directionItem = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, directionItemName, originalDirectionName.GetAbsoluteFilePositions());
            directionItem.AddEntityRole("FeatureCharacteristic");
            // The Direction attribute holds the mapped name but carries the file positions of the
            // original token.
            directionItem.AttributeTemplates.Replace("Direction", new BasicPositionalString(directionName, originalDirectionName.GetAbsoluteFilePositions()));
            featureItem.AddChild(directionItem);

            return directionItem;
        }

        private static void CreateAttributeTemplates(TokenCollection tableLineEntries, ITreeItem directionItem, TokenCollection tableHeaderValues) {
            // Blank fields are skipped and leave no attribute on the leaf. Every other field is
            // stored by its column index.
            for (int columnIndex = 0; columnIndex < tableLineEntries.FieldValues.Count; ++columnIndex) {
                if (tableLineEntries.FieldValues.Count > columnIndex && !string.IsNullOrWhiteSpace(tableLineEntries.FieldValues[columnIndex].Value))
                    AddAttributeTemplates(directionItem, tableLineEntries.FieldValues[columnIndex], tableHeaderValues, columnIndex);
            }
        }

        private static void AddAttributeTemplates(ITreeItem item, IPositionalString attributeValueToken, TokenCollection tableHeaderValues, int columnIndex) {
            if (tableHeaderValues.FieldValues.Count > columnIndex) {
                // If the column's title is a key of VariableNamesForFixedTableHeaderNames, the
                // value is also stored under the mapped variable name, except in the Richtung
                // column. The raw title is used as an attribute name too, and columns beyond the
                // header's width get only the ColumnN name.
                if (columnIndex != (int) Column.Richtung && MetrologParser.VariableNamesForFixedTableHeaderNames.ContainsKey(tableHeaderValues.FieldValues[columnIndex].Value))
                    item.AttributeTemplates.Replace(MetrologParser.VariableNamesForFixedTableHeaderNames[tableHeaderValues.FieldValues[columnIndex].Value], attributeValueToken);

                item.AttributeTemplates.Replace(tableHeaderValues.FieldValues[columnIndex].Value, attributeValueToken);
            }
            // ColumnN is 1-based, so the value at index 3 is stored as 'Column4'.
            // SupplementInspectionPlanItems reads the unmapped direction back through this name.
            item.AttributeTemplates.Replace($"Column{columnIndex + 1}", attributeValueToken);
        }

        /// <summary>
        /// Copies the nominal values of the direction items as position attributes to their feature items
        /// and calculates the limits of the direction items from nominal value and allowances.
        /// </summary>
        private static void SupplementInspectionPlanItems(InspectionPlanTreeItem rootPart, MetrologFragment metrologFragement) {
            // Only the root's direct children with role Feature are visited, and of their children
            // only those with role FeatureCharacteristic. Values stored on a feature that is its
            // own leaf are not used here.
            foreach (InspectionPlanTreeItem featureItem in rootPart.GetChildren()) {
                if (featureItem.HasEntityRole("Feature")) {
                    foreach (InspectionPlanTreeItem directionItem in featureItem.GetChildren()) {
                        IList<IPositionalString> nominalValue;
                        // Nothing is supplemented for a direction without a nominal value. For
                        // every attribute read here, only the first stored value is used.
                        if (directionItem.HasEntityRole("FeatureCharacteristic") && directionItem.AttributeTemplates.GetValue(metrologFragement.NominalValueVariable, out nominalValue)) {
                            IList<IPositionalString> originalDirectionName;
                            if (directionItem.AttributeTemplates.GetValue($"Column{(int) Column.Richtung + 1}", out originalDirectionName))
                                SupplementCharacteristicPositions(nominalValue.First(), featureItem, originalDirectionName.First().GetValue());

                            IList<IPositionalString> lowerAllowanceValue;
                            if (directionItem.AttributeTemplates.GetValue(metrologFragement.LowerAllowanceVariable, out lowerAllowanceValue))
                                SupplementLowerLimit(directionItem, nominalValue.First(), lowerAllowanceValue.First());

                            IList<IPositionalString> upperAllowanceValue;
                            if (directionItem.AttributeTemplates.GetValue(metrologFragement.UpperAllowanceVariable, out upperAllowanceValue))
                                SupplementUpperLimit(directionItem, nominalValue.First(), upperAllowanceValue.First());
                        }
                    }
                }
            }
        }

        private static void SupplementCharacteristicPositions(IPositionalString nominalValueValue, InspectionPlanTreeItem featureItem, string originalDirectionName) {
            // Only these six codes set a feature attribute, and any other code leaves the feature
            // unchanged. Because the feature is shared, a later direction with the same code
            // passes its nominal to Replace again.
            switch (originalDirectionName) {
                case "X":
                    featureItem.AttributeTemplates.Replace("XPosition", nominalValueValue);
                    break;
                case "Y":
                    featureItem.AttributeTemplates.Replace("YPosition", nominalValueValue);
                    break;
                case "Z":
                    featureItem.AttributeTemplates.Replace("ZPosition", nominalValueValue);
                    break;
                case "DIAM":
                    featureItem.AttributeTemplates.Replace("Diameter", nominalValueValue);
                    break;
                case "LEN":
                    featureItem.AttributeTemplates.Replace("Length", nominalValueValue);
                    break;
                case "WID":
                    featureItem.AttributeTemplates.Replace("Width", nominalValueValue);
                    break;
                default:
                    break;
            }
        }

        private static void SupplementLowerLimit(ITreeItem directionItem, IPositionalString nominalValueValue, IPositionalString lowerAllowanceValue) {
            // The lower limit is nominal plus lower allowance, so nominal 10.0 and allowance -0.2
            // give 9.8; the allowance must carry its own minus sign to lie below nominal. When the
            // helper returns null, no LowerLimit is written.
            IPositionalString lowerLimitValue = ImportParserHelper.PositionalStringDecimalOperation(nominalValueValue, lowerAllowanceValue, (x, y) => x + y);

            if (lowerLimitValue != null)
                directionItem.AttributeTemplates.Replace("LowerLimit", lowerLimitValue);
        }

        private static void SupplementUpperLimit(ITreeItem directionItem, IPositionalString nominalValueValue, IPositionalString upperAllowanceValue) {
            // Nominal 10.0 and upper allowance 0.3 give 10.3. A null result from the helper leaves
            // UpperLimit unset.
            IPositionalString upperLimitValue = ImportParserHelper.PositionalStringDecimalOperation(nominalValueValue, upperAllowanceValue, (x, y) => x + y);

            if (upperLimitValue != null)
                directionItem.AttributeTemplates.Replace("UpperLimit", upperLimitValue);
        }
    }
}
