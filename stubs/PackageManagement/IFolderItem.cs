// Part of the stand-in for the platform: the package engine's interface IFolderItem, IFolderItem2 (implemented by part 063, used by 128, 012, 113).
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
	public interface IFolderItem : IItem2, IPathBasedItem, IItemRequiresTargetDirectory
	{
		string GetTargetDirectory(IPackageInstallationContext context, bool bExpand);
		bool IgnoreArchiveFolder { get; set; }
		string TargetFolder { get; set; }
	}
	public interface IFolderItem2 : IFolderItem
	{
	}
}
