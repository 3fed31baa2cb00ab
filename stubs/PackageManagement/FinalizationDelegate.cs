// Part of the stand-in for the platform: the package engine's finalization delegate of an item (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public delegate void FinalizationDelegate(object finalizationData, out bool bNeedRestart);
}
