/*
 * Edits a numeric observation with hysteresis: an observed expression, a comparison operator, a
 * value to compare with, and a hysteresis expression. Unlike the digital view, it does not fix the
 * observation type. The value set through ObservationType is attached to every listener call, so
 * it has to be set, together with AlarmGroupObjectEditorViewListener, before the user edits.
 * Controller methods write into the controls while _bFromController is true, and the change
 * handlers check that flag so the writes are not reported back. Text edits are reported only after
 * InitializeIntellisenseNumericObservation attaches the handlers, and a private layout engine
 * arranges the four editors.
 */
#region Using Directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

using PELTELOR.ElreVia.InputAssistant;

#endregion

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.DetailViews
{
    internal sealed class HysteresisDetailView : UserControl
    {
        #region internal

        /// <summary>
        /// Write-only. If it is never set, every listener call carries the default value of the
        /// ObservationType enum.
        /// </summary>
        internal ObservationType ObservationType
        {
            set { _observationType = value; }
        }

        /// <summary>
        /// Returns the observed-expression editor. Text set directly through it bypasses the
        /// _bFromController guard.
        /// </summary>
        internal SingleLineIECTextEditorControl TextBoxExpression
        {
            get { return _tbExpression; }
        }

        internal SingleLineIECTextEditorControl TextBoxExpressionToCompareWith
        {
            get { return _tbCompareWith; }
        }

        internal Control ComboBoxOperator
        {
            get { return _cmbOperator; }
        }

        /// <summary>
        /// Returns the hysteresis editor. As with the other accessors, text written through it is
        /// not guarded by _bFromController.
        /// </summary>
        internal SingleLineIECTextEditorControl TextBoxHysteresis
        {
            get { return _tbHysteresis; }
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Required by the Forms designer
        /// </summary>
        public HysteresisDetailView()
        {
            // Builds the child controls. The text handlers are not attached here but in
            // InitializeIntellisenseNumericObservation.
            InitializeComponent();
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
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            // The component container, which owns the tooltip, is disposed only on explicit
            // disposal; on finalization only the base class runs.
            base.Dispose(disposing);
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// Write-only. Every handler calls it directly when _bFromController is false, so it must
        /// be set before the user edits.
        /// </summary>
        internal IAlarmGroupObjectEditorViewListener AlarmGroupObjectEditorViewListener 
        {
            set { _alarmGroupObjectEditorViewListener = value; }
        }
        #endregion

        #region private

        /// <summary>
        /// The operator combo box handler is the only event wired here; this view hooks no Layout
        /// or Resize handlers of its own.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HysteresisDetailView));
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._tbExpression = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this._lbExpression = new System.Windows.Forms.Label();
            this._lbHysteresis = new System.Windows.Forms.Label();
            this._cmbOperator = new System.Windows.Forms.ComboBox();
            this._tbCompareWith = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this._tbHysteresis = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this.SuspendLayout();
            // 
            // _tbExpression
            // 
            resources.ApplyResources(this._tbExpression, "_tbExpression");
            this._tbExpression.Name = "_tbExpression";
            // 
            // _lbExpression
            // 
            resources.ApplyResources(this._lbExpression, "_lbExpression");
            this._lbExpression.Name = "_lbExpression";
            // 
            // _lbHysteresis
            // 
            resources.ApplyResources(this._lbHysteresis, "_lbHysteresis");
            this._lbHysteresis.Name = "_lbHysteresis";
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
            // _tbHysteresis
            // 
            resources.ApplyResources(this._tbHysteresis, "_tbHysteresis");
            this._tbHysteresis.Name = "_tbHysteresis";
            // 
            // HysteresisDetailView
            // 
            this.Controls.Add(this._tbHysteresis);
            this.Controls.Add(this._tbCompareWith);
            this.Controls.Add(this._cmbOperator);
            this.Controls.Add(this._lbHysteresis);
            this.Controls.Add(this._lbExpression);
            this.Controls.Add(this._tbExpression);
            resources.ApplyResources(this, "$this");
            this.Name = "HysteresisDetailView";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Reports a user edit of the observed expression, tagged with the type set through
        /// ObservationType.
        /// </summary>
        private void _tbExpression_TextChanged(object sender, EventArgs e)
        {
            if( !_bFromController)
            {
                _alarmGroupObjectEditorViewListener.ObservedExpressionChanged(
                    _observationType,
                    _tbExpression.Text);
            }
        }

        private void _cmbOperator_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                // The items are the OperatorAdapter objects loaded by SetSupportedOperators, so
                // the selection casts back to the chosen operator.
                OperatorAdapter adapter = (OperatorAdapter)_cmbOperator.SelectedItem;

                _alarmGroupObjectEditorViewListener.CompareOperatorChanged(
                    _observationType,
                    adapter);

            }
        }

        private void _tbCompareWith_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                _alarmGroupObjectEditorViewListener.CompareExpressionChanged(
                    _observationType,
                    _tbCompareWith.Text);
            }
        }

        /// <summary>
        /// Reports a user edit of the hysteresis text. It is skipped while
        /// HysteresisExpressionChanged is writing it.
        /// </summary>
        private void _tbHysteresis_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                _alarmGroupObjectEditorViewListener.HysteresisExpressionChanged(
                    _observationType,
                    _tbHysteresis.Text);
            }
        }

        /// <summary>
        /// Gives all three text editors the same project handle, GUID and category lists, then
        /// attaches the three text handlers. Before this runs, no text edit is reported.
        /// </summary>
        internal void InitializeIntellisenseNumericObservation( 
            int iProjectHandle,
            Guid applObjectGuid,
            IInputAssistantCategory[] inputAssistantCategories,
            IInputAssistantCategory[] intellisenseCategories)
        {
            _tbExpression.InitializeIntellisense( iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
            _tbCompareWith.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
            _tbHysteresis.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);

            _tbExpression.AttachEventHandler(new EventHandler(_tbExpression_TextChanged));
            _tbCompareWith.AttachEventHandler(new EventHandler(_tbCompareWith_TextChanged));
            _tbHysteresis.AttachEventHandler(new EventHandler(_tbHysteresis_TextChanged));

        }

        internal void SetSupportedOperators(OperatorAdapter[] operatorAdapter)
        {
            // Raised before Items.Clear so that the selection reset does not reach the listener as
            // an operator change. The finally block clears the flag even if an add throws.
            _bFromController = true;
            try
            {
                _cmbOperator.Items.Clear();
                // A null array leaves an empty list. Otherwise the items keep the array order.
                if( operatorAdapter != null )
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
            // Each controller push follows the same pattern: set the flag, write the control, then
            // clear the flag in finally so that a throwing setter cannot leave user edits
            // suppressed.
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
                // Matches against the items loaded by SetSupportedOperators, so that method must
                // run first.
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
        
        internal void HysteresisExpressionChanged(string stExpression)
        {
            // Guards the hysteresis text so the controller's value is not echoed back through
            // _tbHysteresis_TextChanged.
            _bFromController = true;
            try
            {

                _tbHysteresis.Text = stExpression;
            }
            finally
            {
                _bFromController = false;
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// Lays out two columns of text boxes around the operator box. Only X, width and text-box
        /// height are set; each control's Y comes from its resource bounds.
        /// </summary>
        private class HysteresisDetailViewLayoutEngine : LayoutEngine
        {
            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                HysteresisDetailView view = (HysteresisDetailView)container;

                int iAvailableWidth = DetailViewLayoutCommon.GetAvailableWidth(view.Width);
                // Uses the same width helper as the digital view, so all three text boxes share
                // one width.
                int iTextBoxWidth = DetailViewLayoutCommon.GetDigitalViewTextBoxWidth(iAvailableWidth);

                int iLeft = 95;
                Rectangle rect = view._tbExpression.Bounds;
                rect.Width = iTextBoxWidth;
                rect.X = iLeft;
                rect.Height = 25;
                view._tbExpression.SetBounds(rect);

                // The hysteresis box takes the expression box's X and width but keeps its own Y,
                // so it lines up in the same column on a separate row.
                rect = view._tbHysteresis.Bounds;
                rect.Width = iTextBoxWidth;
                rect.X = iLeft;
                rect.Height = 25;
                view._tbHysteresis.SetBounds(rect);

                // With a text box width of 200, the operator box starts at 95 + 200 + 15 = 310.
                iLeft += iTextBoxWidth + 15;

                rect = view._cmbOperator.Bounds;
                rect.Width = 60;
                rect.X = iLeft;
                view._cmbOperator.Bounds = rect;

                // Skips the operator box width of 60 plus a 15-pixel gap; with width 200, the
                // compare-with box starts at 385.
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

        HysteresisDetailViewLayoutEngine _layoutEngine = null;

        /// <summary>
        /// Get the layout engine of this instance.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get
            {
                // Created on first request and reused afterwards.
                if (_layoutEngine == null)
                    _layoutEngine = new HysteresisDetailViewLayoutEngine();

                return _layoutEngine;
            }
        }

        #endregion

        #region Data Members

        private IAlarmGroupObjectEditorViewListener _alarmGroupObjectEditorViewListener = null;
        /// <summary>
        /// True only while a controller method is writing a control; the change handlers skip the
        /// listener while it is set.
        /// </summary>
        private bool _bFromController = false;
        private ObservationType _observationType;

        /// <summary>
        /// Tool tip control
        /// </summary>
        private ToolTip _toolTip;
        private SingleLineIECTextEditorControl _tbExpression;
        private Label _lbExpression;
        private Label _lbHysteresis;
        private ComboBox _cmbOperator;
        private SingleLineIECTextEditorControl _tbCompareWith;
        private SingleLineIECTextEditorControl _tbHysteresis;

        /// <summary>
        /// Component manager
        /// </summary>
        private Container components = null;

        #endregion
    }
}
