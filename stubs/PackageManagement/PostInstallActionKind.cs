// Part of the stand-in for the platform: the package engine's kinds of post-install actions (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public enum PostInstallActionKind
	{
		Query, OpenProject
	}
}
