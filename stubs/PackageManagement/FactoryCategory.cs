// Part of the stand-in for the platform: the package engine's categories of the designer's element factories (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public enum FactoryCategory
	{
		None, Structure, Content, Dependencies, Dependency, Components, PostInstall
	}
}
