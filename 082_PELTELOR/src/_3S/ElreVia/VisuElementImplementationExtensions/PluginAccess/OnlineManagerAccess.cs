using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.PluginAccess
{
	/// <summary>
	/// Centralized accessor class for IOnlineManager based access to other systems and plugins/DLLs standard libraries.
	/// This implementation is related to  IOnlineManager (PELTELOR.ElreVia.Core.SystemInstances)
	/// </summary>
	internal sealed class OnlineManagerAccess
	{
		/// <summary>
		/// Prevent creation of instances of this static class
		/// </summary>
		private OnlineManagerAccess()
		{
		}

		internal static IOnlineDevice9 GetOnlineDevice(Guid gdOnlineApplication)
		{
			// Returns null when the application's online device does not implement IOnlineDevice9.
			return Core.SystemInstances.OnlineMgr.GetApplication(gdOnlineApplication).OnlineDevice as IOnlineDevice9;
		}
	}
}
