// Part of the stand-in for the platform: the package engine's interface IProfileItem, IProfileItem2 (implemented by part 063, used by 128, 012, 113).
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
	public interface IProfileItem : IFileBasedItem
	{
		Exception AssertEnvironmentPrerequisites(IPackageInstallationContext context);
		Exception AssertEnvironmentPrerequisites();
		bool CreateStartMenuLink { get; set; }
		bool CreateDesktopLink { get; set; }
	}
	public interface IProfileItem2 : IProfileItem
	{
	}
}
