// Part of the stand-in for the platform: the package engine's execution modes of an external call or post-install action (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public enum ExecutionMode
	{
		EveryTime, FirstTimeOnly, PostInstall
	}
}
