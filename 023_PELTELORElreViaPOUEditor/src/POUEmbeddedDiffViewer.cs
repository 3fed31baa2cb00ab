/*
 * Shows one POU comparison as two stacked diff viewers in a horizontal SplitContainer: an IEC text
 * diff viewer for the interface on top, and the caller's implementation viewer below. Initialize
 * must run before the other members, since almost all of them use both viewer fields. It creates
 * the top viewer through the component manager and gets the bottom one as an IEmbeddedDiffViewer2
 * from a shared helper. Navigation and accept calls go only to the viewer that last received
 * focus. Counts, dirty and accepted checks, refresh and finish span both viewers, and the helper
 * combines the display-mode queries.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.ProjectCompare;
using System.Collections.Generic;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.POUEditor {
    [TypeGuid("{5D7540D9-C9D7-42bb-839D-2F5572EB9889}")]
    public class POUEmbeddedDiffViewer : UserControl, IPOUEmbeddedDiffViewer, IEmbeddedDiffViewer2, IEmbeddedDiffViewer {
        /// <summary>
        /// Component GUID that Initialize passes to the component manager to create the top-pane
        /// interface viewer.
        /// </summary>
        private static readonly Guid GUID_IECEMBEDDEDDIFFVIEWER = new Guid(0xcfe9061f, 0x18db, 0x4df0, 0xae, 0x74, 0xb8, 0x76, 0xe4, 0x2e, 0x31, 0x8);
        /// <summary>
        /// Component GUID used once, by the HELPER initializer, to create the shared helper.
        /// </summary>
        private static readonly Guid GUID_EMBEDDEDDIFFVIEWERHELPER = new Guid(0x4495e454, 0x1760, 0x490d, 0x8f, 0x5d, 0x3, 0x22, 0xa0, 0xdd, 0x3b, 0xbf);
        /// <summary>
        /// A single static provider shared by every instance; Initialize hands it to each interface
        /// viewer it creates.
        /// </summary>
        private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new POUTextDocumentProvider();
        /// <summary>
        /// Both viewer fields stay null until Initialize runs.
        /// </summary>
        private IEmbeddedDiffViewer2 _interfaceDiffViewer;
        private IEmbeddedDiffViewer2 _implementationDiffViewer;
        private string _stLeftLabel;
        private string _stRightLabel;
        /// <summary>
        /// Routes single-pane commands: true after the interface pane gets focus, false after the
        /// implementation pane does. It starts false, so before any focus change those commands go
        /// to the implementation viewer.
        /// </summary>
        private bool _bInterfaceActive;
        private IContainer components;
        private SplitContainer _splitContainer;

        /// <summary>
        /// Lazy creates the helper on the first read of Value and then reuses it for all instances.
        /// It is created with a null version constraint and cast to IMultiEmbeddedDiffViewerHelper.
        /// </summary>
        internal static readonly Lazy<IMultiEmbeddedDiffViewerHelper> HELPER = new Lazy<IMultiEmbeddedDiffViewerHelper>(() => (IMultiEmbeddedDiffViewerHelper) ComponentManager.Singleton.InstanceFactory.CreateInstance(GUID_EMBEDDEDDIFFVIEWERHELPER, (VersionConstraint)null));

        public POUEmbeddedDiffViewer() {
            InitializeComponent();
        }

        /// <summary>
        /// Both labels are passed to the interface viewer and also stored for LeftLabel and
        /// RightLabel. The implementation viewer gets the project handles and object GUIDs but not
        /// the ignore flags or labels.
        /// </summary>
        public void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, IEmbeddedDiffViewer implementationDiffViewer) {
            // This check comes before any component is created, so a null argument leaves the
            // control without viewers.
            if (implementationDiffViewer == null) {
                throw new ArgumentNullException("implementationDiffViewer");
            }

            IIECEmbeddedDiffViewer ieiec = (IIECEmbeddedDiffViewer)ComponentManager.Singleton.CreateInstance(GUID_IECEMBEDDEDDIFFVIEWER);
            // Debug.Assert runs only in debug builds; in a release build a null instance fails at
            // the Initialize call two lines down.
            Debug.Assert(ieiec != null);
            _interfaceDiffViewer = (IEmbeddedDiffViewer2)ieiec;
            ieiec.Initialize(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties, stLeftLabel, stRightLabel, TEXT_DOCUMENT_PROVIDER);

            // The helper gets the same handles and GUIDs plus TransferImplementationEmbeddedObject
            // as a callback, and returns the IEmbeddedDiffViewer2 used for every bottom-pane call.
            _implementationDiffViewer = HELPER.Value.WrapEmbeddedToVersion2IfNeeded(implementationDiffViewer, nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid, TransferImplementationEmbeddedObject);

            _stLeftLabel = stLeftLabel;
            _stRightLabel = stRightLabel;

            // Fill docking makes each viewer take its whole split panel and resize when the
            // splitter moves.
            _interfaceDiffViewer.EmbeddedControl.Dock = DockStyle.Fill;
            _implementationDiffViewer.EmbeddedControl.Dock = DockStyle.Fill;

            _splitContainer.Panel1.Controls.Add(_interfaceDiffViewer.EmbeddedControl);
            _splitContainer.Panel2.Controls.Add(_implementationDiffViewer.EmbeddedControl);
            // Enter fires when focus moves into a control or any of its children, so a click
            // anywhere in a pane selects that pane's viewer for later commands.
            _interfaceDiffViewer.EmbeddedControl.Enter += OnInterfaceDiffViewerEnter;
            _implementationDiffViewer.EmbeddedControl.Enter += OnImplementationDiffViewerEnter;
        }

        /// <summary>
        /// Callback handed to the helper. Both objects are cast to IPOUObject, so any other type
        /// throws InvalidCastException. The source implementation is cloned, and the clone becomes
        /// the destination's implementation.
        /// </summary>
        private static void TransferImplementationEmbeddedObject(IObject sourceObject, IObject destObject) {
            IPOUObject source = (IPOUObject)sourceObject;
            IPOUObject dest = (IPOUObject)destObject;

            IImplementationObject impl = source.Implementation;
            // The implementation must implement ICloneable, or this cast throws.
            IImplementationObject clonedImpl = (IImplementationObject) ((ICloneable)impl).Clone();
            dest.Implementation = clonedImpl;
        }

        #region IPOUEmbeddedDiffViewer Members

        public IEmbeddedDiffViewer InterfaceDiffViewer {
            get { return _interfaceDiffViewer; }
        }

        public IEmbeddedDiffViewer ImplementationDiffViewer {
            get { return _implementationDiffViewer; }
        }
        #endregion


        #region IEmbeddedDiffViewer2 Members

        /// <summary>
        /// Refreshes the interface viewer and then the implementation viewer. An exception from the
        /// first stops the second from refreshing.
        /// </summary>
        public void UpdateContents(bool bOpposeChanges) {
            _interfaceDiffViewer.UpdateContents(bOpposeChanges);
            _implementationDiffViewer.UpdateContents(bOpposeChanges);
        }

        /// <summary>
        /// Passes the commit flag to both viewers in the same order. If the interface viewer
        /// throws, the implementation viewer's Finish does not run.
        /// </summary>
        public void Finish(bool bCommit) {
            _interfaceDiffViewer.Finish(bCommit);
            _implementationDiffViewer.Finish(bCommit);
        }

        /// <summary>
        /// Returns the whole split control, so a host that embeds it shows both viewers.
        /// </summary>
        public Control EmbeddedControl {
            get { return this; }
        }

        /// <summary>
        /// Unlike the other members, this getter checks for null, so before Initialize it returns
        /// an empty array. Otherwise interface panes come first: two panes in each viewer give
        /// four, top viewer's first.
        /// </summary>
        public Control[] Panes {
            get {
                List<Control> panes = new List<Control>();
                if (_interfaceDiffViewer != null && _interfaceDiffViewer.Panes != null)
                    panes.AddRange(_interfaceDiffViewer.Panes); 
                if (_implementationDiffViewer != null && _implementationDiffViewer.Panes != null)
                    panes.AddRange(_implementationDiffViewer.Panes);
                return panes.ToArray();
            }
        }

        /// <summary>
        /// Asks only the focused viewer. Before any pane has had focus, this reports the
        /// implementation viewer.
        /// </summary>
        public bool CanNextDiff {
            get { return _bInterfaceActive ? _interfaceDiffViewer.CanNextDiff : _implementationDiffViewer.CanNextDiff; }
        }

        public void NextDiff() {
            if (_bInterfaceActive) {
                _interfaceDiffViewer.NextDiff();
            } else {
                _implementationDiffViewer.NextDiff();
            }
        }

        public bool CanPreviousDiff {
            get { return _bInterfaceActive ? _interfaceDiffViewer.CanPreviousDiff : _implementationDiffViewer.CanPreviousDiff; }
        }

        public void PreviousDiff() {
            if (_bInterfaceActive) {
                _interfaceDiffViewer.PreviousDiff();
            } else {
                _implementationDiffViewer.PreviousDiff();
            }
        }

        public bool CanAcceptBlock {
            get { return _bInterfaceActive ? _interfaceDiffViewer.CanAcceptBlock : _implementationDiffViewer.CanAcceptBlock; }
        }

        public void AcceptBlock() {
            if (_bInterfaceActive) {
                _interfaceDiffViewer.AcceptBlock();
            } else {
                _implementationDiffViewer.AcceptBlock();
            }
        }

        public bool CanAcceptSingle {
            get { return _bInterfaceActive ? _interfaceDiffViewer.CanAcceptSingle : _implementationDiffViewer.CanAcceptSingle; }
        }

        public void AcceptSingle() {
            if (_bInterfaceActive) {
                _interfaceDiffViewer.AcceptSingle();
            } else {
                _implementationDiffViewer.AcceptSingle();
            }
        }

        public bool CanAcceptProperties {
            get { return _bInterfaceActive ? _interfaceDiffViewer.CanAcceptProperties : _implementationDiffViewer.CanAcceptProperties; }
        }

        public void AcceptProperties() {
            if (_bInterfaceActive) {
                _interfaceDiffViewer.AcceptProperties();
            } else {
                _implementationDiffViewer.AcceptProperties();
            }
        }

        /// <summary>
        /// True if either viewer can oppose changes, because UpdateContents passes the flag to
        /// both.
        /// </summary>
        public bool CanOpposeChanges {
            get { return _interfaceDiffViewer.CanOpposeChanges || _implementationDiffViewer.CanOpposeChanges; }
        }

        public string LeftLabel {
            get { return _stLeftLabel; }
        }

        public string RightLabel {
            get { return _stRightLabel; }
        }

        public bool CanHandleIgnoreWhitespace {
            get { return _bInterfaceActive ? _interfaceDiffViewer.CanHandleIgnoreWhitespace : _implementationDiffViewer.CanHandleIgnoreWhitespace; }
        }

        public bool CanHandleIgnoreComments {
            get { return _bInterfaceActive ? _interfaceDiffViewer.CanHandleIgnoreComments : _implementationDiffViewer.CanHandleIgnoreComments; }
        }

        public bool CanHandleIgnoreProperties {
            get { return _bInterfaceActive ? _interfaceDiffViewer.CanHandleIgnoreProperties : _implementationDiffViewer.CanHandleIgnoreProperties; }
        }

        /// <summary>
        /// Sums both viewers: 3 additions in the interface and 5 in the implementation report 8.
        /// The deletion and change counts below add up the same way.
        /// </summary>
        public int AdditionsCount {
            get { return _interfaceDiffViewer.AdditionsCount + _implementationDiffViewer.AdditionsCount; }
        }

        public int DeletionsCount {
            get { return _interfaceDiffViewer.DeletionsCount + _implementationDiffViewer.DeletionsCount; }
        }

        public int ChangesCount {
            get { return _interfaceDiffViewer.ChangesCount + _implementationDiffViewer.ChangesCount; }
        }

        /// <summary>
        /// The || stops at the first viewer that reports dirty, so the implementation viewer is
        /// asked only when the interface is clean.
        /// </summary>
        public bool IsDirty() {
            return _interfaceDiffViewer.IsDirty() || _implementationDiffViewer.IsDirty();
        }

        #endregion

        /// <summary>
        /// Enter handlers wired in Initialize; they are the only code that changes
        /// _bInterfaceActive.
        /// </summary>
        private void OnInterfaceDiffViewerEnter(object sender, EventArgs e) {
            _bInterfaceActive = true;
        }

        private void OnImplementationDiffViewerEnter(object sender, EventArgs e) {
            _bInterfaceActive = false;
        }

        /// <summary>
        /// Applies the state to every block in both viewers, not just the focused one.
        /// </summary>
        public void SetAllAcceptStates(AcceptState acceptState) {
            _interfaceDiffViewer.SetAllAcceptStates(acceptState);
            _implementationDiffViewer.SetAllAcceptStates(acceptState);
        }

        /// <summary>
        /// The nullable result comes straight from the focused viewer, so null means whatever that
        /// viewer returns.
        /// </summary>
        public AcceptState? CurrentAcceptState {
            get {
                return _bInterfaceActive ? _interfaceDiffViewer.CurrentAcceptState : _implementationDiffViewer.CurrentAcceptState;
            }
        }

        public DiffState? CurrentDiffState {
            get {
                return _bInterfaceActive ? _interfaceDiffViewer.CurrentDiffState : _implementationDiffViewer.CurrentDiffState;
            }
        }

        /// <summary>
        /// True only when both viewers are fully accepted. The &amp;&amp; skips the implementation
        /// check once the interface reports false.
        /// </summary>
        public bool IsEverythingAccepted() {
            return _interfaceDiffViewer.IsEverythingAccepted() && _implementationDiffViewer.IsEverythingAccepted();
        }

        /// <summary>
        /// Like AcceptBlock, this changes only the focused viewer.
        /// </summary>
        public void SetBlockAcceptState(AcceptState state) {
            if (_bInterfaceActive)
                _interfaceDiffViewer.SetBlockAcceptState(state);
            else
                _implementationDiffViewer.SetBlockAcceptState(state);
        }

        public void SetSingleAcceptState(AcceptState state) {
            if (_bInterfaceActive)
                _interfaceDiffViewer.SetSingleAcceptState(state);
            else
                _implementationDiffViewer.SetSingleAcceptState(state);
        }

        /// <summary>
        /// The helper combines the two viewers' modes into one value.
        /// </summary>
        public DiffDisplayMode CurrentDisplayMode {
            get {
                return HELPER.Value.GetCombinedCurrentDisplayMode(_interfaceDiffViewer, _implementationDiffViewer);
            }
        }

        public DiffDisplayMode SupportedDisplayModes {
            get {
                return HELPER.Value.GetCombinedSupportedDisplayModes(_interfaceDiffViewer, _implementationDiffViewer);
            }
        }

        /// <summary>
        /// The helper applies the requested mode to both viewers.
        /// </summary>
        public void SetDisplayMode(DiffDisplayMode mode) {
            HELPER.Value.SetDisplayModes(mode, _interfaceDiffViewer, _implementationDiffViewer);
        }

        /// <summary>
        /// The helper counts across both viewers; the result is nullable.
        /// </summary>
        public int? GetAcceptionCount(DiffState state) {
            return HELPER.Value.GetAcceptionCount(state, _interfaceDiffViewer, _implementationDiffViewer);
        }

        /// <summary>
        /// Disposes the components container only when called with disposing true, then lets the
        /// base class release the control and its children.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The horizontal orientation stacks Panel1 above Panel2. The splitter starts 213 pixels
        /// from the top of the 480-pixel control, so the interface pane starts at under half the
        /// height.
        /// </summary>
        private void InitializeComponent() {
            _splitContainer = new SplitContainer();
            _splitContainer.SuspendLayout();
            SuspendLayout();
            _splitContainer.Dock = DockStyle.Fill;
            _splitContainer.Location = new Point(0, 0);
            _splitContainer.Name = "_splitContainer";
            _splitContainer.Orientation = Orientation.Horizontal;
            _splitContainer.Size = new Size(640, 480);
            _splitContainer.SplitterDistance = 213;
            _splitContainer.TabIndex = 0;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(_splitContainer);
            Name = "POUEmbeddedDiffViewer";
            Size = new Size(640, 480);
            _splitContainer.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
