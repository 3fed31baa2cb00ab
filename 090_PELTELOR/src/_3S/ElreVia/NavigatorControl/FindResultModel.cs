/*
 * Builds a flat list of every ObjectNode in a project tree and, on each Find, fills its root rows
 * with the matches: names starting with the search text first, then names that only contain it.
 * The list is collected once in the constructor, so later changes to the project tree are not
 * seen. The name column's renderer reads the current search text through a lambda. Hovering is not
 * tracked.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NavigatorControl
{
	internal class FindResultModel: AbstractTreeTableModel, IHoveredNodeTracker
	{
		internal FindResultModel(TreeTableModel projectModel)
		{
			if (projectModel == null)
			{
				throw new ArgumentNullException("projectModel");
			}
			for (int i = 0; i < projectModel.Sentinel.ChildCount; i++)
			{
				ITreeTableNode rootNode = projectModel.Sentinel.GetChild(i);
				CollectObjectNodes(rootNode);
			}

			UnderlyingModel.AddColumn(
				Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Name"),
				System.Windows.Forms.HorizontalAlignment.Left,
				new ObjectNodeRenderer(() => _findWhat, this),
				new ObjectNodeEditor(),
				false);
			
			
			UnderlyingModel.AddColumn(
				Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Path"),
				System.Windows.Forms.HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox,
				false);
		}

		/// <summary>
		/// Matching ignores case by comparing lower-invariant copies, and findWhat must not be
		/// null. Example: "Mo" becomes "mo", so "Motor" lands in the first group, "AMotor" in the
		/// second and "Timer" in neither, for a count of 2.
		/// </summary>
		internal int Find(string findWhat)
		{
			_findWhat = findWhat;
			_findWhat = _findWhat.ToLowerInvariant();
			// Rows are cleared before the blank check, so an empty or whitespace-only search
			// leaves the view empty and returns 0. Trimming is only used for that check, so " ab"
			// is still matched with its leading space.
			UnderlyingModel.ClearRootNodes();

			if (_findWhat.Trim().Length == 0)
			{
				return 0;
			}

			LList<FindResultObjectNode> namesBeginningWith = new LList<FindResultObjectNode>();
			LList<FindResultObjectNode> namesContaining = new LList<FindResultObjectNode>();
			string name;
			foreach (FindResultObjectNode node in _allResultNodes)
			{
				name = node.ObjectNode.OrgName.ToLowerInvariant();
				if (name.StartsWith(_findWhat))
				{
					namesBeginningWith.Add(node);
				}
				else if (name.IndexOf(_findWhat) >= 0)
				{
					namesContaining.Add(node);
				}
			}

			namesBeginningWith.Sort(
				(FindResultObjectNode on1, FindResultObjectNode on2) =>
				on1.ObjectNode.OrgName.ToLowerInvariant().CompareTo(on2.ObjectNode.OrgName.ToLowerInvariant()));

			namesContaining.Sort(
				(FindResultObjectNode on1, FindResultObjectNode on2) =>
				on1.ObjectNode.OrgName.ToLowerInvariant().CompareTo(on2.ObjectNode.OrgName.ToLowerInvariant()));

			foreach (FindResultObjectNode node in namesBeginningWith)
			{
				UnderlyingModel.AddRootNode(node);
			}
			foreach (FindResultObjectNode node in namesContaining)
			{
				UnderlyingModel.AddRootNode(node);
			}

			return namesBeginningWith.Count + namesContaining.Count;
		}

		/// <summary>
		/// Also recurses through nodes that are not ObjectNodes, so object nodes beneath other node
		/// types are still collected.
		/// </summary>
		private void CollectObjectNodes(ITreeTableNode node)
		{
			if (node is ObjectNode)
			{
				_allResultNodes.Add(new FindResultObjectNode((ObjectNode)node));
			}

			if (node != null)
			{
				for (int i = 0; i < node.ChildCount; i++)
				{
					ITreeTableNode child = node.GetChild(i);
					CollectObjectNodes(child);
				}
			}
		}

		#region IHoveredNodeTracker Members

		public ITreeTableNode HoveredNode
		{
			get
			{
				return null;
			}
		}

		public bool SetHoveredNode(ITreeTableNode hoveredNode)
		{
			return false;
		}

		#endregion

		private string _findWhat;
		private LList<FindResultObjectNode> _allResultNodes = new LList<FindResultObjectNode>();
	}
}
