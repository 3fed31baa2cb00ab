// Part of the stand-in for the platform: the package engine's plug-in and library information of an installed package (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public interface IPluginInfo
	{
		Guid PluginGuid { get; }
		Version PluginVersion { get; }
	}

	public interface ILibraryInfo
	{
		string DisplayName { get; }
	}
}
