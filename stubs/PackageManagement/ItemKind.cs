// Part of the stand-in for the platform: the package engine's item kinds (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public enum ItemKind
	{
		PlugIn, Library, DeviceDescription, VendorDescription, Profile, InformationalProfile, ProfileChange, File, Folder,
		AddMenuCommand, AddToolbarCommand, AssignShortcut, AddView, OnlineHelpFile, OnlineHelpMerge, MenuConfiguration,
		ToolbarConfiguration, KeyboardConfiguration, VisualizationExtension, OptionItem, LibraryProfileItem, VisualizationStyle,
		ExternalCallItem, PlugInResourceFileItem, InterfaceResourceFileItem, GACResourceFileItem
	}
}
