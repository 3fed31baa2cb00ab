/*
 * A leaf row of the package tree that shows one installed version of a package under its
 * PackageNode. It captures the icon, version and timestamp at construction and reports no
 * children. It fills only the first two columns. Compare orders sibling versions by timestamp or
 * by version.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	internal class PackageVersionNode
		: ITreeTableNode
	{
		private PackageNode	_parentNode;
		private Bitmap		_bitmap;
		private Version		_version;
		private DateTime	_dtTimestamp;

		internal PackageVersionNode(PackageNode parentNode, IPackageInstallationInfo package)
		{
			if (null == package)
			{
				throw new ArgumentNullException("package");
			}
			_parentNode		= parentNode;
			if (null != package.Icon)
			{
				// The temporary bitmap made from the icon handle is disposed once it has been
				// drawn into the 16x16 copy that the node keeps.
				using (Bitmap icon = Bitmap.FromHicon(package.Icon.Handle))
				{
					_bitmap			= new Bitmap(16, 16);
					using (Graphics g = Graphics.FromImage(_bitmap))
					{
						g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
						g.DrawImage(icon, 0, 0, 16, 16);
					}
				}
			}
			else if (package is IPackageInstallationInfo2 && ((IPackageInstallationInfo2)package).StorePackage)
			{
				// Without an icon, store packages get the store icon and all other packages get
				// the default package icon.
				_bitmap = Bitmap.FromHicon(Resources.Ico_PackageManager_Store.Handle);
			}
			else
			{
				_bitmap = Bitmap.FromHicon(Resources.Ico_PackageManager.Handle);
			}
			_version		= package.Version;
			_dtTimestamp	= package.Timestamp;
		}

		internal Version Version
		{
			get
			{
				return _version;
			}
		}

		#region TreeViewNode Members

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			// A leaf has no children, so any index is out of range.
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0:
					return new IconLabelTreeTableViewCellData(_bitmap, _version.ToString());
				case 1:
					return _dtTimestamp.ToShortDateString();
				case 2:
					// Update and license text appear only on the package row, not on each version
					// row.
					return string.Empty;
				case 3:
					return string.Empty;
				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren
		{
			get
			{
				return false;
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
				return _parentNode;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// A leaf has nothing to swap, so any call throws.
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion

		internal int Compare(PackageVersionNode other, int nSortByColumn)
		{
			switch (nSortByColumn)
			{
				case 1:
					return _dtTimestamp.CompareTo(other._dtTimestamp);
			}
			// Column 1 sorts by timestamp and any other column by Version. Version compares each
			// component numerically, so 1.10 sorts after 1.2.
			return _version.CompareTo(other._version);
		}

	}
}
