using System;
using System.Collections;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// GatewayUpdateItemList contains the status of the gateways in the hierarchical list view.
	/// </summary>
	internal class GatewayUpdateItemList
	{
		/// <summary>
		/// Constructor GatewayUpdateItemList
		/// </summary>
		public GatewayUpdateItemList()	
		{
		}

		#region Methods
		/// <summary>
		/// The method UpdateOnlineState.
		/// </summary>
		/// <param name="gatewayNode">
		/// </param>
		public void UpdateOnlineState(GatewayNetworkNode gatewayNode)	
		{
			if(gatewayNode == null)	
			{
				throw new ArgumentNullException("gatewayNode");
			}

			GatewayUpdateItem item;

			// There is one item per gateway node, created on first use, so each node keeps its own
			// pending query and timestamp across calls. Passing a new node instance creates a
			// separate item.
			if(!_table.ContainsKey(gatewayNode))	
			{
				item = new GatewayUpdateItem(gatewayNode);
				_table[gatewayNode] = item;
			}
			else 
			{
				item = (GatewayUpdateItem)_table[gatewayNode];
			}

			System.Diagnostics.Debug.Assert(item != null);
			item.UpdateOnlineState();
		}

		/// <summary>
		/// The method Remove.
		/// </summary>
		/// <param name="gatewayNode">
		/// </param>
		public void Remove(GatewayNetworkNode gatewayNode)	
		{
			if(gatewayNode == null)	
			{
				throw new ArgumentNullException("gatewayNode");
			}

			if(_table.ContainsKey(gatewayNode))	
			{
				// The state is reset to DontKnow so a gateway that is no longer polled shows no
				// stale Online or Offline. A node that is not in the table is left untouched.
				gatewayNode.OnlineState = OnlineState.DontKnow;
				_table.Remove(gatewayNode);
			}
		}
		#endregion

		#region Fields
		// status of all gateways
		private Hashtable _table = new Hashtable();
		#endregion
	}
}
