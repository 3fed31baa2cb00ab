/*
 * Keeps network nodes in a list typed to NetworkNode, delegating every operation to
 * CollectionBase's inner List; the attributes carry a storage version and a type identifier.
 */
namespace PELTELOR.ElreVia.ResourceEditor
{
	using System;
	using System.Collections;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;


	[StorageVersion("3.3.0.0")]
	[TypeGuid("{CBD48939-77B2-46de-95E8-F025DA94A420}")]
	public class NetworkNodeCollection : CollectionBase
	{
		public NetworkNode this[int nIndex]
		{
			get
			{
				// The cast throws InvalidCastException if an object of another type was stored
				// through the untyped list.
				return (NetworkNode)List[nIndex];
			}

			set
			{
				List[nIndex] = value;
			}
		}

		public int Add(NetworkNode value)
		{
			return List.Add(value);
		}

		public bool Contains(NetworkNode value)
		{
			return List.Contains(value);
		}

		public int IndexOf(NetworkNode value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int nIndex, NetworkNode value)
		{
			List.Insert(nIndex, value);
		}

		public void Remove(NetworkNode value)
		{
			List.Remove(value);
		}
	}
}
