using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer
{
	/// <summary>
	/// Implements a decorator <see cref="DmoLineWrappingTextStreamReader">to allow simple ASCII
	/// files with unsupported character limits per line to be read back.</see>
	/// </summary>
	public sealed class DmoLineWrappingTextStreamReader : IDisposable
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="T:DmoLineWrappingTextStreamReader"/> class,
		/// using the provided token provider to feed the content of the provided 
		/// text reader.
		/// </summary>
		/// <param name="reader">The reader providing the raw source text read back from which
		/// shall be decorated.</param>
		/// <param name="tokenProvider">Used to construct the raw tokens.</param>
		public DmoLineWrappingTextStreamReader(TextReader reader, GeneralTokenProvider tokenProvider)
		{
			_Reader = new LineCountingReader(reader, tokenProvider);
		}

		#endregion

		#region Public Methods w.r.t. ReaderProvider

		/// <summary>
		/// Reads back the next logical line in the source file, joining physical lines
		/// that end with the continuation character '$'.
		/// If end of file is reached, <c>null</c> is returned.
		/// </summary>
		/// <returns>
		/// The next logical line as belonging to an import statement or <c>null</c>
		/// if the EOF has been reached.
		/// </returns>
		public string ReadLine()
		{
			// The counts are taken before reading so the snapshot marks where this logical line
			// starts.
			_LogicalLineCount = _Reader.LineCount;
			_LogicalCharacterCount = _Reader.CharacterCount;

			var nextLine = _Reader.ReadLine();
			// Breaks are cleared after every read, so they only ever describe the logical line
			// just returned.
			_PhysicalLineBreaks.Clear();

			if (nextLine != null)
			{
				var nextLogicalLine = nextLine;
				// Starting at -2 makes the first entry the first physical line's length less one.
				// For "ABC$" then "DE$" the entries are 3, then 3 + 3 + 1 = 7.
				int precedingCharCount = -2;
				// A line starting with "$$" is never joined, even if it ends in '$'. Joining stops
				// at end of file or when the joined text no longer ends in '$'.
				while (nextLogicalLine != null && nextLine.EndsWith("$") && !nextLine.StartsWith("$$"))
				{
					// Mind that the preceding line is already chomped of such a directive!
					// Mind that physical lines are separated by 2 characters CLRLF, however only
					// 1 of which counts when reading e.g. per line. As such, these 2 characters
					// are to be subtracted in order to facilitate accurate reporting of character
					// positions!
					_PhysicalLineBreaks.Add(precedingCharCount += nextLogicalLine.Length + 1);

					// Care here for the end of file and empty lines.
					nextLine = nextLine.Substring(0, nextLine.Length - 1);
					// At end of file the result keeps the text with its trailing '$' removed. An
					// empty next line adds nothing, so joining goes on only if the trimmed text
					// still ends in '$'.
					nextLogicalLine = _Reader.ReadLine();
					if (!String.IsNullOrEmpty(nextLogicalLine))
						nextLine += nextLogicalLine;
				}
			}

			return nextLine;
		}

		/// <summary>
		/// Reads back a logical line in the file while taking into account the convention
		/// that a '$' constitutes the last character of a line signifying the line
		/// should be continued on the next physical line.
		/// </summary>
		/// <returns>The file source line read back or <c>null</c> if EOF has been reached.</returns>
		public GeneralToken<string> ReadLineToken()
		{
			var line = ReadLine();
			// Taken after ReadLine, whose snapshot marks where this logical line starts; token
			// lines count from 0.
			var currentLine = GetCurrentPositionState().GetCurrentLine() - 1;

			if (line != null)
			{
				return _Reader.TokenProvider.Create<string>(0, currentLine, line.Length, 0, line);
			}

			return null;
		}

		/// <summary>
		/// Obtains a snapshot of the position last read, i.e. to be used once after
		/// having read from this reader will reference that position respectively.
		/// </summary>
		/// <returns>The current position state, w.r.t. to a logical line.</returns>
		/// <remarks>The position state will be adjusted for logical lines split by means of a
		/// new line directive ($) as specified by DMIS.</remarks>
		public IReaderState GetCurrentPositionState()
		{
			// This is a copy, so a later read that clears the list cannot change a state already
			// handed out.
			var physicalLineBreaks = new List<int>(_PhysicalLineBreaks);
			// Adding 1 turns the count of lines read before this logical line into the number of
			// its first line.
			return new DmoLineWrappingReaderState(_LogicalLineCount + 1, _LogicalCharacterCount, physicalLineBreaks);
		}

		#endregion

		#region IDispose

		/// <summary>
		/// Releases the resources used by this reader, including the decorated reader.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the unmanaged resources used by the
		/// <see cref="DmoLineWrappingTextStreamReader"/> instance and optionally
		/// releases the managed resources.
		/// </summary>
		/// <param name="disposing">If true, resources owned by the 
		/// object will be released as well.</param>
		private void Dispose(bool disposing)
		{
			if (!_Disposed)
			{
				if (disposing)
				{
					// The decorated reader is disposed only on an explicit Dispose, never from the
					// finalizer.
					_Reader.Dispose();
				}

				_Disposed = true;
			}
		}

		/// <summary>
		/// Finalizes an instance of this class.
		/// </summary>
		~DmoLineWrappingTextStreamReader()
		{
			Dispose(false);
		}

		#endregion

		#region Fields

		/// <summary>
		/// Used to detect redundant dispose calls.
		/// </summary>
		private bool _Disposed;

		/// <summary>
		/// Physical to logical decorated reader.
		/// </summary>
		private readonly LineCountingReader _Reader;

		/// <summary>
		/// The line number as counted by the reader before having read back
		/// the current logical line (snapshot).
		/// </summary>
		private int _LogicalLineCount;

		/// <summary>
		/// The absolute character position overall as tracked by the reader
		/// (snapshot).
		/// </summary>
		private int _LogicalCharacterCount;

		/// <summary>
		/// Relative character position <i>per logical line</i>, referencing
		/// the end of a physical line which in fact is part of logical one.
		/// </summary>
		private readonly List<int> _PhysicalLineBreaks = new List<int>(5);

		#endregion
	}
}
