// Part of the stand-in for the platform: the package engine's exception of a component whose required component is not selected (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public abstract class ComponentRequirementNotFulfilledException : ApplicationException
	{
		public abstract IPackageInstallationContext Context { get; }
		public abstract int Deselected { get; }
		public abstract int RequiredBy { get; }
	}
}
