/*
 * Compares the library items of two library-manager objects by name, shows the result as a flat
 * list of root nodes for a tree-table view, and writes accepted differences back into the left
 * object. The constructor puts each side into a dictionary keyed by item name. It then marks each
 * name Added (left only), Deleted (right only), Changed or Equal (by ItemEquals), sorts the nodes
 * by name ignoring case and adds them as roots. It keeps the right object so that ApplyAcceptions
 * can later clone items from it. The navigation, counting and apply methods all walk the same root
 * children in their sorted order, reading each node's accept state as set on the nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.LibManEditor
{
    internal class LibManDiffModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Totals fixed by the constructor; they count differences found, not differences accepted,
        /// and do not change when accept states change.
        /// </summary>
        int _nChangesCount;
        int _nAdditionsCount;
        int _nDeletionsCount;

        /// <summary>
        /// Kept only so that ApplyAcceptions can look up and clone right-hand items; the left
        /// object is passed in again at apply time.
        /// </summary>
        ILibManObject _lmoRight;

        /// <summary>
        /// Both objects must be non-null, because CollectItems asserts it; the nodes keep
        /// references to the items themselves, not copies.
        /// </summary>
        internal LibManDiffModel(ILibManObject lmoLeft, ILibManObject lmoRight)
        {
            //--- add column
            SynchronizeColumns(false);

            //--- collect the library items
            IDictionary<string, ILibManItem> dictLeft = CollectItems(lmoLeft);
            // If one side lists the same name twice, the later item overwrites the earlier one in
            // its dictionary, so each name yields at most one node.
            IDictionary<string, ILibManItem> dictRight = CollectItems(lmoRight);

            //--- diff the library items
            LList<LibManDiffNode> listNodes = new LList<LibManDiffNode>();
            ILibManItem lmiLeft, lmiRight;
            // The first pass covers every left name and the second pass adds right-only names, so
            // each name in the union gets exactly one node.
            foreach (KeyValuePair<string, ILibManItem> item in dictLeft)
            {
                lmiLeft = item.Value;
                // TryGetValue sets lmiRight to null when the key is missing, which is what sends
                // the name into the Added branch below.
                dictRight.TryGetValue(item.Key, out lmiRight);
                if (lmiRight == null)
                {
                    // Added means present only on the left; the node carries a null right item,
                    // and GetValue relies on that pattern.
                    listNodes.Add(new LibManDiffNode(this, lmiLeft, null, DiffState.Added));
                    _nAdditionsCount++;
                }
                else if (!ItemEquals(lmiLeft, lmiRight))
                {
                    listNodes.Add(new LibManDiffNode(this, lmiLeft, lmiRight, DiffState.Changed));
                    _nChangesCount++;
                }
                else
                {
                    listNodes.Add(new LibManDiffNode(this, lmiLeft, lmiRight, DiffState.Equal));
                }
            }

            // Only names absent from the left are taken here; names present on both sides were
            // already handled in the first loop.
            foreach (KeyValuePair<string, ILibManItem> item in dictRight)
            {
                if (!(dictLeft.ContainsKey(item.Key)))
                {
                    listNodes.Add(new LibManDiffNode(this, null, item.Value, DiffState.Deleted));
                    _nDeletionsCount++;
                }
            }

            //--- add nodes
            listNodes.Sort(delegate(LibManDiffNode node1, LibManDiffNode node2)
                           {
                               // The comparison ignores case, so "abc" sorts before "ABD"; names
                               // that differ only in case keep no particular order relative to
                               // each other.
                               return string.Compare(node1.InternalName, node2.InternalName, true);
                           });
            foreach (LibManDiffNode node in listNodes)
            {
                // Adding in sorted order makes the root child index equal to display order, which
                // GetNextNode and GetPreviousNode depend on.
                UnderlyingModel.AddRootNode(node);
            }

            _lmoRight = lmoRight;
        }

        /// <summary>
        /// Column 0 is created on first use; after that, the flag removes or restores column 1,
        /// which holds the right-hand side.
        /// </summary>
        void SynchronizeColumns(bool bSingleColumn)
        {
            if (UnderlyingModel.ColumnCount == 0)
            {
                UnderlyingModel.AddColumn(string.Empty, System.Windows.Forms.HorizontalAlignment.Left, LibManDiffNodeRenderer.Singleton, NoopTreeTableViewEditor.Singleton, false);
            }
            // Only one column is removed or added per call, so the count moves between one and two
            // and never goes higher through this method.
            if (bSingleColumn && UnderlyingModel.ColumnCount > 1)
            {
                UnderlyingModel.RemoveColumn(1);
            }
            else if (!bSingleColumn && UnderlyingModel.ColumnCount == 1)
            {
                UnderlyingModel.AddColumn(string.Empty, System.Windows.Forms.HorizontalAlignment.Left, LibManDiffNodeRenderer.Singleton, NoopTreeTableViewEditor.Singleton, false);
            }
        }

        internal int ChangesCount
        {
            get
            {
                return _nChangesCount;
            }
        }

        internal int AdditionsCount
        {
            get
            {
                return _nAdditionsCount;
            }
        }

        internal int DeletionsCount
        {
            get
            {
                return _nDeletionsCount;
            }
        }

        /// <summary>
        /// Returns true as soon as any node has left the Pending state, whether accepted or
        /// otherwise; an empty list is never dirty.
        /// </summary>
        internal bool IsDirty()
        {
            for (int i = 0; i < Sentinel.ChildCount; ++i)
            {
                LibManDiffNode node = Sentinel.GetChild(i) as LibManDiffNode;
                if (node != null)
                {
                    if (node.AcceptState != AcceptState.Pending)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each non-pending node makes the left object match the right for that name: Changed swaps
        /// in a clone of the right item, Added removes the left item, Deleted adds a clone of the
        /// right item; Equal nodes are ignored.
        /// </summary>
        internal void ApplyAcceptions(ILibManObject lmoLeft)
        {
            Debug.Assert(lmoLeft != null);
            for (int i = 0; i < Sentinel.ChildCount; ++i)
            {
                LibManDiffNode node = Sentinel.GetChild(i) as LibManDiffNode;
                if (node != null)
                {
                    if (node.AcceptState != AcceptState.Pending)
                    {
                        switch (node.DiffState)
                        {
                            // The old left item is removed before the clone is added, so the left
                            // object never holds two items with the same name.
                            case DiffState.Changed:
                                {
                                    ILibManItem lmiLeft = FindItem(node.InternalName, lmoLeft);
                                    lmoLeft.Remove(lmiLeft);
                                    ILibManItem lmiRight = FindItem(node.InternalName, _lmoRight);
                                    // Cloning stops the left object from sharing an item instance
                                    // with the right object.
                                    lmoLeft.Add((lmiRight as ICloneable).Clone() as ILibManItem);
                                }
                                break;
                            case DiffState.Added:
                                {
                                    ILibManItem lmiLeft = FindItem(node.InternalName, lmoLeft);
                                    lmoLeft.Remove(lmiLeft);
                                }
                                break;
                            case DiffState.Deleted:
                                {
                                    ILibManItem lmiRight = FindItem(node.InternalName, _lmoRight);
                                    lmoLeft.Add((lmiRight as ICloneable).Clone() as ILibManItem);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search comparing names with ==, which is an ordinal, case-sensitive match;
        /// returns null when no item has that name.
        /// </summary>
        static ILibManItem FindItem(string stInternalName, ILibManObject lmo)
        {
            Debug.Assert(lmo != null);
            foreach (ILibManItem lmi in lmo.GetAllLibraries(false))
            {
                if (lmi.Name == stInternalName)
                {
                    return lmi;
                }
            }
            return null;
        }

        /// <summary>
        /// The false argument to GetAllLibraries is passed the same way in FindItem, so lookups
        /// during apply see the same item set as the diff.
        /// </summary>
        static IDictionary<string, ILibManItem> CollectItems(ILibManObject lmo)
        {
            Debug.Assert(lmo != null);
            IDictionary<string, ILibManItem> dictItems = new LDictionary<string, ILibManItem>();
            foreach (ILibManItem lmi in lmo.GetAllLibraries(false))
            {
                dictItems[lmi.Name] = lmi;
            }
            return dictItems;
        }

        /// <summary>
        /// Two items are equal only if name, namespace, the four flags, default resolution and
        /// parameter values all match; parameter values count as equal when their ToString texts
        /// are equal.
        /// </summary>
        static bool ItemEquals(ILibManItem lmiLeft, ILibManItem lmiRight)
        {
            Debug.Assert(lmiLeft != null);
            Debug.Assert(lmiRight != null);

            if (lmiLeft.Name != lmiRight.Name)
            {
                return false;
            }

            string stNamespaceLeft;
            IDictionary<string, IExpression> dictParameterValuesLeft;
            bool bHideWhenReferencedAsDependencyLeft, bPublishSymbolsInContainerLeft, bQualifiedOnlyLeft, bSystemLibraryLeft;
            string stDefaultResolutionLeft;
            GetItemInfo(lmiLeft, out stNamespaceLeft, out dictParameterValuesLeft, out bHideWhenReferencedAsDependencyLeft, out bPublishSymbolsInContainerLeft, out bQualifiedOnlyLeft, out bSystemLibraryLeft, out stDefaultResolutionLeft);

            string stNamespaceRight;
            IDictionary<string, IExpression> dictParameterValuesRight;
            bool bHideWhenReferencedAsDependencyRight, bPublishSymbolsInContainerRight, bQualifiedOnlyRight, bSystemLibraryRight;
            string stDefaultResolutionRight;
            GetItemInfo(lmiRight, out stNamespaceRight, out dictParameterValuesRight, out bHideWhenReferencedAsDependencyRight, out bPublishSymbolsInContainerRight, out bQualifiedOnlyRight, out bSystemLibraryRight, out stDefaultResolutionRight);

            if (stNamespaceLeft != stNamespaceRight)
            {
                return false;
            }
            if (bHideWhenReferencedAsDependencyLeft != bHideWhenReferencedAsDependencyRight)
            {
                return false;
            }
            if (bPublishSymbolsInContainerLeft != bPublishSymbolsInContainerRight)
            {
                return false;
            }
            if (bQualifiedOnlyLeft != bQualifiedOnlyRight)
            {
                return false;
            }
            if (bSystemLibraryLeft != bSystemLibraryRight)
            {
                return false;
            }
            if (stDefaultResolutionLeft != stDefaultResolutionRight)
            {
                return false;
            }
            // Missing and empty parameter sets are treated alike: a null on one side is equal to
            // an empty set on the other, but not to a non-empty one.
            if (dictParameterValuesLeft != null)
            {
                if (dictParameterValuesRight == null)
                {
                    // Example: left holds an empty dictionary and right holds null, which gives
                    // true; left holding one entry gives false.
                    return dictParameterValuesLeft.Count == 0;
                }

                //--- for each parameter which is set in the left item,
                //---   make sure the same parameter is also set in the other item and it has the same value
            foreach (KeyValuePair<string, IExpression> paramLeft in dictParameterValuesLeft)
            {
                // Together with the second loop this checks that both sets have the same keys.
                // Example: left {A} and right {A, B} passes here but fails below on B.
                if (!dictParameterValuesRight.ContainsKey(paramLeft.Key))
                {
                        return false;
                    }
                    IExpression expValueLeft = paramLeft.Value;
                    IExpression expValueRight = dictParameterValuesRight[paramLeft.Key];
                    if (expValueLeft != null)
                    {
                        if (expValueRight == null)
                        {
                            return false;
                        }
                        // Expressions are compared by their text form, so two distinct objects
                        // that print the same count as equal.
                        if (expValueLeft.ToString() != expValueRight.ToString())
                        {
                            return false;
                        }
                    }
                    else if (expValueRight != null)
                    {
                        return false;
                    }
                }

                //--- for each parameter not set in the left item,
                //---   make sure it is not set in the other item
                foreach (KeyValuePair<string, IExpression> paramRight in dictParameterValuesRight)
                {
                    // Every left key has already been matched above, so this only needs to find
                    // right-only keys.
                    if (!dictParameterValuesLeft.ContainsKey(paramRight.Key))
                    {
                        return false;
                    }
                }
            }
            else if (dictParameterValuesRight != null && dictParameterValuesRight.Count > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gathers the optional attributes into one shape. An item that lacks an interface gets
        /// false for its flags, an empty parameter dictionary or an empty default resolution, so
        /// both sides can be compared the same way.
        /// </summary>
        static void GetItemInfo(ILibManItem lmi,
                                out string stNamespace,
                                out IDictionary<string, IExpression> parameterValues,
                                out bool bHideWhenReferencedAsDependency,
                                out bool bPublishSymbolsInContainer,
                                out bool bQualifiedOnly,
                                out bool bSystemLibrary,
                                out string stDefaultResolution)
        {
            Debug.Assert(lmi != null);
            stNamespace = lmi.Namespace;
            // Items without ILibManItem3 get a new empty dictionary rather than null, which puts
            // them into the non-null path of ItemEquals.
            parameterValues = lmi is ILibManItem3 ? ((ILibManItem3)(lmi)).GetParameterValues() : new Dictionary<string, IExpression>();
            bHideWhenReferencedAsDependency = lmi is IExtendedLibManItemAttributes ? ((IExtendedLibManItemAttributes)(lmi)).HideWhenReferencedAsDependency : false;
            bPublishSymbolsInContainer = lmi is IExtendedLibManItemAttributes ? ((IExtendedLibManItemAttributes)(lmi)).PublishSymbolsInContainer : false;
            bQualifiedOnly = lmi is IExtendedLibManItemAttributes4 ? ((IExtendedLibManItemAttributes4)(lmi)).QualifiedOnly : false;
            bSystemLibrary = lmi.SystemLibrary;
            stDefaultResolution = lmi is IPlaceholderLibManItem ? ((IPlaceholderLibManItem)(lmi)).DefaultResolution : string.Empty;
        }

        /// <summary>
        /// Skips Equal nodes. Example: with roots [Equal, Changed, Equal, Added], starting at
        /// Changed returns Added, and starting at Added returns null. The start node itself is
        /// never returned.
        /// </summary>
        internal LibManDiffNode GetNextDiff(LibManDiffNode currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            do
            {
                currentNode = GetNextNode(currentNode);
            } while (currentNode != null && currentNode.DiffState == DiffState.Equal);
            return currentNode;
        }

        internal LibManDiffNode GetPreviousDiff(LibManDiffNode currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

			do
			{
                currentNode = GetPreviousNode(currentNode);
            } while (currentNode != null && currentNode.DiffState == DiffState.Equal);
            return currentNode;
        }

        /// <summary>
        /// Moves one step through the sorted root children and returns null when the index falls
        /// outside their range.
        /// </summary>
        LibManDiffNode GetNextNode(LibManDiffNode currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }
            int nIndex = Sentinel.GetIndex(currentNode);
            ++nIndex;
            if (nIndex >= 0 && nIndex < Sentinel.ChildCount)
            {
                return Sentinel.GetChild(nIndex) as LibManDiffNode;
            }
            return null;
        }

        LibManDiffNode GetPreviousNode(LibManDiffNode currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }
            int nIndex = Sentinel.GetIndex(currentNode);
            --nIndex;
            if (nIndex >= 0 && nIndex < Sentinel.ChildCount)
            {
                return Sentinel.GetChild(nIndex) as LibManDiffNode;
            }
            return null;
        }

        /// <summary>
        /// Setting each node goes through the node's AcceptState setter, so nodes whose state
        /// changes notify the model one by one.
        /// </summary>
        internal void SetAllAccepted(AcceptState acceptState)
        {
            for (int i = 0; i < Sentinel.ChildCount; ++i)
            {
                LibManDiffNode node = Sentinel.GetChild(i) as LibManDiffNode;
                if (node != null)
                {
                    node.AcceptState = acceptState;
                }
            }
        }

        /// <summary>
        /// True when no node is still Pending; this includes an empty list and lists made only of
        /// Equal nodes that were set by SetAllAccepted.
        /// </summary>
        internal bool IsEverythingAccepted()
        {
            for (int i = 0; i < Sentinel.ChildCount; ++i)
            {
                LibManDiffNode node = Sentinel.GetChild(i) as LibManDiffNode;
                if (node != null)
                {
                    if (node.AcceptState == AcceptState.Pending)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Counts nodes of the given diff state that are still Pending. Example: two Changed nodes
        /// with one accepted gives 1 for DiffState.Changed.
        /// </summary>
        internal int GetAcceptionCount(DiffState diffState)
        {
            int nCount = 0;
            for (int i = 0; i < Sentinel.ChildCount; ++i)
            {
                LibManDiffNode node = Sentinel.GetChild(i) as LibManDiffNode;
                if (node != null)
                {
                    if (node.DiffState == diffState)
                    {
                        if (node.AcceptState == AcceptState.Pending)
                        {
                            ++nCount;
                        }
                    }
                }
            }
            return nCount;
        }

        /// <summary>
        /// The getter reports one column exactly when column 1 has been removed; the setter adds or
        /// removes that column.
        /// </summary>
        public bool SingleColumnDisplay
        {
            get
            {
                return UnderlyingModel.ColumnCount == 1;
            }
            set
            {
                SynchronizeColumns(value);
            }
        }
    }
}
