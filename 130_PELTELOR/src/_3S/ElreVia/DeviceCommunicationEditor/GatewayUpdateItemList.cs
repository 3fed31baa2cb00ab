/*
 * Keeps one GatewayUpdateItem per gateway node so each node's pending query and timestamp survive
 * between polling calls.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	internal class GatewayUpdateItemList
	{
		public GatewayUpdateItemList()
		{
		}
		
		public void UpdateOnlineState(GatewayNetworkNode gatewayNode)
		{
			if(gatewayNode == null)
				throw new ArgumentNullException("gatewayNode");
			GatewayUpdateItem uItem;
			// The first request for a node creates its item, which then starts a query during this
			// same call.
			if(_table.ContainsKey(gatewayNode) == false)
			{
				uItem = new GatewayUpdateItem(gatewayNode);
				_table[gatewayNode] = uItem;
			}
			else
				uItem = (GatewayUpdateItem) _table[gatewayNode];
			Debug.Assert(uItem != null);
			uItem.UpdateOnlineState();
		}
		
		public void Remove(GatewayNetworkNode gatewayNode)
		{
			if(gatewayNode == null)
				throw new ArgumentNullException("gatewayNode");
			if(_table.ContainsKey(gatewayNode))
			{
				// Polling of this node stops, so its state is reset to DontKnow; nodes not in the
				// table are left unchanged.
				gatewayNode.OnlineState = OnlineState.DontKnow;
				_table.Remove(gatewayNode);
			}
		}
		
		Hashtable _table = new Hashtable();
	}
}
