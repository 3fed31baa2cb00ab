/*
 * Pairs an object Guid with a name that a list shows through ToString, so the Guid can be read
 * back from whichever item is picked.
 */
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Helper class for bus-cycle-task list
	/// </summary>
	internal class BusTaskItem : IComparable
	{
		private Guid _ObjectGuid;
		private string _stName;


		internal BusTaskItem(Guid ObjectGuid, string stName)
		{
			_stName = stName;
			_ObjectGuid = ObjectGuid;		
		}


		internal Guid ObjectGuid
		{
			get
			{
				return _ObjectGuid;
			}
		}


		public override string ToString()
		{
			return _stName;
		}


		public int CompareTo(object obj)
		{
			// Uses culture-sensitive name ordering, and obj must be a BusTaskItem or the cast
			// throws.
			return _stName.CompareTo(((BusTaskItem)obj)._stName);
		}


	} // class BusTaskItem
}
