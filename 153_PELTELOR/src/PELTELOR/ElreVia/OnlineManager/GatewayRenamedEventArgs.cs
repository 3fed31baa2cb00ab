/*
 * Carries a renamed gateway instance together with the name it had before the rename, for event
 * handlers.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
	using PELTELOR.ElreVia.OnlineUI;
	
	using System;
	
	internal class GatewayRenamedEventArgs : EventArgs
	{
		private GatewayInstance	_gwInstance;
		private string			_stOldName;

		public GatewayRenamedEventArgs(GatewayInstance gwInstance, string stOldName)
		{
			_gwInstance = gwInstance;
			_stOldName	= stOldName;
		}

		public GatewayInstance GatewayInstance
		{
			get { return _gwInstance; }
		}

		public string OldName
		{
			get { return _stOldName; }
		}
	}
}
