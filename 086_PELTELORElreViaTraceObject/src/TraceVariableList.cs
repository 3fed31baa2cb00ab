/*
 * Stores trace variables in an untyped ArrayList, which is the only serialized and cloned value. A
 * typed indexer and list operations pass straight through to it. TraceRecord keeps its variables
 * here and copies them out for its Variables array view.
 */
using System;
using PELTELOR.ElreVia.Core;
using System.Collections;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TraceObject
{
	[TypeGuid("{ADCDD50B-433C-4999-986A-B4C67E7333BE}"),StorageVersion("3.3.0.0")]
	public class TraceVariableList : GenericObject2, ITraceVariableList, IEnumerable, IGenericObject, IArchivable, ICloneable, IComparable
	{
		#region ITraceVariableList Members

		/// <summary>
		/// Cloned on duplication, so a copied list gets its own ArrayList; items are stored untyped
		/// and cast to ITraceVariable only in the indexer getter.
		/// </summary>
		[DefaultSerialization("InnerList"),
		DefaultDuplication(DuplicationMethod.Clone),
		StorageVersion("3.3.0.0")]
		protected ArrayList _innerList = new ArrayList();

		public ITraceVariable this[int nIndex]
		{
			get
			{
				return (ITraceVariable)_innerList[nIndex]; 
			}
			set
			{
				_innerList[nIndex] = value; 
			}
		}

		public void RemoveAt(int nIndex)
		{
			_innerList.RemoveAt(nIndex);
		}

		public void Insert(int nIndex, ITraceVariable tv)
		{
			_innerList.Insert(nIndex, tv);
		}

		public int Count
		{
			get
			{
				return _innerList.Count; 
			}
		}

		public void CopyTo(Array array, int nIndex)
		{
			_innerList.CopyTo(array, nIndex);
		}

		public void Remove(ITraceVariable tv)
		{
			_innerList.Remove(tv);
		}

		/// <summary>
		/// Uses IndexOf, so membership follows the Equals-based search of ArrayList.
		/// </summary>
		public bool Contains(ITraceVariable tv)
		{
			return IndexOf(tv) >= 0;
		}

		public void Clear()
		{
			_innerList.Clear();
		}

		public int IndexOf(ITraceVariable tv)
		{
			return _innerList.IndexOf(tv);
		}

		/// <summary>
		/// Returns the index the item was added at, which is the count before the call.
		/// </summary>
		public int Add(ITraceVariable tv)
		{
			return _innerList.Add(tv);
		}

		public IEnumerator GetEnumerator()
		{
			return _innerList.GetEnumerator(); 
		}

		#endregion
	}
}
