namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
    using System.Collections;
    using System.Collections.Generic;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

    /// <summary>
    /// Templates attribute mapping system variable collection
    /// </summary>
    /// <seealso cref="ISystemVarCollection" />
    public class TemplateAttributeMappingSysVarCollection : ISystemVarCollection
    {
        /// <summary>
        /// The variable name within the expression engine
        /// </summary>
        private const string VarName = "Match";

        /// <summary>
        /// Evaluation system var
        /// </summary>
        private readonly SystemVar _EvalSystemVar = new MatchingAttributeMappingSystemVar(VarName, _Category, VarName);

        /// <summary>
        /// Indexed evaluation system var
        /// </summary>
        private readonly SystemVar _IndexedEvalSystemVar = new MatchingIndexedAttributeMappingSystemVar(VarName, _Category, VarName);

        /// <summary>
        /// The category name within the expression engine
        /// </summary>
        private static readonly SystemVarCategory _Category = new SystemVarCategory("AttributeTemplate", "Attribute template system variables");

        /// <summary>
        /// Gets a collection of all default variables.
        /// </summary>
        public IEnumerable<SystemVar> DefaultVariables => new SystemVar[0];

        /// <summary>
        /// Gets the variables.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>A collection of variable informations for the variable passed</returns>
        public IList<SystemVar> GetVariables(string name)
        {
            // Only the zero-parameter form is offered for discovery. Any other name returns a
            // fixed-template variable.
            var rtrVal = new List<SystemVar>();
            var sysVar = this.GetVariable(name, 0);
            if (sysVar != null)
            {
                rtrVal.Add(sysVar);
            }

            return rtrVal;
        }

        /// <summary>
        /// Gets the variable passed
        /// </summary>
        /// <param name="name">The name of the variable to fetch</param>
        /// <returns>
        /// the variable info of the fetched variable
        /// </returns>
        public SystemVar GetAnyVariable(string name)
        {
            return this.GetVariable(name, 0);
        }

        /// <summary>
        /// Gets the variable passed.
        /// </summary>
        /// <param name="name">The name of the variable to fetch.</param>
        /// <param name="paramCount">The parameter count.</param>
        /// <returns>The variable info of the fetched variable.</returns>
        public SystemVar GetVariable(string name, int paramCount)
        {
            // Match with one argument takes the matching form. With two arguments it takes the
            // indexed matching form.
            if (name == VarName)
            {
                if (paramCount == 1)
                {
                    return this._EvalSystemVar;
                }

                if (paramCount == 2)
                {
                    return this._IndexedEvalSystemVar;
                }
            }

            // With zero parameters any name resolves to a fixed template variable, so unknown
            // names are never rejected at this level.
            if (paramCount == 0)
            {
                return new FixedAttributeMappingSystemVar(name, _Category, name, name);
            }

            // With one parameter any other name takes the indexed fixed form. Two or more
            // parameters on a name other than Match return null.
            if (paramCount == 1)
            {
                return new MatchingIndexedFixedAttributeMappingSystemVar(name, _Category, name, name);
            }

            return null;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<SystemVar> GetEnumerator()
        {
            // The enumeration is always empty, because the variables are made on demand by name.
            yield break;
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
