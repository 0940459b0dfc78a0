/*
 * Matches one line against fixed-column masks and cuts it into field tokens. ParseDataEntry tries
 * the masks in the given order and returns the first entry that fits, or null. A mask fits only if
 * CheckMaskFit finds blanks in the columns outside its fields and TryApplyMask then finds each
 * field non-empty where required and numeric where typed Int. Each field is read between PushView
 * and PopView, and every exit from the field loop pops, so the caller's view of the line is
 * restored after a match or a miss.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.DataMask
{
	public static class MaskAlgorithms
    {
        /// <summary>
        /// Order decides ties: if a line fits two masks, the entry comes from the earlier one.
        /// </summary>
        public static DataEntry ParseDataEntry(IEnumerable<DataMask> masks, LineLexingContext context)
        {
            foreach (DataMask current in masks)
            {
                DataEntry result = TryApplyMask(current, context);

                if (result != null)
                    return result;
            }

            return null;
        }

        private static DataEntry TryApplyMask(DataMask dataMask, LineLexingContext context)
        {
            if (dataMask == null)
                throw new ArgumentNullException(nameof(dataMask));

            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (dataMask.Fields.IsEmpty())
                return null;

            if (!CheckMaskFit(dataMask, context))
                return null;

            DataEntry result = new DataEntry
                               {
                                   Ident = dataMask.Ident
                               };

            foreach (FieldDescription field in dataMask.Fields)
            {
                context.PushView();
                // The start is clamped to the view length, so a line shorter than the mask gives
                // an empty field instead of moving past its end.
                context.MoveStartIndex(Math.Min(field.StartIndex, context.GetLength()));

                if (field.Length > -1)
                    context.SetLength(Math.Min(field.Length, context.GetLength()));

                context.Trim();

                string contextString = context.ToString();

                // Rejecting one field drops the whole entry, and any tokens already added are
                // discarded with it.
                if (!field.AcceptEmpty && string.IsNullOrEmpty(contextString))
                {
                    context.PopView();

                    return null;
                }

                // Int fields need int.TryParse to succeed; for example "012" passes and "12a"
                // fails the mask.
                if (field.FieldType == HolosFieldType.Int && !int.TryParse(contextString, out int _))
                {
                    context.PopView();

                    return null;
                }

                // The token records the trimmed field's absolute position, line number, length and
                // line position, read before PopView restores the view.
                result.FieldValues.Add(context.TokenProvider.Create(context.GetAbsolutePosition(), context.GetLineNumber(), context.GetLength(), context.GetLinePosition(), contextString));
                context.PopView();
            }

            return result;
        }

        private static bool CheckMaskFit(DataMask dataMask, LineLexingContext context)
        {
            if (dataMask == null)
                throw new ArgumentNullException(nameof(dataMask));

            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (dataMask.Fields.IsEmpty())
                return false;

            FieldDescription firstField = dataMask.Fields[0];

            // Columns before the first field, between a fixed-length field and the next, and after
            // a fixed-length last field must be blank. For CharacteristicMask the first field ends
            // at 4+12=16, so column 16 must be blank before the field at 17.
            for (int index = 0; index < firstField.StartIndex; index++)
            {
                if (!CheckForWhiteSpace(index, context))
                    return false;
            }

            for (int index = 0; index < dataMask.Fields.Count - 1; index++)
            {
                int fieldEndIndex = dataMask.Fields[index].StartIndex + dataMask.Fields[index].Length;

                for (int subFieldScanIndex = fieldEndIndex; subFieldScanIndex < dataMask.Fields[index + 1].StartIndex; subFieldScanIndex++)
                {
                    if (!CheckForWhiteSpace(subFieldScanIndex, context))
                        return false;
                }
            }

            FieldDescription lastField = dataMask.Fields[dataMask.Fields.Count - 1];

            // A last field of length -1 takes the rest of the line, so nothing after it is
            // checked.
            if (lastField.Length > -1)
            {
                for (int index = lastField.StartIndex + lastField.Length; index < context.GetLength(); index++)
                {
                    if (!CheckForWhiteSpace(index, context))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only a non-whitespace character inside the view fails; positions at or past the end
        /// count as blank, so a short line can still fit.
        /// </summary>
        private static bool CheckForWhiteSpace(int index, LineLexingContext context)
        {
            if (index > 0 && index < context.GetLength() && !char.IsWhiteSpace(context[index]))
                return false;

            return true;
        }
    }
}
