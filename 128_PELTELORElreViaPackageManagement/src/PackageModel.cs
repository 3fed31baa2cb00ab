/*
 * Builds the rows of the package tree table. Refill reads the installed packages from the package
 * engine and groups them by package id, skipping entries flagged HideInUI. It adds one PackageNode
 * per id as a root node, which can have one child per installed version. It also counts the ids
 * whose newest version reports an available update and exposes that count through
 * NumberOfAvailableUpdates. Finally it sorts the roots with PackageModelComparer. The four columns
 * set up in the constructor line up with indices 0 to 3 in the GetValue methods of the node
 * classes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	internal class PackageModel
		: AbstractTreeTableModel
	{
		/// <summary>
		/// Recomputed on every Refill and stays 0 until the first call.
		/// </summary>
		private int _numberOfAvailableUpdates;

		internal PackageModel()
		{
			// Column order matters: index 0 is the icon-and-name cell, 1 the installation date, 2
			// the update text and 3 the license text, matching the switch in PackageNode.GetValue
			// and PackageVersionNode.GetValue.
			UnderlyingModel.AddColumn(Resources.Name,
				HorizontalAlignment.Left,
				IconLabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);
			UnderlyingModel.AddColumn(Resources.InstallationDate,
				HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);
			UnderlyingModel.AddColumn(Resources.UpdateInfo,
				HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);
			UnderlyingModel.AddColumn(Resources.LicenseInfo,
				HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);
		}

		internal void Refill(int nSortByColumn, bool bDisplayVersions)
		{
			// Clearing first makes Refill repeatable. If GetInstalledPackages returns null, the
			// model stays empty and the count stays 0.
			UnderlyingModel.ClearRootNodes();
			_numberOfAvailableUpdates = 0;

			// get list of installed packages for each package id
			IPackageInstallationInfo[] installedPackages = Common.PackageEngine.GetInstalledPackages();
			Dictionary<Guid, List<IPackageInstallationInfo>> packageInfoList = new Dictionary<Guid, List<IPackageInstallationInfo>>();
			if (null != installedPackages)
			{
				// iterate over installed packages
				foreach (IPackageInstallationInfo installedPackage in installedPackages)
				{
					// do not show or count hidden packages
					if ((installedPackage is IPackageInstallationInfo3) && ((IPackageInstallationInfo3)installedPackage).HideInUI)
						continue;

					List<IPackageInstallationInfo> packetVersions;

					// Entries that share an Id form one group. For example, two installs of the
					// same package at versions 1.0 and 1.2 give one list of two entries.
					packageInfoList.TryGetValue(installedPackage.Id, out packetVersions);
					if (packetVersions == null)
					{
						packetVersions = new List<IPackageInstallationInfo>();
						packageInfoList[installedPackage.Id] = packetVersions;
					}
					packetVersions.Add(installedPackage);
				}

				// count number of available updates
				foreach (List<IPackageInstallationInfo> packageVersions in packageInfoList.Values)
				{
					IPackageInstallationInfo maxVersion = null;
					foreach (IPackageInstallationInfo packageVersion in packageVersions)
					{
						// The strict greater-than keeps the first entry when versions tie.
						if (null == maxVersion || (Version)packageVersion.Version > (Version)maxVersion.Version)
							maxVersion = packageVersion;
					}
					// Only the newest version of each group is checked, so the 1.0/1.2 group adds
					// at most one update. A newest version that lacks IPackageInstallationInfo2
					// never counts.
					if (maxVersion != null &&
						maxVersion is IPackageInstallationInfo2 &&
						(((IPackageInstallationInfo2)maxVersion).UpdateInfo.UpdateType != UpdateType.NoUpdate))
						_numberOfAvailableUpdates++;
				}
			}
			// add tree nodes to control
			foreach (KeyValuePair<Guid, List<IPackageInstallationInfo>> kvp in packageInfoList)
			{
				PackageNode node = new PackageNode(kvp.Value, bDisplayVersions);
				UnderlyingModel.AddRootNode(node);
			}
			// An nSortByColumn of 1 orders the rows by installation date, and any other value
			// orders them by name.
			UnderlyingModel.Sort(null, true, new PackageModelComparer(nSortByColumn));
		}

		internal int NumberOfAvailableUpdates
		{
			get
			{
				return _numberOfAvailableUpdates;
			}
		}
	}
}
