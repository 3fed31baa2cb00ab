// Part of the stand-in for the platform: the package engine's insertion places of menu and toolbar additions (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public enum Where
	{
		First, Last, Before, After, InFrontOf, NoMatch, InsertBefore, InsertAfter
	}
}
