using System;
using System.Diagnostics;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// Keeps the online state of a single gateway up to date.
	/// </summary>
	internal class GatewayUpdateItem
	{	
		/// <summary>
		/// Constructor GatewayUpdateItem
		/// </summary>
		/// <param name="gatewayNode">
		/// </param>
		public GatewayUpdateItem(GatewayNetworkNode gatewayNode)	
		{
			if(gatewayNode == null)	
			{
				throw new ArgumentNullException("gatewayNode");
			}
			_gatewayNode = gatewayNode;
		}
			
		#region Methods
		/// <summary>
		/// The method UpdateOnlineState.
		/// </summary>
		public void UpdateOnlineState()	
		{
			Debug.Assert(_gatewayNode != null);

			if(_asyncResult == null)	
			{
				// A tick is 100 ns, so 10,000,000 ticks is one second. A new query starts at most
				// once per second after the last one finished or failed. Because _nTimestamp
				// starts at 0, the first call queries at once.
				if((DateTime.Now.Ticks - _nTimestamp) > 10000000)	
				{
					_asyncResult = _gatewayNode.BeginUpdateOnlineState(null, null);
					// A null result is treated as offline, and the one-second wait restarts from
					// now.
					if(_asyncResult == null)	
					{
						_nTimestamp = DateTime.Now.Ticks;
						_gatewayNode.OnlineState = OnlineState.Offline;
					}
				}
			}
			else 
			{
				// This polls without blocking. EndUpdateOnlineState is only called once the query
				// reports completion, and the wait is then measured from that point.
				if(_asyncResult.IsCompleted)	
				{
					_gatewayNode.OnlineState = _gatewayNode.EndUpdateOnlineState(_asyncResult);
					_asyncResult = null;
					_nTimestamp = DateTime.Now.Ticks;
				}
			}
		}
		#endregion

		#region Fields
		private GatewayNetworkNode _gatewayNode;
		private Int64 _nTimestamp;
		private System.IAsyncResult _asyncResult;
		#endregion
	}
}
