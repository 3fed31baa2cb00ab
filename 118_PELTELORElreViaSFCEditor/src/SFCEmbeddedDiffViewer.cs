/*
 * Shows two SFC implementation objects side by side as a diff and lets the user mark differences
 * to apply to the left one. Initialize stores the two project handles and object GUIDs, the
 * options and the provider; UpdateContents then reads both objects, runs an SFCDiff and gives each
 * SFCViewer a virtual object built from that diff; Redraw lines up the rows of both panes.
 * Navigation and acceptance work on virtual element indices shared by the diff and both viewers.
 * Finish writes the selected changes into the left object. Defining DEBUG here keeps the
 * Debug.Assert checks in this file in every build.
 */
#define DEBUG

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCEditor
{
    /// <summary>
    /// Embedded control made of two SFCViewer panes in a fixed split container, both driven by one
    /// SFCDiff.
    /// </summary>
    [TypeGuid("{D5CEA364-1748-4adb-A309-CC9322B01459}")]
    public class SFCEmbeddedDiffViewer : UserControl, ISFCEmbeddedDiffViewer, IEmbeddedDiffViewer
    {
        int _nLeftProjectHandle;
        Guid _leftObjectGuid;
        int _nRightProjectHandle;
        Guid _rightObjectGuid;
        bool _bIgnoreWhitespace;
        bool _bIgnoreComments;
        bool _bIgnoreProperties;
        string _stLeftLabel;
        string _stRightLabel;
        ISFCImplementationObjectProvider _implObjProvider;

        /// <summary>
        /// Null until UpdateContents runs; the count properties and IsDirty check for this and
        /// report zero or false.
        /// </summary>
        SFCDiff _sfcDiff;
        /// <summary>
        /// Set by UpdateContents to the value it also passes to SFCDiff.
        /// </summary>
        bool _bOpposeChanges;

        private IContainer components;
        private SplitContainer _splitContainerEditors;
        private SFCViewer _leftSFCViewer;
        private SFCViewer _rightSFCViewer;

        public SFCEmbeddedDiffViewer()
        {
            this.InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
 	        base.OnLoad(e);
            // Both panes report macro zoom to one handler, which mirrors it in the other pane so
            // the two stay on the same level.
            this._leftSFCViewer.MacroNavigation += new MacroNavigationEventHandler(this.OnMacroNavigation);
            this._rightSFCViewer.MacroNavigation += new MacroNavigationEventHandler(this.OnMacroNavigation);
        }

        /// <summary>
        /// Only stores its arguments; nothing is read or compared until UpdateContents is called,
        /// so Initialize must come first.
        /// </summary>
        public void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, ISFCImplementationObjectProvider implObjProvider)
        {
            // Checked here so the failure appears now rather than later inside UpdateContents or
            // Finish.
            if (implObjProvider == null)
            {
                throw new ArgumentNullException("SFCImplementationObjectProvider");
            }

            _nLeftProjectHandle = nLeftProjectHandle;
            _leftObjectGuid = leftObjectGuid;
            _nRightProjectHandle = nRightProjectHandle;
            _rightObjectGuid = rightObjectGuid;
            _bIgnoreWhitespace = bIgnoreWhitespace;
            _bIgnoreComments = bIgnoreComments;
            _bIgnoreProperties = bIgnoreProperties;
            _stLeftLabel = stLeftLabel;
            _stRightLabel = stRightLabel;
            _implObjProvider = implObjProvider;
        }

        /// <summary>
        /// Refreshes both panes from the current diff, then forces each pair of matching rows to
        /// the same height so the panes stay aligned.
        /// </summary>
        void Redraw()
        {
            this._leftSFCViewer.UpdateContent(this._sfcDiff);
            this._rightSFCViewer.UpdateContent(this._sfcDiff);
            LDictionary<int, HeightInfo> leftHeights = this._leftSFCViewer.Heights;
            LDictionary<int, HeightInfo> rightHeights = this._rightSFCViewer.Heights;
            LDictionary<int, HeightInfo> heights = new LDictionary<int,HeightInfo>();
            // Both viewers are filled from the same diff, so they should report a height entry for
            // the same number of elements.
            Debug.Assert(leftHeights.Count == rightHeights.Count);
            for (int i = 0; i < _sfcDiff.GetVirtualElementsCount(); i++)
            {
                // An index missing from either side is left out of the shared table.
                if (leftHeights.TryGetValue(i, out HeightInfo leftHeight) && rightHeights.TryGetValue(i, out HeightInfo rightHeight))
                {
                    // Keeps the left X and the larger Y. For example, left Y 40 and right Y 60
                    // give 60 on both sides.
                    Point points = new Point(leftHeight.Point.X, Math.Max(leftHeight.Point.Y, rightHeight.Point.Y));
                    // The height is the larger of the two, so the taller cell decides the row
                    // height in both panes.
                    Rectangle rects = new Rectangle(leftHeight.Rectangle.Location, new Size(leftHeight.Rectangle.Width, Math.Max(leftHeight.Rectangle.Height, rightHeight.Rectangle.Height)));
                    heights.Add(i, new HeightInfo(rects, points));
                }
            }
            // The same table goes to both viewers so each virtual element sits on the same row in
            // the two panes.
            this._leftSFCViewer.LayoutCells(heights);
            this._rightSFCViewer.LayoutCells(heights);
        }

        /// <summary>
        /// Rebuilds the whole diff from the stored handles and GUIDs and resets the display, so any
        /// accept state set before is lost.
        /// </summary>
        public void UpdateContents(bool bOpposeChanges)
        {
            IObject leftIObject = SystemInstances.ObjectMgr.GetObjectToRead(_nLeftProjectHandle, _leftObjectGuid).Object;
            IObject rightIObject = SystemInstances.ObjectMgr.GetObjectToRead(_nRightProjectHandle, _rightObjectGuid).Object;
            ISFCImplementationObject leftSFCImplObj = _implObjProvider.GetSFCImplementationObject(leftIObject);
            ISFCImplementationObject rightSFCImplObj = _implObjProvider.GetSFCImplementationObject(rightIObject);
            this._bOpposeChanges = bOpposeChanges;
            _sfcDiff = new SFCDiff(leftSFCImplObj, rightSFCImplObj, _bIgnoreWhitespace, _bIgnoreComments, bOpposeChanges);
            // Calculate runs before the virtual objects are built, because those objects come from
            // the computed diff.
            _sfcDiff.Calculate();
            // The left pane gets the virtual object built with true and the right pane the one
            // built with false, each still tied to its own project handle and GUID.
            _leftSFCViewer.SetObject(_nLeftProjectHandle, _leftObjectGuid, _sfcDiff.CreateVirtualSFCImplObj(true));
            _rightSFCViewer.SetObject(_nRightProjectHandle, _rightObjectGuid, _sfcDiff.CreateVirtualSFCImplObj(false));
            // Called after SetObject, because Redraw reads the heights that the viewers produce
            // from their new content.
            Redraw();
        }

        /// <summary>
        /// Applies the accepted changes to the left object. It does nothing when bCommit is false
        /// or no element is marked Selected.
        /// </summary>
        public void Finish(bool bCommit)
        {
            if (!bCommit || !IsDirty())
            {
                return;
            }

            IMetaObject metaObj = null;
            try
            {
                // The left project's object is the one that gets modified.
                metaObj = SystemInstances.ObjectMgr.GetObjectToModify(_nLeftProjectHandle, _leftObjectGuid);
                Debug.Assert(metaObj != null);
                ISFCImplementationObject sfcImplObj = _implObjProvider.GetSFCImplementationObject(metaObj.Object);
                Debug.Assert(sfcImplObj != null);
                // The diff writes its accepted changes into the implementation object of the
                // object opened for modification.
                _sfcDiff.ResultingObject(sfcImplObj);
            }
            finally
            {
                // SetObject runs whenever the object was opened, even if applying the diff throws.
                if (metaObj != null)
                {
                    SystemInstances.ObjectMgr.SetObject(metaObj, true, this);
                }
            }
        }

        public Control EmbeddedControl
        {
            get { return this; }
        }

        public Control[] Panes
        {
            // Returns a new array on each call, left pane first.
            get { return new Control[] { this._leftSFCViewer, this._rightSFCViewer }; }
        }

        public bool CanNextDiff
        {
            // Searches forward from the end of the selected diff block, so the rest of the current
            // block is skipped. With states Same, Diff, Diff, Same, Diff and element 1 selected,
            // the block ends at 2 and the search finds 4.
            get
            {
                if (!GetSelectedDiffRange(true, out _, out _, out var nAnchorVirtualElement))
                {
                    // The selection is not on a diff here; with no selection this is -1 and the
                    // search starts at element 0.
                    nAnchorVirtualElement = SelectedVirtualElement;
                }
                for (int i = nAnchorVirtualElement + 1; i < _sfcDiff.GetVirtualElementsCount(); i++)
                {
                    if (_sfcDiff.GetDiffState(i) != DiffState.Same)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Uses the same search as CanNextDiff and selects the first differing element after the
        /// current block on both panes. It leaves the selection unchanged when none is found.
        /// </summary>
        public void NextDiff()
        {
            if(!GetSelectedDiffRange(true, out _, out _, out var nAnchorVirtualElement))
            {
                nAnchorVirtualElement = SelectedVirtualElement;
            }
            for (int i = nAnchorVirtualElement + 1; i < _sfcDiff.GetVirtualElementsCount(); i++)
            {
                if (_sfcDiff.GetDiffState(i) != DiffState.Same)
                {
                    SelectedVirtualElement = i;
                    break;
                }
            }
        }

        public bool CanPreviousDiff
        {
            // Searches backward from the start of the selected diff block. With no selection the
            // start is -1, so the loop does not run and the result is false.
            get
            {
                if (!GetSelectedDiffRange(true, out var nStartVirtualElement, out _, out _))
                {
                    nStartVirtualElement = SelectedVirtualElement;
                }
                for (int i = nStartVirtualElement - 1; i >= 0; i--)
                {
                    if (_sfcDiff.GetDiffState(i) != DiffState.Same)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Moves the selection to the first element of the previous diff block, not to its last
        /// element.
        /// </summary>
        public void PreviousDiff()
        {
            if (!GetSelectedDiffRange(true, out var nStartVirtualElement, out _, out _))
            {
                nStartVirtualElement = SelectedVirtualElement;
            }
            for (int i = nStartVirtualElement - 1; i >= 0; i--)
            {
                if (_sfcDiff.GetDiffState(i) != DiffState.Same)
                {
                    // Walks back across the found block until a Same element or index -1 is
                    // reached.
                    for (; i >= 0; i--)
                    {
                        if (_sfcDiff.GetDiffState(i) == DiffState.Same)
                        {
                            break;
                        }
                    }
                    // Lands on the block's first element. With Same, Diff, Diff, Same, Diff and
                    // element 4 selected, the scan finds 2, walks back to 0 and selects 1; if the
                    // block reaches index 0, i ends at -1 and 0 is selected.
                    SelectedVirtualElement = i + 1;
                    break;
                }
            }
        }

        public bool CanAcceptBlock
        {
            get
            {
                return false;
            }
        }
        public void AcceptBlock()
        {
        }

        public bool CanAcceptSingle
        {
            get { return false; }
        }
        /// <summary>
        /// Toggles acceptance of the selected differing element and redraws both panes.
        /// </summary>
        public void AcceptSingle()
        {
            // With false the range is not widened, so start, anchor and end are all the selected
            // element; it returns when the selection is not on a diff.
            if (!GetSelectedDiffRange(false, out int nStartVirtualElement, out int nAnchorVirtualElement, out int nEndVirtualElement))
                return;
            AcceptState accept;
            // Any state other than Unselected counts as accepted, so a second call clears what the
            // first one set.
            if(_sfcDiff.GetAcceptState(nAnchorVirtualElement) != AcceptState.Unselected)
            {
                accept = AcceptState.Unselected;
            }
            else
            {
                accept = AcceptState.Selected;
            }
            for (int i = nStartVirtualElement; i <= nEndVirtualElement; i++)
            {
                // Not recursive, so an accepted branch or macro also selects its sub-elements and
                // any added ancestors.
                SetAcceptState(i, accept, false);
            }
            // The virtual objects are rebuilt so the panes show the new accept states.
            _leftSFCViewer.SetObject(_nLeftProjectHandle, _leftObjectGuid, _sfcDiff.CreateVirtualSFCImplObj(true));
            _rightSFCViewer.SetObject(_nRightProjectHandle, _rightObjectGuid, _sfcDiff.CreateVirtualSFCImplObj(false));
            Redraw();
            // After the rebuild the selection is set back on the start element in both panes.
            _leftSFCViewer.SelectedElement = nStartVirtualElement;
            _rightSFCViewer.SelectedElement = nStartVirtualElement;
        }

        public bool CanAcceptProperties
        {
            get { return false; }
        }
        public void AcceptProperties()
        {
        }

        public bool CanOpposeChanges
        {
            get { return false; }
        }

        public string LeftLabel
        {
            get { return _stLeftLabel; }
        }

        public string RightLabel
        {
            get { return _stRightLabel; }
        }

        public bool CanHandleIgnoreWhitespace
        {
            get { return false; }
        }

        public bool CanHandleIgnoreComments
        {
            get { return false; }
        }

        public bool CanHandleIgnoreProperties
        {
            get { return false; }
        }

        /// <summary>
        /// Counts come from the last diff and are zero before UpdateContents.
        /// </summary>
        public int AdditionsCount
        {
            get
            {
                if (_sfcDiff == null)
                {
                    return 0;
                }
                return _sfcDiff.AdditionsCount;
            }
        }

        public int DeletionsCount
        {
            get
            {
                if (_sfcDiff == null)
                {
                    return 0;
                }
                return _sfcDiff.DeletionsCount;
            }
        }

        public int ChangesCount
        {
            get
            {
                if (_sfcDiff == null)
                {
                    return 0;
                }
                return _sfcDiff.ChangesCount;
            }
        }

        /// <summary>
        /// True when at least one virtual element is marked Selected. Finish uses this to decide
        /// whether to write anything.
        /// </summary>
        public bool IsDirty()
        {
            if (_sfcDiff != null)
            {
                for (int i = 0; i < _sfcDiff.GetVirtualElementsCount(); i++)
                {
                    if (_sfcDiff.GetAcceptState(i) == AcceptState.Selected)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Repeats the zoom in the pane that did not raise the event, then realigns the rows,
        /// because a zoom changes which elements are shown.
        /// </summary>
        void OnMacroNavigation(object sender, MacroNavigationEventArgs e)
        {
            if (sender == this._leftSFCViewer)
            {
                this._rightSFCViewer.ZoomMacro(e.Id, e.Out);
            }
            else if (sender == this._rightSFCViewer)
            {
                this._leftSFCViewer.ZoomMacro(e.Id, e.Out);
            }
            this.Redraw();
        }

        /// <summary>
        /// Reads the selection from whichever pane holds the focus, the left one first, and gives
        /// -1 if neither does. Setting it selects the same index in both panes.
        /// </summary>
        int SelectedVirtualElement
        {
            get
            {
                if (this._leftSFCViewer.ContainsFocus)
                {
                    return _leftSFCViewer.SelectedElement;
                }
                else if (this._rightSFCViewer.ContainsFocus)
                {
                    return _rightSFCViewer.SelectedElement;
                }
                return -1;
            }
            set
            {
                this._leftSFCViewer.SelectedElement = value;
                this._rightSFCViewer.SelectedElement = value;
            }
        }

        /// <summary>
        /// Gives the selected element and, when bBlock is set and the element differs, widens start
        /// and end over the run of adjacent non-Same elements. It returns true only when the
        /// selected element is in range and is not Same. For Same, Diff, Diff, Diff, Same with 2
        /// selected the result is start 1, anchor 2, end 3.
        /// </summary>
        bool GetSelectedDiffRange(bool bBlock, out int nStartVirtualElement, out int nAnchorVirtualElement, out int nEndVirtualElement)
        {
            nStartVirtualElement = nAnchorVirtualElement = nEndVirtualElement = SelectedVirtualElement;
            if (nAnchorVirtualElement < 0)
            {
                return false;
            }
            // An index outside the diff, or no diff yet, counts as Same.
            var diffState = _sfcDiff != null && nAnchorVirtualElement >= 0 && nAnchorVirtualElement < _sfcDiff.GetVirtualElementsCount() ?
                    _sfcDiff.GetDiffState(nAnchorVirtualElement) : DiffState.Same;
            if (bBlock && (diffState != DiffState.Same))
            {
                // Stops at the first Same element, so the start stays on the last differing index.
                for (int i = nStartVirtualElement; i >= 0; i--)
                {
                    if (_sfcDiff.GetDiffState(i) == DiffState.Same)
                    {
                        break;
                    }
                    nStartVirtualElement = i;
                }
                for (int i = nEndVirtualElement; i < _sfcDiff.GetVirtualElementsCount(); i++)
                {
                    if (_sfcDiff.GetDiffState(i) == DiffState.Same)
                    {
                        break;
                    }
                    nEndVirtualElement = i;
                }
            }
            return diffState != DiffState.Same;
        }

        /// <summary>
        /// Diff state of the focused pane's selected element. It is Same when nothing is selected,
        /// the index is out of range or no diff exists yet.
        /// </summary>
        DiffState SelectedDiffState
        {
            get
            {
                int nVirtualElement = SelectedVirtualElement;
                if (_sfcDiff != null && nVirtualElement >= 0 && nVirtualElement < _sfcDiff.GetVirtualElementsCount())
                {
                    return this._sfcDiff.GetDiffState(nVirtualElement);
                }
                return DiffState.Same;
            }
        }

        /// <summary>
        /// Sets only this one element, with no spreading to sub-elements or parents;
        /// ApplyAcceptForSubelements uses it.
        /// </summary>
        void SetAcceptState(int nVirtualElement, AcceptState acceptState)
        {
            _sfcDiff.SetAcceptState(nVirtualElement, acceptState);
        }
        /// <summary>
        /// Sets the state and then spreads a Selected state: to the sub-elements of a branch or
        /// macro, and for added elements also up to any added parent. bRecursive is true for the
        /// parent steps, so sub-elements are not spread a second time there.
        /// </summary>
        void SetAcceptState(int nVirtualElement, AcceptState acceptState, bool bRecursive)
        {
            // Parents are looked up in the right pane's object, the side where added elements
            // exist.
            ISFCImplementationObject sfcImplementationObject = this._rightSFCViewer.SFCImplementationObject;
            _sfcDiff.SetAcceptState(nVirtualElement, acceptState);
            IDiffItem diffItem = this._sfcDiff.GetDiffItem(nVirtualElement);
            if (diffItem != null)
            {
                ISFCElement leftElement = diffItem.LeftItem as ISFCElement;
                ISFCElement rightElement = diffItem.RightItem as ISFCElement;
                // A tagged item is replaced on both sides by the element it wraps, so the type
                // tests below see the real element.
                if (leftElement is SFCTag)
                {
                    Debug.Assert(rightElement is SFCTag);

                    leftElement = (leftElement as SFCTag).Element;
                    rightElement = (rightElement as SFCTag).Element;
                }
                var diffState = diffItem.DiffState;
                if(diffState == DiffState.Added && acceptState == AcceptState.Selected)
                {
                    if(!bRecursive)
                    {
                        if ((rightElement is ISFCBranch) || (rightElement is PELTELOR.ElreVia.SFCObject.ISFCMacro))
                        {
                            ApplyAcceptForSubelements(rightElement, diffState);
                        }
                    }
                    // Finds the container of the added element in the right-side structure.
                    var parent = sfcImplementationObject.GetElement(((ISFCItem)rightElement).IdParent);
                    if (parent is ISFCSegment segment)
                    {
                        // A segment whose parent is IDVOID is at top level, so there is no parent
                        // to accept and spreading stops.
                        if (((ISFCItem)segment).IdParent == sfcImplementationObject.IDVOID)
                        {
                            return;
                        }
                        var parent2 = sfcImplementationObject.GetElement(((ISFCItem)segment).IdParent);
                        // When the segment belongs to a macro, the macro is treated as the parent
                        // to accept.
                        if (parent2 is ISFCMacro)
                        {
                            parent = parent2;
                        }
                    }
                    Debug.Assert(parent != null);
                    int parentVirtualElement = this._sfcDiff.GetRightDiffIndex(((ISFCItem)(parent)).Id);
                    Debug.Assert(parentVirtualElement != -1);
                    IDiffItem parentItem = this._sfcDiff.GetDiffItem(parentVirtualElement);
                    // Only an added parent is accepted. The recursive call then moves further up
                    // the tree in the same way.
                    if(parentItem.DiffState == DiffState.Added)
                    {
                        SetAcceptState(parentVirtualElement, AcceptState.Selected, true);
                    }
                }
                else if(diffState == DiffState.Removed && acceptState == AcceptState.Selected)
                {
                    // Removed elements spread only to their sub-elements, never up to parents.
                    if (!bRecursive)
                    {
                        if ((leftElement is ISFCBranch) || (leftElement is ISFCMacro))
                        {
                            ApplyAcceptForSubelements(leftElement, diffState);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks an element and everything inside it as Selected, finding each index in the left
        /// map for Removed and in the right map otherwise. It returns the last index it handled,
        /// and a segment with no elements gives 0.
        /// </summary>
        int ApplyAcceptForSubelements(ISFCElement sfcElement, DiffState diffState)
        {
            if (sfcElement == null)
            {
                return 0;
            }
            int nVirtualElement = -1;
            int result = 0;
            if (sfcElement is ISFCStep sfcStep)
            {
                if (diffState == DiffState.Removed)
                {
                    nVirtualElement = _sfcDiff.GetLeftDiffIndex(((ISFCItem)(sfcStep)).Id);
                }
                else
                {
                    nVirtualElement = _sfcDiff.GetRightDiffIndex(((ISFCItem)(sfcStep)).Id);
                }
                Debug.Assert(nVirtualElement != -1);
                // A step is marked, then its action associations, and the result becomes the index
                // from the last action handled.
                SetAcceptState(nVirtualElement, AcceptState.Selected);
                result = nVirtualElement;
                for (int i = 0; i < sfcStep.ActionCount; i++)
                {
                    result = ApplyAcceptForSubelements(sfcStep.GetActionAssociation(i), diffState);
                }

            }
            else if (sfcElement is ISFCMacro macroExpansion)
            {
                if (diffState == DiffState.Removed)
                {
                    nVirtualElement = _sfcDiff.GetLeftDiffIndex(((ISFCItem)(macroExpansion)).Id);
                }
                else
                {
                    nVirtualElement = _sfcDiff.GetRightDiffIndex(((ISFCItem)(macroExpansion)).Id);
                }
                Debug.Assert(nVirtualElement != -1);
                SetAcceptState(nVirtualElement, AcceptState.Selected);
                // After the macro's segment, the index one past the last one from the segment is
                // marked as well; for example, a last inner index of 14 also marks 15.
                result = ApplyAcceptForSubelements(macroExpansion.GetSegment(), diffState);
                result++;
                SetAcceptState(result, AcceptState.Selected);
            }
            else if (sfcElement is ISFCBranch branch)
            {
                if (diffState == DiffState.Removed)
                {
                    nVirtualElement = _sfcDiff.GetLeftDiffIndex(((ISFCItem)(branch)).Id);
                }
                else
                {
                    nVirtualElement = _sfcDiff.GetRightDiffIndex(((ISFCItem)(branch)).Id);
                }
                Debug.Assert(nVirtualElement != -1);
                SetAcceptState(nVirtualElement, AcceptState.Selected);
                // Each segment of the branch is handled in order and result keeps the value from
                // the last one; the index after it is then marked, as for a macro.
                for (int i = 0; i < ((ISFCContainer)branch).Count; i++)
                {
                    result = ApplyAcceptForSubelements(branch.GetSegment(i), diffState);
                }
                result++;
                SetAcceptState(result, AcceptState.Selected);
            }
            else if (sfcElement is ISFCSegment segment)
            {
                // A segment has no index of its own, so only its elements are marked.
                for (int i = 0; i < segment.ElementCount; i++)
                {
                    result = ApplyAcceptForSubelements(segment.GetElement(i), diffState);
                }
            }
            else
            {
                // Any other element is treated as a leaf and only its own index is marked.
                if (diffState == DiffState.Removed)
                {
                    nVirtualElement = _sfcDiff.GetLeftDiffIndex(((ISFCItem)sfcElement).Id);
                }
                else
                {
                    nVirtualElement = _sfcDiff.GetRightDiffIndex(((ISFCItem)sfcElement).Id);
                }
                Debug.Assert(nVirtualElement != -1);
                SetAcceptState(nVirtualElement, AcceptState.Selected);
                result = nVirtualElement;
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The left viewer is built with true and the right with false. The splitter is fixed so
        /// the user cannot resize the two panes against each other.
        /// </summary>
        private void InitializeComponent()
        {
            this._splitContainerEditors = new SplitContainer();
            this._leftSFCViewer = new SFCViewer(true);
            this._rightSFCViewer = new SFCViewer(false);
            this._splitContainerEditors.Panel1.SuspendLayout();
            this._splitContainerEditors.Panel2.SuspendLayout();
            this._splitContainerEditors.SuspendLayout();
            this.SuspendLayout();
            // 
            // _splitContainerEditors
            // 
            this._splitContainerEditors.Dock = DockStyle.Fill;
            this._splitContainerEditors.IsSplitterFixed = true;
            this._splitContainerEditors.Location = new Point(0, 0);
            this._splitContainerEditors.Name = "_splitContainerEditors";
            this._splitContainerEditors.Panel1.Controls.Add(this._leftSFCViewer);
            this._splitContainerEditors.Panel2.Controls.Add(this._rightSFCViewer);
            this._splitContainerEditors.Size = new Size(707, 537);
            this._splitContainerEditors.SplitterDistance = 353;
            this._splitContainerEditors.TabIndex = 1;
            // 
            // _leftSFCViewer
            // 
            this._leftSFCViewer.Dock = DockStyle.Fill;
            this._leftSFCViewer.Location = new Point(0, 0);
            this._leftSFCViewer.Name = "_leftSFCViewer";
            this._leftSFCViewer.Size = new Size(353, 537);
            this._leftSFCViewer.TabIndex = 0;
            // 
            // _rightSFCViewer
            // 
            this._rightSFCViewer.Dock = DockStyle.Fill;
            this._rightSFCViewer.Location = new Point(0, 0);
            this._rightSFCViewer.Name = "_rightSFCViewer";
            this._rightSFCViewer.Size = new Size(350, 537);
            this._rightSFCViewer.TabIndex = 0;
            // 
            // SFCEmbeddedDiffViewer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._splitContainerEditors);
            this.Name = "SFCEmbeddedDiffViewer";
            this.Size = new Size(707, 537);
            this._splitContainerEditors.Panel1.ResumeLayout(false);
            this._splitContainerEditors.Panel2.ResumeLayout(false);
            this._splitContainerEditors.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Event data for macro zoom: the macro id and a flag that OnMacroNavigation passes on as the
    /// second argument of ZoomMacro.
    /// </summary>
    public class MacroNavigationEventArgs
    {
        long _id;
        bool _bOut;

        public MacroNavigationEventArgs(long id, bool bOut)
        {
            _id = id;
            _bOut = bOut;
        }

        public long Id
        {
            get { return _id; }
        }
        public bool Out
        {
            get { return _bOut; }
        }
    }
}
