// Part of the stand-in for the platform: the package engine's interface IFileItem5, IOverwrite (implemented by part 063, used by 128, 012, 113).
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
	public interface IFileItem5 : IItem2, IPathBasedItem, IItemRequiresTargetDirectory
	{
		string GetTargetDirectory(IPackageInstallationContext context, bool bExpand);
		bool IgnoreArchiveFolder { get; set; }
		string TargetFolder { get; set; }
		IOverwrite Overwrite { get; set; }
		int? Id { get; set; }
		string GetTargetPath(IPackageInstallationContext context);
	}
	public interface IOverwrite
	{
		OverwriteOption Option { get; set; }
		Version Version { get; set; }
	}
}
