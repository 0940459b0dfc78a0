/*
 * Resolves a configured part identifier to the database path of the part it belongs to. FindPath
 * first evaluates the pid expression against the imported inspection plan root. It then passes the
 * result through the optional regex mappings. Finally it scans every part returned by the data
 * service for a matching path name. Parse errors, empty pids and unmatched pids are written to the
 * import log and yield null.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;

    using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
    using Zenlelio.WELVIREL.Globals.SystemExpressions;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
    using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
    using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

    using DataService.Rest;

    /// <summary>
    /// This class contains methods for checking and handling of part identifiers (pids).
    /// </summary>
    public static class PidHandler
    {
        /// <summary>
        /// Tries to find a given pid in the database.
        /// </summary>
        /// <param name="inspectionPlanTreeRoot"> The inspection plan tree root. </param>
        /// <param name="dataService"> Instance of IInternalDataServiceRestClient. </param>
        /// <param name="pidData"> Pid data to evaluate. </param>
        /// <param name="importLog"> The import log. </param>
        /// <returns> The found path in the database. </returns>
        public static PathInformation FindPath(InspectionPlanTreeItem inspectionPlanTreeRoot, IInternalDataServiceRestClient dataService, PidFragment pidData, ImportLog importLog)
        {
            if (pidData == null)
            {
                throw new ArgumentNullException("pidData");
            }

            // A null or whitespace expression comes back unchanged, and an expression parse error
            // yields null, so both end in the empty-pid error below.
            string pidName =  EvaluatePidExpression(pidData.PidExpression, inspectionPlanTreeRoot, pidData.PidMappings, importLog);
            if (string.IsNullOrWhiteSpace(pidName)) // empty or whitespace
            {
                importLog.AppendStandardFormatedLogItem(
                    LogState.Error,
                    "Pid name is empty");

                return null;
            }

            // Blocks on the asynchronous call and fetches every part with all attributes, then
            // compares names locally. The first matching part in enumeration order wins.
            foreach (InspectionPlanPart enumarateInspectionPlanPart in dataService.GetParts(null, null, ushort.MaxValue, new AttributeSelector(AllAttributeSelection.True)).Result)
            {
                PathInformation path = enumarateInspectionPlanPart.Path;
                // The pid names a node below the wanted part, so a match returns its parent rather
                // than the node itself.
                if (path.Name.Equals(pidName, StringComparison.Ordinal) && !path.IsRoot)
                {
                    PathInformation parentPath = path.ParentPath;
                    if (string.IsNullOrWhiteSpace(pidData.PidPartName))
                    {
                        return parentPath;
                    }

                    // With a part name configured, the parent must carry that name and the
                    // grandparent is returned. For pid "P1" and part name "Sub", a path ending
                    // /Sub/P1 yields the path above Sub, and a non-matching parent lets the scan
                    // continue.
                    if (!parentPath.IsRoot && parentPath.Name.Equals(pidData.PidPartName, StringComparison.Ordinal))
                    {
                        return parentPath.ParentPath;
                    }
                }
            }

            importLog.AppendStandardFormatedLogItem(
                LogState.Error,
                string.Format("Could not find pid {0} in database", pidName));

            return null;
        }


        private static string EvaluatePidExpression(string expression, InspectionPlanTreeItem inspectionPlanTreeRoot, PidMappingsGroup pidMappingsGroup, ImportLog importLog)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return expression;

            // Setting the tree root as user data lets expression functions reach the inspection
            // plan through MappingCallingContextHelper.ExtractInspectionPlan.
            MappingUserDataContainer mappingUserDataContainer = new MappingUserDataContainer
            {
                TargetTreeItem = inspectionPlanTreeRoot
            };

            try
            {
                // Formatting uses the invariant culture, so numbers in the pid do not depend on
                // the machine's locale.
                string result = Convert.ToString(SystemExpressionEngine.ThreadInstance.ParseAndEval(
                    TemplateAttributeMapper.SysVars,
                    mappingUserDataContainer,
                    expression,
                    new Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation.FormatInformations(CultureInfo.InvariantCulture, null)));

                return ApplyPidMappings(result, pidMappingsGroup, inspectionPlanTreeRoot);
            }
            catch (LanguageException exception)
            {
                // Only LanguageException is caught here; any other exception from evaluation or
                // mapping propagates to the caller.
                importLog.AppendStandardFormatedLogItem(
                    LogState.Error,
                    "Error resolving pid expression: " + exception);

                return null;
            }
        }

        private static string ApplyPidMappings(string pidValue, PidMappingsGroup pidMappingsGroup, InspectionPlanTreeItem inspectionPlanTreeRoot)
        {
            // Without a mapping group, the evaluated pid is used as is.
            if (pidMappingsGroup == null)
            {
                return pidValue;
            }

            if (pidMappingsGroup.RegExMapping != null)
            {
                foreach (PidRegExMappingEntry pidRegExMappingEntry in pidMappingsGroup.RegExMapping)
                {
                    // Entries are tried in configured order; null entries and entries without a
                    // filter are skipped.
                    if (pidRegExMappingEntry == null || pidRegExMappingEntry.FilterRegEx == null)
                    {
                        continue;
                    }

                    // Any exception in an entry, such as an invalid pattern or a failing Pid
                    // expression, is swallowed and the next entry is tried.
                    try
                    {
                        Regex filterRegEx = new Regex(pidRegExMappingEntry.FilterRegEx);
                        Match match = filterRegEx.Match(pidValue);

                        if (match.Success)
                        {
                            // A blank Pid on a matching entry is returned as is, and FindPath then
                            // reports the pid as empty.
                            if (string.IsNullOrWhiteSpace(pidRegExMappingEntry.Pid))
                            {
                                return pidRegExMappingEntry.Pid;
                            }

                            // The match's groups are exposed as the Capture variable ahead of the
                            // template variables. Capture alone gives group 1, and Capture(n)
                            // gives group n. For example, filter "^(\d+)_" on "123_A" makes
                            // Capture equal "123".
                            CompoundSystemVarCollection sysVars = new CompoundSystemVarCollection(new RegExMatchSystemVarCollection(match),  TemplateAttributeMapper.SysVars);

                            MappingUserDataContainer mappingUserDataContainer = new MappingUserDataContainer
                            {
                                TargetTreeItem = inspectionPlanTreeRoot
                            };
                            
                            // The first matching entry decides the result; later entries are not
                            // consulted.
                            string ret = Convert.ToString(SystemExpressionEngine.ThreadInstance.ParseAndEval(
                                sysVars,
                                mappingUserDataContainer,
                                pidRegExMappingEntry.Pid,
                                new Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation.FormatInformations(CultureInfo.InvariantCulture, null)));
                            
                            return ret;
                        }
                    }
                    catch (Exception) { }
                }
            }

            // If no entry matches, the unmapped value is kept.
            return pidValue;
        }
    }
}
