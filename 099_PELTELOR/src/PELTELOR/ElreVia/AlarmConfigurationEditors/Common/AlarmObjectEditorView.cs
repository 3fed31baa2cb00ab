using System;
using static PELTELOR.ElreVia.Core.SystemInstances;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
    /// <summary>
    /// This is the default behaviour of an alarm object editor view.
    /// </summary>
    public class AlarmObjectEditorView : UserControl, IAlarmObjectEditorModelListener
    {
        #region Fields

        /// <summary>
        /// The background color for all disabled editor element
        /// </summary>
        internal static readonly Color DISABLED_TABLE_BACKGROUND_COLOR = Color.FromArgb(212, 208, 200);
        /// <summary>
        /// Must be set by the subclass before the control is disposed, because the Disposed handler
        /// calls it without a null check.
        /// </summary>
        private IAlarmObjectEditorViewListener _alarmObjectEditorViewListener;
        /// <summary>
        /// Holds the values from the last Select call. GetSelection returns 0 and 0 before any
        /// call.
        /// </summary>
        private long _nPosition;
        private int _nLength;
        private SingleLineIECTextEditorControl _lastFocussedIECTextEditorControl;
        private TreeTableView _lastFocussedTreeTableView;
        private bool _bRightMouseButtonDown;

        #endregion

        /// <summary>
        /// Disposal is reported to the listener through this Disposed subscription.
        /// </summary>
        public AlarmObjectEditorView()
        {
            Disposed += new EventHandler(OnContainerFormDisposed);
        }

        #region IEditor of the derived editor views: handed on to the view's editor (its controller)

        private PELTELOR.ElreVia.Core.Objects.IEditor ViewEditor
        {
            get { return ((IEditorView)this).Editor; }
        }

        public Guid ObjectGuid
        {
            get { return ViewEditor.ObjectGuid; }
        }

        public int ProjectHandle
        {
            get { return ViewEditor.ProjectHandle; }
        }

        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            ViewEditor.SetObject(nProjectHandle, objectGuid);
        }

        public PELTELOR.ElreVia.Core.Objects.IMetaObject GetObjectToRead()
        {
            return ViewEditor.GetObjectToRead();
        }

        public PELTELOR.ElreVia.Core.Objects.IMetaObject GetObjectToModify()
        {
            return ViewEditor.GetObjectToModify();
        }

        public void Save(bool bCommit)
        {
            ViewEditor.Save(bCommit);
        }

        public void Reload()
        {
            ViewEditor.Reload();
        }

        #endregion

        private void OnContainerFormDisposed(object sender, EventArgs e)
        {
            // Removal with a new delegate instance works because delegates compare equal by target
            // and method.
            Disposed -= new EventHandler(OnContainerFormDisposed);
            // The assert exists only in debug builds. In every build the listener must be non-null
            // here, because the next line calls it.
            System.Diagnostics.Debug.Assert(!(null == _alarmObjectEditorViewListener), "Subclasses must set the IAlarmObjectEditorViewListener instance.");
            _alarmObjectEditorViewListener.PresentationLayerDisposed();
        }

        #region IAlarmObjectEditorModelListener Members

        /// <summary>
        /// Set the {@link IAlarmObjectEditorViewListener} instance.
        /// </summary>
        internal IAlarmObjectEditorViewListener AlarmObjectEditorViewListener
        {
            // Write-only. Subclasses assign the listener, and only the Disposed handler reads it.
            set
            {
                _alarmObjectEditorViewListener = value;
            }
        }

        /// <summary>
        /// IEditingContext Member
        /// </summary>
        /// <param name="nPosition">long (out)</param>
        /// <param name="nLength">int (out)</param>
        /// <see cref="IEditingContext"/>
        public void GetSelection(out long nPosition, out int nLength)
        {
            nPosition = _nPosition;
            nLength = _nLength;
        }

        /// <summary>
        /// IEditingContext Member
        /// </summary>
        /// <param name="nPosition">long</param>
        /// <param name="nLength">int</param>
        /// <see cref="IEditingContext"/>
        public void Select(long nPosition, int nLength)
        {
            // Stored before dispatching, so GetSelection reports this selection even if the
            // overload below throws.
            _nPosition = nPosition;
            _nLength = nLength;
            long lPositionId;
            short sPositionOffset;
            // The combined position is split into an ID and an offset for the overload.
            PositionHelper.SplitPosition(nPosition, out lPositionId, out sPositionOffset);
            Select(nPosition, nLength, lPositionId, sPositionOffset);    
        }

        /// <summary>
        /// Selects a position within this editor. This method must be overridden
        /// by an inherited class
        /// </summary>
        /// <param name="nPosition">long</param>
        /// <param name="nLength">int</param>
        /// <param name="lPositionId">Long</param>
        /// <param name="sPositionOffset">short</param>
        protected virtual void Select(long nPosition, int nLength, long lPositionId, short sPositionOffset)
        {
            // Subclasses must override this overload. The base version always throws.
            throw new NotImplementedException("Subclass does not implement method Select(long, int, long, short)");
        }

        /// <summary>
        /// IEditingContext Member
        /// </summary>
        /// <param name="nPosition">long</param>
        /// <param name="nLength">int</param>
        /// <param name="tag">object</param>
        /// <see cref="IEditingContext"/>
        public void Mark(long nPosition, int nLength, object tag)
        {
            // Maerkung wird momentan nicht kenntlich gemacht
            // bzw. nicht verwendet
        }

        /// <summary>
        /// IEditingContext Member
        /// </summary>
        /// <param name="tag">object</param>
        /// <see cref="IEditingContext"/>
        public void UnmarkAll(object tag)
        {
            // Maerkung wird momentan nicht kenntlich gemacht
            // bzw. nicht verwendet
        }

        /// <summary>
        /// IEditingContext Member
        /// </summary>
        /// <param name="nPosition1">long</param>
        /// <param name="nPosition2">long</param>
        /// <returns>0</returns>
        ///<see cref="IEditingContext"/>
        public int ComparePositions(long nPosition1, long nPosition2)
        {
            // Always 0, so all positions compare as equal.
            return 0;
        }

        /// <summary>
        /// IContainer Member
        /// </summary>
        /// <value>The panes.</value>
        /// <see cref="IContainer"/>
        public Control[] Panes
        {
            get
            {
                // Returns null, not an empty array.
                return null;
            }
        }

        /// <summary>
        /// IDockableWindow Member
        /// </summary>
        /// <value>The control.</value>
        /// <see cref="IDockableWindow"/>
        public Control Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// IDockableWindow Member
        /// </summary>
        /// <value>The default docking position.</value>
        /// <see cref="IDockableWindow"/>
        public DockingPosition DefaultDockingPosition
        {
            // Only in-place docking is offered, both by default and as the only possible position.
            get { return DockingPosition.InPlaceDockable; }
        }

        /// <summary>
        /// IDockableWindow Member
        /// </summary>
        /// <value>The possible docking positions.</value>
        /// <see cref="IDockableWindow"/>
        public DockingPosition PossibleDockingPositions
        {
            get { return DockingPosition.InPlaceDockable; }
        }

        /// <summary>
        /// This Method focuses the cell in the given <code>TreeTableViewNode</code>
        /// either for editing or not.
        /// </summary>
        /// <param name="treeTableView">The tree table view to focus a cell in.</param>
        /// <param name="iRow">The row (the <code>TreeTableViewNode</code>) to focus a cell in (staring at zero).</param>
        /// <param name="iCol">The column of the cell to focus (staring at zero).</param>
        /// <param name="iLength">The length of the error to be highlighted.</param>
        /// <param name="sPositionOffset">The position of the error within the cell.</param>
        /// <param name="bStartEditing">Does focusing the cell mean only focussing or also start editing.</param>
        protected void FocusCell(TreeTableView treeTableView, int iRow, int iCol, short sPositionOffset, int iLength, bool bStartEditing)
        {
            // An out-of-range row, a missing view or a missing node leaves focus and selection
            // unchanged.
            if (treeTableView != null && 0 <= iRow && iRow < treeTableView.Model.Sentinel.ChildCount)
            {
                ITreeTableNode treeTableNode = treeTableView.Model.Sentinel.GetChild(iRow);
                if (treeTableNode != null)
                {
                    TreeTableViewNode viewNode = treeTableView.GetViewNode(treeTableNode);
                    if (viewNode != null)
                    {
                        if(_lastFocussedTreeTableView != null)
                        {
                            // The edit offset of the previously focused view is cleared first, so
                            // only one highlighted position stays visible.
                            _lastFocussedTreeTableView.SetEditPositionOffset(null, -1, -1, true);
                        }
                        viewNode.Selected = true;
                        viewNode.Focus(iCol);
                        if (bStartEditing)
                        {
                            // The offset within the cell and the length are combined into one
                            // position value.
                            long lPosition = ControlPositionHelper.CombinePosition(sPositionOffset, iLength);
                            treeTableView.SetEditPositionOffset(viewNode, iCol, lPosition, false);
                        }
                        // Remembered so the next call can clear this view's edit offset.
                        _lastFocussedTreeTableView = treeTableView;
                        // an error cannot be in more than one cell, so deselect all rows after the successfully
                        // found node
                        for (int iDeselect = 0; iDeselect < treeTableView.Model.Sentinel.ChildCount; iDeselect++)
                        {                                
                            if (iDeselect != iRow)
                            {
                                treeTableNode = treeTableView.Model.Sentinel.GetChild(iDeselect);
                                if (treeTableNode != null)
                                {
                                    viewNode = treeTableView.GetViewNode(treeTableNode);
                                    if (viewNode != null)
                                    {
                                        viewNode.Selected = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets focus on the given <code>SingleLineIECTextEditorControl</code> and starts editing.
        /// <param name="iecTextEditorControl">The IEC text editor controol to focus on.</param>
        /// <param name="sPositionOffset">The position of the error within the iecTextEditorControl.</param>
        /// <param name="iLength">The length of the error to be highlighted.</param>
        /// </summary>
        protected void SetFocus(SingleLineIECTextEditorControl iecTextEditorControl, short sPositionOffset, int iLength)
        {
            // The previous control's selection is cleared only when a different control receives
            // the focus.
            if(_lastFocussedIECTextEditorControl != null && !_lastFocussedIECTextEditorControl.Equals(iecTextEditorControl))
            {
                // Select(0, 0) collapses the selection to the start of the text.
                _lastFocussedIECTextEditorControl.Select(0, 0);
            }
            iecTextEditorControl.Focus(sPositionOffset, iLength);
            _lastFocussedIECTextEditorControl = iecTextEditorControl;
        }

        /// <summary>
        /// This method deselects the last focussed <code>SingleLineIECTextEditorControl</code>.
        /// An error cannot be in more than one editor.
        /// </summary>
        protected void DeselectLastFocussedIECTextEditorControl()
        {
            if (_lastFocussedIECTextEditorControl != null)
            {
                _lastFocussedIECTextEditorControl.Select(0, 0);
            }
        }

        /// <summary>
        /// IEditorBase Member
        /// </summary>
        /// <param name="bEnabled">bool</param>
        /// <see cref="IEditorBase"/>
        public void SetEnabled(bool bEnabled)
        {
           // In Windows Forms, disabling this control also disables all of its child controls.
           Enabled = bEnabled;
        }

        /// <summary>
        /// This method activates the context menu on the given <code>TreeTableView</code>.
        /// <param name="treeTableView">The tree table view to attach a context menu to.</param>
        /// </summary>
        protected void ActivateTreeTableViewContextMenu(TreeTableView treeTableView)
        {
            // Each call adds another pair of handlers. Calling this twice for the same view shows
            // the menu twice per click.
            treeTableView.MouseDown += OnTreeTableViewMouseDown;
            treeTableView.MouseUp += OnTreeTableViewMouseUp;
        }

        /// <summary>
        /// This method records the mouse event.
        /// <param name="sender">The sender (must be a <code>TreeTableView</code>)</param>
        /// <param name="e">The mouse event</param>
        /// </summary>
        private void OnTreeTableViewMouseDown(object sender, MouseEventArgs e)
        {
            _bRightMouseButtonDown = MouseButtons.Right == e.Button;
        }

        /// <summary>
        /// This method presents the context menu if necessary.
        /// <param name="sender">The sender (must be a <code>TreeTableView</code>)</param>
        /// <param name="e">The mouse event</param>
        /// </summary>
        private void OnTreeTableViewMouseUp(object sender, MouseEventArgs e)
        {
            // The menu opens on the right-button release, not on the press.
            if (MouseButtons.Right == e.Button)
            {
                // MousePosition is in screen coordinates. It is converted to this control's client
                // coordinates, not the tree table's.
                Engine.Frame.DisplayContextMenu(Guids.EDITOBJECT, null, null, this, this.PointToClient(MousePosition));
            }
            _bRightMouseButtonDown = false;
        }

        #endregion

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AlarmObjectEditorView
            // 
            this.Name = "AlarmObjectEditorView";
            this.ResumeLayout(false);

        }
    }
}
