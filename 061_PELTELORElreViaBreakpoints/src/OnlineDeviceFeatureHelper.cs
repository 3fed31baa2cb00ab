/*
 * Reports whether the active application supports a given online feature. It assumes support when
 * the online manager lacks the IOnlineManager6 query, including when it is null.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.Breakpoints
{
	internal static class OnlineDeviceFeatureHelper
	{
		internal static bool CheckFeatureSupport(OnlineFeatureEnum feature)
		{
			bool bWorked = true;

			if (SystemInstances.OnlineMgr is PELTELOR.ElreVia.Core.Online.IOnlineManager6)
			{
				bWorked = ((PELTELOR.ElreVia.Core.Online.IOnlineManager6)SystemInstances.OnlineMgr).CheckActiveApplicationFeatureSupport(feature);
			}
			return bWorked;
		}
	}
}
