/*
 * Builds a lightweight tree of project objects so that two projects can be matched node by node.
 * Each node is created from an object's meta stub and keyed by a text id that combines the
 * object's name and type. Children are indexed both by that id and by guid, so GetChild can find a
 * counterpart either by identity or by name and type. Enumerating a node yields its children
 * sorted by CompareTo, with ordered sub-objects placed by index first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ProjectCompare
{
	class LightSVNode : IEnumerable<LightSVNode>, IEnumerable, IComparable<LightSVNode>
	{
		#region Constructors
		internal LightSVNode()
		{
			_objectGuid = Guid.Empty;
			_stComparableId = string.Empty;
		}
		
		/// <summary>
		/// The stub must exist for the guid. The type id is the full type name, followed by any
		/// embedded types in parentheses, e.g. "A.Folder (A.X, A.Y)".
		/// </summary>
		internal LightSVNode(int nProjectHandle, Guid objectGuid)
		{
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
			Debug.Assert(null != mos);
			
			LStringBuilder typeName = new LStringBuilder();
			typeName.Append(mos.ObjectType.FullName);
			if (null != mos.EmbeddedObjectTypes)
			{
				typeName.Append(" (");
				bool bFirst = true;
				foreach (Type t in mos.EmbeddedObjectTypes)
				{
					if (bFirst)
					{
						bFirst = false;
					}
					else
					{
						typeName.Append(", ");
					}
					typeName.Append(t.FullName);
				}
				typeName.Append(")");
			}
			
			_objectGuid = objectGuid;
			_stTypeId = typeName.ToString();
			_stComparableId = string.Format("{0}: {1}", mos.Name, typeName);
			// A value of -1 marks objects without an order, so these sort among themselves by
			// ComparableId alone.
			_index = -1;
			if (typeof(IOrderedSubObjects).IsAssignableFrom(mos.ObjectType))
			{
				_index = mos.Index;
			}
		}
		#endregion
		
		
		#region Attributes
		internal Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}
		
		
		internal string ComparableId
		{
			get
			{
				return _stComparableId;
			}
		}
		#endregion
		
		
		#region Operations
		internal void AddChild(LightSVNode node)
		{
			if (null == _children)
			{
				_children = new LDictionary<string, LightSVNode>();
			}
			if (null == _childrenByGuid)
			{
				_childrenByGuid = new LDictionary<Guid, LightSVNode>();
			}
			// A child with an id or guid already present replaces the earlier entry in that
			// dictionary.
			_children[node._stComparableId] = node;
			_childrenByGuid[node._objectGuid] = node;
		}
		
		
		internal LightSVNode GetChild(LightSVNode node, bool bCollapseRename)
		{
			if (null == _children)
			{
				return null;
			}
			
			LightSVNode child;
			// A guid match wins only when the type id also agrees, so a renamed object of the same
			// type still pairs up. Otherwise the lookup falls back to the name-and-type id.
			if (bCollapseRename && _childrenByGuid.TryGetValue(node.ObjectGuid, out child) && child._stTypeId.Equals(node._stTypeId))
			{
				return child;
			}
			
			_children.TryGetValue(node._stComparableId, out child);
			return child;
		}
		
		
		public IEnumerator<LightSVNode> GetEnumerator()
		{
			if (null == _children)
			{
				return new LList<LightSVNode>().GetEnumerator();
			}
			else
			{
				return new SortedSet<LightSVNode>(_children.Values).GetEnumerator();
			}
		}

		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (this as IEnumerable<LightSVNode>).GetEnumerator();
		}
			
		
		public int CompareTo(LightSVNode other)
		{
			int nResult = _index.CompareTo(other._index);
			if (0 == nResult)
			{
				nResult = _stComparableId.CompareTo(other._stComparableId);
			}
			return nResult;
		}
		#endregion
		
		
		#region Private Attributes
		private Guid _objectGuid;
		private int _index;
		private string _stComparableId;
		
		private LDictionary<string, LightSVNode> _children;
		private LDictionary<Guid, LightSVNode> _childrenByGuid;
		private string _stTypeId;
		#endregion
	}
}
