/*
 * Detail panel for an assignment entry: two IEC text editors for the left and right value, with an
 * assignment label between them, placed side by side by a nested layout engine. The controller
 * supplies input assistance through InitializeIntellisense, which also attaches the text-change
 * handlers. User edits therefore reach the view listener only after that call. Model values come
 * back through LValueChanged and RValueChanged, which raise the shared _bFromController flag so
 * those writes are not echoed to the listener.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Drawing.Design;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews
{
    public class VariableDetailView : UserControl
    {

        #region Constructor

        /// <summary>
        /// Create a instance of VariableDetailView.
        /// </summary>
        public VariableDetailView()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        internal SingleLineIECTextEditorControl TextBoxLValue
        {
            get { return _LValueControl; }
        }

        internal SingleLineIECTextEditorControl TextBoxRValue
        {
            get { return _RValueControl; }
        }


        #endregion

        #region Overridden Members

        // For internal use only.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Releases the resources used by the VariableDetailView.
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
        /// Must be set before InitializeIntellisense hooks the handlers and the user edits, because
        /// both handlers call it directly.
        /// </summary>
        internal IAlarmClassObjectEditorViewListener
            AlarmClassObjectEditorViewListener
        {
            set
            {
                _alarmClassObjectEditorViewListener =
                    value;
            }
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VariableDetailView));
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._lbVariable = new System.Windows.Forms.Label();
            this._lbAssignOp = new System.Windows.Forms.Label();
            this._LValueControl = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this._RValueControl = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this.SuspendLayout();
            // 
            // _lbVariable
            // 
            resources.ApplyResources(this._lbVariable, "_lbVariable");
            this._lbVariable.Name = "_lbVariable";
            // 
            // _lbAssignOp
            // 
            resources.ApplyResources(this._lbAssignOp, "_lbAssignOp");
            this._lbAssignOp.Name = "_lbAssignOp";
            // 
            // _LValueControl
            // 
            resources.ApplyResources(this._LValueControl, "singleLineIECTextEditorControl1");
            this._LValueControl.Name = "singleLineIECTextEditorControl1";
            // 
            // _RValueControl
            // 
            resources.ApplyResources(this._RValueControl, "singleLineIECTextEditorControl2");
            this._RValueControl.Name = "singleLineIECTextEditorControl2";
            // 
            // VariableDetailView
            // 
            this.Controls.Add(this._RValueControl);
            this.Controls.Add(this._LValueControl);
            this.Controls.Add(this._lbAssignOp);
            this.Controls.Add(this._lbVariable);
            resources.ApplyResources(this, "$this");
            this.Name = "VariableDetailView";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Methodes used by the controller to synchronice the view

        /// <summary>
        /// Each editor gets its own input-assistant categories but both share the intellisense
        /// categories. The handlers are attached after setup, so neither editor reports text until
        /// this has run.
        /// </summary>
        internal void InitializeIntellisense(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategoriesLValue, IInputAssistantCategory[] inputAssistantCategoriesRValue, IInputAssistantCategory[] intellisenseCategories)
        {
            _LValueControl.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategoriesLValue, intellisenseCategories);
            _RValueControl.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategoriesRValue, intellisenseCategories);
            _LValueControl.AttachEventHandler(_tbLValue_TextChanged);
            _RValueControl.AttachEventHandler(_tbRValue_TextChanged);
        }

        #endregion

        #region trigger for changing text in textboxes

        private void _tbLValue_TextChanged(object sender, EventArgs e)
        {
            // Ignores the change while LValueChanged is writing the text, so model updates are not
            // sent back as user edits.
            if (!_bFromController)
            {
                _alarmClassObjectEditorViewListener.LValueChanged(_LValueControl.Text);
            }
        }

        private void _tbRValue_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                _alarmClassObjectEditorViewListener.RValueChanged(_RValueControl.Text);
            }
        }


        #endregion

        #region Methods used by the Controller to synchronize the Model

        internal void LValueChanged(string stLValue)
        {
            // The guard is raised before the write because the editor's change event can fire
            // during the assignment. The finally block resets it, so an exception cannot mute
            // later edits.
            _bFromController = true;
            try
            {
                _LValueControl.Text = stLValue;
            }
            finally
            {
                _bFromController = false;
            }
        }

        internal void RValueChanged(string stRValue)
        {
            _bFromController = true;
            try
            {
                _RValueControl.Text = stRValue;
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
                // Created on first request, then reused for every layout of this view.
                if (_layoutEngine == null)
                {
                    _layoutEngine = new VariableDetailViewLayoutEngine();
                }

                return _layoutEngine;
            }
        }

        #endregion

        private IAlarmClassObjectEditorViewListener _alarmClassObjectEditorViewListener;
        private bool _bFromController;
        private ToolTip _toolTip;
        private Label _lbVariable;
        private Label _lbAssignOp;
        private SingleLineIECTextEditorControl _LValueControl;
        private SingleLineIECTextEditorControl _RValueControl;
        private IContainer components;

        private VariableDetailViewLayoutEngine _layoutEngine;

        private class VariableDetailViewLayoutEngine : LayoutEngine
        {
            #region ILayoutManager Members
            /// <summary>
            /// Lays the row out from the view's width. Example with Width 400: usable width is
            /// 400-60-5 = 335, and each editor gets (335-20-2*5)/2 = 152 after integer division.
            /// The left editor sits at X 60 and the label at 60+152+5 = 217 with width 20. The
            /// right editor starts at 217+20+5 = 242 and ends at 394, so rounding adds a pixel to
            /// the right margin.
            /// </summary>
            public override bool Layout(Object container, LayoutEventArgs layoutEventArgs)
            {
                VariableDetailView variableDetailView = (VariableDetailView)container;

                // The first 60 pixels are reserved for the variable label, which this engine never
                // moves or resizes.
                int iLabelWidth = 60;
                int iDistance = 5;

                // Margins to the other controls.
                int iLeftMargin = iDistance;
                int iRightMargin = iDistance;

                // Overall width of the layouting.
                int iOverallWidth = variableDetailView.Width - iLabelWidth - iRightMargin;

                int iAssignLabelWidth = 20;

                // Calculate width of the other controls.
                int iTextBoxWidth = (iOverallWidth - iAssignLabelWidth - 2 * iDistance) / 2;

                // Calculate X coordinates.
                int xTextBox = iLabelWidth;

                // Relayout the textbox value.
                Rectangle rect = variableDetailView._LValueControl.Bounds;
                rect.Width = iTextBoxWidth;
                rect.X = xTextBox;
                // Only X, width and a fixed height of 25 are forced; each editor keeps its Y from
                // resources.
                rect.Height = 25;
                variableDetailView._LValueControl.SetBounds(rect);

                // Advance past the left editor and one gap to get the label's X.
                xTextBox = xTextBox + iTextBoxWidth + iDistance;

                // Relayout the assignment label.
                rect = variableDetailView._lbAssignOp.Bounds;
                rect.Width = iAssignLabelWidth;
                rect.X = xTextBox;
                variableDetailView._lbAssignOp.Bounds = rect;

                // Advance past the label and the second gap to get the right editor's X.
                xTextBox = xTextBox + iAssignLabelWidth + iDistance;

                // Relayout the textbox value (R)
                rect = variableDetailView._RValueControl.Bounds;
                rect.Width = iTextBoxWidth;
                rect.X = xTextBox;
                rect.Height = 25;
                variableDetailView._RValueControl.SetBounds(rect);

                // False tells the parent that no further layout is needed after this pass.
                return false;
            }
            #endregion
        }
    }
}
