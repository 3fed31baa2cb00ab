/*
 * Detail panel for a call entry: an IEC text editor for the function block instance next to its
 * label, and a group box that holds the additional-parameter table. User edits go out through the
 * view listener. The controller pushes model values back in through FunctionblockInstanceChanged,
 * and the _bFromController flag keeps those pushes from echoing back to the listener. Edits are
 * forwarded only after InitializeIntellisense has attached the text-change handler. A nested
 * layout engine recomputes positions and widths on every layout pass.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Drawing.Design;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews
{
    public class CallDetailView : UserControl
    {
        #region Constructor

        /// <summary>
        /// Create a instance of CallDetailView.
        /// </summary>
        public CallDetailView()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties
        
        internal SingleLineIECTextEditorControl TextBoxFBInstance
        {
            get { return _fbInstanceControl; }
        }

        // For internal use only.
        internal GroupBox GroupBox
        {
            get
            {
                return _gbAdditionalParameter;
            }
        }

        // For internal use only.
        internal ColumnWidthPreservingTreeTable TableAdditionalParameter
        {
            get
            {
                return _tblAdditionalParameter;
            }
        }


        #endregion

        #region Overridden Members

        // For internal use only.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Releases the resources used by the CallDetailView.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// The change handler calls this listener directly, so it has to be set before
        /// InitializeIntellisense attaches that handler and the user starts editing.
        /// </summary>
        internal IAlarmClassObjectEditorViewListener AlarmClassObjectEditorViewListener
        {
            set
            {
                _alarmClassObjectEditorViewListener = value;
            }
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CallDetailView));
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._lbFbInstance = new System.Windows.Forms.Label();
            this._gbAdditionalParameter = new System.Windows.Forms.GroupBox();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._fbInstanceControl = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this._tblAdditionalParameter = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.ColumnWidthPreservingTreeTable();
            this._gbAdditionalParameter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _lbFbInstance
            // 
            resources.ApplyResources(this._lbFbInstance, "_lbFbInstance");
            this._lbFbInstance.Name = "_lbFbInstance";
            // 
            // _gbAdditionalParameter
            // 
            resources.ApplyResources(this._gbAdditionalParameter, "_gbAdditionalParameter");
            this._gbAdditionalParameter.Controls.Add(this._tblAdditionalParameter);
            this._errorProvider.SetIconAlignment(this._gbAdditionalParameter, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_gbAdditionalParameter.IconAlignment"))));
            this._errorProvider.SetIconPadding(this._gbAdditionalParameter, ((int)(resources.GetObject("_gbAdditionalParameter.IconPadding"))));
            this._gbAdditionalParameter.Name = "_gbAdditionalParameter";
            this._gbAdditionalParameter.TabStop = false;
            // 
            // _errorProvider
            // 
            this._errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this._errorProvider.ContainerControl = this;
            // 
            // _fbInstanceControl
            // 
            resources.ApplyResources(this._fbInstanceControl, "_fbInstanceControl");
            this._fbInstanceControl.Name = "_fbInstanceControl";
            // 
            // _tblAdditionalParameter
            // 
            resources.ApplyResources(this._tblAdditionalParameter, "_tblAdditionalParameter");
            this._tblAdditionalParameter.BackColor = System.Drawing.SystemColors.Window;
            this._tblAdditionalParameter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._tblAdditionalParameter.DoNotShrinkColumnsAutomatically = false;
            this._tblAdditionalParameter.ForceFocusOnClick = false;
            this._tblAdditionalParameter.GridLines = true;
            this._tblAdditionalParameter.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._tblAdditionalParameter.HideSelection = false;
            this._tblAdditionalParameter.ImmediateEdit = true;
            this._tblAdditionalParameter.Indent = 20;
            this._tblAdditionalParameter.KeepColumnWidthsAdjusted = true;
            this._tblAdditionalParameter.Model = null;
            this._tblAdditionalParameter.MultiSelect = true;
            this._tblAdditionalParameter.Name = "_tblAdditionalParameter";
            this._tblAdditionalParameter.OpenEditOnDblClk = true;
            this._tblAdditionalParameter.ReadOnly = false;
            this._tblAdditionalParameter.Scrollable = true;
            this._tblAdditionalParameter.ShowLines = false;
            this._tblAdditionalParameter.ShowPlusMinus = false;
            this._tblAdditionalParameter.ShowRootLines = false;
            // 
            // CallDetailView
            // 
            this.Controls.Add(this._fbInstanceControl);
            this.Controls.Add(this._gbAdditionalParameter);
            this.Controls.Add(this._lbFbInstance);
            resources.ApplyResources(this, "$this");
            this.Name = "CallDetailView";
            this._gbAdditionalParameter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        
        #region Methodes used by the controller to synchronice the view

        /// <summary>
        /// Sets up input assistance for the instance editor, then hooks the text-change handler.
        /// Until this runs, edits in that editor are not forwarded.
        /// </summary>
        internal void InitializeIntellisense(int iProjectHandle, Guid applObjectGuid, 
            IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories)
        {
            _fbInstanceControl.InitializeIntellisense(iProjectHandle, applObjectGuid, 
                inputAssistantCategories, intellisenseCategories);
            _fbInstanceControl.AttachEventHandler(_tbFbInstance_TextChanged);
        }

        /// <summary>
        /// Shows the message as an error icon on the additional-parameter group box, using the
        /// alignment and padding read from resources. An empty string clears the icon, as
        /// ErrorProvider does.
        /// </summary>
        internal void InvalidPOUType(string stErrMsg)
        {
            _errorProvider.SetError(_gbAdditionalParameter, stErrMsg);
        }

        #endregion

        #region trigger for changing text in textboxes

        private void _tbFbInstance_TextChanged(object sender, EventArgs e)
        {
            // Skips text changes made by FunctionblockInstanceChanged, so a value coming from the
            // model is not sent back as a user edit.
            if (!_bFromController)
            {
                _alarmClassObjectEditorViewListener.FunctionblockInstanceChanged(_fbInstanceControl.Text);
            }
        }

        #endregion

        #region Methods used by the Controller to synchronize the Model

        internal void FunctionblockInstanceChanged(string stFunctionblockInstance)
        {
            // Raise the guard before assigning Text so the handler ignores this change. The
            // finally block lowers it even if the assignment throws; otherwise later user edits
            // would be dropped.
            _bFromController = true;
            try
            {
                _fbInstanceControl.Text = stFunctionblockInstance;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public override LayoutEngine LayoutEngine
        {
            get
            {
                // Created on first request and reused, so every layout pass of this control goes
                // through CallDetailViewLayoutEngine.
                if (_layoutEngine == null)
                {
                    _layoutEngine = new CallDetailViewLayoutEngine();
                }

                return _layoutEngine;
            }
        }

        #endregion

        private IAlarmClassObjectEditorViewListener _alarmClassObjectEditorViewListener;
        private bool _bFromController;
        private ToolTip _toolTip;
        private Label _lbFbInstance;
        private GroupBox _gbAdditionalParameter;
        private ColumnWidthPreservingTreeTable _tblAdditionalParameter;
        private SingleLineIECTextEditorControl _fbInstanceControl;
        private IContainer components;
        private ErrorProvider _errorProvider;

        private CallDetailViewLayoutEngine _layoutEngine;

        private class CallDetailViewLayoutEngine : LayoutEngine
        {
            #region ILayoutManager Members
            /// <summary>
            /// Places the children from the view's current size. Example with Width 400 and a label
            /// text 80 pixels wide: usable width is 400-0-5 = 395. The editor gets X 0+80+15 = 95
            /// and Width 395-80-15 = 300, so it ends at 395. The group box spans X 0 to 395, from Y
            /// 40 down to the bottom of the view.
            /// </summary>
            public override bool Layout(Object container, LayoutEventArgs layoutEventArgs)
            {
                CallDetailView callDetailView = (CallDetailView) container;

                // The label is sized to its measured text, so the editor starts right after that
                // text, whatever length the localized resource gives it.
                int iFbInstanceWidth = TextRenderer.MeasureText(callDetailView._lbFbInstance.Text, callDetailView._lbFbInstance.Font).Width;
                int iDistance = 15;

                // Margins to the other controls.
                int iLeftMargin = 0;
                int iRightMargin = 5;

                // Overall width of the layouting.
                int iOverallWidth = callDetailView.Width - iLeftMargin - iRightMargin;

                // Caclulate widths for the controls.
                int iTextBoxFbInstanceWidth = iOverallWidth - iFbInstanceWidth - iDistance;

                // Calculate X coordinates.
                int xFbInstanceTextBox = iLeftMargin + iFbInstanceWidth + iDistance;

                // Relayout the function block instance textbox right.
                Rectangle rect = callDetailView._fbInstanceControl.Bounds;
                rect.Width = iTextBoxFbInstanceWidth;
                rect.X = xFbInstanceTextBox;
                // The editor keeps the Y position set in resources; only X, width and a fixed
                // height of 25 are forced.
                rect.Height = 25;
                callDetailView._fbInstanceControl.SetBounds(rect);

                // Relayout the group box.
                rect = callDetailView._gbAdditionalParameter.Bounds;
                rect.Width = callDetailView.Width - iLeftMargin - iRightMargin;
                rect.X = iLeftMargin;
                // The group box starts 40 pixels down, below the instance row, and takes all the
                // remaining height.
                rect.Y = 40;
                rect.Height = callDetailView.Height - 40;
                callDetailView._gbAdditionalParameter.Bounds = rect;

                // Relayout the function block instance label left.
                rect = callDetailView._lbFbInstance.Bounds;
                rect.Width = iFbInstanceWidth;
                // Only the label's width changes; its location stays as the resources set it.
                callDetailView._lbFbInstance.Bounds = rect;

                // Returning false tells the parent that it does not need to lay itself out again
                // after this pass.
                return false;
            }
            #endregion
        }
    }
}
