/*
 * Represents one package id as a root row of the tree table, built from every installed version of
 * that id. The constructor picks the newest version and copies from it the name, timestamp, icon,
 * update data, store data and license state, so later reads do not go back to the package engine.
 * When versions are to be shown, each installed entry becomes a PackageVersionNode child with this
 * node as its parent. GetValue supplies the four column cells, and Compare supplies the order used
 * by PackageModelComparer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;
using System.Diagnostics;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	internal class PackageNode
		: ITreeTableNode
	{
		/// <summary>
		/// This array is empty rather than null when versions are hidden, so ChildCount,
		/// HasChildren and GetIndex work without null checks.
		/// </summary>
		private PackageVersionNode[]	_childNodes;
		private Guid					_packageId;
		private Version					_newestVersion;
		private Bitmap					_bitmap;
		private string					_stName;
		private DateTime				_dtTimestamp;
		private string					_infoText = string.Empty;
		private UpdateType				_updateType;
		private string					_updateURL = string.Empty;
		private string					_updateInfo = string.Empty;
		private string					_updateVersion = string.Empty;
		private bool					_isStorePackage;
		private string					_skuNumber;
		private int						_licenseStatus;

		internal PackageNode(List<IPackageInstallationInfo> packages, bool bDisplayVersions)
		{
			// Together these two checks guarantee that the loop below finds a newest version.
			if (packages == null)
			{
				throw new ArgumentNullException("packages");
			}
			if (packages.Count == 0)
			{
				throw new ArgumentException("packages is empty.");
			}
			// get newest version info
			IPackageInstallationInfo newestVersion = null;
			foreach (IPackageInstallationInfo packageVersion in packages)
			{
				// The comparison is strict, so among equal versions the first in the list wins.
				if (null == newestVersion  || (Version)packageVersion.Version > (Version)newestVersion.Version)
					newestVersion = packageVersion;
			}
			Debug.Assert(null != newestVersion);
			_newestVersion = newestVersion.Version;
			_packageId = newestVersion.Id;

			// information for store packages
			if (newestVersion is IPackageInstallationInfo2)
			{
				IPackageInstallationInfo2 newestVersionInstallationInfo2 = (IPackageInstallationInfo2)newestVersion;

				// setting up the icons
				if (newestVersionInstallationInfo2.StorePackage)
				{
					// Only store packages get update text. FreeUpdate and Update put the offered
					// version into their resource string, while NoUpdate or any other type leaves
					// the text empty.
					_infoText = (newestVersionInstallationInfo2.UpdateInfo.UpdateType == UpdateType.FreeUpdate)
						? string.Format(Resources.FreeUpdateAvailable, newestVersionInstallationInfo2.UpdateInfo.Version)
						: ((newestVersionInstallationInfo2.UpdateInfo.UpdateType == UpdateType.Update) 
							? string.Format(Resources.UpdateAvailable, newestVersionInstallationInfo2.UpdateInfo.Version)
							: string.Empty);
					if (null != newestVersion.Icon)
					{
						// The package's own icon is redrawn into a new 16x16 bitmap with bicubic
						// interpolation so every row icon has the same size. The other branches
						// repeat the same scaling.
						Bitmap icon = Bitmap.FromHicon(newestVersion.Icon.Handle);
						_bitmap = new Bitmap(16, 16);
						using (Graphics g = Graphics.FromImage(_bitmap))
						{
							g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
							g.DrawImage(icon, 0, 0, 16, 16);
						}
					}
					else
					{
						// show default store icons
						if (newestVersionInstallationInfo2.UpdateInfo.UpdateType == UpdateType.NoUpdate)
						{
							// Without its own icon, a store package shows the plain store icon
							// when no update is offered and the update variant otherwise.
							_bitmap = Bitmap.FromHicon(Resources.Ico_PackageManager_Store.Handle);
						}
						else
						{
							_bitmap = Bitmap.FromHicon(Resources.Ico_PackageManager_Store_Update.Handle);
						}
					}
				}
				else // non store packages
				{
					if (null != newestVersion.Icon)
					{
						Bitmap icon = Bitmap.FromHicon(newestVersion.Icon.Handle);
						_bitmap = new Bitmap(16, 16);
						using (Graphics g = Graphics.FromImage(_bitmap))
						{
							g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
							g.DrawImage(icon, 0, 0, 16, 16);
						}
					}
					else
					{
						// show default icon
						_bitmap = Bitmap.FromHicon(Resources.Ico_PackageManager.Handle);
					}
					_infoText = string.Empty;
				}
				// set data for updates
				_updateType		= newestVersionInstallationInfo2.UpdateInfo.UpdateType;
				// Update data is copied for store and non-store packages alike and is read only
				// through the properties below.
				_updateURL		= newestVersionInstallationInfo2.UpdateInfo.UpdateURL;
				_updateInfo		= newestVersionInstallationInfo2.UpdateInfo.Info;
				_updateVersion	= newestVersionInstallationInfo2.UpdateInfo.Version;
				_isStorePackage	= newestVersionInstallationInfo2.StorePackage;

				// store info
				_skuNumber = string.Empty;
				// StoreInfo may be null, in which case the SKU number stays empty.
				if (null != newestVersionInstallationInfo2.StoreInfo)
					_skuNumber = newestVersionInstallationInfo2.StoreInfo.SKUNumber;

				// get the license info
				LicenseInfoCache cache = LicenseInfoCache.Instance();
				// The license state is stored as an int that GetValue maps, from -2 to 2, onto
				// license resource strings.
				_licenseStatus = (int)cache.GetLicenseState(newestVersionInstallationInfo2);
			}
			else
			{
				if (null != newestVersion.Icon)
				{
					Bitmap icon = Bitmap.FromHicon(newestVersion.Icon.Handle);
					_bitmap = new Bitmap(16, 16);
					using (Graphics g = Graphics.FromImage(_bitmap))
					{
						g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
						g.DrawImage(icon, 0, 0, 16, 16);
					}
				}
				else
				{
					_bitmap = Bitmap.FromHicon(Resources.Ico_PackageManager.Handle);
				}
				_infoText = string.Empty;
			}
			// set the package data
			_stName			= newestVersion.Name.LocalizedString;
			// Name and timestamp always come from the newest version, so the date column shows
			// when that version was installed.
			_dtTimestamp	= newestVersion.Timestamp;

			// compute children
			if (bDisplayVersions)
			{
				// There is one child per list entry, in list order, including entries with equal
				// versions. SwapChildren reorders them in place.
				_childNodes = new PackageVersionNode[packages.Count];
				for (int i = 0; i < packages.Count; i++)
				{
					_childNodes[i] = new PackageVersionNode(this, packages[i]);
				}
			}
			else
			{
				_childNodes = new PackageVersionNode[0];
			}
		}

		internal Guid PackageId
		{
			get
			{
				return _packageId;
			}
		}

		internal string Name
		{
			get
			{
				return _stName;
			}
		}

		internal string SKUNumber
		{
			get
			{
				return _skuNumber;
			}
		}

		internal Version NewestVersion
		{
			get
			{
				return _newestVersion;
			}
		}

		internal UpdateType UpdateType
		{
			get
			{
				return _updateType;
			}
		}

		internal bool IsStorePackage
		{
			get
			{
				return _isStorePackage;
			}
		}

		internal string UpdateURL
		{
			get
			{
				return _updateURL;
			}
		}

		internal string UpdateInfo
		{
			get
			{
				return _updateInfo;
			}
		}

		internal string UpdateVersion
		{
			get
			{
				return _updateVersion;
			}
		}

		#region TreeViewNode members

		public int ChildCount
		{
			get
			{
				return _childNodes.Length;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return _childNodes[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
            // Returns -1 when the node is not one of this node's children.
            return System.Array.IndexOf(_childNodes, node);
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0:
					return new IconLabelTreeTableViewCellData(_bitmap, _stName);
				case 1:
					// The date is formatted with the current culture's short date pattern.
					return _dtTimestamp.ToShortDateString();
				case 2:
					return _infoText;
				case 3:
					string strLicenseInfo = string.Empty;
					// An unrecognised state falls through to an empty string. For example, 1 shows
					// LicenseInactive and 5 shows nothing.
					switch (_licenseStatus)
					{
						case -2:
							return Resources.LicenseInfoNotAvailable;
						case -1:
							return Resources.LicenseNotRequired;
						case 0:
							return Resources.LicenseActive;
						case 1:
							return Resources.LicenseInactive;
						case 2:
							return Resources.LicenseMissing;
					}
					return strLicenseInfo;
				default:
					// Only indices 0 to 3 exist, matching the columns added in PackageModel.
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren
		{
			get
			{
				return _childNodes.Length > 0;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				// Always null, because package nodes sit at the root level.
				return null;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			PackageVersionNode tmp = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = tmp;
		}
		#endregion

		internal int Compare(PackageNode other, int nSortByColumn)
		{
			switch (nSortByColumn)
			{
				case 1:
					// Column 1 sorts by timestamp. Every other column, including 2 and 3, falls
					// back to a case-insensitive name comparison.
					return _dtTimestamp.CompareTo(other._dtTimestamp);
			}
			return string.Compare(_stName, other._stName, true);
		}
	}
}
