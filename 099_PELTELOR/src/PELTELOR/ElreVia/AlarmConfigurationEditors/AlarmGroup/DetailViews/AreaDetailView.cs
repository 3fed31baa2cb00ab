/*
 * Edits an observation with an observed expression, a lower and an upper bound each paired with an
 * operator, and a hysteresis expression. User edits go out through the listener's matching
 * methods, tagged with the ObservationType set on the view. The controller pushes model values
 * back through methods of the same names, and these raise _bFromController so the controls' change
 * events are not echoed back. InitializeComponent wires the combo boxes, but the text boxes are
 * wired only in InitializeIntellisenseNumericObservation. SetSupportedOperators has to fill the
 * combos before an operator can be selected, and a custom layout engine arranges the controls in
 * one row of columns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.DetailViews
{
    internal sealed class AreaDetailView : UserControl
    {
        #region instance variables
        private System.Windows.Forms.ToolTip _toolTip;

        private PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl _tbExpression;
        private Label _lbExpression;
        private Label _lbHysteresis;
        private ComboBox _cmbOperatorLowerBound;
        private SingleLineIECTextEditorControl _tbUpperBound;
        private Label _lbArea;
        private SingleLineIECTextEditorControl _tbLowerBound;
        private TextBox _tbExpressionReadonly;
        private ComboBox _cmbOperatorUpperBound;
        private SingleLineIECTextEditorControl _tbHysteresis;
        private System.ComponentModel.IContainer components;

        private IAlarmGroupObjectEditorViewListener _alarmGroupObjectEditorViewListener;
        /// <summary>
        /// True only while the controller writes into the controls; every change handler checks it,
        /// so programmatic updates are not reported back to the listener.
        /// </summary>
        private bool _bFromController = false;

        /// <summary>
        /// Tag passed with every listener call. It is only written through the ObservationType
        /// property, so it keeps its default value until the owner sets it.
        /// </summary>
        private ObservationType _observationType;
        #endregion

        public AreaDetailView()
        {
            InitializeComponent();
        }

        internal ObservationType ObservationType
        {
            set
            {
                this._observationType = value;
            }
        }

        internal SingleLineIECTextEditorControl TextBoxExpression
        {
            get
            {
                return this._tbExpression;
            }
        }

        internal SingleLineIECTextEditorControl TextBoxLowerBoundExpression
        {
            get
            {
                return this._tbLowerBound;
            }
        }

        internal Control ComboBoxLowerBoundOperator
        {
            get
            {
                return this._cmbOperatorLowerBound;
            }
        }

        internal SingleLineIECTextEditorControl TextBoxUpperBoundExpression
        {
            get
            {
                return this._tbUpperBound;
            }
        }

        internal Control ComboBoxUpperBoundOperator
        {
            get
            {
                return this._cmbOperatorUpperBound;
            }
        }

        internal SingleLineIECTextEditorControl TextBoxHysteresis
        {
            get
            {
                return this._tbHysteresis;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Event Handler
        internal IAlarmGroupObjectEditorViewListener AlarmGroupObjectEditorViewListener
        {
            set
            {
                this._alarmGroupObjectEditorViewListener = value;
            }
        }
        #endregion

        #region ### Component Designer generated code ###
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AreaDetailView));
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._tbExpression = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this._lbExpression = new System.Windows.Forms.Label();
            this._lbHysteresis = new System.Windows.Forms.Label();
            this._cmbOperatorLowerBound = new System.Windows.Forms.ComboBox();
            this._tbUpperBound = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this._lbArea = new System.Windows.Forms.Label();
            this._tbLowerBound = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this._tbExpressionReadonly = new System.Windows.Forms.TextBox();
            this._cmbOperatorUpperBound = new System.Windows.Forms.ComboBox();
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
            // _cmbOperatorLowerBound
            // 
            this._cmbOperatorLowerBound.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbOperatorLowerBound.FormattingEnabled = true;
            resources.ApplyResources(this._cmbOperatorLowerBound, "_cmbOperatorLowerBound");
            this._cmbOperatorLowerBound.Name = "_cmbOperatorLowerBound";
            this._cmbOperatorLowerBound.SelectedIndexChanged += new System.EventHandler(this._cmbOperatorLowerBound_SelectedIndexChanged);
            // 
            // _tbUpperBound
            // 
            resources.ApplyResources(this._tbUpperBound, "_tbUpperBound");
            this._tbUpperBound.Name = "_tbUpperBound";
            // 
            // _lbArea
            // 
            resources.ApplyResources(this._lbArea, "_lbArea");
            this._lbArea.Name = "_lbArea";
            // 
            // _tbLowerBound
            // 
            resources.ApplyResources(this._tbLowerBound, "_tbLowerBound");
            this._tbLowerBound.Name = "_tbLowerBound";
            // 
            // _tbExpressionReadonly
            // 
            resources.ApplyResources(this._tbExpressionReadonly, "_tbExpressionReadonly");
            this._tbExpressionReadonly.Name = "_tbExpressionReadonly";
            this._tbExpressionReadonly.ReadOnly = true;
            // 
            // _cmbOperatorUpperBound
            // 
            this._cmbOperatorUpperBound.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbOperatorUpperBound.FormattingEnabled = true;
            resources.ApplyResources(this._cmbOperatorUpperBound, "_cmbOperatorUpperBound");
            this._cmbOperatorUpperBound.Name = "_cmbOperatorUpperBound";
            this._cmbOperatorUpperBound.SelectedIndexChanged += new System.EventHandler(this._cmbOperatorUpperBound_SelectedIndexChanged);
            // 
            // _tbHysteresis
            // 
            resources.ApplyResources(this._tbHysteresis, "_tbHysteresis");
            this._tbHysteresis.Name = "_tbHysteresis";
            // 
            // AreaDetailView
            // 
            this.Controls.Add(this._tbHysteresis);
            this.Controls.Add(this._cmbOperatorUpperBound);
            this.Controls.Add(this._tbExpressionReadonly);
            this.Controls.Add(this._tbLowerBound);
            this.Controls.Add(this._lbArea);
            this.Controls.Add(this._tbUpperBound);
            this.Controls.Add(this._cmbOperatorLowerBound);
            this.Controls.Add(this._lbHysteresis);
            this.Controls.Add(this._lbExpression);
            this.Controls.Add(this._tbExpression);
            resources.ApplyResources(this, "$this");
            this.Name = "AreaDetailView";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region ### control management ###
        #region ### help functions for assignment and creation of controls ###
        
        /// <summary>
        /// Not hooked up in InitializeComponent. InitializeIntellisenseNumericObservation attaches
        /// it, so typing before that call reaches no listener.
        /// </summary>
        private void _tbExpression_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                _alarmGroupObjectEditorViewListener.ObservedExpressionChanged(_observationType, _tbExpression.Text);
            }
        }

        /// <summary>
        /// Wired in InitializeComponent, so it fires on any selection change once the listener is
        /// needed. The cast expects the items FillComboBox adds, and SelectedItem can be null when
        /// nothing is selected.
        /// </summary>
        private void _cmbOperatorLowerBound_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                OperatorAdapter op = (OperatorAdapter)_cmbOperatorLowerBound.SelectedItem;
                _alarmGroupObjectEditorViewListener.LowerBoundOperatorChanged(_observationType, op);
            }
        }

        private void _tbLowerBound_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                _alarmGroupObjectEditorViewListener.LowerBoundExpressionChanged(_observationType, _tbLowerBound.Text);
            }
        }

        /// <summary>
        /// Mirrors the lower-bound handler for the combo that sits right of the read-only
        /// expression copy, reporting through UpperBoundOperatorChanged.
        /// </summary>
        private void _cmbOperatorUpperBound_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                OperatorAdapter op = (OperatorAdapter)_cmbOperatorUpperBound.SelectedItem;
                _alarmGroupObjectEditorViewListener.UpperBoundOperatorChanged(_observationType, op);
            }
        }

        private void _tbUpperBound_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                _alarmGroupObjectEditorViewListener.UpperBoundExpressionChanged(_observationType, _tbUpperBound.Text);
            }
        }

        private void _tbHysteresis_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                _alarmGroupObjectEditorViewListener.HysteresisExpressionChanged(_observationType, _tbHysteresis.Text);
            }
        }
        #endregion

        /// <summary>
        /// Gives all four editable text boxes the same intellisense setup, then attaches their
        /// text-changed handlers. From this call on, typing in any of them reaches the listener, so
        /// the listener has to be assigned before the user can type.
        /// </summary>
        internal void InitializeIntellisenseNumericObservation(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories)
        {
            _tbExpression.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
            _tbLowerBound.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
            _tbUpperBound.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
            _tbHysteresis.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
            _tbExpression.AttachEventHandler(this._tbExpression_TextChanged);
            _tbLowerBound.AttachEventHandler(this._tbLowerBound_TextChanged);
            _tbUpperBound.AttachEventHandler(this._tbUpperBound_TextChanged);
            _tbHysteresis.AttachEventHandler(this._tbHysteresis_TextChanged);
        }
        #endregion

        #region IDataExchange Members
        /// <summary>
        /// Clearing and refilling the combos can change their selection and so raise
        /// SelectedIndexChanged; the flag keeps those events from reaching the listener. Afterwards
        /// both combos hold the given operators with nothing chosen, until
        /// LowerBoundOperatorChanged and UpperBoundOperatorChanged select one.
        /// </summary>
        internal void SetSupportedOperators(IAreaObservation areaObservation, OperatorAdapter[] lowerBoundsOperators, OperatorAdapter[] upperBoundsOperators)
        {
            this._bFromController = true;
            try
            {
                FillComboBox(this._cmbOperatorLowerBound, lowerBoundsOperators);
                FillComboBox(this._cmbOperatorUpperBound, upperBoundsOperators);
                return;
            }
            finally
            {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Writes the expression into both the editable box and the read-only copy between the two
        /// operator combos, so the middle of the row repeats the observed expression.
        /// </summary>
        internal void ObservedExpressionChanged(string stExpression)
        {
            this._bFromController = true;
            try
            {
                this._tbExpression.Text = stExpression;
                this._tbExpressionReadonly.Text = stExpression;
            }
            finally
            {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Selection relies on OperatorAdapter.Equals, so an adapter built separately for the same
        /// operator still picks the listed entry.
        /// </summary>
        internal void LowerBoundOperatorChanged(ObservationType observationType, OperatorAdapter operatorAdapter)
        {
            this._bFromController = true;
            try
            {
                this._cmbOperatorLowerBound.SelectedItem = operatorAdapter;
            }
            finally
            {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// As in every setter here, the finally block clears the flag even if the assignment
        /// throws, so later user edits are still reported.
        /// </summary>
        internal void LowerBoundExpressionChanged(ObservationType observationType, string stExpression)
        {
            this._bFromController = true;
            try
            {
                this._tbLowerBound.Text = stExpression;
            }
            finally
            {
                this._bFromController = false;
            }
        }

        internal void UpperBoundOperatorChanged(ObservationType  observationType, OperatorAdapter operatorAdapter)
        {
            this._bFromController = true;
            try
            {
                this._cmbOperatorUpperBound.SelectedItem = operatorAdapter;
            }
            finally
            {
                this._bFromController = false;
            }
        }

        internal void UpperBoundExpressionChanged(ObservationType observationType, string stExpression)
        {
            this._bFromController = true;
            try
            {
                this._tbUpperBound.Text = stExpression;
            }
            finally
            {
                this._bFromController = false;
            }
        }

        internal void HysteresisExpressionChanged(string stExpression)
        {
            this._bFromController = true;
            try
            {
                this._tbHysteresis.Text = stExpression;
            }
            finally
            {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// A null array leaves the combo empty. Items are added in array order, which is the order
        /// shown in the drop-down.
        /// </summary>
        private void FillComboBox(ComboBox comboBox, OperatorAdapter[] operators)
        {
            comboBox.Items.Clear();
            if (operators != null)
            {
                for (int iCount = 0; iCount < operators.Length; iCount++)
                {
                    comboBox.Items.Add(operators[iCount]);
                }
            }
        }
        #endregion

        #region ### Design-Time support ###
        private AreaDetailViewLayoutEngine _layoutEngine;

        /// <summary>
        /// Replaces the default WinForms layout with the engine below, which is created on first
        /// request and reused for every later layout pass.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get
            {
                if (this._layoutEngine == null)
                {
                    this._layoutEngine = new AreaDetailViewLayoutEngine();
                }

                return this._layoutEngine;
            }
        }

        private class AreaDetailViewLayoutEngine : LayoutEngine
        {
            /// <summary>
            /// Lays out one row of columns from left to right. The expression, lower-bound and
            /// hysteresis boxes share the first column, followed by the lower operator combo, the
            /// read-only copy, the upper operator combo and the upper-bound box, with a 15-pixel
            /// filler between columns. Only X, width and, for text boxes, height are set, and each
            /// control keeps its current Y. Returning false tells the parent that no further layout
            /// pass is needed.
            /// </summary>
            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                AreaDetailView view = (AreaDetailView)container;

                int iAvailableWidth = DetailViewLayoutCommon.GetAvailableWidth(view.Width);
                int iLabelWidth = DetailViewLayoutCommon.LABEL_WIDTH;
                int iComboBoxWidth = DetailViewLayoutCommon.COMBOBOX_WIDTH;
                int iFillerWidth = DetailViewLayoutCommon.FILLER_WIDTH;

                // a filler is displayed between the single controls of the detail view
                int iSeparatorWidth = 5;
                // Holds the extra width the wide columns get over the read-only box. In integer
                // arithmetic 15/2*2 is 14; adding 25 and subtracting two 5-pixel separators gives
                // 29.
                int iTextBoxEnlargedWidth = (iFillerWidth/2*2) + DetailViewLayoutCommon.TEXTBOX_HEIGHT - (2*iSeparatorWidth);
                // tb expression | filler | cb operator | filler | tb area readonly | filler | cb operator | filler | tb upper bound
                int iWidthInner = iAvailableWidth - (2 * iComboBoxWidth) - (4 * iFillerWidth);
                // For a 600-pixel view, the available width is 500 and the inner width is 500 -
                // 120 - 60 = 320. Each normal box gets (320 - 58) / 3 = 87 and each enlarged box
                // 87 + 29 = 116. Columns then start at 95, 226, 301, 403 and 478, and the
                // upper-bound box ends at 594, so the rounded division leaves 6 pixels at the
                // right instead of 5.
                int iTextBoxWidth = (iWidthInner - 2 * iTextBoxEnlargedWidth) / 3;
                // Overwrites the 29-pixel extra with the final enlarged width, so from here on the
                // variable holds a column width, not a difference.
                iTextBoxEnlargedWidth = iTextBoxWidth + iTextBoxEnlargedWidth;

                // Every box in the first column starts right after the label column, at x = 95.
                int iCurrentX = iLabelWidth;

                Rectangle rectangle;
                rectangle = view._tbExpression.Bounds;
                rectangle.Width = iTextBoxEnlargedWidth;
                rectangle.X = iCurrentX;
                rectangle.Height = DetailViewLayoutCommon.TEXTBOX_HEIGHT;
                view._tbExpression.SetBounds(rectangle);

                rectangle = view._tbLowerBound.Bounds;
                rectangle.Width = iTextBoxEnlargedWidth;
                rectangle.X = iCurrentX;
                rectangle.Height = DetailViewLayoutCommon.TEXTBOX_HEIGHT;
                view._tbLowerBound.SetBounds(rectangle);

                rectangle = view._tbHysteresis.Bounds;
                rectangle.Width = iTextBoxEnlargedWidth;
                rectangle.X = iCurrentX;
                rectangle.Height = DetailViewLayoutCommon.TEXTBOX_HEIGHT;
                view._tbHysteresis.SetBounds(rectangle);

                iCurrentX += iTextBoxEnlargedWidth + iFillerWidth;
                rectangle = view._cmbOperatorLowerBound.Bounds;
                rectangle.Width = iComboBoxWidth;
                rectangle.X = iCurrentX;
                view._cmbOperatorLowerBound.Bounds = rectangle;

                iCurrentX += iComboBoxWidth + iFillerWidth;
                rectangle = view._tbExpressionReadonly.Bounds;
                rectangle.Width = iTextBoxWidth;
                rectangle.X = iCurrentX;
                rectangle.Height = DetailViewLayoutCommon.TEXTBOX_HEIGHT;
                view._tbExpressionReadonly.Bounds = rectangle;

                iCurrentX += iTextBoxWidth + iFillerWidth;
                rectangle = view._cmbOperatorUpperBound.Bounds;
                rectangle.Width = iComboBoxWidth;
                rectangle.X = iCurrentX;
                view._cmbOperatorUpperBound.Bounds = rectangle;

                iCurrentX += iComboBoxWidth + iFillerWidth;
                rectangle = view._tbUpperBound.Bounds;
                rectangle.Width = iTextBoxEnlargedWidth;
                rectangle.X = iCurrentX;
                rectangle.Height = DetailViewLayoutCommon.TEXTBOX_HEIGHT;
                view._tbUpperBound.SetBounds(rectangle);

                // Gives labels a fixed width of 92, 3 pixels narrower than the label column the
                // text boxes start after; their position stays as it is.
                int iCurrentLabelWidth = 92;
                rectangle = view._lbExpression.Bounds;
                rectangle.Width = iCurrentLabelWidth;
                view._lbExpression.Bounds = rectangle;

                rectangle = view._lbArea.Bounds;
                rectangle.Width = iCurrentLabelWidth;
                view._lbArea.Bounds = rectangle;

                rectangle = view._lbHysteresis.Bounds;
                rectangle.Width = iCurrentLabelWidth;
                view._lbHysteresis.Bounds = rectangle;

                return false;
            }
        }
        #endregion
    }
}
