/*
 * Describes one row of the library diff: the left item, the right item, its diff state, and an
 * accept state that the user can change. Each node is a leaf with no parent and no children, and
 * it cannot be edited. GetValue builds a display record for each of the two columns, choosing the
 * text, colours, font style and icon from the diff state and, for the left column, the accept
 * state. The left column shows the left side as it will look once ApplyAcceptions has run.
 * Changing the accept state notifies the owning model so the view can redraw.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ProjectCompare;


namespace PELTELOR.ElreVia.LibManEditor
{
    internal class LibManDiffNode : ITreeTableNode
    {
        /// <summary>
        /// Column indices used by GetValue; they match the column order that LibManDiffModel
        /// creates, with the right-hand column second.
        /// </summary>
        internal const int COLIDX_LEFTNAME = 0;
        internal const int COLIDX_RIGHTNAME = 1;

        LibManDiffModel _model;
        ILibManItem _lmiLeft;
        ILibManItem _lmiRight;
        DiffState _diffState;
        AcceptState _acceptState;

        /// <summary>
        /// Shared by every node and loaded once from embedded icons; the empty image fills the icon
        /// slot when a side has no item to show.
        /// </summary>
        static readonly Image IMAGE_LIBRARY;
        static readonly Image IMAGE_EMPTY;

        static LibManDiffNode()
        {
            IMAGE_LIBRARY = System.Drawing.Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibManDiffNode), "PELTELOR.ElreVia.LibManEditor.Resources.ManagedLibrary.ico").Handle);
            IMAGE_EMPTY = System.Drawing.Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibManDiffNode), "PELTELOR.ElreVia.LibManEditor.Resources.Empty.ico").Handle);
        }

        /// <summary>
        /// Exactly one item may be null, depending on the diff state: Added rows have no right item
        /// and Deleted rows have no left item. The accept state starts at its default value.
        /// </summary>
        internal LibManDiffNode(LibManDiffModel model,
                                ILibManItem lmiLeft,
                                ILibManItem lmiRight,
                                DiffState diffState)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            _model = model;

            _lmiLeft = lmiLeft;
            _lmiRight = lmiRight;
            _diffState = diffState;
        }

        /// <summary>
        /// Prefers the left name because it is set for every state except Deleted; the model sorts
        /// and looks items up by this value.
        /// </summary>
        internal string InternalName
        {
            get
            {
                if (_lmiLeft != null)
                {
                    return _lmiLeft.Name;
                }
                else if (_lmiRight != null)
                {
                    return _lmiRight.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        internal DiffState DiffState
        {
            get
            {
                return _diffState;
            }
        }

        internal AcceptState AcceptState
        {
            get
            {
                return _acceptState;
            }
            set
            {
                // The check skips the change event when the value is the same, so a bulk
                // SetAllAccepted call only notifies for nodes that actually change.
                if (value != _acceptState)
                {
                    _acceptState = value;
                    _model.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
                }
            }
        }

        internal ILibManItem LeftItem 
        { 
            get
            {
                return _lmiLeft;
            }
        }

        internal ILibManItem RightItem
        {
            get
            {
                return _lmiRight;
            }
        }

        #region ITreeTableNode Members

        public int ChildCount
        {
            get
            {
                return 0;
            }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        /// <summary>
        /// The returned LibManDiffNodeData is what LibManDiffNodeRenderer draws. Green marks Added,
        /// blue marks Deleted, red marks Changed and black on white marks Equal, while gold and
        /// light grey backgrounds in the left column show accepted and not-yet-accepted rows.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLIDX_LEFTNAME:
                    if (_diffState == DiffState.Equal)
                    {
                        return new LibManDiffNodeData(_lmiLeft.Name, Color.Black, Color.White, FontStyle.Regular, IMAGE_LIBRARY);
                    }
                    else if (_diffState == DiffState.Added)
                    {
                        // An accepted addition removes the item from the left, so the left cell
                        // goes blank with the empty icon.
                        if (_acceptState == AcceptState.Accepted)
                        {
                            return new LibManDiffNodeData(string.Empty, Color.Green, Color.Gold, FontStyle.Bold, IMAGE_EMPTY);
                        }
                        else
                        {
                            return new LibManDiffNodeData(_lmiLeft.Name, Color.Green, Color.LightGray, FontStyle.Bold, IMAGE_LIBRARY);
                        }
                    }
                    else if (_diffState == DiffState.Deleted)
                    {
                        // An accepted deletion copies the right item into the left, so the left
                        // cell shows the right item's name.
                        if (_acceptState == AcceptState.Accepted)
                        {
                            return new LibManDiffNodeData(_lmiRight.Name, Color.Blue, Color.Gold, FontStyle.Bold, IMAGE_LIBRARY);
                        }
                        else
                        {
                            return new LibManDiffNodeData(string.Empty, Color.Blue, Color.LightGray, FontStyle.Bold, IMAGE_EMPTY);
                        }
                    }
                    else if (_diffState == DiffState.Changed)
                    {
                        if (_acceptState == AcceptState.Accepted)
                        {
                            return new LibManDiffNodeData(_lmiLeft.Name, Color.Red, Color.Gold, FontStyle.Bold, IMAGE_LIBRARY);
                        }
                        else
                        {
                            return new LibManDiffNodeData(_lmiLeft.Name, Color.Red, Color.LightGray, FontStyle.Bold, IMAGE_LIBRARY);
                        }
                    }
                    else
                    {
                        Debug.Fail("Unknown diff-state.");
                        return null;
                    }
                // The right column does not depend on the accept state, because ApplyAcceptions
                // never changes the right object.
                case COLIDX_RIGHTNAME:
                    if (_diffState == DiffState.Equal)
                    {
                        return new LibManDiffNodeData(_lmiRight.Name, Color.Black, Color.White, FontStyle.Regular, IMAGE_LIBRARY);
                    }
                    else if (_diffState == DiffState.Added)
                    {
                        // Added rows have no right item, so this branch must not touch _lmiRight.
                        return new LibManDiffNodeData(string.Empty, Color.Green, Color.LightGray, FontStyle.Bold, IMAGE_EMPTY);
                    }
                    else if (_diffState == DiffState.Deleted)
                    {
                        return new LibManDiffNodeData(_lmiRight.Name, Color.Blue, Color.LightGray, FontStyle.Bold, IMAGE_LIBRARY);
                    }
                    else if (_diffState == DiffState.Changed)
                    {
                        return new LibManDiffNodeData(_lmiRight.Name, Color.Red, Color.LightGray, FontStyle.Bold, IMAGE_LIBRARY);
                    }
                    else
                    {
                        Debug.Fail("Unknown diff-state.");
                        return null;
                    }
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public bool HasChildren
        {
            get
            {
                return false;
            }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// IsEditable always returns false, so a caller that respects it never reaches this throw.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This node is read-only.");
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            throw new ArgumentOutOfRangeException("nIndex1");
        }

        #endregion
    }
}
