// Part of the stand-in for the platform: the package engine's interface IResourceFileItem, IPlugInResourceFileItem, IInterfaceResourceFileItem, IGACResourceFileItem (implemented by part 063, used by 128, 012, 113).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace PELTELOR.ElreVia.PackageManagement
{
	public interface IResourceFileItem : IFileBasedItem
	{
		System.Globalization.CultureInfo Culture { get; set; }
	}
	public interface IPlugInResourceFileItem : IResourceFileItem
	{
		System.Guid PlugInGuid { get; set; }
		System.Version Version { get; set; }
	}
	public interface IInterfaceResourceFileItem : IResourceFileItem
	{
	}
	public interface IGACResourceFileItem : IFileBasedItem
	{
	}
}
