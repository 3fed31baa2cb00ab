/*
 * Edits the digital observation of an alarm: an observed expression, a comparison operator picked
 * from a drop-down list, and an expression to compare with. User edits go to the listener set
 * through AlarmGroupObjectEditorViewListener, always tagged as ObservationType.DigitalObservation.
 * The controller pushes values back through SetSupportedOperators, SetOperator,
 * ObservedExpressionChanged and CompareExpressionChanged. These push methods share the
 * _bFromController flag with the change handlers, so values written by the controller are not
 * reported back to it. Text edits are reported only after InitializeIntellisenseDigitalObservation
 * attaches the text handlers, and a private layout engine places the three editors side by side.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Layout;

using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.AlarmConfigurationObjects;


#endregion



namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.DetailViews
{
    /// <summary>
    /// Represents the detail view for a digital observation
    /// </summary>
    internal sealed class DigitalDetailView : UserControl
    {

        #region Constructors

        /// <summary>
        /// Required by the Forms designer
        /// </summary>
        public DigitalDetailView()
        {
            // Creates the child controls and applies their resource settings. Only the operator
            // combo box handler is wired at this point; the two text handlers are attached later,
            // in InitializeIntellisenseDigitalObservation.
            InitializeComponent();
        }
        #endregion


        #region internal

        /// <summary>
        /// Returns the observed-expression editor. Text set directly through this control does not
        /// raise _bFromController, so it is not shielded the way ObservedExpressionChanged is.
        /// </summary>
        internal SingleLineIECTextEditorControl TextBoxExpression
        {
            get { return _tbExpression; }
        }

        internal SingleLineIECTextEditorControl TextBoxExpressionToCompareWith
        {
            get { return _tbCompareWith; }
        }

        /// <summary>
        /// Typed as Control rather than ComboBox, so callers reach the operator list only through
        /// the general Control members.
        /// </summary>
        internal Control ComboBoxOperator
        {
            get { return _cmbOperator; }
        }

        #endregion


        #region Member Lifecycle and Events

        /// <summary>
        /// On Load 
        /// </summary>
        /// <param name="e">Event</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }


        /// <summary>
        /// Dispose the user control
        /// </summary>
        /// <param name="disposing">bool</param>
        /// <returns>None</returns>
        protected override void Dispose(bool disposing)
        {
            // The component container, which owns the tooltip created in InitializeComponent, is
            // released only on explicit disposal. On finalization only the base class runs.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// Write-only. It must be set before the user edits anything, because every handler calls
        /// the listener directly once _bFromController is false.
        /// </summary>
        internal IAlarmGroupObjectEditorViewListener AlarmGroupObjectEditorViewListener
        {
            set { _alarmGroupObjectEditorViewListener = value; }
        }
        #endregion

        #region private

        /// <summary>
        /// Set up the fields of the editor
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DigitalDetailView));
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._lbExpression = new System.Windows.Forms.Label();
            this._cmbOperator = new System.Windows.Forms.ComboBox();
            this._tbCompareWith = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this._tbExpression = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this.SuspendLayout();
            // 
            // _lbExpression
            // 
            resources.ApplyResources(this._lbExpression, "_lbExpression");
            this._lbExpression.Name = "_lbExpression";
            // 
            // _cmbOperator
            // 
            this._cmbOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbOperator.FormattingEnabled = true;
            resources.ApplyResources(this._cmbOperator, "_cmbOperator");
            this._cmbOperator.Name = "_cmbOperator";
            this._cmbOperator.SelectedIndexChanged += new System.EventHandler(this._cmbOperator_SelectedIndexChanged);
            // 
            // _tbCompareWith
            // 
            resources.ApplyResources(this._tbCompareWith, "_tbCompareWith");
            this._tbCompareWith.Name = "_tbCompareWith";
            // 
            // _tbExpression
            // 
            resources.ApplyResources(this._tbExpression, "_tbExpression");
            this._tbExpression.Name = "_tbExpression";
            this._tbExpression.Layout += new System.Windows.Forms.LayoutEventHandler(this._tbExpression_Layout);
            // 
            // DigitalDetailView
            // 
            this.Controls.Add(this._tbCompareWith);
            this.Controls.Add(this._cmbOperator);
            this.Controls.Add(this._lbExpression);
            this.Controls.Add(this._tbExpression);
            resources.ApplyResources(this, "$this");
            this.Name = "DigitalDetailView";
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.DigitalDetailView_Layout);
            this.Resize += new System.EventHandler(this.DigitalDetailView_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Reports a user edit of the observed expression. It is skipped while
        /// ObservedExpressionChanged is writing the text.
        /// </summary>
        private void _tbExpression_TextChanged(object sender, EventArgs e)
        {
            if( !_bFromController)
            {
                _alarmGroupObjectEditorViewListener.ObservedExpressionChanged(
                    ObservationType.DigitalObservation,
                    _tbExpression.Text);
            }
        }

        private void _cmbOperator_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                // The items are the OperatorAdapter objects added by SetSupportedOperators, so the
                // selected item can be cast back and passed on as the chosen operator.
                OperatorAdapter adapter = (OperatorAdapter)_cmbOperator.SelectedItem;

                _alarmGroupObjectEditorViewListener.CompareOperatorChanged(
                    ObservationType.DigitalObservation,
                    adapter);

            }
        }

        private void _tbCompareWith_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                _alarmGroupObjectEditorViewListener.CompareExpressionChanged(
                    ObservationType.DigitalObservation,
                    _tbCompareWith.Text);
            }
        }

        /// <summary>
        /// Gives both text editors the same project handle, object GUID and category lists. The
        /// text-change handlers are attached only here, so until this method runs, text edits reach
        /// no listener.
        /// </summary>
        internal void InitializeIntellisenseDigitalObservation( 
            int iProjectHandle,
            Guid applObjectGuid,
            IInputAssistantCategory[] inputAssistantCategories,
            IInputAssistantCategory[] intellisenseCategories)
        {
            _tbExpression.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
            _tbCompareWith.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);

            _tbExpression.AttachEventHandler(new EventHandler(_tbExpression_TextChanged));
            _tbCompareWith.AttachEventHandler(new EventHandler(_tbCompareWith_TextChanged));
        }

        internal void SetSupportedOperators(OperatorAdapter[] operatorAdapter)
        {
            // Set first so that Items.Clear, which can reset the selection and raise
            // SelectedIndexChanged, does not report an operator change. The finally block clears
            // the flag even if adding an item throws.
            _bFromController = true;
            try
            {
                _cmbOperator.Items.Clear();
                // A null array leaves the list empty. Otherwise the items are added in array
                // order, which is the order shown in the drop-down.
                if (operatorAdapter != null)
                {
                    for (int iOperatorAdapterIndex = 0; iOperatorAdapterIndex < operatorAdapter.Length; iOperatorAdapterIndex++)
                    {
                        _cmbOperator.Items.Add(operatorAdapter[iOperatorAdapterIndex]);
                    }
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        internal void ObservedExpressionChanged(string stExpression)
        {
            // Guards the assignment so that the controller's own value is not echoed back through
            // _tbExpression_TextChanged.
            _bFromController = true;
            try
            {
                _tbExpression.Text = stExpression;
            }
            finally
            {
                _bFromController = false;
            }
        }

        internal void SetOperator(OperatorAdapter operatorAdapter)
        {
            _bFromController = true;
            try
            {
                // Selection matches against the items loaded by SetSupportedOperators, so that
                // method has to run first. The flag keeps the resulting SelectedIndexChanged from
                // reaching the listener.
                _cmbOperator.SelectedItem = operatorAdapter;
            }
            finally
            {
                _bFromController = false;
            }
        }

        internal void CompareExpressionChanged(string stExpression)
        {
            _bFromController = true;
            try
            {

                _tbCompareWith.Text = stExpression;
            }
            finally
            {
                _bFromController = false;
            }
        }

        private void DigitalDetailView_Resize(object sender, EventArgs e)
        {
 
        }

        private void _tbExpression_Layout(object sender, LayoutEventArgs e)
        {

        }
        private void DigitalDetailView_Layout(object sender, LayoutEventArgs e)
        {

        }
        #endregion

        #region Layout

        /// <summary>
        /// Replaces the default layout with a fixed left-to-right row: expression box, operator
        /// box, compare-with box. Only X, width and text-box height are set; Y positions and the
        /// label keep the bounds applied from resources.
        /// </summary>
        private class DigitalDetailViewLayoutEngine : LayoutEngine
        {
            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                DigitalDetailView view = (DigitalDetailView)container;

                // Both text boxes get the width computed by DetailViewLayoutCommon from the view
                // width, so they are always equally wide.
                int iAvailableWidth = DetailViewLayoutCommon.GetAvailableWidth(view.Width);
                int iTextBoxWidth = DetailViewLayoutCommon.GetDigitalViewTextBoxWidth(iAvailableWidth);

                // Worked example with a text box width of 200: the expression box spans 95–295,
                // the operator 310–370, and the compare-with box 385–585.
                int iLeft = 95;
                Rectangle rect = view._tbExpression.Bounds;
                rect.Width = iTextBoxWidth;
                rect.X = iLeft;
                rect.Height = 25;
                view._tbExpression.SetBounds(rect);

                // Leaves a 15-pixel gap between the expression box and the operator box.
                iLeft += iTextBoxWidth + 15;

                rect = view._cmbOperator.Bounds;
                rect.Width = 60;
                rect.X = iLeft;
                view._cmbOperator.Bounds = rect;

                // Skips 75 pixels: the operator box width of 60 plus a 15-pixel gap.
                iLeft += 75;

                rect = view._tbCompareWith.Bounds;
                rect.Width = iTextBoxWidth;
                rect.X = iLeft;
                rect.Height = 25;
                view._tbCompareWith.SetBounds(rect);

                // Returning false tells the parent that no further layout pass is needed.
                return false;
            }
        }

        // Layout related fields 

        DigitalDetailViewLayoutEngine _layoutEngine = null;


        /// <summary>
        /// Get the layout engine of this instance.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get
            {
                // Created on first request and then reused for every later layout pass.
                if (_layoutEngine == null)
                    _layoutEngine = new DigitalDetailViewLayoutEngine();

                return _layoutEngine;
            }
        }

        #endregion
        #region Data Members

        private IAlarmGroupObjectEditorViewListener _alarmGroupObjectEditorViewListener = null;
        private bool _bFromController = false;
        /// <summary>
        /// Tool tip control
        /// </summary>
        private ToolTip _toolTip;
        private SingleLineIECTextEditorControl _tbExpression;
        private Label _lbExpression;
        private ComboBox _cmbOperator;
        private SingleLineIECTextEditorControl _tbCompareWith;

        /// <summary>
        /// Component manager
        /// </summary>
        private Container components = null;

        #endregion
    }
}
