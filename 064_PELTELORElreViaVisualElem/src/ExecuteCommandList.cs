using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
	#region ExecuteCommandList

	[StorageVersion("3.3.0.0")]
	[TypeGuid("{2AB60F36-5582-42df-87C2-0A7E9C9BD0CD}")]
	public class ExecuteCommandList : GenericObject2
	{
		public ExecuteCommandList()
		{
			_executeCommands = new ArrayList();
		}

		public int Count
		{
			get
			{
				return _executeCommands.Count;
			}
		}

		/// <summary>
		/// Add action
		/// </summary>
		/// <param name="item">Item to add</param>
		/// <returns>Index of item added</returns>
		public int Add(ExecuteCommandItem item)	
		{
			// ArrayList.Add returns the new item's index, which is the previous Count.
			return _executeCommands.Add(item);
		}
		
		/// <summary>
		/// Inserts an item in the list at the specified index
		/// </summary>
		/// <param name="nIndex">Index</param>
		/// <param name="item">Item to insert</param>
		public void Insert(int nIndex, ExecuteCommandItem item)	
		{
			_executeCommands.Insert(nIndex, item);
		}

		/// <summary>
		/// Remove action
		/// </summary>
		/// <param name="item">Item to remove</param>
		public void Remove(ExecuteCommandItem item)
		{
			// Only the first entry equal to the item is removed. An absent item leaves the list
			// unchanged.
			_executeCommands.Remove(item);
		}

		/// <summary>
		/// Remove action at specified index
		/// </summary>
		/// <param name="nIndex">Index of item to remove</param>
		public new void RemoveItem(int nIndex)
		{
			// An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
			_executeCommands.RemoveAt(nIndex);
		}

		public ExecuteCommandItem GetItem(int nIndex) 
		{
			return (ExecuteCommandItem) _executeCommands[nIndex]; 
		}

		#region Indexer

		public ExecuteCommandItem this[int nIndex]   
		{
			get
			{
				return (ExecuteCommandItem) _executeCommands[nIndex];
			}
			set
			{
				_executeCommands[nIndex] = value;
			}
		}
		#endregion

		#region Fields

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("ExecuteCommand")]
		protected ArrayList _executeCommands;

		#endregion
	}

	#endregion // ExecuteCommandList
}
