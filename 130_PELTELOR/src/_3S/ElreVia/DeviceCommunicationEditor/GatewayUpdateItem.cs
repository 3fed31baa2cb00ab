/*
 * Polls one gateway node's online state without blocking; repeated UpdateOnlineState calls start a
 * query, collect a finished one, or wait.
 */
using System;
using System.Diagnostics;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	internal class GatewayUpdateItem
	{
		public GatewayUpdateItem(GatewayNetworkNode gatewayNode)
		{
			if(gatewayNode == null)
				throw new ArgumentNullException("gatewayNode");
			_gatewayNode = gatewayNode;
		}
		
		public void UpdateOnlineState()
		{
			Debug.Assert(_gatewayNode != null);
			
			if(_asyncResult == null)
			{
				DateTime dateNow = DateTime.Now;
				// 10,000,000 ticks is one second, the minimum gap between queries; the zero
				// initial timestamp lets the first call start at once.
				long lTimespanInTicks = 10000000;
				if ((dateNow.Ticks - _nTimestamp) > lTimespanInTicks)
				{
					_asyncResult = _gatewayNode.BeginUpdateOnlineState(null, null);
					if(_asyncResult == null)
					{
						// No query could be started, so the node is marked Offline and the next
						// try waits another second.
						_nTimestamp = DateTime.Now.Ticks;
						_gatewayNode.OnlineState = OnlineState.Offline;
					}
				}
			}
			else if(_asyncResult.IsCompleted)
			{
				_gatewayNode.OnlineState = _gatewayNode.EndUpdateOnlineState(_asyncResult);
				_asyncResult = null;
				_nTimestamp = DateTime.Now.Ticks;
			}
		}
		
		private GatewayNetworkNode _gatewayNode;
		private long _nTimestamp;
		private IAsyncResult _asyncResult;		
	}
}
