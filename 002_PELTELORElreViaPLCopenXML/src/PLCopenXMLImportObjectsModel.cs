/*
 * Holds the tree of importable objects from one PLCopenXML file for a single-column tree-table
 * view. The parameterless Refill lists every object without checkboxes. The selection-based Refill
 * lists, with checkboxes, only the objects that accept the selected project object as their
 * parent. Both sort the roots afterwards. Later queries walk the node tree recursively from the
 * sentinel to collect checked objects, gather type names, or set checks by type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class PLCopenXMLImportObjectsModel : AbstractTreeTableModel
    {
        internal IPLCopenXMLFile File;

        /// <summary>
        /// Filled by GetAllObjectTypes on its first call and never cleared, so a later Refill does
        /// not change the cached set.
        /// </summary>
        private IEnumerable<string> _allObjectTypes;

        internal PLCopenXMLImportObjectsModel(IPLCopenXMLFile file)
        {
            File = file;
            // Adds one unnamed column, drawn and edited by the node renderer and editor
            // singletons.
            UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, PLCopenXMLObjectNodeRenderer.Singleton, PLCopenXMLObjectNodeEditor.Singleton, false);
        }

        internal void Refill(ISVNode[] selectedSVNodes)
        {
            // Roots are cleared first, so a multi-selection leaves the tree empty.
            UnderlyingModel.ClearRootNodes();
            if (selectedSVNodes != null && selectedSVNodes.Length > 1)
            {
                return;
            }
            ISVNode node = selectedSVNodes != null && selectedSVNodes.Length > 0 ? selectedSVNodes[0] : null;
            // Folders are skipped by climbing to the first non-folder ancestor. With no selection,
            // or only folders up the chain, selectedObject is null and is still offered to each
            // object.
            while (node != null && node.IsFolder)
            {
                node = node.Parent;
            }
            IMetaObject metaObject = node != null ? node.GetObjectToRead() : null;
            IObject selectedObject = metaObject != null ? metaObject.Object : null;
            InsertInsertableObjects(selectedObject, File.Objects);
            // Roots are ordered by the wrapped objects' own CompareTo, through Comparer.
            Sort((ITreeTableNode)null, true, Comparer.SINGLETON);
        }

        internal void Refill()
        {
            UnderlyingModel.ClearRootNodes();
            InsertAllObjects(File.Objects);
            Sort((ITreeTableNode)null, true, Comparer.SINGLETON);
        }

        private void InsertAllObjects(IEnumerable<IPLCopenXMLImportObject> objects)
        {
            if (objects != null)
            {
                // The foreach casts each item to AbstractPLCopenXMLImportObject. Any other
                // IPLCopenXMLImportObject implementation throws InvalidCastException.
                foreach (AbstractPLCopenXMLImportObject obj in objects)
                {
                    UnderlyingModel.AddRootNode(new PLCopenXMLImportObjectNode(obj, this, false));
                }
            }
        }

        private void InsertInsertableObjects(IObject selectedObject, IEnumerable<IPLCopenXMLImportObject> objects)
        {
            if (objects != null)
            {
                foreach (AbstractPLCopenXMLImportObject obj in objects)
                {
                    // If AcceptsParentObject throws, the exception is swallowed and that object is
                    // left out.
                    try
                    {
                        if (obj.AcceptsParentObject(selectedObject))
                        {
                            UnderlyingModel.AddRootNode(new PLCopenXMLImportObjectNode(obj, this, true));
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        internal ICollection<IPLCopenXMLImportObject> GetCheckedObjects()
        {
            // Dictionary keys act as a set, so each checked object appears once.
            LDictionary<IPLCopenXMLImportObject, object> dict = new LDictionary<IPLCopenXMLImportObject, object>();
            CollectCheckedObjects(dict, UnderlyingModel.Sentinel);
            return dict.Keys;
        }

        private void CollectCheckedObjects(IDictionary<IPLCopenXMLImportObject, object> dict, ITreeTableNode node)
        {
            for (int i = 0; i < node.ChildCount; i++)
            {
                PLCopenXMLImportObjectNode child = node.GetChild(i) as PLCopenXMLImportObjectNode;
                // A node's check state does not decide whether its children are visited, so
                // checked descendants of unchecked nodes are still collected.
                if (child != null && child.Checked)
                {
                    dict[child.Object] = null;
                }
                CollectCheckedObjects(dict, child);
            }
        }

        /// <summary>
        /// Type names come from TypeDisplayName on every node, with duplicates removed, in
        /// SortedSet order.
        /// </summary>
        internal IEnumerable<string> GetAllObjectTypes()
        {
            if (_allObjectTypes == null)
            {
                SortedSet<string> types = new SortedSet<string>();
                CollectAllObjectTypes(types, UnderlyingModel.Sentinel);
                _allObjectTypes = types;
            }
            return _allObjectTypes;
        }

        private void CollectAllObjectTypes(ISet<string> dict, ITreeTableNode node)
        {
            for (int i = 0; i < node.ChildCount; i++)
            {
                PLCopenXMLImportObjectNode child = node.GetChild(i) as PLCopenXMLImportObjectNode;
                if (child != null && child.Object != null && child.Object.TypeDisplayName != null)
                {
                    dict.Add(child.Object.TypeDisplayName);
                }
                CollectAllObjectTypes(dict, child);
            }
        }

        internal void SetCheck(string stObjectType, bool bCheck)
        {
            SetCheck(UnderlyingModel.Sentinel, stObjectType, bCheck);
        }

        /// <summary>
        /// A null type matches every node. Because Checked cascades, a match also sets all its
        /// descendants and, when checking, ticks its ancestors, whatever their types.
        /// </summary>
        private void SetCheck(ITreeTableNode node, string stObjectType, bool bCheck)
        {
            for (int i = 0; i < node.ChildCount; i++)
            {
                PLCopenXMLImportObjectNode child = node.GetChild(i) as PLCopenXMLImportObjectNode;
                if (child != null)
                {
                    if (stObjectType == null || child.Object.TypeDisplayName == stObjectType)
                    {
                        child.Checked = bCheck;
                    }
                }
                SetCheck(child, stObjectType, bCheck);
            }
        }

        /// <summary>
        /// Casts both arguments to nodes and delegates to the node's CompareTo.
        /// </summary>
        private class Comparer : IComparer
        {
            internal static readonly Comparer SINGLETON = new Comparer();

            public int Compare(object x, object y)
            {
                PLCopenXMLImportObjectNode nodeX = (PLCopenXMLImportObjectNode)x;
                PLCopenXMLImportObjectNode nodeY = (PLCopenXMLImportObjectNode)y;
                return nodeX.CompareTo(nodeY);
            }
        }
    }
}
