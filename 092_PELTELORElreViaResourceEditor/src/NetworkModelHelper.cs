/// <summary>
/// A helper class to provide services on or for the network model.
/// </summary>
/// <since>3.3.0.0</since>
///
using System.Diagnostics;

namespace PELTELOR.ElreVia.ResourceEditor
{
	internal abstract class NetworkModelHelper
	{
		#region public static members
		/// <summary>
		/// Starts at the parent, so a gateway passed in never returns itself. Returns null, after a
		/// debug failure, when no gateway lies above.
		/// </summary>
		public static GatewayNetworkNode GetGatewayNode(NetworkNode node)
		{
			if(node == null)
				throw new System.ArgumentNullException("node");

			node = (NetworkNode)node.Parent;
			while(node != null)
			{
				if(node is GatewayNetworkNode)
					return (GatewayNetworkNode)node;
				node = (NetworkNode)node.Parent;
			}

			Debug.Fail("This router node does not have a gateway node.");
			return null;
		}

		#endregion
	}
}
