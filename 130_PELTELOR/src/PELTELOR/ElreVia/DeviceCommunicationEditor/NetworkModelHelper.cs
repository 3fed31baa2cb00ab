/*
 * Walks up from the node's parent and returns the first ancestor that is a GatewayNetworkNode; a
 * null argument throws, and reaching a parent that is not a NetworkNode ends the search with null.
 */
using System;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	abstract class NetworkModelHelper
	{
		public static GatewayNetworkNode GetGatewayNode(NetworkNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			node = node.Parent as NetworkNode;
			while (node != null)
			{
				if (node is GatewayNetworkNode)
					return (GatewayNetworkNode) node;
				
				node = node.Parent as NetworkNode;
			}
			return null;
		}

		#region construction / destruction
		
		protected NetworkModelHelper()
		{}

		#endregion
	}
}
