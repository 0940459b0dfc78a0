/*
 * Holds an import's inspection plan tree, the file positions where each keyword was found, and a
 * map of attribute keys to strings for attributes that are to be concatenated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	[DebuggerDisplay("TreeDataImage - {_InspectionPlanTreeRoot.ChildCount} inspection plan items")]
	public class TreeDataImage
	{
		/// <summary>
		/// The root is an unnamed part item with no parent.
		/// </summary>
		private InspectionPlanTreeItem _InspectionPlanTreeRoot = new InspectionPlanTreeItem(InspectionPlanItemType.Part, "", null);
		/// <summary>
		/// Keyword lookup ignores case, so "Part" and "PART" share one position list.
		/// </summary>
		private readonly Dictionary<string, SlimList<FilePositionInfo>> _Keywords = new Dictionary<string, SlimList<FilePositionInfo>>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<ushort, string> _AttributesToBeConcatenated = new Dictionary<ushort, string>();

		public InspectionPlanTreeItem InspectionPlanTreeRoot
		{
			get
			{
				// Setting the root to null does not leave it null: the next read creates a new
				// empty part root.
				return _InspectionPlanTreeRoot ??
					   (_InspectionPlanTreeRoot = new InspectionPlanTreeItem(InspectionPlanItemType.Part, "", null));
			}
			set { _InspectionPlanTreeRoot = value; }
		}

		/// <summary>
		/// Appends positions to the keyword's existing list, creating the list on first use.
		/// Positions added twice are kept twice.
		/// </summary>
		public void AddKeywords(string keyword, IEnumerable<FilePositionInfo> filePositionInfos)
		{
			if (!_Keywords.TryGetValue(keyword, out var filePositionList))
			{
				_Keywords[keyword] = filePositionList = new SlimList<FilePositionInfo>();
			}
			filePositionInfos.ForEach(f => filePositionList.Add(f));
		}

		/// <summary>
		/// Returns the live dictionary, so later AddKeywords calls show up in any enumeration that
		/// has not yet been run.
		/// </summary>
		public IEnumerable<KeyValuePair<string, SlimList<FilePositionInfo>>> GetAllKeywords()
		{
			return _Keywords;
		}

		public Dictionary<ushort, string> AttributesToBeConcatenated => _AttributesToBeConcatenated;
	}
}
