/*
 * Two small immutable types for a line-driven state machine. StateTransitionIndexPair is a lookup
 * key combining a state with a line text, and StateTransitionInfo describes the target state,
 * whether the current state is abandoned, and an optional warning.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Ins
{
    /// <summary>
    /// Equality compares both fields by value and GetHashCode hashes the same fields, so instances
    /// work as dictionary keys; a null NextLine is allowed and hashes as 0.
    /// </summary>
    public class StateTransitionIndexPair
    {
        #region Fields

        public readonly EnumStateContext StateContext;
        public readonly string NextLine;

        #endregion

        #region Ctors

        public StateTransitionIndexPair(EnumStateContext stateContext, string nextLine)
        {
            StateContext = stateContext;
            NextLine = nextLine;
        }

        #endregion

        #region Public methods

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var otherPair = obj as StateTransitionIndexPair;
            if (otherPair == null) return false;
            // String == compares ordinally, which matches the typed overload below.
            return StateContext == otherPair.StateContext && NextLine == otherPair.NextLine;
        }

        public bool Equals(StateTransitionIndexPair pair)
        {
            if (pair == null) return false;
            return StateContext == pair.StateContext && String.Equals(NextLine, pair.NextLine, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return StateContext.GetHashCode() ^ (NextLine != null ? NextLine.GetHashCode() : 0);
            }
        }

        #endregion
    }

    public class StateTransitionInfo
    {
        #region Fields

        public readonly EnumStateContext NewState;
        public readonly bool AbortCurrentState;
        /// <summary>
        /// Defaults to null, and AbortCurrentState to false, when the constructor arguments are
        /// omitted.
        /// </summary>
        public readonly string IssueWarning;

        #endregion

        #region Ctors

        public StateTransitionInfo(EnumStateContext newState, bool abortCurrentState = false, string issueWarning = null)
        {
            NewState = newState;
            AbortCurrentState = abortCurrentState;
            IssueWarning = issueWarning;
        }

        #endregion
    }
}
