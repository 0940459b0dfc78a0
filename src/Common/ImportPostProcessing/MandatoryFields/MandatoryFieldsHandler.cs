/*
 * Checks configured mandatory-field expressions against an imported inspection plan tree and
 * reports findings to an import log. Each active entry's expression is syntax-checked, evaluated
 * against the tree passed to the constructor, and its result tested according to the entry's
 * FieldProperty. Invalid expressions, evaluation failures and matched conditions are appended to
 * the log rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields
{
    public class MandatoryFieldsHandler
    {
        private readonly List<MandatoryFieldEntry> _MandatoryFieldEntries;
        private readonly IFormatProvider _FormatProvider;
        private readonly ImportLog _ImportLog;
        /// <summary>
        /// One evaluation context is shared by every entry; its target tree is the root given to
        /// the constructor.
        /// </summary>
        private readonly MappingUserDataContainer _UserData;

        public MandatoryFieldsHandler(List<MandatoryFieldEntry> mandatoryFieldEntries, InspectionPlanTreeItem root, IFormatProvider formatProvider, ImportLog importLog)
        {
            _MandatoryFieldEntries = mandatoryFieldEntries;
            _FormatProvider = formatProvider;
            _ImportLog = importLog;
            _UserData = new MappingUserDataContainer { TargetTreeItem = root };
        }

        public void CheckMandatoryFields()
        {
            // Inactive entries are skipped entirely and produce no log item.
            foreach (var mandatoryFieldEntry in _MandatoryFieldEntries.Where(mandatoryFieldEntry => mandatoryFieldEntry.IsActiv))
            {
                // An empty or syntactically invalid expression is always logged as Error,
                // regardless of the entry's configured message type.
                if (mandatoryFieldEntry.FieldExpression.IsEmpty() || !SystemExpressionEngine.ThreadInstance.CheckSyntax(mandatoryFieldEntry.FieldExpression))
                {
                    _ImportLog.AppendStandardFormatedLogItem(LogState.Error, "The expression '" + mandatoryFieldEntry.FieldExpression + "' for the mandatory field definition is not valid.");
                    continue;
                }

                object value;
                // An evaluation error is reported with the entry's own message type rather than as
                // Error.
                if (!this.TryGetValueForMandatoryField(mandatoryFieldEntry, out value))
                {
                    _ImportLog.AppendStandardFormatedLogItem(mandatoryFieldEntry.ImportMessageType.ToLogState(), "Could not find a value for the mandatory field expression '" + mandatoryFieldEntry.FieldExpression + "' in the import file.");
                    continue;
                }

                // Each FieldProperty names the condition that triggers a message: IsTrue logs when
                // the result is true, IsFalse when it is false. Values outside the three cases
                // produce no check.
                switch (mandatoryFieldEntry.FieldProperty)
                {
                    // A result counts as filled if its text in the format provider's culture has
                    // non-whitespace content; null is treated as empty.
                    case FieldProperty.IsEmpty:
                        bool isEmpty = false;
                        if (value == null)
                        {
                            isEmpty = true;
                        }
                        else
                        {
                            // Non-string results are formatted with the configured format
                            // provider, so the text depends on its culture, for example a number
                            // may use a comma as decimal separator.
                            string str = value as string ?? Convert.ToString(value, _FormatProvider);

                            if (str != null)
                            {
                                if (string.IsNullOrWhiteSpace(str))
                                {
                                    isEmpty = true;
                                }
                            }
                            else
                            {
                                isEmpty = true;
                            }
                        }

                        if (isEmpty)
                        {
                            _ImportLog.AppendStandardFormatedLogItem(mandatoryFieldEntry.ImportMessageType.ToLogState(), "The value for the mandatory field expression '" + mandatoryFieldEntry.FieldExpression + "' is empty or does not exists.");
                        }

                        break;
                    case FieldProperty.IsTrue:
                        if (value.EvalAsBool())
                        {
                            _ImportLog.AppendStandardFormatedLogItem(mandatoryFieldEntry.ImportMessageType.ToLogState(), "The result for the mandatory field expression '" + mandatoryFieldEntry.FieldExpression + "' is 'true'.");
                        }

                        break;
                    case FieldProperty.IsFalse:
                        if (!value.EvalAsBool())
                        {
                            _ImportLog.AppendStandardFormatedLogItem(mandatoryFieldEntry.ImportMessageType.ToLogState(), "The result for the mandatory field expression '" + mandatoryFieldEntry.FieldExpression + "' is 'false'.");
                        }

                        break;
                }
            }
        }

        private bool TryGetValueForMandatoryField(MandatoryFieldEntry mandatoryFieldEntry, out object rawItemValue)
        {
            // Starts as null so a failed evaluation still leaves a defined out value.
            rawItemValue = null;

            try
            {
                // TemplateAttributeMapper.SysVars supplies the system variables, and the shared
                // user data points the evaluation at the import tree.
                rawItemValue = SystemExpressionEngine.ThreadInstance.ParseAndEval(TemplateAttributeMapper.SysVars, _UserData, mandatoryFieldEntry.FieldExpression, new FormatInformations(_FormatProvider));
            }
            catch (LanguageException)
            {
                // Only LanguageException is caught; a null result still counts as found and is
                // judged by the FieldProperty check.
                return false;
            }

            return true;
        }
    }
}
