/*
 * Identifies an I/O tree node by device guid, slot, subslot and posId. It supplies a comparer so
 * that NodeIDs can act as dictionary or set keys by value rather than by reference.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ProfinetIO.IOxS
{
	class NodeID
	{
		internal Guid guid;
		internal UInt16 slot;
		internal UInt16 subslot;
		internal Int64 posId;

		internal bool IsEqual(NodeID nodeID)
		{
			return slot == nodeID.slot && subslot == nodeID.subslot && posId == nodeID.posId && guid == nodeID.guid;
		}

		internal class NodeIDComparer : EqualityComparer<NodeID>
		{
			public override bool Equals(NodeID x, NodeID y)
			{
				return x.IsEqual(y);
			}

			public override int GetHashCode(NodeID nodeID)
			{
				// Adds weighted slot, subslot and the low 32 bits of posId to the guid hash. For
				// example, slot 1, subslot 2 and posId 3 add 25731 + 262 + 51.
				int x = nodeID.guid.GetHashCode();
				x += nodeID.slot * 25731;
				x += nodeID.subslot * 131;
				x += (int)(nodeID.posId & 0xFFFFFFFF) * 17;
				return x;
			}
		}

		static NodeIDComparer _comparer = new NodeIDComparer();

		internal static NodeIDComparer Comparer
		{
			get { return NodeID._comparer; }
		}
	}
}
