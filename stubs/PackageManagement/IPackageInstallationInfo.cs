// Part of the stand-in for the platform: the package engine's interface IPackageInstallationInfo, IPackageInstallationInfo2, IPackageInstallationInfo3 (implemented by part 063, used by 128, 012, 113).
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
	public interface IPackageInstallationInfo
	{
		Guid Id { get; }
		Version Version { get; }
		ILocalizedString Name { get; }
		ILocalizedString Vendor { get; }
		ILocalizedString Copyright { get; }
		ILocalizedString Description { get; }
		Icon Icon { get; }
		Version RequiredInstallerVersion { get; }
		DateTime Timestamp { get; }
		string URL { get; }
		IStoreInfo StoreInfo { get; }
		bool StorePackage { get; }
		IUpdateInfo UpdateInfo { get; }
		IList<IPluginInfo> PluginInfos { get; }
		IList<ILibraryInfo> LibraryInfos { get; }
		bool HideInUI { get; }
	}
	public interface IPackageInstallationInfo2 : IPackageInstallationInfo
	{
	}
	public interface IPackageInstallationInfo3 : IPackageInstallationInfo2
	{
	}
}
