/*
 * IsPrerelease is computed once, at type initialization; Assert forwards to the debug assertion in
 * Utilities only when the frame window's title ends with the prerelease marker.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated
{
	internal static class PrereleaseChecks
	{
		public static readonly bool IsPrerelease = SystemInstances.Engine.Frame != null && SystemInstances.FrameForm.Text.EndsWith("(PRERELEASE VERSION - NOT FOR RESALE!)");
		
		public static void Assert(bool bCondition, string stMsg)
		{
			if (IsPrerelease)
			{
				Utilities.Assert(bCondition, stMsg);
			}
		}
	}
}
