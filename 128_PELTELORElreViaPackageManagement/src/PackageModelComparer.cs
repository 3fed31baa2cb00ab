/*
 * Orders tree nodes for sorting by handing them to PackageNode.Compare or
 * PackageVersionNode.Compare with the stored column. A pair of mixed or unknown node types
 * compares as equal (0).
 */
using System.Collections;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	internal class PackageModelComparer
		: IComparer
	{
		private int	_nSortByColumn;

		internal PackageModelComparer(int nSortByColumn)
		{
			_nSortByColumn			= nSortByColumn;
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			if (x is PackageNode && y is PackageNode)
			{
				return ((PackageNode)x).Compare((PackageNode)y, _nSortByColumn);
			}
			if (x is PackageVersionNode && y is PackageVersionNode)
			{
				return ((PackageVersionNode)x).Compare((PackageVersionNode)y, _nSortByColumn);
			}
			return 0;
		}

		#endregion
	}
}
