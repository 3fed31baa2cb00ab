/*
 * Turns a selection passed as string arguments (a network id, a focused element id, then one id
 * per selected element) into the live objects of an implementation's network list. The constructor
 * does all the work. It records selected items while scanning the networks and picks the current
 * network, optionally cloning it and marking its IL or FBD code valid. It then finds the focused
 * element by scanning IL lines or by walking each box tree with this object as visitor. While
 * walking, the visit methods push and restore the parent and grandparent context until a focus is
 * found; after that the context stays fixed and the properties expose it.
 */
using System;
using PELTELOR.ElreVia.NWLObject;
using System.Diagnostics;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.PLCopenXML.Ladder.Import
{
    internal class CurrentElementSelection : IBoxTreeVisitor2
    {
        /// <summary>
        /// Arguments from iStartArgs on are the network id, the focused element id, then the
        /// selected ids; -1 in the first two means none. gobList and currentSubTreeIsParallel only
        /// feed ElementPosition.SplitId.
        /// </summary>
        internal CurrentElementSelection(string[] stSelectedElementsArgs, int iStartArgs, INWLImplementationObject implObjDisplay, bool bCloneNetwork, List<GraphicalObjectBase> gobList, bool currentSubTreeIsParallel)
        {
            // These defaults (-1, null, None) are what the properties return when nothing matches.
            _iIndexCurrentNetwork = -1;
            _ibtParent = null;
            _iIndexInParent = -1;
            _ibtParentParent = null;
            _iIndexInParentParent = -1;
            _objFocused = null;
            _lTypeFocused = -1;
            _position = OperandPosition.None;

            #region Identify all selected items with their type (if type info is available)

            Debug.Assert(stSelectedElementsArgs.Length >= iStartArgs + 2);
            // The two leading slots are not selection ids, so 6 arguments with iStartArgs 1 give
            // count 3, read from indices 3, 4 and 5.
            int count = stSelectedElementsArgs.Length - iStartArgs - 2;
            // The three arrays are parallel; _selectedItems[i] stays null until an item whose Id
            // equals _selectedItemsIds[i] is met during the scans below.
            _selectedItems = new INWLItem[count];
            _selectedItemsIds = new long[count];
            _selectedItemsType = new long[count];

            for (int i = 0; i < count; i++)
                ElementPosition.SplitId(
                    Convert.ToInt64(stSelectedElementsArgs[iStartArgs + 2 + i]),
                    out _selectedItemsIds[i],
                    out _selectedItemsType[i],
                    gobList, currentSubTreeIsParallel);

            #endregion

            #region Identify the focused element (if an implementation is available)

            _inw = null;
            long lIdCurrentNetwork = Convert.ToInt64(stSelectedElementsArgs[iStartArgs]);
            long idCurrentNetwork = -1;
            // A -1 network argument leaves idCurrentNetwork at -1, which skips all network and
            // focus lookup below.
            if (lIdCurrentNetwork != -1)
                idCurrentNetwork = ElementPosition.GetId(lIdCurrentNetwork);

            if (implObjDisplay != null && idCurrentNetwork != -1)
            {
                INetwork[] aNetworks = implObjDisplay.NetworkList;
                for (int i = 0; i < aNetworks.Length; i++)
                {
                    INetwork inw = aNetworks[i];

                    // Every network is checked against the selection, not only the current one.
                    RecordSelectedItem(inw);

                    // If several networks share the id, the last match wins.
                    if (inw.Id == idCurrentNetwork)
                    {
                        _inw = inw;
                        _iIndexCurrentNetwork = i;
                    }
                }

                if (_inw != null && bCloneNetwork)
                {
                    #region Clone the network and set it to valid (so it can be modified)

                    // Without ICloneable the original network is kept, and its validity flag below
                    // is set on it directly.
                    ICloneable cld = _inw as ICloneable;
                    if (cld != null)
                        _inw = cld.Clone() as INetwork;

                    INetworkWithIL inwil = _inw as INetworkWithIL;

                    if (inwil.ILActive)
                        inwil.ILValid = true; //allows to write into IL-Code
                    else
                        inwil.FBDValid = true; //allows to write into FBD-Code

                    #endregion
                }

                #region Identify the element position

                long lIdFocusedElement = Convert.ToInt64(stSelectedElementsArgs[iStartArgs + 1]);
                // When the argument is -1, _idFocused keeps the field default 0 and _lTypeFocused
                // stays -1.
                if (lIdFocusedElement != -1)
                    ElementPosition.SplitId(lIdFocusedElement, out _idFocused, out _lTypeFocused, gobList, currentSubTreeIsParallel);

                // The focus search runs only when the current network was found.
                if (_iIndexCurrentNetwork != -1 && _inw != null)
                {
                    #region IL

                    INetworkWithIL inwWithIL = _inw as INetworkWithIL;
                    if (inwWithIL != null && inwWithIL.ILActive)
                    {
                        for (int i = 0; i < inwWithIL.ILLineCount; i++)
                        {
                            // For IL, IndexInParent is the line number and no parent tree is set;
                            // the focus can be the line itself or its operand.
                            IILStatement ilLine = inwWithIL.GetILLine(i);

                            RecordSelectedItem(ilLine);
                            RecordSelectedItem(ilLine.Operand);

                            // The scan goes on after the focus is found, so selected items in
                            // later IL lines are recorded too; the first match keeps the focus.
                            if (_objFocused == null && ilLine.Id == _idFocused)
                            {
                                _iIndexInParent = i;
                                _objFocused = ilLine;
                            }
                            else if (_objFocused == null && ilLine.Operand.Id == _idFocused)
                            {
                                _iIndexInParent = i;
                                _objFocused = ilLine.Operand;
                            }
                        }
                    }

                    #endregion
                    #region FBD/LD

                    else
                    {
                        // This index follows j only until a focus exists, so it ends on the tree
                        // holding the focus, on the last tree if none matched, or stays -1 when
                        // there are no items.
                        _iIndexNetworkItem = -1;
                        for (int j = 0; j < _inw.NetworkItemCount; j++)
                        {
                            IBoxTree rootTree = _inw.GetTree(j);

                            if (_objFocused == null)
                                _iIndexNetworkItem = j;

                            if (rootTree != null)
                            {
                                // bFind records whether a focus existed before this tree. If the
                                // focus appears during this visit with no parent box, it sits at
                                // the top of the tree, and the tree index becomes IndexInParent.
                                bool bFind = _objFocused != null;
                                // An _idFocused of -1 skips the walk, so selected items inside
                                // this tree then stay unresolved.
                                if (_idFocused != -1)
                                    rootTree.Visit(this);
                                if (!bFind && _objFocused != null)
                                {
                                    if (_ibtParent == null)
                                        _iIndexInParent = _iIndexNetworkItem;
                                }
                            }
                        }
                    }
                    #endregion
                }

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// Fills every slot with a matching id, so duplicate ids in the selection all receive the
        /// same item, and a later match overwrites an earlier one.
        /// </summary>
        private void RecordSelectedItem(INWLItem item)
        {
            if (item == null)
                return;

            for (int i = 0; i < _selectedItemsIds.Length; i++)
                if (item.Id == _selectedItemsIds[i])
                    _selectedItems[i] = item;
        }

        #region IBoxTreeVisitor Members

        /// <remarks>
        /// By now there is no proper possibility to identify the parameter-pin<br/>
        /// of an operand. There is also no proper possibility to set the parameter-pin<br/>
        /// of an operand. Therefore we treat the current focused operand as the parameter-pin.
        /// </remarks>
        public
            void VisitOperand(IBoxTreeOperand ibto)
        {
            // The caller has already set the parent context. A focused operand is marked BoxInput
            // only when that parent is a box; otherwise the position stays None.
            RecordSelectedItem(ibto);
            RecordSelectedItem(ibto.Operand);

            if (_objFocused == null && ibto != null && ibto.Id == _idFocused)
            {
                _objFocused = ibto;
                if (_ibtParent is IBoxTreeBox)
                    _position = OperandPosition.BoxInput;
            }
            else if (_objFocused == null && ibto != null && ibto.Operand != null && ibto.Operand.Id == _idFocused)
            {
                // When the inner operand matches, it becomes the work object, and the parent
                // indices stay as the caller set them.
                _objFocused = ibto.Operand;
                if (_ibtParent is IBoxTreeBox)
                    _position = OperandPosition.BoxInput;
            }
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            if (ibtb == null)
                return;

            RecordSelectedItem(ibtb);
            RecordSelectedItem(ibtb.Instance);

            // A focused box leaves Parent as the enclosing context, because the box has not been
            // pushed yet.
            if (_objFocused == null && ibtb.Id == _idFocused)
                _objFocused = ibtb;

            if (_objFocused == null && ibtb.Instance != null && ibtb.Instance.Id == _idFocused)
            {
                _objFocused = ibtb.Instance;
                // Instance focus shifts the context down one level: the box becomes Parent and the
                // old parent becomes ParentParent.
                _iIndexInParentParent = _iIndexInParent;
                _iIndexInParent = 0xFFFF; //> default box has index -1, and default _iIndexInParent has also -1
                _position = OperandPosition.BoxInstance;
                _ibtParentParent = _ibtParent;
                _ibtParent = ibtb;
            }

            IOperand[] ioOutputs = ibtb.Outputs.List;
            for (int i = 0; i < ioOutputs.Length; i++)
            {
                IOperand ioOutput = ioOutputs[i];

                RecordSelectedItem(ioOutput);

                if (_objFocused == null && ioOutput != null && ioOutput.Id == _idFocused)
                {
                    _objFocused = ioOutput;
                    _iIndexInParentParent = _iIndexInParent;
                    // For output focus, IndexInParent is the output slot within this box.
                    _iIndexInParent = i;
                    _ibtParentParent = _ibtParent;
                    _ibtParent = ibtb;
                    _position = OperandPosition.BoxOutput;
                }
            }

            IBoxTree[] aInputs = ibtb.InputItemList;
            // The grandparent pair is saved because the descent overwrites it. For example, with
            // parent P at index 2, P/2 becomes ParentParent while this box becomes Parent, and
            // each input i sets IndexInParent to i.
            IBoxTree treeTmpParent = _ibtParentParent;
            int iTmpInParent = _iIndexInParentParent;
            if (_objFocused == null)
            {
                _ibtParentParent = _ibtParent;
                _iIndexInParentParent = _iIndexInParent;
                _ibtParent = ibtb;
            }
            for (int i = 0; i < aInputs.Length; i++)
            {
                if (_objFocused == null)
                    _iIndexInParent = i;
                aInputs[i].Visit(this);
            }
            // If the focus appeared inside an input, the context stays as the descent left it;
            // otherwise the saved values restore the caller's view.
            if (_objFocused == null)
            {
                _ibtParent = _ibtParentParent;
                _ibtParentParent = treeTmpParent;
                _iIndexInParent = _iIndexInParentParent;
                _iIndexInParentParent = iTmpInParent;
            }
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            RecordSelectedItem(ibta);

            bool bForJump = false;
            if (_objFocused == null && ibta.Id == _idFocused)
            {
                // A match with this type marks the assignment's right-hand side as the focus
                // instead of the assignment itself, applied after the walk below.
                if (_lTypeFocused == 87960930222080L)
                    bForJump = true;
                else
                    _objFocused = ibta;
            }

            // treeTmpParent keeps the assignment's enclosing parent for the jump case, where it
            // becomes ParentParent.
            IBoxTree treeTmpParent = _ibtParent;
            IBoxTree treeTmpParentParent = _ibtParentParent;
            int iTmpInParentParent = _iIndexInParentParent;
            if (_objFocused == null)
            {
                _ibtParentParent = _ibtParent;
                _iIndexInParentParent = _iIndexInParent;
            }

            IOperand[] ioOutputs = ibta.Outputs.List;
            for (int i = 0; i < ioOutputs.Length; i++)
            {
                IOperand ioOutput = ioOutputs[i];

                RecordSelectedItem(ioOutput);

                if (_objFocused == null && ioOutput != null && ioOutput.Id == _idFocused)
                {
                    _objFocused = ioOutput;
                    _iIndexInParent = i;
                    _ibtParent = ibta;
                }
            }

            if (_objFocused == null)
            {
                // The right-hand side counts as input 0 of the assignment.
                _ibtParent = ibta;
                _iIndexInParent = 0;
            }

            ibta.RValue.Visit(this);

            if (_objFocused == null)
            {
                _ibtParent = _ibtParentParent;
                _ibtParentParent = treeTmpParentParent;
                _iIndexInParent = _iIndexInParentParent;
                _iIndexInParentParent = iTmpInParentParent;
            }

            // This runs last, so it overrides any focus found inside the right-hand side; both
            // indices become 0.
            if (bForJump)
            {
                _objFocused = ibta.RValue;
                _ibtParent = ibta;
                _ibtParentParent = treeTmpParent;
                _iIndexInParent = 0;
                _iIndexInParentParent = 0;
            }
        }

        public int IndexCurrentNetwork
        {
            get
            {
                return _iIndexCurrentNetwork;
            }
        }

        public int IndexNetworkItem
        {
            get
            {
                return _iIndexNetworkItem;
            }
        }

        public INetwork CurrentNetwork
        { get { return _inw; } }

        public IBoxTree Parent
        { get { return _ibtParent; } }

        public IBoxTree ParentParent
        { get { return _ibtParentParent; } }

        public int IndexInParent
        { get { return _iIndexInParent; } }

        public int IndexInParentParent
        { get { return _iIndexInParentParent; } }

        /// <summary>
        /// Null when no element matched; otherwise an IL line, an operand, a tree node or a box
        /// instance.
        /// </summary>
        public object WorkObject
        { get { return _objFocused; } }

        public long TypeOfFocusedElement
        { get { return _lTypeFocused; } }

        /// <summary>
        /// Entries stay null for ids not met in any scan.
        /// </summary>
        public INWLItem[] SelectedItems
        { get { return _selectedItems; } }

        public long[] TypeOfSelectedItems
        { get { return _selectedItemsType; } }

        public OperandPosition OperandPosition
        {
            get { return _position; }
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            RecordSelectedItem(ibtdm);
            if (_objFocused == null && ibtdm.Id == _idFocused)
                _objFocused = ibtdm;

            IBoxTree treeTmpParentParent = _ibtParentParent;
            int iTmpInParentParent = _iIndexInParentParent;
            if (_objFocused == null)
            {
                _ibtParentParent = _ibtParent;
                _iIndexInParentParent = _iIndexInParent;
            }

            if (_objFocused == null)
            {
                // The demux's single input is treated as index 0 beneath it.
                _ibtParent = ibtdm;
                _iIndexInParent = 0;
            }

            if (ibtdm.Input != null)
                ibtdm.Input.Visit(this);

            if (_objFocused == null)
            {
                _ibtParent = _ibtParentParent;
                _ibtParentParent = treeTmpParentParent;
                _iIndexInParent = _iIndexInParentParent;
                _iIndexInParentParent = iTmpInParentParent;
            }
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
            // Reaching a mux node during the tree walk throws, and the exception propagates out of
            // the constructor.
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Index into NetworkList of the original network, even when _inw holds a clone.
        /// </summary>
        private int _iIndexCurrentNetwork;
        private INetwork _inw;
        private IBoxTree _ibtParent;
        private IBoxTree _ibtParentParent;

        private int _iIndexInParent;
        private int _iIndexInParentParent;
        /// <summary>
        /// Assigned only on the FBD/LD path, so for IL networks it keeps the field default 0.
        /// </summary>
        private int _iIndexNetworkItem;

        private object _objFocused;
        /// <summary>
        /// Compared with each visited item's Id; set only through SplitId of the focus argument.
        /// </summary>
        private long _idFocused;
        private long _lTypeFocused;

        private INWLItem[] _selectedItems;
        private long[] _selectedItemsIds;
        private long[] _selectedItemsType;

        private OperandPosition _position;
    }
}
