// Part of the stand-in for the platform: the package engine's interface IPackageInstallationContext, IPackageInstallationContext2, IPackageInstallationContext3, IPackageInstallationContext4 (implemented by part 063, used by 128, 012, 113).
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
	public interface IPackageInstallationContext
	{
		IPackage Package { get; }
		bool IsComponentSelected(int nComponentId);
		int[] GetSelectedComponents();
		void SelectComponent(int nComponentId, bool bSelect);
		void SetSelectedComponents(int[] componentIds);
		void SelectComplete();
		void SelectTypical();
		bool RequiresTargetProfile();
		bool HideProfileSelectionList { get; }
		string[] CalculatePossibleTargetProfiles();
		bool IsTargetProfileSelected(string stProfile);
		string[] GetSelectedTargetProfiles();
		void SelectTargetProfile(string stProfile, bool bSelect);
		string CurrentTargetProfile { get; set; }
		string CurrentCallDataValue { get; set; }
		int[] GetRequiredTargetDirectoryIdsToConfigure();
		string GetTargetDirectory(int nTargetDirectoryId);
		void SetTargetDirectory(int nTargetDirectoryId, string stValue);
		bool AssertEnvironmentPrerequisites( out int nFailedComponentId, out Exception reason);
		DateTime Timestamp { get; }
		string InstallationKey { get; }
		string Log { get; }
		bool NeedRestart { get; }
		bool NeedOptionProtection { get; }
		void EnqueueFinalization(IItem item, FinalizationDelegate finalizationDelegate, object finalizationData);
		event EventHandler<ComponentProgressEventArgs> ComponentProgress;
		event EventHandler<ItemProgressEventArgs> ItemProgress;
		event EventHandler<PostInstallActionProgressEventArgs> PostInstallActionProgress;
		event EventHandler<LogItemEventArgs> LogItem;
		event EventHandler<LogItemInfoEventArgs> LogItemInfo;
		event EventHandler<LogItemExceptionEventArgs> LogItemException;
		int[] GetSelectedComponentsWhichRequireElevation();
		bool DoesComponentRequireElevation(int componentId);
		bool HideInUI { get; }
		InstallationMode Mode { get; }
	}
	public interface IPackageInstallationContext2 : IPackageInstallationContext
	{
	}
	public interface IPackageInstallationContext3 : IPackageInstallationContext2
	{
	}
	public interface IPackageInstallationContext4 : IPackageInstallationContext3
	{
	}
}
