/*
 * Shows the trace signals as a one-column tree-table list. In cursor mode each signal row is
 * followed by a row with that signal's value at the cursor. The hide-instance-paths option is
 * stored per trace GUID; the renderer reads it on each draw, and option changes redraw the list. A
 * small options button sits at the top-right corner and moves left when the list's vertical
 * scrollbar is visible. Refill rebuilds the rows, and RemoveSelectedSignal removes a signal
 * together with its value row.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using TD.SandBar;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace {
    // Manages messages and redraws.
    internal class SignalPane : UserControl {

        // Creates a new SignalPane object.
        public SignalPane() {
            InitializeComponent();

            m_model = new DefaultTreeTableModel();
            // The renderer gets a callback rather than a value, so it reads the current hide
            // setting at every draw.
            m_model.AddColumn("Name", HorizontalAlignment.Left, new VariableTTVRenderer(GetHideInstancePaths), TextBoxTreeTableViewEditor.TextBox, false);
            m_ttv.Model = m_model;

            m_bCursorMode = false;
            m_gdTrace = Guid.Empty;
        }

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);

            // Subscribing on handle creation and unsubscribing on destruction ties the option
            // subscription to the window's lifetime.
            SystemInstances.OptionStorage.OptionChanged += OnOptionChanged;
            PlaceOptionsButton();
        }

        protected override void OnHandleDestroyed(EventArgs e) {
            base.OnHandleDestroyed(e);

            SystemInstances.OptionStorage.OptionChanged -= OnOptionChanged;
        }

        private void OnOptionChanged(object sender, OptionEventArgs e) {

            // Only changes to the hide-instance-paths option affect this pane; others are ignored.
            if(UserProjectOptions.IsHideInstancePathsKey(e.OptionKey, e.Value)) {

                InvalidateValues();
                m_ttv.Invalidate(true);
            }
        }

        private bool GetHideInstancePaths() {
            return UserProjectOptions.GetHideInstancePaths(m_gdTrace);
        }

        public Control ViewControl {
            get { return m_ttv; }
        }

        // Refills the data structure with information from the buffers.
        public void Refill(Guid gdTrace, TraceRec tr, GetCursorValueStringT getCursorValueString, bool bCursorMode) {

            // Rebuilds every row from tr.Signals. Selection is kept across the rebuild by matching
            // the signal GUID, and the cursor-mode flag decides whether value rows are added.
            m_gdTrace = gdTrace;
            m_bCursorMode = bCursorMode;

            // Performance: disable updates of the sheet.
            m_ttv.BeginUpdate();
            // The selected signal is taken before the rows are cleared, because clearing drops the
            // selection.
            TraceSignal tsSelected = GetSelectedSignal();
            Guid gdSelectedSignal = tsSelected != null ? tsSelected.guid : Guid.Empty;

            try {
                m_model.ClearRootNodes();

                foreach(TraceSignal ts in tr.Signals) {
                    // Move signal names and values to their are of responsibility.
                    SignalNode sn = new SignalNode(ts, m_model.Sentinel);
                    m_model.AddRootNode(sn);

                    // Each value row follows its signal row at root level; RemoveSelectedSignal
                    // relies on this pairing.
                    if(m_bCursorMode) {
                        SignalValueNode svn = new SignalValueNode(ts, getCursorValueString, m_model.Sentinel);
                        m_model.AddRootNode(svn);
                    }

                    if(ts.guid == gdSelectedSignal) {
                        m_ttv.GetViewNode(sn).Selected = true;
                    }
                }

                m_ttv.ExpandAll();
            } finally {
                 m_ttv.EndUpdate();
            }

            // Refilling can show or hide the scrollbar, so the button is placed again.
            PlaceOptionsButton();
        }

        public void InvalidateValues() {

            // Performance: disable updates of the sheet.
            m_ttv.BeginUpdate();

            try {

                // Raising Changed for each value row makes the view ask again for the cursor text,
                // which SignalValueNode builds on every GetValue call.
                int nNodeCount = m_model.Sentinel.ChildCount;

                for(int i = 0; i != nNodeCount; i++) {

                    ITreeTableNode node = m_model.Sentinel.GetChild(i);

                    if(node is SignalValueNode) {

                        m_model.RaiseChanged(new TreeTableModelEventArgs(node.Parent, node.Parent.GetIndex(node), node));
                    }
                }

            } finally {

                m_ttv.EndUpdate();
            }
        }

        public TraceSignal GetSelectedSignal() {

            ISignalNode node = GetSelectedNode();
            if(node == null) {
                return null;
            }

            return node.Signal;
        }

        /// <summary>
        /// Removes the selected signal's rows, selects the row that follows and returns that
        /// signal, or null when nothing is selected. In cursor mode the signal row and its value
        /// row are removed together, whichever of the two was selected.
        /// </summary>
        public TraceSignal RemoveSelectedSignal() {

            // Performance: disable updates of the sheet.
            m_ttv.BeginUpdate();

            try {

                ISignalNode node = GetSelectedNode();
                if(node == null) {
                    return null;
                }

                TreeTableViewNode vnSel = m_ttv.GetViewNode(node), vnNext;

                if(m_bCursorMode) {

                    // With a signal row selected, its value row comes next, and the row after that
                    // gets the selection.
                    if(node is SignalNode) {
                        TreeTableViewNode vnValue = vnSel.NextNode;
                        vnNext = vnValue.NextNode;

                        m_model.RemoveRootNode(m_ttv.GetModelNode(vnValue));
                    }
                    else {
                        // With a value row selected, the row before it is its signal row, removed
                        // here; the row after the selected one gets the selection.
                        TreeTableViewNode vnValue = vnSel.PrevNode;
                        vnNext = vnSel.NextNode;

                        m_model.RemoveRootNode(m_ttv.GetModelNode(vnValue));
                    }
                }
                else {
                    vnNext = vnSel.NextNode;
                }

                m_model.RemoveRootNode(node);

                if(vnNext != null) {

                    vnNext.Selected = true;
                }

                return node.Signal;

            } finally {

                m_ttv.EndUpdate();
            }
        }

        private ISignalNode GetSelectedNode() {

            // Multi-select is turned off in the designer, so the first selected row is the whole
            // selection.
            var selected = m_ttv.SelectedNodes;
            if(selected.Count != 0) {

                ITreeTableNode node = m_ttv.GetModelNode(selected[0]);
                return node as ISignalNode;
            }
            else {
                return null;
            }
        }

        private void m_btOptions_Click(object sender, EventArgs e) {

            // Builds a one-item menu on the hidden menu bar each time and shows it just below the
            // options button. The items are cleared after Show returns.
            MenuBarItem mniOptions = new MenuBarItem();
            m_menuBar.Items.Add(mniOptions);

            MenuButtonItem mbiHideInstancePath = new MenuButtonItem();

            mbiHideInstancePath.Text = Strings.Cmd_HideInstancePaths;
            mbiHideInstancePath.Icon = null;
            mbiHideInstancePath.BeginGroup = true;
            mbiHideInstancePath.Checked = GetHideInstancePaths();
            mbiHideInstancePath.Activate += OnHideInstancePath;

            mniOptions.Items.Add(mbiHideInstancePath);

            mniOptions.Show(this, new Point(m_btOptions.Left, m_btOptions.Bottom + 1));

            // Remove soon to be disposed items.
            m_menuBar.Items.Clear();
        }

        private void OnHideInstancePath(object sender, EventArgs e) {
            // Only the stored option is toggled; the redraw follows through OnOptionChanged.
            UserProjectOptions.ToggleHideInstancePaths(m_gdTrace);
        }

        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);

            PlaceOptionsButton();
        }

        private void PlaceOptionsButton() {

            // The button is one scrollbar wide and one thumb high. It is placed one scrollbar
            // width in from the right edge, or two when a scrollbar is visible, so it never covers
            // the scrollbar.
            if(IsVerticalScrollBarVisible()) {

                m_btOptions.Bounds = new Rectangle(
                    Width - 2 * SystemInformation.VerticalScrollBarWidth - 1,
                    SystemInformation.BorderSize.Height,
                    SystemInformation.VerticalScrollBarWidth,
                    SystemInformation.VerticalScrollBarThumbHeight
                    );
            }
            else {

                m_btOptions.Bounds = new Rectangle(
                    Width - SystemInformation.VerticalScrollBarWidth - 1,
                    SystemInformation.BorderSize.Height,
                    SystemInformation.VerticalScrollBarWidth,
                    SystemInformation.VerticalScrollBarThumbHeight
                    );
            }
        }

        private bool IsVerticalScrollBarVisible() {
            // A point 3 px inside the top-right corner of the list, converted to screen
            // coordinates.
            Point pt = new Point(m_ttv.Width - 3, 3);
            pt = m_ttv.PointToScreen(pt);

            // WM_NCHITTEST takes screen X in the low 16 bits and Y in the high 16 bits of lParam.
            // The query goes to the list's first child control.
            int nHitTest = User32.SendMessage(m_ttv.Controls[0].Handle, User32.WM_NCHITTEST, 0, ((uint)pt.X & 0xFFFF) | ((uint)pt.Y << 16));

            return nHitTest == User32.HTVSCROLL;
        }

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignalPane));
            this.m_ttv = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.m_btOptions = new System.Windows.Forms.Button();
            this.m_menuBar = new TD.SandBar.MenuBar();
            this.SuspendLayout();
            // 
            // m_ttv
            // 
            this.m_ttv.BackColor = System.Drawing.SystemColors.Window;
            this.m_ttv.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.m_ttv, "m_ttv");
            this.m_ttv.DoNotShrinkColumnsAutomatically = true;
            this.m_ttv.ForceFocusOnClick = false;
            this.m_ttv.GridLines = false;
            this.m_ttv.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_ttv.HideSelection = false;
            this.m_ttv.ImmediateEdit = false;
            this.m_ttv.Indent = 5;
            this.m_ttv.KeepColumnWidthsAdjusted = true;
            this.m_ttv.Model = null;
            this.m_ttv.MultiSelect = false;
            this.m_ttv.Name = "m_ttv";
            this.m_ttv.OpenEditOnDblClk = false;
            this.m_ttv.ReadOnly = true;
            this.m_ttv.Scrollable = true;
            this.m_ttv.ShowLines = false;
            this.m_ttv.ShowPlusMinus = false;
            this.m_ttv.ShowRootLines = false;
            // 
            // m_btOptions
            // 
            resources.ApplyResources(this.m_btOptions, "m_btOptions");
            this.m_btOptions.Name = "m_btOptions";
            this.m_btOptions.UseVisualStyleBackColor = true;
            this.m_btOptions.Click += new System.EventHandler(this.m_btOptions_Click);
            // 
            // m_menuBar
            // 
            this.m_menuBar.Guid = new System.Guid("34cc6f8f-c31f-4ea1-8b56-e2d137495e87");
            resources.ApplyResources(this.m_menuBar, "m_menuBar");
            this.m_menuBar.Name = "m_menuBar";
            this.m_menuBar.OwnerForm = null;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_menuBar);
            this.Controls.Add(this.m_btOptions);
            this.Controls.Add(this.m_ttv);
            this.Name = "SignalPane";
            this.ResumeLayout(false);

        }

        #endregion

        TreeTableView m_ttv;
        Button m_btOptions;
        DefaultTreeTableModel m_model;
        /// <summary>
        /// Set by Refill; tells RemoveSelectedSignal whether value rows are interleaved with signal
        /// rows.
        /// </summary>
        bool m_bCursorMode;

        private IContainer components;
        private MenuBar m_menuBar; // fake menu support
        /// <summary>
        /// Trace whose hide-instance-paths option this pane reads and toggles; empty until the
        /// first Refill.
        /// </summary>
        Guid m_gdTrace;
    }

    /// <summary>
    /// Draws the pane's single column. Signal rows show a colour box and the display name, and
    /// value rows show their text.
    /// </summary>
    public class VariableTTVRenderer : LabelTreeTableViewRenderer {

        public VariableTTVRenderer(Fun0<bool> getHideInstancePaths) : base(false) {
            m_getHideInstancePaths = getHideInstancePaths;
        }

        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g) {

            if(node == null) {
                throw new ArgumentNullException("node");
            }
            if(g == null) {
                throw new ArgumentNullException("g");
            }
            TreeTableView ttv = node.View;
            if(ttv == null) {
                throw new ArgumentException("The node is not associated with a view.");
            }

            // A cell holds either a TraceSignal (signal row) or a string (value row); anything
            // else throws.
            TraceSignal ts = node.CellValues[nColumnIndex] as TraceSignal;
            string stValue = node.CellValues[nColumnIndex] as string;
            if(ts == null && stValue == null) {
                throw new ArgumentException("No node data");
            }

            Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.TextArea);

            if(ts != null) {
                // A 16×6 box, vertically centred, filled with the graph colour when the signal is
                // visible and white otherwise. The text then moves right by the box width.
                int nWidth = 16, nHeight = 6;
                using(Brush brGraph = new SolidBrush(Color.FromArgb(ts.nGraphColor))) {
                    Rectangle colorBox = new Rectangle(r.Left + 4, r.Top + r.Height / 2 - nHeight / 2, nWidth, nHeight);
                    Brush brFill = ts.Visible ? brGraph : Brushes.White;
                    g.FillRectangle(brFill, colorBox);
                    g.DrawRectangle(Pens.Gray, colorBox);
                }

                r.Offset(nWidth, 0);
            }

            // The two leading spaces add a gap between the colour box and the name.
            string stDraw = stValue != null ? stValue : "  " + GetDisplayName(ts);

            StringFormat sf = GetStringFormat(ttv, nColumnIndex);

            r.X += 2;
            r.Width -= 2;
            using(Brush brFill = GetBackColorBrush(node, nColumnIndex)) {
                g.FillRectangle(brFill, r);
            }
            using(Brush brText = GetForeColorBrush(node, nColumnIndex)) {
                using(Font fontToUse = new Font(ttv.Font, GetFontStyle(node, nColumnIndex))) {
                    g.DrawString(stDraw, fontToUse, brText, r, sf);
                }
            }
        }

        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g) {
            // The extra 15 px leave room for the colour box, which the base width does not
            // include.
            return base.GetPreferredWidth(node, nColumnIndex, g) + 15; // displayed name shortened (color box)
        }

        protected override string ConvertToString(object value) {
            TraceSignal ts = value as TraceSignal;
            string stValue = value as string;
            if(ts != null) {
                return GetDisplayName(ts);
            }
            if(stValue != null) {
                return stValue;
            }
            return null;
        }

        public override Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g) {

            if(node == null) {
                throw new ArgumentNullException("node");
            }

            return node.GetBounds(nColumnIndex, CellBoundsPortion.TextArea);
        }

        public override string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex) {

            string result = ConvertToString(node.CellValues[nColumnIndex]);

            return (result != null) ? result : "";
        }

        string GetDisplayName(TraceSignal ts) {
            // The hide flag is fetched anew on every call so option changes take effect at the
            // next draw.
            bool bHideInstPath = m_getHideInstancePaths();
            return PH.DisplayName(ts, bHideInstPath);
        }

        Fun0<bool> m_getHideInstancePaths;
    }

    // Provides means to manage the model data.
    // Name of a signal: the signal object is the value of the row.
    internal sealed class SignalNode : ISignalNode {

        /// <summary>
        /// Leaf row whose value in every column is the TraceSignal itself; it cannot be edited and
        /// has no children.
        /// </summary>
        public SignalNode(TraceSignal ts, ITreeTableNode ndParent) {
            m_ts = ts;
            m_ndParent = ndParent;
        }


        #region ITreeTableNode Members

        public object GetValue(int nColumnIndex) {
            return m_ts;
        }

        public void SetValue(int nColumnIndex, object value) {
            throw new InvalidOperationException(); // we never set the value
        }

        public bool HasChildren {
            get { return false; }
        }

        public int ChildCount {
            get { return 0; }
        }

        public ITreeTableNode GetChild(int nIndex) {
            throw new InvalidOperationException(); // we don't have child nodes
        }

        public ITreeTableNode Parent {
            get { return m_ndParent; }
        }

        public int GetIndex(ITreeTableNode node) {
            return -1; // we don't have child nodes
        }

        public bool IsEditable(int nColumnIndex) {
            return false;
        }

        public void SwapChildren(int nIndex1, int nIndex2) {} // we don't have child nodes

        #endregion


        public TraceSignal Signal {
            get { return m_ts; }
        }

        TraceSignal m_ts;
        ITreeTableNode m_ndParent;
    }

    internal sealed class SignalValueNode : ISignalNode {

        /// <summary>
        /// Leaf row for a signal's cursor value; the callback is stored rather than its result.
        /// </summary>
        public SignalValueNode(TraceSignal ts, GetCursorValueStringT getCursorValueString, ITreeTableNode ndParent) {
            m_ts = ts;
            m_getCursorValueString = getCursorValueString;
            m_ndParent = ndParent;
        }


        #region ITreeTableNode Members

        public object GetValue(int nColumnIndex) {
            // Calls the callback on each request, so the shown value follows the cursor without
            // rebuilding rows; the leading space indents it under the name.
            return " " + m_getCursorValueString(m_ts);
        }

        public void SetValue(int nColumnIndex, object value) {
            throw new InvalidOperationException(); // we never set the value
        }

        public bool HasChildren {
            get { return false; }
        }

        public int ChildCount {
            get { return 0; }
        }

        public ITreeTableNode GetChild(int nIndex) {
            throw new InvalidOperationException(); // we don't have child nodes
        }

        public ITreeTableNode Parent {
            get { return m_ndParent; }
        }

        public int GetIndex(ITreeTableNode node) {
            return -1; // we don't have child nodes
        }

        public bool IsEditable(int nColumnIndex) {
            return false;
        }

        public void SwapChildren(int nIndex1, int nIndex2) {} // we don't have child nodes

        #endregion


        public TraceSignal Signal {
            get { return m_ts; }
        }

        TraceSignal m_ts;
        GetCursorValueStringT m_getCursorValueString;
        ITreeTableNode m_ndParent;
    }
} // namespace PELTELOR.ElreVia.Trace
