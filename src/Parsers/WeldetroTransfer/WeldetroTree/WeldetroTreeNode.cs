/*
 * Models one tree node with a fixed element type, typed index and origin line, a settable element
 * index, a keyed attribute table and parent/child links. SetParent attaches a node once.
 * MoveToParent detaches the node and attaches it again, keeping both children lists in step.
 */
using System;
using System.Collections.Generic;

using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree
{
	public class WeldetroTreeNode : IWeldetroAttributeItem
	{
		/// <summary>
		/// Null until SetParent runs; a non-null value makes a second SetParent throw.
		/// </summary>
		private WeldetroTreeNode _Parent;

		private readonly List<WeldetroTreeNode> _Children = new List<WeldetroTreeNode>();

		private readonly WeldetroElementType _Type;
		private readonly int _TypedIndex;
		/// <summary>
		/// Zero until SetElementIndex is called.
		/// </summary>
		private int _ElementIndex;
		private readonly int _LineOfOrigin;

		private readonly SlimDictionary<ushort, GeneralToken<string>> _AttributeTemplates = new SlimDictionary<ushort, GeneralToken<string>>();

		public WeldetroTreeNode(WeldetroElementType type, int typedIndex, int lineOfOrigin)
		{
			_Type = type;
			_TypedIndex = typedIndex;
			_LineOfOrigin = lineOfOrigin;
		}

		public void SetElementIndex(int elementIndex)
		{
			_ElementIndex = elementIndex;
		}

		/// <summary>
		/// Setting the same key twice keeps only the last token.
		/// </summary>
		public void SetAttribute(ushort key, GeneralToken<string> content)
		{
			_AttributeTemplates[key] = content;
		}

		/// <summary>
		/// Sets both sides of the link, so the parent's children list and this node's parent agree.
		/// </summary>
		public void SetParent(WeldetroTreeNode parent)
		{
			if (_Parent != null)
			{
				throw new InvalidOperationException("Cannot add this node to the tree because the node is already in a tree");
			}

			_Parent = parent;
			parent._Children.Add(this);
		}

		public void MoveToParent(WeldetroTreeNode newParent)
		{
			if (_Parent == null)
			{
				throw new InvalidOperationException("Cannot move this node because this node is not yet in a tree");
			}

			// The node must leave the old parent's list and have its link cleared first, or
			// SetParent would throw.
			_Parent._Children.Remove(this);
			_Parent = null;
			SetParent(newParent);
		}

		public WeldetroElementType GetNodeType()
		{
			return _Type;
		}

		public int GetIndex()
		{
			return _TypedIndex;
		}

		/// <summary>
		/// Returns the int boxed as an object.
		/// </summary>
		public object GetElementIndex()
		{
			return _ElementIndex;
		}

		public IEnumerable<WeldetroTreeNode> GetChildren()
		{
			return _Children;
		}

		/// <summary>
		/// A missing key yields the default GeneralToken&lt;string&gt; instead of an exception.
		/// </summary>
		public GeneralToken<string> GetAttribute(ushort key)
		{
			_AttributeTemplates.TryGetValue(key, out var result);
			return result;
		}

		public int LineOfOrigin()
		{
			return _LineOfOrigin;
		}

		/// <summary>
		/// Returns the stored dictionary itself, not a copy, so callers see later SetAttribute
		/// calls.
		/// </summary>
		public IEnumerable<KeyValuePair<ushort, GeneralToken<string>>> GetAttributes()
		{
			return _AttributeTemplates;
		}

		public int GetChildCount()
		{
			return _Children.Count;
		}

		public WeldetroTreeNode GetParent()
		{
			return _Parent;
		}

		public override string ToString()
		{
			return $"{_Type} {_ElementIndex}";
		}
	}
}
