/*
 * Represents one full-text search hit on a library browser node. It keeps that node so it can show
 * the node's name, the names of its ancestors and a shortened comment, with the library title as
 * secondary text. It can rank itself against another hit on the same object by match type. The
 * static helper picks an editor view factory for a type from the engine's view factory manager.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.LibManEditor {
	internal partial class FullTextSearchObjectResultTreeTableNode : AbstractFullTextSearchLibraryBrowserTreeTableNode {
		private static readonly Icon ICON_EMPTYSHEET = SystemInstances.Engine.ResourceManager.GetIcon(typeof(FullTextSearchObjectResultTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.EmptySheet.ico");

		private ILibraryBrowserNode _node;

		internal FullTextSearchObjectResultTreeTableNode(string libraryTitle, Version libraryVersion, string libraryCompany, ILibraryBrowserNode node, FullTextSearchMatchType match)
			: base(libraryTitle, libraryVersion, libraryCompany, node.ObjectGuid, match)
		{
			_node = node;
		}

		internal override LibraryBrowserPrimaryNodeData GetPrimaryNodeData() {
			return new LibraryBrowserPrimaryNodeData(this.GetIcon(), _node.Name, this.GetPath(), this.GetComment(), FontStyle.Regular);
		}

		protected override string GetSecondaryNodeData() {
			return LibraryTitle;
		}

		/// <summary>
		/// The base comparison decides first, and only an Equal result goes on to the checks below.
		/// The cast throws if the other node is not a FullTextSearchObjectResultTreeTableNode.
		/// </summary>
		internal override FullTextSearchQualityComparison CompareQuality(AbstractFullTextSearchLibraryBrowserTreeTableNode node) {
			FullTextSearchQualityComparison comp = base.CompareQuality(node);
			if (comp != FullTextSearchQualityComparison.Equal) return comp;

			ILibraryBrowserNode ownNode = _node, otherNode = ((FullTextSearchObjectResultTreeTableNode)node)._node;
			if (ownNode.ObjectGuid != otherNode.ObjectGuid) return FullTextSearchQualityComparison.Different;

			// A higher FullTextSearchMatchType value counts as the better match for the same
			// object.
			FullTextSearchMatchType am = this.Match, bm = node.Match;
			if (am > bm) return FullTextSearchQualityComparison.Better;
			if (am < bm) return FullTextSearchQualityComparison.Worse;
			return FullTextSearchQualityComparison.Equal;
		}

		/// <summary>
		/// Climbs the parent chain and puts each ancestor's name in front, joined by ": ". The
		/// node's own name is left out, so a node with no parent gives an empty string. For node C
		/// under B under A, the first step gives "B" and the second gives "A: B".
		/// </summary>
		private string GetPath() {
			ILibraryBrowserNode node = _node;
			string path = string.Empty;
			while (node.Parent != null) {
				node = node.Parent;
				if (path.Length == 0) path = node.Name;
				else path = String.Format("{0}: {1}", node.Name, path);
			}
			return path;
		}

		/// <summary>
		/// A null comment becomes empty. A comment longer than 512 characters keeps its first 512
		/// and gets "[...]" added, so 600 characters become 517.
		/// </summary>
		private string GetComment() {
			string comment = _node.Comment;
			if (comment == null) return string.Empty;
			if (comment.Length <= 512) return comment;
			else return comment.Substring(0, 512) + "[...]";
		}

		/// <summary>
		/// Returns the registered default factory for the type if there is one. Otherwise it
		/// returns the first listed factory that is not a properties editor, and null if no such
		/// factory exists.
		/// </summary>
		private static IEditorViewFactory FindEditorViewFactory(Type type, Type[] embeddedTypes) {
			Guid defaultFactory;
			defaultFactory = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(type, embeddedTypes);
			if (defaultFactory == Guid.Empty) {
				Guid[] factories;
				factories = SystemInstances.Engine.Frame.ViewFactoryManager.GetEditorViewFactories(type, embeddedTypes);
				Debug.Assert(factories != null);

				IEditorViewFactory factory;
				foreach (Guid guid in factories) {
					factory = SystemInstances.Engine.Frame.ViewFactoryManager.GetEditorViewFactory(guid);
					Debug.Assert(factory != null);
					if (!(factory is IPropertiesEditorViewFactory)) {
						defaultFactory = guid;
						break;
					}
				}
			}
			if (defaultFactory != Guid.Empty) return SystemInstances.Engine.Frame.ViewFactoryManager.GetEditorViewFactory(defaultFactory);
			return null;
		}
	}
}
