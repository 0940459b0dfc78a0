namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

    /// <summary>
    /// This system variable collection is for capture Group-Matches for a given RegEx-Match. 
    /// </summary>
    public class RegExMatchSystemVarCollection : ISystemVarCollection
    {
        /// <summary>
        /// Kept so that the group values can be read lazily whenever the expression asks for them.
        /// </summary>
        private readonly Match _Match;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegExMatchSystemVarCollection"/> class.
        /// </summary>
        /// <param name="match">The match.</param>
        /// <exception cref="ArgumentNullException">match is null</exception>
        public RegExMatchSystemVarCollection(Match match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            _Match = match;
        }

        /// <summary>
        /// Gets the default variable visiblility.
        /// </summary>
        public IEnumerable<SystemVar> DefaultVariables
        {
            get
            {
                // The bare "Capture" and the one-parameter "Capture(index)" forms are both exposed
                // by default.
                return this.GetVariables("Capture");
            }
        }

        /// <summary>
        /// Gets the variable(s) with the specified name.
        /// </summary>
        /// <param name="name">The name of the variable to get.</param>
        /// <returns>
        /// Returns all variables with specified name.
        /// </returns>
        public IList<SystemVar> GetVariables(string name)
        {
            // The result holds at most two entries: the parameterless variable first, then the
            // indexed one.
            var res = new List<SystemVar>();

            SystemVar v = this.GetVariable(name, 0);
            if (v != null)
            {
                res.Add(v);
            }

            v = this.GetVariable(name, 1);
            if (v != null)
            {
                res.Add(v);
            }

            return res;
        }

        /// <summary>
        /// Gets any variable with the specified name. Useful for checking if the variable is available.
        /// </summary>
        /// <param name="name">The name of the variable to get.</param>
        /// <returns>
        /// Returns any variable with specified name or null.
        /// </returns>
        public SystemVar GetAnyVariable(string name)
        {
            // The parameterless form is always returned for "Capture", so that its existence can
            // be checked without an index.
            return this.GetVariable(name, 0);
        }

        /// <summary>
        /// Gets the variable with the specified name.
        /// </summary>
        /// <param name="name">The name of the variable to get.</param>
        /// <param name="paramCount">The number of parameters for the variable. Optional variables become available if a specific number of parameters is given.</param>
        /// <returns>
        /// The variable with the specifed name or null.
        /// </returns>
        public SystemVar GetVariable(string name, int paramCount)
        {
            // Only the name "Capture" is served. Any other name yields null so that a compound
            // collection can fall through to other sources.
            if (name != "Capture")
            {
                return null;
            }

            if (paramCount == 0)
            {
                // Without an index, Capture means group 1, the first explicit group. Group 0 is
                // the whole match. The value is null when the pattern has no groups or did not
                // match.
                if (_Match.Success && _Match.Groups.Count > 1)
                {
                    return
                        new SimpleSystemVar("Capture", SystemVarDataType.String, _Match.Groups[1].Value);
                }

                return
                    new SimpleSystemVar("Capture", SystemVarDataType.String, null);
            }
            
            // The variable is returned even for a failed match, so an expression using Capture(n)
            // still parses and simply yields null.
            if (paramCount == 1)
            {
                if (_Match.Success)
                {
                    return
                    new ParameterSystemVar<string, int>(
                        "Capture",
                        "The match index",
                        (v, c, arg) =>
                            {
                                // An index beyond the group count yields null instead of throwing.
                                // For example, with two explicit groups, Count is 3, so index 3
                                // gives null.
                                if (arg >= _Match.Groups.Count)
                                {
                                    return null;
                                }

                                return _Match.Groups[arg].Value;
                            });
                }

                return
                new ParameterSystemVar<string, int>(
                    "Capture",
                    "The match index",
                    (v, c, arg) =>
                    {
                        return null;
                    });
            }

            return null;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<SystemVar> GetEnumerator()
        {
            // The collection exposes nothing by enumeration. Variables are reachable only by name
            // lookup.
            yield break;
        }
        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
