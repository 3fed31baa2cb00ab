/*
 * Shows a search-result row that holds only a text and a detail text. It carries no library data
 * and an empty object GUID, and its match type is fixed to Comment. It draws without an icon, and
 * its secondary column is empty.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.LibManEditor {
	class FullTextSearchTextTreeTableNode : AbstractFullTextSearchLibraryBrowserTreeTableNode {
		private string _text;
		private string _detailText;

		internal FullTextSearchTextTreeTableNode(string text, string detailText)
			: base(null, null, null, Guid.Empty, FullTextSearchMatchType.Comment)
		{
			_text = text;
			_detailText = detailText;
		}

		internal override LibraryBrowserPrimaryNodeData GetPrimaryNodeData() {
			// The detail text takes the slot that object hits use for their ancestor path, and the
			// row has no tooltip.
			return new LibraryBrowserPrimaryNodeData(null, _text, _detailText, null, System.Drawing.FontStyle.Regular);
		}

		protected override string GetSecondaryNodeData() {
			return string.Empty;
		}
	}
}
