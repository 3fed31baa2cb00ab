// Part of the stand-in for the platform: the package engine's installation modes (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public enum InstallationMode
	{
		Normal, Simulate, Standard, Full, Internal, StartManually, AdministrationUser, AdministrationComputer,
		/// <summary>The store's mode (part 025): a normal installation that asks for the drivers' information.</summary>
		RequestDriverInfo
	}
}
