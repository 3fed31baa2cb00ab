// Part of the stand-in for the platform: the package engine's file options of the package designer (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public enum PackageDesignerFileOptions
	{
		AddAsExtension, Copy, Move, archive, culture
	}
}
