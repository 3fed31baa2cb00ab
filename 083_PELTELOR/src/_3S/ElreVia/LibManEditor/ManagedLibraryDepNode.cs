/*
 * Represents one dependency in the tree table and builds the whole subtree below it eagerly in its
 * constructor. It does this by resolving the name through the library manager and creating a child
 * for each dependency of the found library. A name that resolves to nothing, or that starts with
 * '#', becomes a leaf. Recursion stops where the same display name already appears among the
 * ancestors, so a dependency cycle ends in a leaf. Icons are loaded once per type, and GetValue
 * picks cell text and icon depending on whether the library was found.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
    internal class ManagedLibraryDepNode : ITreeTableNode
    {
        private const int COLUMN_TITLE = 0;
        private const int COLUMN_VERSION = 1;
        private const int COLUMN_COMPANY = 2;
        private string _stDisplayName;
        private IManagedLibrary _managedLibrary;
        private ManagedLibraryDepNode _parent;
        private ManagedLibraryDepNode[] _children;

        private static System.Drawing.Image s_imageUnavailableLibrary;
        private static System.Drawing.Image s_imageDependentLibrary;
        public ManagedLibraryDepNode(ManagedLibraryDepNode parent, string stDisplayName)
        {
            if (stDisplayName == null)
            {
                throw new ArgumentNullException("stDisplayName");
            }

            // The trimmed name is used for display, for the lookup and for the ancestor check
            // alike.
            _stDisplayName = TrimResolverGuid(stDisplayName);
            _parent = parent;
            // Names starting with '#' are never looked up, so _managedLibrary stays null and the
            // node gets no children.
            if(!_stDisplayName.StartsWith("#"))
            {
                IManagedLibraryRepository repos;
                _managedLibrary = Common.ManagedLibraryMgr.FindLibrary(_stDisplayName, out repos);
            }

            if (_managedLibrary != null)
            {
                // Only the chain of ancestors is checked, not siblings or other branches. The same
                // library may appear in several branches, each with its full subtree, but never
                // twice on one path from a root.
                ManagedLibraryDepNode candidateParent = parent;
                bool bFoundParentDuplicate = false;
                while (candidateParent != null)
                {
                    if (candidateParent.DisplayName == _stDisplayName)
                    {
                        bFoundParentDuplicate = true;
                        break;
                    }
                    candidateParent = candidateParent.Parent as ManagedLibraryDepNode;
                }
                if (bFoundParentDuplicate)
                {
                    _children = new ManagedLibraryDepNode[0];
                }
                else
                {
                    string[] depStrings = _managedLibrary.Dependencies;
                    _children = new ManagedLibraryDepNode[depStrings.Length];
                    for (int i = 0; i < depStrings.Length; ++i)
                    {
                        _children[i] = new ManagedLibraryDepNode(this, depStrings[i]);
                    }
                }
            }
            else
            {
                _children = new ManagedLibraryDepNode[0];
            }
        }

        /// <summary>
        /// Cuts a '#'-prefixed name at its last '#', so "#Abc#xyz" becomes "#Abc". A name whose
        /// only '#' is the first character gives index 0 and is returned unchanged, as is any name
        /// not starting with '#'.
        /// </summary>
        private static string TrimResolverGuid(string stDisplayName)
        {
            if (stDisplayName.StartsWith("#"))
            {
                int i = stDisplayName.LastIndexOf('#');
                if (i > 0)
                {
                    return stDisplayName.Substring(0, i);
                }
            }
            return stDisplayName;
        }

        /// <summary>
        /// Loads both images once for all nodes, the first time the type is used.
        /// </summary>
        static ManagedLibraryDepNode()
        {
            System.Drawing.Icon errorLibraryIcon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryTreeNode), "PELTELOR.ElreVia.LibManEditor.Resources.UnavailableLibrary.ico");
            System.Drawing.Icon hardcodedLibraryIcon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryTreeNode), "PELTELOR.ElreVia.LibManEditor.Resources.DependentLibrary.ico");

            s_imageUnavailableLibrary = Bitmap.FromHicon(errorLibraryIcon.Handle);
            s_imageDependentLibrary = Bitmap.FromHicon(hardcodedLibraryIcon.Handle);
        }

        #region ITreeTableNode members

        public string DisplayName
        {
            get { return _stDisplayName; }
        }

        public bool HasChildren
        {
            get { return _children.Length > 0; }
        }

        public int ChildCount
        {
            get { return _children.Length; }
        }

        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLUMN_TITLE:
                    // A found library shows its Title. Otherwise the trimmed display name is
                    // shown, with the dependent icon for '#' names and the unavailable icon for
                    // names that could not be resolved.
                    if (_managedLibrary != null)
                    {
                        return new IconLabelTreeTableViewCellData(s_imageDependentLibrary, _managedLibrary.Title);
                    }
                    else if(_stDisplayName != null && _stDisplayName.StartsWith("#"))
                    {
                        return new IconLabelTreeTableViewCellData(s_imageDependentLibrary, _stDisplayName);
                    }
                    else
                    {
                        return new IconLabelTreeTableViewCellData(s_imageUnavailableLibrary, _stDisplayName);
                    }
                case COLUMN_VERSION:
                    // Unresolved and '#' nodes show an empty version and company; a found library
                    // with a null company also shows an empty company.
                    if (_managedLibrary != null)
                    {
                        return _managedLibrary.Version.ToString();
                    }
                    else
                    {
                        return String.Empty;
                    }
                case COLUMN_COMPANY:
                    if (_managedLibrary != null && _managedLibrary.Company != null)
                    {
                        return _managedLibrary.Company;
                    }
                    else
                    {
                        return String.Empty;
                    }
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This node is read-only.");
        }

        public int GetIndex(ITreeTableNode node)
        {
            // Array.IndexOf returns -1 when the node is not a direct child.
            return Array.IndexOf(_children, node);
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            // Swaps in place; both indices must be valid or the array access throws.
            ManagedLibraryDepNode child = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = child;
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _children[nIndex];
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return _parent; }
        }
        #endregion
    }
}
