using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// The factory of a clicked context menu item and the tree node that gets the new child.
	/// </summary>
	internal class ContextMenuClickEventArgs : EventArgs
	{
		internal ContextMenuClickEventArgs(IElementFactory factory, TreeNode parent)
		{
			Factory = factory;
			Parent = parent;
		}

		internal IElementFactory Factory { get; private set; }

		internal TreeNode Parent { get; private set; }
	}
}
