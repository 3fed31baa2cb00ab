// Part of the stand-in for the platform: the package engine's interface IItem, IItem2, IFileBasedItem, IItemRequiresEnvironmentPrerequisites, IItemRequiresEnvironmentPrerequisites2, IItemRequiresTargetDirectory, IItemRequiresMultipleCalls, IItemRequiresTargetProfile, IItemShouldBeExecutedUnconditionally, ICheckDuringSimulationItem, ICheckDuringSimulationItem2 (implemented by part 063, used by 128, 012, 113).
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
	public interface IItem : IHasAnnotation
	{
		bool RequiresElevation(IPackageInstallationContext context);
		ItemKind Kind { get; }
		String GetKindText();
		String GetDataText();
		String GetDataId(IPackageInstallationContext context);
		String GetSourceChecksum(IPackageInstallationContext context);
		String GetTargetChecksum(IPackageInstallationContext context);
		void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart);
		void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart);
		void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart);
		void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection);
		void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection);
		void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection);
	}
	public interface IItem2 : IItem
	{
	}
	public interface IFileBasedItem : IItem2, IPathBasedItem
	{
	}
	public interface IItemRequiresEnvironmentPrerequisites
	{
		Exception AssertEnvironmentPrerequisites();
	}
	public interface IItemRequiresEnvironmentPrerequisites2 : IItemRequiresEnvironmentPrerequisites
	{
		Exception AssertEnvironmentPrerequisites(IPackageInstallationContext context);
	}
	public interface IItemRequiresTargetDirectory
	{
		int TargetDirectoryId { get; }
	}
	public interface IItemRequiresMultipleCalls
	{
		string[] GetCallDataValues();
	}
	public interface IItemRequiresTargetProfile
	{
	}
	public interface IItemShouldBeExecutedUnconditionally
	{
	}
	public interface ICheckDuringSimulationItem
	{
		void SimulateCreateTarget(IPackageInstallationContext context, out bool bNeedRestart);
		void SimulateOverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart);
		void SimulateDeleteTarget(IPackageInstallationContext context, out bool bNeedRestart);
	}
	public interface ICheckDuringSimulationItem2
	{
		void SimulateCreateTarget(IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection);
		void SimulateOverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection);
		void SimulateDeleteTarget(IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection);
	}
}
