// Part of the stand-in for the platform: the package engine's overwrite options of a file item (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public enum OverwriteOption
	{
		No, Yes, TargetVersionEqual, TargetVersionGreater, TargetVersionGreaterOrEqual, TargetVersionSmaller, TargetVersionSmallerOrEqual
	}
}
