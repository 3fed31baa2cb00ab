/*
 * Ends the edit of the tree view's focused cell, cancelling it when bCancel is set; with no
 * focused node nothing happens.
 */
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	abstract class TreeViewHelper
	{
		public static void EndEdit(TreeTableView treeview, bool bCancel)
		{
			int column = 0;
			TreeTableViewNode focusednode = treeview.GetFocusedNode(out column);
			if(focusednode != null)
			{
				focusednode.EndEdit(column, bCancel);
			}
		}
	}
}
