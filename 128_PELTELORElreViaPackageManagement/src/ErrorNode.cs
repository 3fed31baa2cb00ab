/*
 * A read-only, childless tree-table row that shows a message next to a shared error icon in its
 * single column. TargetProfileListModel fills its list with these rows when no target profile can
 * be offered.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	internal class ErrorNode : ITreeTableNode
	{
		#region Static

		/// <summary>
		/// The icon is converted to a bitmap once, and every instance shares it.
		/// </summary>
		static Image IMAGE_ERROR = Bitmap.FromHicon(Resources.Ico_Error.Handle);

		#endregion

		#region Private Fields
		
		string _stText;

		#endregion

		#region Standard

		internal ErrorNode(string stText)
		{
			_stText = stText;
		}

		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			// Only column 0 exists for this row; any other index throws.
			if (nColumnIndex != 0)
				throw new ArgumentOutOfRangeException("nColumnIndex");

			return new IconLabelTreeTableViewCellData(IMAGE_ERROR, _stText);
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
				return null;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Every write attempt throws, matching IsEditable, which returns false for all
			// columns.
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion
	}
}
