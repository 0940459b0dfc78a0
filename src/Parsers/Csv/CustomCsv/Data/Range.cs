/*
 * Holds a half-open index interval, Start inclusive and Stop exclusive, so new Range(5) covers
 * only index 5.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data
{
	public class Range
	{
		public Range(int start, int stop)
		{
			Start = start;
			Stop = stop;
		}
		
		public Range(int singleIndex)
		{
			Start = singleIndex;
			Stop = singleIndex + 1;
		}

		public int Start { get; }
		public int Stop { get; }
	}
}
