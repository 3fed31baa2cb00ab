using System;
using System.Collections.Generic;
using System.Collections;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
	// Implements the manual sorting of items by columns.
	class SignalComparer : IComparer
	{
		/// <summary>
		/// column index
		/// </summary>
		private int _iColumn;

		/// <summary> 
		/// true: sorting asccending
		/// false: sorting descending
		/// </summary>
		private bool _bAscending;

		/// <summary>
		/// ctor
		/// </summary>
		public SignalComparer(int iColumnIndex, bool bAscending)
		{
			_iColumn = iColumnIndex;
			_bAscending = bAscending;
		}

		/// <summary>
		/// Compares two objects by property set.
		/// </summary>
		public int Compare(object x, object y)
		{
			// Reference-equal items, including two nulls, compare equal before the casts. Any
			// other argument that is not a SignalNode throws InvalidCastException at the cast.
			if (x == y)
			{
				return 0;
			}

			SignalNode signal1 = (SignalNode)x;
			SignalNode signal2 = (SignalNode)y;

			// Column 0 sorts by SPN and column 1 by name. Descending order negates the ascending
			// result. Any other column index returns 0, which leaves the items unordered.
			switch (_iColumn)
			{
				case 1: // Name
					if (_bAscending)
					{
						return String.Compare(signal1.ItemData.sName, signal2.ItemData.sName);
					}
					else
					{
						return String.Compare(signal1.ItemData.sName, signal2.ItemData.sName) * -1;
					}

				case 0: // SPN
					if (_bAscending)
					{
						return signal1.ItemData.uiSPN.CompareTo(signal2.ItemData.uiSPN);
					}
					else
					{
						return signal1.ItemData.uiSPN.CompareTo(signal2.ItemData.uiSPN) * -1;
					}

				default:
					return 0;
			}
		}
	}
}
