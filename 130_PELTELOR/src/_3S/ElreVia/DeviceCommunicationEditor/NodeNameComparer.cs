/*
 * Orders DeviceNetworkNode objects by name, falling back to their system address when names are
 * equal.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	internal class NodeNameComparer:IComparer
	{
		#region IComparer Members
		
		public  int Compare(object x, object y)
		{
			DeviceNetworkNode nodeX = x as DeviceNetworkNode;
			DeviceNetworkNode nodeY = y as DeviceNetworkNode;
			if((nodeX != null) && (nodeY != null))
			{
					// Equal names, both null included, defer to SystemAddressComparer; a null name
					// sorts before any other name.
					if(nodeX.Name == nodeY.Name)
                    {
						return new SystemAddressComparer().Compare(x, y);   
                    }
                    if (nodeX.Name == null)
                        return -1;
                    else if (nodeY.Name == null)
                        return 1;
                    else
                        return nodeX.Name.CompareTo(nodeY.Name);
			}
			// Any argument that is not a DeviceNetworkNode counts as equal.
			return 0;
		}
		#endregion

	}
}
