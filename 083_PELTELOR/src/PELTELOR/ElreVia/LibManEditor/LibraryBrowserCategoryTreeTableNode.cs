/*
 * Builds a named grouping node in the library browser tree. It has a parent category, which is
 * null at the root, and a child list that holds libraries or further categories. It draws in bold
 * with the category icon and has no secondary text, no library data and an empty object GUID.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor {
	internal class LibraryBrowserCategoryTreeTableNode : AbstractLibraryBrowserTreeTableNode {
		private static readonly System.Drawing.Icon ICON_CATEGORY = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryBrowserCategoryTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.Category.ico");

		LibraryBrowserCategoryTreeTableNode _parent;
		string _name;
		/// <summary>
		/// Children hands out this list itself, not a copy. Callers build the tree by adding to it,
		/// and whatever they add becomes this node's children.
		/// </summary>
		private LList<AbstractLibraryBrowserTreeTableNode> _children = new LList<AbstractLibraryBrowserTreeTableNode>();

		internal LibraryBrowserCategoryTreeTableNode(LibraryBrowserCategoryTreeTableNode parent, string name)
			:base (null, null, null, Guid.Empty)
		{
			_parent = parent;
			_name = name;
		}

		internal override LibraryBrowserPrimaryNodeData GetPrimaryNodeData() {
			return new LibraryBrowserPrimaryNodeData(LibraryBrowserCategoryTreeTableNode.ICON_CATEGORY, _name, null, null, System.Drawing.FontStyle.Bold);
		}

		protected override string GetSecondaryNodeData() {
			return string.Empty;
		}

		internal override IList<AbstractLibraryBrowserTreeTableNode> Children {
			get { return _children; }
		}

		public override ITreeTableNode Parent {
			get { return _parent; }
		}
	}
}
