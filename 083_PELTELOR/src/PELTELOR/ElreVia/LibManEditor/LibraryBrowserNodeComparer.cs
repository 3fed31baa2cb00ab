/*
 * Sorts browser nodes by their primary text, ignoring case, and uses the detail text when the node
 * has no text. Any text that starts with "(" sorts after ordinary names.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.LibManEditor {
	internal class LibraryBrowserNodeComparer : IComparer {
		public static readonly LibraryBrowserNodeComparer Singleton = new LibraryBrowserNodeComparer();

		public int Compare(object x, object y) {
			AbstractLibraryBrowserTreeTableNode xn = (AbstractLibraryBrowserTreeTableNode)x;
			AbstractLibraryBrowserTreeTableNode yn = (AbstractLibraryBrowserTreeTableNode)y;
			LibraryBrowserPrimaryNodeData xd = xn.GetPrimaryNodeData(), yd = yn.GetPrimaryNodeData();
			string xt = xd.Text ?? xd.DetailText, yt = yd.Text ?? yd.DetailText;

			// Putting "ZZZZ" in front pushes bracketed entries to the end. For example, "(none)"
			// becomes "ZZZZ(none)" and sorts after "Alpha".
			xt = xt.StartsWith("(") ? "ZZZZ" + xt : xt;
			yt = yt.StartsWith("(") ? "ZZZZ" + yt : yt;
			return string.Compare(xt, yt, true);
		}
	}
}
