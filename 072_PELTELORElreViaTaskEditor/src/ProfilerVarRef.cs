using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Collections;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// Holds an online variable reference together with the profiling node,
	/// the instance index and the word index.
	/// </summary>
	public class ProfilerVarRef
	{
		/// <summary>
		/// Fixed at construction. Index returns the word index and Instance returns the instance
		/// index.
		/// </summary>
		private IOnlineVarRef _ovr;
		private ProfilingInfoNode _node;
		private int _wordIndex;
		private int _instanceIndex;

		/// <summary>
		/// Constructor, creates an instance of previously known types.
		/// </summary>
		/// <param name="ovr">Online variable referenc</param>
		/// <param name="node">profiling node</param>
		/// <param name="instanceIndex">index for instance variable for profiling in any Application</param>
		/// <param name="wordIndex">variable index for profiling in one POU</param>
		public ProfilerVarRef(IOnlineVarRef ovr, ProfilingInfoNode node,
			int instanceIndex, int wordIndex)
		{
			_ovr = ovr;
			_node = node;
			_instanceIndex = instanceIndex;
			_wordIndex = wordIndex;
		}
		/// <summary>
		/// Gets the online variable reference.
		/// </summary>
		public IOnlineVarRef VarRef
		{
			get
			{
				return _ovr;
			}
		}
		/// <summary>
		/// Gets the profiling node
		/// </summary>
		public ProfilingInfoNode Node
		{
			get
			{
				return _node;
			}
		}

		/// <summary>
		/// Gets the word index.
		/// </summary>
		public int Index
		{
			get
			{
				return _wordIndex;
			}
		}
		/// <summary>
		/// Gets the instance index.
		/// </summary>
		public int Instance
		{
			get
			{
				return _instanceIndex;
			}
		}
	}
	/// <summary>
	/// Key dictionary object for profiling nodes by Guid as key
	/// </summary>
	public class NodeDictionary : ICollection
	{
		// hash table used ...
		private Hashtable _htInternal = new Hashtable();
		/// <summary>
		/// Sets or gets a profiling node by guid.
		/// </summary>
		public ProfilingInfoNode this[Guid guid]
		{
			get
			{
				// A missing key and a value that is not a ProfilingInfoNode both give null.
				return _htInternal[guid] as ProfilingInfoNode;
			}
			set
			{
				// Adds or replaces. Storing null keeps the key, so ContainsKey is true while the
				// indexer returns null.
				_htInternal[guid] = value;
			}
		}
		/// <summary>
		/// Copies the profiling nodes
		/// </summary>
		/// <param name="array">receivers array</param>
		/// <param name="index">start index in the array</param>
		public void CopyTo(Array array, int index)
		{
			// Copies only the values, in the table's unspecified order. The array needs Count free
			// slots from index on.
			_htInternal.Values.CopyTo(array, index);
		}
		/// <summary>
		/// Gets the number of all profiling nodes
		/// </summary>
		public int Count
		{
			get
			{
				return _htInternal.Count;
			}
		}
		/// <summary>
		/// Gets if this is synchronized (always not).
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				// Reports false even though SyncRoot is the table's own, so callers have to lock
				// it themselves.
				return false;
			}
		}
		/// <summary>
		/// Gets the SyncRoot object.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return _htInternal.SyncRoot;
			}
		}
		/// <summary>
		/// Gets the enumerator object
		/// </summary>
		/// <returns>IEnumerator</returns>
		public IEnumerator GetEnumerator()
		{
			// Enumerates values, not key and value entries as the Hashtable itself would.
			return _htInternal.Values.GetEnumerator();
		}
		/// <summary>
		/// Checks if the dictionary contains the guid as a key.
		/// </summary>
		/// <param name="key">A GUID</param>
		/// <returns>True if the guid is a key</returns>
		public bool ContainsKey(Guid key)
		{
			return _htInternal.ContainsKey(key);
		}
		/// <summary>
		/// Gets all keys.
		/// </summary>
		public ICollection Keys
		{
			get
			{
				return _htInternal.Keys;
			}
		}
		/// <summary>
		/// Clears the dictionary.
		/// </summary>
		public void Clear()
		{
			_htInternal.Clear();
		}
		/// <summary>
		/// Gets all values.
		/// </summary>
		public ICollection Values
		{
			get
			{
				return _htInternal.Values;
			}
		}

		/// <summary>
		/// Removes an guid.
		/// </summary>
		/// <param name="key">a guid</param>
		public void Remove(Guid key)
		{
			// Removing a key that is not present does nothing.
			_htInternal.Remove(key);
		}
	}

	/// <summary>
	/// Key dictionary object for online variable by IExpression as key
	/// </summary>
	public class OnlineVarDictionary : ICollection
	{
		// hash table used ...
		private Hashtable _htInternal = new Hashtable();
		/// <summary>
		/// Sets or gets an OnlineVarRef by expression.
		/// </summary>
		public ProfilerVarRef this[IExpression expr]
		{
			get
			{
				// Keys match by the expression's Equals and GetHashCode. A null expression throws
				// ArgumentNullException.
				return _htInternal[expr] as ProfilerVarRef;
			}
			set
			{
				_htInternal[expr] = value;
			}
		}
		/// <summary>
		/// Copies the OnlineVarRef objects
		/// </summary>
		/// <param name="array">receivers array</param>
		/// <param name="index">start index in the array</param>
		public void CopyTo(Array array, int index)
		{
			_htInternal.Values.CopyTo(array, index);
		}
		/// <summary>
		/// Gets the number of all OnlineVarRef objects
		/// </summary>
		public int Count
		{
			get
			{
				return _htInternal.Count;
			}
		}
		/// <summary>
		/// Gets if this is synchronized (always not).
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Gets the SyncRoot object.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return _htInternal.SyncRoot;
			}
		}
		/// <summary>
		/// Gets the enumerator object
		/// </summary>
		/// <returns>Enumerator</returns>
		public IEnumerator GetEnumerator()
		{
			return _htInternal.Values.GetEnumerator();
		}
		/// <summary>
		/// Checks if it contains a key.
		/// </summary>
		/// <param name="key">The expression</param>
		/// <returns>True if the collection has the key</returns>
		public bool ContainsKey(object key)
		{
			// Accepts any key object, so a key of another type just gives false. A null key
			// throws.
			return _htInternal.ContainsKey(key);
		}
		/// <summary>
		/// Clears the whole collection.
		/// </summary>
		public void Clear()
		{
			_htInternal.Clear();
		}
		/// <summary>
		/// Get the values.
		/// </summary>
		public ICollection Values
		{
			get
			{
				return _htInternal.Values;
			}
		}
	}

	/// <summary>
	/// Key dictionary object for online variable by string as key
	/// </summary>
	public class OnlineCtrlVarDictionary : ICollection
	{
		// hash table used ...
		private Hashtable _htInternal = new Hashtable();
		/// <summary>
		/// Sets or gets an OnlineVarRef by expression string.
		/// </summary>
		public IOnlineVarRef this[string expr]
		{
			get
			{
				// String keys compare case-sensitively.
				return _htInternal[expr] as IOnlineVarRef;
			}
			set
			{
				_htInternal[expr] = value;
			}
		}
		/// <summary>
		/// Copies the OnlineVarRef objects
		/// </summary>
		/// <param name="array">receivers array</param>
		/// <param name="index">start index in the array</param>
		public void CopyTo(Array array, int index)
		{
			_htInternal.Values.CopyTo(array, index);
		}
		/// <summary>
		/// Gets the number of all OnlineVarRef objects
		/// </summary>
		public int Count
		{
			get
			{
				return _htInternal.Count;
			}
		}
		/// <summary>
		/// Gets if this is synchronized (always not).
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Gets the SyncRoot object.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return _htInternal.SyncRoot;
			}
		}
		/// <summary>
		/// Gets the enumerator object
		/// </summary>
		/// <returns>Enumerator</returns>
		public IEnumerator GetEnumerator()
		{
			return _htInternal.Values.GetEnumerator();
		}
		/// <summary>
		/// Checks if it contains a key.
		/// </summary>
		/// <param name="key">The expression</param>
		/// <returns>True if the collection has the key</returns>
		public bool ContainsKey(object key)
		{
			return _htInternal.ContainsKey(key);
		}
		/// <summary>
		/// Clears the whole collection.
		/// </summary>
		public void Clear()
		{
			_htInternal.Clear();
		}
		/// <summary>
		/// Get the values.
		/// </summary>
		public ICollection Values
		{
			get
			{
				return _htInternal.Values;
			}
		}
	}
}
