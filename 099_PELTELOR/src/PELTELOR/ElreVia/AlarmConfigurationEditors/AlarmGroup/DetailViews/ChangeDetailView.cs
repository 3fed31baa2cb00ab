/*
 * Edits the single observed expression of a change observation in one text box. User edits go to
 * the listener tagged as ObservationType.Change, and ObservedExpressionChanged pushes the model
 * value back in. During that push _bFromController is raised, so the resulting text change is not
 * echoed to the listener. A custom layout engine places the box after the label column.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.DetailViews
{
    internal sealed class ChangeDetailView : UserControl
    {
        #region instance variables
        private System.Windows.Forms.ToolTip _toolTip;

        private SingleLineIECTextEditorControl _tbExpression;
        private Label _lbExpression;
        private System.ComponentModel.IContainer components;

        private IAlarmGroupObjectEditorViewListener _alarmGroupObjectEditorViewListener;
        /// <summary>
        /// True only while the controller writes into the control; the text-changed handler checks
        /// it to tell user edits from programmatic ones.
        /// </summary>
        private bool _bFromController = false;
        #endregion

        public ChangeDetailView()
        {
            InitializeComponent();
        }

        internal SingleLineIECTextEditorControl TextBoxExpression
        {
            get
            {
                return this._tbExpression;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeDetailView));
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._tbExpression = new PELTELOR.ElreVia.AlarmConfigurationEditors.Common.SingleLineIECTextEditorControl();
            this._lbExpression = new System.Windows.Forms.Label();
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
            // ChangeDetailView
            // 
            this.Controls.Add(this._lbExpression);
            this.Controls.Add(this._tbExpression);
            resources.ApplyResources(this, "$this");
            this.Name = "ChangeDetailView";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region ### control management ###
        #region ### help functions for assignment and creation of controls ###
        /// <summary>
        /// Forwards the text to the listener, which must be set by then. This handler is attached
        /// only in InitializeIntellisenseAnyTypeObservation, so edits made before that call are not
        /// reported.
        /// </summary>
        private void _tbExpression_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                _alarmGroupObjectEditorViewListener.ObservedExpressionChanged(ObservationType.Change, _tbExpression.Text);
            }
        }
        #endregion

        public void InitializeIntellisenseAnyTypeObservation(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories)
        {
            _tbExpression.InitializeIntellisense(iProjectHandle, applObjectGuid, inputAssistantCategories, intellisenseCategories);
            _tbExpression.AttachEventHandler(this._tbExpression_TextChanged);
        }
        #endregion

        #region IDataExchange Members
        /// <summary>
        /// The finally block clears the flag even if setting the text throws, so later user edits
        /// are still reported.
        /// </summary>
        internal void ObservedExpressionChanged(string stExpression)
        {
            this._bFromController = true;
            try
            {
                this._tbExpression.Text = stExpression;
            }
            finally
            {
                this._bFromController = false;
            }
        }
        #endregion

        #region ### Design-Time support ###
        private ChangeDetailViewLayoutEngine _layoutEngine;

        /// <summary>
        /// Replaces the default WinForms layout; the engine is created on first request and reused
        /// after that.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get
            {
                if (this._layoutEngine == null)
                {
                    this._layoutEngine = new ChangeDetailViewLayoutEngine();
                }

                return this._layoutEngine;
            }
        }

        private class ChangeDetailViewLayoutEngine : LayoutEngine
        {
            /// <summary>
            /// Moves only the text box. It starts at the label column and takes the digital-view
            /// width, for example 205 pixels in a 600-pixel view, with its height fixed at 25. Its
            /// Y position and the label keep their current values. Returning false tells the parent
            /// that no further layout pass is needed.
            /// </summary>
            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                ChangeDetailView view = (ChangeDetailView)container;
                
                int iAvailableWidth = DetailViewLayoutCommon.GetAvailableWidth(view.Width);
                int iTextBoxWidth = DetailViewLayoutCommon.GetDigitalViewTextBoxWidth(iAvailableWidth);
                int iLabelWidth = DetailViewLayoutCommon.LABEL_WIDTH;
                int iCurrentX = iLabelWidth;

                Rectangle rectangle;
                rectangle = view._tbExpression.Bounds;
                rectangle.Width = iTextBoxWidth;
                rectangle.X = iCurrentX;
                rectangle.Height = DetailViewLayoutCommon.TEXTBOX_HEIGHT;
                view._tbExpression.SetBounds(rectangle);

                return false;
            }
        }
        #endregion
    }
}
