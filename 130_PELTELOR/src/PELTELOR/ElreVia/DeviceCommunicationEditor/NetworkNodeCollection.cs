using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Collection of NetworkNode
	/// </summary>
	[StorageVersion("3.3.0.0"), TypeGuid("{CBD48939-77B2-46de-95E8-F025DA94A420}")]
	public class NetworkNodeCollection : System.Collections.CollectionBase
	{
		public NetworkNode this[int nIndex]
		{
			get{ return (NetworkNode)List[nIndex]; }
			set{ List[nIndex]=value; }
		}
		
		/// <summary>
		/// append last, but sorted additionally
		/// </summary>
		public int Add(NetworkNode value)
		{
			// Inserts before the first node whose Name sorts after the new one, so equal names
			// keep insertion order. With "A","C", adding "B" returns 1. The comparison is
			// culture-sensitive.
			for (int i=0; i<this.List.Count; i++)
			{
				if (value.Name.CompareTo(this[i].Name) < 0)
				{
					this.List.Insert(i, value);
					return i;
				}
			}
			return this.List.Add(value);
		}
		
		/// <summary>
		/// checks whether list has an item
		/// </summary>
		public bool Contains(NetworkNode value)
		{
			return List.Contains(value);
		}
		
		/// <summary>
		/// position of item in list
		/// </summary>
		public int IndexOf(NetworkNode value)
		{
			return List.IndexOf(value);
		}
		
		/// <summary>
		/// insert item at position nIndex
		/// </summary>
		public void Insert(int nIndex, NetworkNode value)
		{
			// Insert and the indexer setter place nodes without regard to name order.
			List.Insert(nIndex, value);
		}
		
		/// <summary>
		/// remove from list
		/// </summary>
		public void Remove(NetworkNode value)
		{
			List.Remove(value);
		}
	}
}
