/*
 * Orders repository tree nodes by kind first, with miscellaneous category nodes first, then
 * defined categories, then device families, then device descriptions. Two nodes of the same kind
 * use that kind's own CompareTo, and two miscellaneous nodes always tie.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceRepository
{
	internal class DeviceRepositoryNodeComparer : IComparer
	{
		#region IComparer Members
		
		public int Compare(object x, object y)
		{
			ITreeTableNode node1 = x as ITreeTableNode;
			ITreeTableNode node2 = y as ITreeTableNode;

			if(x == null || y == null)
				throw new InvalidOperationException("Only tree table nodes can be compared.");
			
			// Description nodes sort after every other kind, so a description compared with any
			// different kind returns 1.
			if(node1 is DeviceDescriptionNode)
			{
				if(node2 is DeviceDescriptionNode)
					return ((DeviceDescriptionNode)node1).CompareTo(node2);
				else 
					return 1;
			}
			else if(node1 is DefinedDeviceCategoryNode)
			{
				if(node2 is DefinedDeviceCategoryNode)
					return ((DefinedDeviceCategoryNode)node1).CompareTo(node2);
				
				if(node2 is DeviceDescriptionNode || node2 is DeviceFamilyNode)
					return -1;
				else
					return 1;
			}
			else if(node1 is DeviceFamilyNode)
			{
				if(node2 is DeviceFamilyNode)
					return ((DeviceFamilyNode)node1).CompareTo(node2);

				if(node2 is DeviceDescriptionNode)
					return -1;
				else
					return 1;
				}
			else if(node1 is MiscellaneousDeviceCategoryNode)
			{
				// Miscellaneous nodes come before every other kind, so only another miscellaneous
				// node yields 0.
				if(node2 is MiscellaneousDeviceCategoryNode)
					return 0;
				else
					return -1;
				}
			else
			{
				throw new InvalidOperationException("Unknown tree table node type.");
				}
			}

		#endregion
		}
}
