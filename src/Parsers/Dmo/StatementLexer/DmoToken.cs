/*
 * Holds a lexed statement and its elements. A statement carries its type, an optional assignment
 * label, a major word, a list of minor elements, an extra header variable and value, its source
 * text and its line. Each element is a positional string whose value joins a primary and an
 * optional secondary name, and whose positions come from the list given at construction.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using System;
using System.Collections.Generic;
using System.Text;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer
{
	public class DmoStatement
	{
		/// <summary>
		/// Set in the constructor, and the setter ignores null, so the list stays non-null.
		/// </summary>
		private List<DmoStatementElement> _Minors;

		public DmoStatement(DmoStatementType type)
		{
			StatementType = type;
			Minors = new List<DmoStatementElement>();
		}
		public DmoStatementType StatementType
		{
			get;
			set;
		}
		public DmoStatementElement AssignmentLabel
		{
			get;
			set;
		}
		public DmoStatementElement MajorWord
		{
			get;
			set;
		}
		public List<DmoStatementElement> Minors
		{
			get
			{
				return _Minors;
			}
			set
			{
				if (value != null)
				{
					_Minors = value;
				}
			}
		}
		public string AdditionalHeaderVariable
		{
			get;
			set;
		}
		public IPositionalString AdditionalHeaderValue
		{
			get;
			set;
		}
		public string StatementSource
		{
			get;
			set;
		}
		public int CurrentLine
		{
			get;
			set;
		}
	}

	public class DmoStatementElement : ComparablePositionalString
	{
		private List<FilePositionInfo> _FilePositionInfos;
		private DmoWord _PrimaryName;

		/// <summary>
		/// The primary name is required. The positions are copied into a new list; with none given,
		/// the positions list is null.
		/// </summary>
		public DmoStatementElement(DmoWord primaryName, DmoWord secondaryName = null, IEnumerable<FilePositionInfo> positionInfos = null)
		{
			// The cast to object forces a reference null check, bypassing any == operator that
			// DmoWord may overload.
			if ((System.Object)primaryName == null)
			{
				throw new ArgumentNullException(nameof(primaryName));
			}
			PrimaryName = primaryName;
			SecondaryName = secondaryName;
			if (positionInfos != null)
			{
				FilePositionInfos = new List<FilePositionInfo>(positionInfos);
			}
		}

		public DmoWord PrimaryName
		{
			get
			{
				return _PrimaryName;
			}
			set
			{
				// Null is ignored, so the name set in the constructor is always non-null.
				if ((System.Object)value != null)
				{
					_PrimaryName = value;
				}
			}
		}
		public DmoWord SecondaryName
		{
			get;
			set;
		}
		public List<FilePositionInfo> FilePositionInfos
		{
			get
			{
				return _FilePositionInfos;
			}
			set
			{
				if (value != null)
				{
					_FilePositionInfos = value;
				}
			}
		}
		/// <summary>
		/// Returns the stored list itself, not a copy, and it may be null.
		/// </summary>
		public override List<FilePositionInfo> GetAbsoluteFilePositions()
		{
			return FilePositionInfos;
		}
		public override string GetValue()
		{
			return ToString();
		}
		/// <summary>
		/// Example: primary "A" with secondary "B" yields "A(B)"; with no secondary it yields "A".
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder(30);
			stringBuilder.Append(PrimaryName.GetValue());
			if ((System.Object)SecondaryName != null)
			{
				stringBuilder.Append('(');
				stringBuilder.Append(SecondaryName.GetValue());
				stringBuilder.Append(')');
			}
			return stringBuilder.ToString();
		}
	}
}
