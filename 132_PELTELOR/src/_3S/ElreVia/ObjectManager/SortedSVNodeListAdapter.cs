using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	///		Takes any IEnumerable and returns it in level/parent order, ordered by level in the first instance and
	///		retains the input order in the second instance.
	/// </summary>
	internal class SortedSVNodeListAdapter
	{
		/// <summary>
		/// Pairs a node with its position in the input, so that nodes without a known index keep
		/// their input order after sorting.
		/// </summary>
		private class SVNodeAndPosition : IComparable<SVNodeAndPosition>
		{
			public ISVNode Node { get; private set; }
			public int Index { get; private set; }
			public int Level { get; private set; }
			public int Position { get; private set; }
			public SVNodeAndPosition Parent { get; set; }

			public SVNodeAndPosition(ISVNode node, int position)
			{
				Node = node;
				Index = node.Index;
				// Nodes that are not SVNode count as level 0 and sort ahead of every deeper
				// SVNode.
				Level = node is SVNode ? ((SVNode) node).Level : 0;
				Position = position;
			}

			public int CompareTo(SVNodeAndPosition other)
			{
				// Example: levels 2 and 0 give 2, so the level-0 node comes first.
				if (Level != other.Level) return (Level - other.Level); // Head first, tail to back
				Guid parentGuid = (Node.Parent == null) ? Guid.Empty : Node.Parent.ObjectGuid;
				Guid otherParentGuid = (other.Node.Parent == null) ? Guid.Empty : other.Node.Parent.ObjectGuid;
				if (parentGuid == otherParentGuid) {
					// If parent is same (and levels are the same), then index needs to be used
					if (Index < 0 && other.Index < 0) return Position - other.Position;
					// A negative (unknown) index sorts before any known index. Two unknown indices
					// keep their input order.
					if (Index < 0) return -1;
					if (other.Index < 0) return 1;
					return Index - other.Index;
				} else {
					// If parent not same, find the parents first. Null is first ((i.e. -1) is used then)
					if (Parent == null) return -1;
					if (other.Parent == null) return 1;
					// With different parents on the same level, the parents' own order decides,
					// recursing upwards. A node whose parent is not in the input sorts first.
					return Parent.CompareTo(other.Parent);
				}
			}
		}

		private readonly LList<SVNodeAndPosition> _list = new LList<SVNodeAndPosition>();

		public SortedSVNodeListAdapter(IEnumerable<ISVNode> nodes) : this((IEnumerable) nodes)
		{
		}

		public SortedSVNodeListAdapter(IEnumerable nodes)
		{
			// A null input gives an empty list.
			if (nodes == null) return;
			int iPosition = 0;
			LDictionary<Guid, SVNodeAndPosition> dict = new LDictionary<Guid, SVNodeAndPosition>();
			SVNodeAndPosition auxNode;
			foreach (ISVNode node in nodes) {
				auxNode = new SVNodeAndPosition(node, iPosition);
				_list.Add(auxNode);
				iPosition++;
				// For a duplicate ObjectGuid the later node wins in the lookup, so children link
				// to it, but both nodes stay in the list.
				dict[node.ObjectGuid] = auxNode;
			}

			SVNodeAndPosition parentNode;
			// Parents are linked in a second pass because a parent may come after its child in the
			// input.
			foreach (SVNodeAndPosition aux in _list) {
				if (aux.Node.Parent != null) {
					dict.TryGetValue(aux.Node.Parent.ObjectGuid, out parentNode);
					if (parentNode != null) aux.Parent = parentNode;
				}
			}

			_list.Sort();
		}

		public ArrayList ToArrayList()
		{
			ArrayList list = new ArrayList();
			foreach (SVNodeAndPosition node in _list) {
				list.Add(node.Node);
			}
			return list;
		}

		public int Count
		{
			get { return _list.Count; }
		}

		public ISVNode this[int index]
		{
			get { return _list[index].Node; }
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}
	}
}
