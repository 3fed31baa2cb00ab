/*
 * Builds a library entry under a category in the library browser tree. It shows the library title
 * with the library icon, and the library company goes in the secondary column. Its object GUID is
 * empty because it stands for a whole library rather than an object. It reports no children.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManEditor {
	internal class LibraryBrowserLibraryTreeTableNode : AbstractLibraryBrowserTreeTableNode {
		private static readonly System.Drawing.Icon ICON_LIBRARY = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryBrowserLibraryTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.ManagedLibrary.ico");

		private LibraryBrowserCategoryTreeTableNode _parent;

		internal LibraryBrowserLibraryTreeTableNode(LibraryBrowserCategoryTreeTableNode parent, string libraryTitle, Version libraryVersion, string libraryCompany)
			:base (libraryTitle, libraryVersion, libraryCompany, Guid.Empty)
		{
			_parent = parent;
		}

		internal override LibraryBrowserPrimaryNodeData GetPrimaryNodeData() {
			return new LibraryBrowserPrimaryNodeData(LibraryBrowserLibraryTreeTableNode.ICON_LIBRARY, LibraryTitle, null, null, System.Drawing.FontStyle.Regular);
		}

		protected override string GetSecondaryNodeData() {
			return LibraryCompany;
		}

		internal override IList<AbstractLibraryBrowserTreeTableNode> Children {
			// Gives null rather than an empty list, so anything that walks Children has to check
			// for null before iterating.
			get { return null; }
		}

		public override ITreeTableNode Parent {
			get { return _parent; }
		}
	}
}
