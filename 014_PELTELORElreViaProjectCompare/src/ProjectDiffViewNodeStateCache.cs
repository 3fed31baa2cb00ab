/*
 * Remembers a tree view's focused, top, selected and expanded rows by the Guid of each row's
 * ProjectDiffViewNode model, and reapplies them to a view later so the state survives a rebuild of
 * the rows. Store must run before Restore; before any Store, Restore only expands all, collapses
 * all and deselects all. Both methods map Guids to rows through the same recursive walk, and rows
 * whose model is not a ProjectDiffViewNode are skipped.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ProjectCompare
{
    class ProjectDiffViewNodeStateCache
    {
        private Guid _focusedNodeId;
        private Guid _topNodeId;
        private IList<Guid> _selectedNodeIds;
        private IList<Guid> _expandedNodeIds;

        internal void Store(TreeTableView view)
        {
            if (view == null) throw new ArgumentNullException("view");

            //fill node dictionary
            LDictionary<Guid, TreeTableViewNode> nodeDictionary = new LDictionary<Guid, TreeTableViewNode>();
            // Only rows that currently exist under view.Nodes are found here.
            FillNodeDictionary(view, view.Nodes, nodeDictionary);

            // retrieve focused and top node
            _focusedNodeId = Guid.Empty;
            if (view.FocusedNode != null)
            {
                ProjectDiffViewNode node = view.GetModelNode(view.FocusedNode) as ProjectDiffViewNode;
                if (node != null) _focusedNodeId = node.Id;
            }

            _topNodeId = Guid.Empty;
            if (view.TopNode != null)
            {
                ProjectDiffViewNode node = view.GetModelNode(view.TopNode) as ProjectDiffViewNode;
                if (node != null) _topNodeId = node.Id;
            }

            //retrieve selected and expanded nodes
            _selectedNodeIds = new LList<Guid>();
            _expandedNodeIds = new LList<Guid>();
            foreach (KeyValuePair<Guid, TreeTableViewNode> pair in nodeDictionary)
            {
                if (pair.Value.Selected) _selectedNodeIds.Add(pair.Key);
                // Rows without children are not recorded even when flagged expanded, since
                // expanding them later changes nothing.
                if (pair.Value.Expanded && pair.Value.Nodes.Count > 0) _expandedNodeIds.Add(pair.Key);
            }
        }

        internal void Restore(TreeTableView view)
        {
            if (view == null) throw new ArgumentNullException("view");

            //expand all nodes -> create nodes if we are in lazy expand mode
            //why? because we do not know which items are expanded...
            view.ExpandAll();

            //build node dictionary
            LDictionary<Guid, TreeTableViewNode> nodeDictionary = new LDictionary<Guid, TreeTableViewNode>();
            // Built after ExpandAll so every row exists; the saved Guids alone do not say which
            // collapsed subtrees hold them.
            FillNodeDictionary(view, view.Nodes, nodeDictionary);

            //collapse all nodes
            view.CollapseAll();

            //expand former expanded nodes
            TreeTableViewNode node;
            if (_expandedNodeIds != null)
            {
                foreach (Guid id in _expandedNodeIds)
                {
                    // TryGetValue sets node to null on a miss, so rows removed since Store are
                    // skipped and no earlier value carries over.
                    nodeDictionary.TryGetValue(id, out node);
                    if (node != null) node.Expand();
                }
            }

            //deselect all nodes
            view.DeselectAll();

            //select former selected nodes
            if (_selectedNodeIds != null)
            {
                foreach (Guid id in _selectedNodeIds)
                {
                    nodeDictionary.TryGetValue(id, out node);
                    if (node != null) node.Selected = true;
                }
            }

            //restore focused and top node
            if (_focusedNodeId != Guid.Empty)
            {
                nodeDictionary.TryGetValue(_focusedNodeId, out node);
                if (node != null) node.Focus(0);
            }

            // Applied last, after all expanding and collapsing, so the scroll position is not
            // changed again afterwards.
            if (_topNodeId != Guid.Empty)
            {
                nodeDictionary.TryGetValue(_topNodeId, out node);
                if (node != null) view.TopNode = node;
            }

        }

        private void FillNodeDictionary(TreeTableView view, TreeTableViewNodeCollection coll, IDictionary<Guid, TreeTableViewNode> nodeDictionary)
        {
            // Null inputs end the walk silently, which also covers a row with no child collection.
            if (view == null || coll == null || nodeDictionary == null) return;

            foreach (TreeTableViewNode node in coll)
            {
                ProjectDiffViewNode pNode = view.GetModelNode(node) as ProjectDiffViewNode;
                if (pNode != null)
                    nodeDictionary[pNode.Id] = node;

                FillNodeDictionary(view, node.Nodes, nodeDictionary);
            }
        }
    }
}
