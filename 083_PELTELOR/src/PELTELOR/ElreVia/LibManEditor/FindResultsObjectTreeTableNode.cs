using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// A found object of a library: its name (bold for a match by name, regular for a match by
	/// comment) with the library as tool tip; the location column shows the path of its parents.
	/// Hits on the same object of the same library title and company share the key ObjectGuid, so
	/// the highest library version is kept.
	/// </summary>
	internal class FindResultsObjectTreeTableNode : AbstractFindResultsTreeTableNode
	{
		private static readonly Icon ICON_OBJECT =
			SystemInstances.Engine.ResourceManager.GetIcon(typeof(FindResultsObjectTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.EmptySheet.ico");

		private readonly ILibraryBrowserNode _node;

		internal FindResultsObjectTreeTableNode(string libraryDisplayName, string libraryTitle,
			System.Version libraryVersion, string libraryCompany, ILibraryBrowserNode node, MatchType match) :
				base(libraryDisplayName, libraryTitle, libraryVersion, libraryCompany, match)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			_node = node;
		}

		protected override FindResultsNodeData GetNodeData()
		{
			return new FindResultsNodeData(ICON_OBJECT, _node.Name, _node.Comment ?? string.Empty, LibraryDisplayName,
				Match == MatchType.Comment ? FontStyle.Regular : FontStyle.Bold);
		}

		protected override string GetLocationString()
		{
			string path = LibraryTitle;
			for (ILibraryBrowserNode parent = _node.Parent; parent != null; parent = parent.Parent)
				path = String.Format("{0}: {1}", path, parent.Name);
			return path;
		}

		internal override Guid ObjectGuid
		{
			get { return _node.ObjectGuid; }
		}
	}

	/// <summary>The single row shown when a search finds nothing.</summary>
	internal class FindResultsNothingFoundTreeTableNode : AbstractFindResultsTreeTableNode
	{
		internal FindResultsNothingFoundTreeTableNode() :
			base(null, string.Empty, new System.Version(), string.Empty, MatchType.None)
		{
		}

		protected override FindResultsNodeData GetNodeData()
		{
			return new FindResultsNodeData(null, Strings.NoResultsFound, string.Empty, string.Empty, FontStyle.Italic);
		}

		protected override string GetLocationString()
		{
			return string.Empty;
		}

		internal override Guid ObjectGuid
		{
			get { return Guid.Empty; }
		}
	}
}
