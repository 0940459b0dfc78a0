/*
 * Holds the definition entries for a block together with its element count and tolerance count,
 * all set once through a constructor and exposed as readonly fields.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Definitions
{
	public class HolosDefinitionBlock
	{
		public readonly List<HolosDefinitionEntry> Definitions;
		public readonly int NumberOfElements;
		public readonly int NumberOfTolerances;

		public HolosDefinitionBlock(int numberOfElements, int numberOfTolerances, List<HolosDefinitionEntry> definitions)
		{
			this.Definitions = definitions;
			this.NumberOfElements = numberOfElements;
			this.NumberOfTolerances = numberOfTolerances;
		}

		public HolosDefinitionBlock(int numberOfElements, List<HolosDefinitionEntry> definitions)
		{
			this.Definitions = definitions;
			this.NumberOfElements = numberOfElements;
			// The two-argument constructor sets the tolerance count to zero, for blocks that carry
			// no tolerances.
			this.NumberOfTolerances = 0;
		}
	}
}
