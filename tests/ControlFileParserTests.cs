/*
 * Parses a small control text through ControlFileParser and checks that lines with a path become
 * entries, that an empty path makes a root target, and that a path with an empty element is
 * dropped and becomes the parser's only error.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests
{
	public class ControlFileParserTests
	{
		[Fact]
		public void GoodLinesComeBackAndABadLineIsReported()
		{
			// The blank third line gives neither an entry nor an error, because the parser ends
			// with two entries and one error. "A||B" has an empty element between its bars.
			var text = "a.txt : Meas|Bore|X\r\nb.txt:\r\n\r\nc.txt : A||B\r\n";
			var parser = new ControlFileParser();

			var entries = parser.ParseControlFile( new MemoryStream( Encoding.ASCII.GetBytes( text ) ) );

			Assert.Equal( 2, entries.Count );
			Assert.Equal( "a.txt", entries[ 0 ].AdditionalDataPath );
			Assert.Equal( new[] { "Bore", "X" }, entries[ 0 ].TargetCharacteristic.Select( e => e.Value ) );
			Assert.True( entries[ 1 ].TargetCharacteristic.IsRoot );
			Assert.True( parser.HasErrors );
			Assert.Equal( "Path elements may not be empty", Assert.Single( parser.Errors ) );
		}
	}
}
