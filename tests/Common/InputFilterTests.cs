/*
 * Checks how HolosAsciiInputFilter sorts in-memory sources by name: a .nom with its same-named
 * .act comes out as a pair, and a lone .act goes to the incomplete handler. Each source holds one
 * byte, so only the paths matter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Common
{
	public class InputFilterTests
	{
		private static IInputSource Source( string name ) => new MemoryInputSource( name, Encoding.ASCII.GetBytes( "x" ) );

		[Fact]
		public void HolosAsciiFilterPairsNomWithActOfSameName()
		{
			var sources = new List<IInputSource> { Source( "/d/a.nom" ), Source( "/d/b.act" ), Source( "/d/a.act" ) };
			var incomplete = new List<IInputSource>();

			// b.act has no b.nom, and the checks below expect it in neither the result nor the
			// incomplete list.
			var result = new HolosAsciiInputFilter().FilterSources( sources, s => true, incomplete.Add, s => { }, ( s, m, e ) => { } );

			// Sorting the names makes the check independent of the order the filter returns.
			Assert.Equal( new[] { "a.act", "a.nom" }, result.Select( s => s.GetSourceName() ).OrderBy( n => n ) );
			Assert.Empty( incomplete );
		}

		[Fact]
		public void HolosAsciiFilterHandsHalfPairToIncompleteHandlerWhenAskedToWait()
		{
			var incomplete = new List<IInputSource>();

			var result = new HolosAsciiInputFilter().FilterSources( new[] { Source( "/d/a.act" ) }, s => true, incomplete.Add, s => { }, ( s, m, e ) => { } );

			Assert.Empty( result );
			Assert.Single( incomplete );
		}
	}
}
