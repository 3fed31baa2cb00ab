// Part of the stand-in for the platform: the package engine's interface IPackageEngine, IPackageEngine3, IPackageEngine4, IPackageEngine5 (implemented by part 063, used by 128, 012, 113).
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
	public interface IPackageEngine
	{
		IPackage LoadCompressedPackage(Stream stream);
		IPackage LoadExtractedPackage(Stream stream, string stBaseDir);
		IPackageInstallationContext CreateContext(IPackage package);
		IPackageInstallationContext CreateContext(IPackage package, InstallationMode mode, bool bHideInUI);
		IPackageInstallationInfo[] GetInstalledPackages();
		IPackageInstallationContext GetInstalledPackage(Guid id, Version version);
		bool Install(IPackageInstallationContext context);
		bool SimulateInstall(IPackageInstallationContext context);
		void AutomaticUpdateSearch(bool enabled);
		IDictionary<string, IUpdateInfo> SearchForNewPackageUpdates();
		IAsyncResult BeginSearchForNewPackageUpdates();
		IDictionary<string, IUpdateInfo> EndSearchForNewPackageUpdates(IAsyncResult result);
		IPackageInstallationInfo GetLastInstalledStorePackage();
		IPackageInstallationInfo GetPackageInstallationInfo(Guid id, Version version);
		bool AddProfile(IPackageInstallationContext context, string profile);
		bool ExecutePostInstallActions(IPackageInstallationContext context);
		void Uninstall(IPackageInstallationContext context);
		string CreatePackageWizardWorkingDir(Guid packageId);
		IPackageDesignContext CreatePackageDesignContext();
		void CreatePackageManifest(IPackage4 package);
		bool CreatePackageArchive(string packageDirectory, string targetFile);
		bool DoesPackageDBRequireElevation();
		bool SupportsUAC();
		bool UACAwareInstall(IPackageInstallationContext context, string packageFile);
		void UACAwareUninstall(IPackageInstallationContext context);
	}
	public interface IPackageEngine3 : IPackageEngine
	{
	}
	public interface IPackageEngine4 : IPackageEngine3
	{
	}
	public interface IPackageEngine5 : IPackageEngine4
	{
	}
}
