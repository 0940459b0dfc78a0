/*
 * Bundles a parsed Weldetro tree's root node with its measurements and returns both unchanged
 * through its getters.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree
{
    public class WeldetroImage
    {
        private readonly WeldetroTreeNode _Root;
        /// <summary>
        /// The given enumerable is kept as passed, so every caller enumerates that same sequence.
        /// </summary>
        private readonly IEnumerable<WeldetroMeasurement> _WeldetroMeasurements;

        public WeldetroImage(WeldetroTreeNode rootNode, IEnumerable<WeldetroMeasurement> measurements)
        {
            _Root = rootNode;
            _WeldetroMeasurements = measurements;
        }

        public WeldetroTreeNode GetRootNode()
        {
            return _Root;
        }

        public IEnumerable<WeldetroMeasurement> GetMeasurements()
        {
            return _WeldetroMeasurements;
        }
    }
}
