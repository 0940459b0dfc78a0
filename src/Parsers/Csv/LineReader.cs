/*
 * Hands out successive lines of one string, split on the platform newline, and keeps the read
 * position between calls.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv
{
	public class LineReader : IDisposable
	{
		#region Fields

		private readonly string _Text;

		private int _Position;

		#endregion

		#region Constructors

		public LineReader( string text )
		{
			_Text = text;
		}

		#endregion

		#region methods

		public string ReadEnvironmentLine()
		{
			if( null == _Text || _Text.Length == 0 ) return null;
			int indexOfNewLine = _Text.IndexOf( Environment.NewLine, _Position, StringComparison.Ordinal );
			// Null is returned once no newline follows the position. For example, "a" + NewLine +
			// "b" yields "a" and then null.
			if( indexOfNewLine >= 0 )
			{
				string currentLine = _Text.Substring( _Position, indexOfNewLine - _Position );
				_Position = indexOfNewLine + Environment.NewLine.Length;
				return currentLine;
			}

			return null;
		}

		/// <summary>
		/// Releases nothing, but lets the reader sit in a using statement.
		/// </summary>
		public void Dispose()
		{
		}

		#endregion
	}
}
