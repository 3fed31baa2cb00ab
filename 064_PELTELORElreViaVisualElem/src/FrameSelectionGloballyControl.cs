/*
 * Hosts the editor for a frame-selection input action. The user either types or picks a frame name
 * directly, or enters an expression, and can also give an index. Two radio buttons choose between
 * the direct name and the expression, and UpdateControlStates enables only the inputs for the
 * chosen mode. InitializeIntellisense swaps the expression and index text boxes for IEC editors.
 * From then on, the value properties and the selection methods use those editors instead of the
 * text boxes. SetPositionOffset and GetPositionOffset turn a text selection into a packed position
 * and back. They tag the position with which field it belongs to.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.VisualElem.InputAssistant;

namespace PELTELOR.ElreVia.VisualElem
{
    public class FrameSelectionGloballyControl : System.Windows.Forms.UserControl, IInputActionControl
	{
        private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button _btnPossibleExpressions;
        private System.Windows.Forms.Button _btnPossibleVisus;
        private System.Windows.Forms.TextBox _tbAssign;		
        private System.Windows.Forms.RadioButton _rbAssign;
        private System.Windows.Forms.RadioButton _rbAssignExpression;
        private System.Windows.Forms.TextBox _tbAssignExpr;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox _tbIndex;
        private System.Windows.Forms.Button _btnInputAssistIndex;
        /// <summary>
        /// Stays null until InitializeIntellisense runs. Once set, the expression text, selection
        /// and enabled state go through this editor instead of _tbAssignExpr.
        /// </summary>
        private ISingleLineIECTextEditor _iecTextEdFrameExpr;
        /// <summary>
        /// Stays null until InitializeIntellisense runs. Once set, the index text and selection go
        /// through this editor instead of _tbIndex.
        /// </summary>
        private ISingleLineIECTextEditor _iecTextEdIndex;
		/// <summary>
		/// Stored by InitializeIntellisense so that EditorIntellisenseCallback can pass it to the
		/// intellisense helper.
		/// </summary>
		private int _nProjectHandle = 0;
		/// <summary>
		/// Set only through CallingObject. It is passed to the frame browse dialog and to the
		/// intellisense callback, which do not use the owning object given to
		/// InitializeIntellisense.
		/// </summary>
		private Guid _gdCallingObject = Guid.Empty;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrameSelectionGloballyControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region IInputActionControl Members

		public void InitializeBounds(System.Drawing.Rectangle nodeBounds, System.Drawing.Rectangle viewBounds)
		{
        }

		public void SetPositionOffset(long lPositionOffset, Control control)
		{
			// The index word packs a field selector in its upper 16 bits and a caret position in
			// its lower 16 bits. For example, 0x10005 means field 1 (the expression) at position
			// 5.
			int nIndex, nLen;
			PELTELOR.ElreVia.Controls.Controls.ControlPositionHelper.SplitPosition(lPositionOffset, out nIndex, out nLen);

			// Field selector: 0 is the direct name, 1 is the expression, 2 is the index.
			int nParMode = (int)(nIndex & 0xFFFF0000)>>16;
			int nPos = nIndex & 0xFFFF;
			this.Focus();
			this.groupBox1.Focus();

			// Fields 0 and 1 are only selected when their radio button is the active one. Field 2
			// is selected whatever the mode.
			if(_rbAssign.Checked && nParMode == 0)
			    {
				_tbAssign.Focus();
				_tbAssign.Select(nPos, nLen);
			}
			else if(_rbAssignExpression.Checked && nParMode == 1)
			{
                if (_iecTextEdFrameExpr != null)
                {
                    _iecTextEdFrameExpr.Select(nPos, nLen);
                }
                else
                {
				    _tbAssignExpr.Focus();
				    _tbAssignExpr.Select(nPos, nLen);
                }
			}
			else if (nParMode == 2)
			{
                if (_iecTextEdIndex != null)
                {
                    _iecTextEdIndex.Select(nPos, nLen);
                }
                else
                {
				    this._tbIndex.Focus();
				    this._tbIndex.Select(nPos, nLen);
                }
			}
		}

		public long GetPositionOffset(Control control)
		{
			// Returns 0 when no field in the active mode, and not the index field, has a non-empty
			// selection.
			int nIndex = 0;
			int nLen = 0;

			// An empty selection in the direct-name box does not return here. Control falls
			// through to the index check below.
			if ( this._rbAssign.Checked && this._tbAssign.SelectionLength > 0 )
			{
				nIndex = _tbAssign.SelectionStart;
				nLen = _tbAssign.SelectionLength;
				
				return PELTELOR.ElreVia.Controls.Controls.ControlPositionHelper.CombinePosition(nIndex, nLen);
			}
			else if ( this._rbAssignExpression.Checked )
			{
                if ((this._iecTextEdFrameExpr != null && this._iecTextEdFrameExpr.SelectionLength > 0) || this._tbAssignExpr.SelectionLength > 0)
                {
                    if (_iecTextEdFrameExpr != null)
                    {
                        nIndex = _iecTextEdFrameExpr.SelectionStart;
                        nLen = _iecTextEdFrameExpr.SelectionLength;
                    }
                    else
                    {
                        nIndex = _tbAssignExpr.SelectionStart;
                        nLen = _tbAssignExpr.SelectionLength;
                    }

                    // Tags the position with field 1. For example, a start of 3 becomes 65539
                    // (0x10003), and the length goes separately to CombinePosition. Positions must
                    // stay below 65536 so they do not reach the field bits.
                    nIndex = nIndex |= 1 << 16;
                    return PELTELOR.ElreVia.Controls.Controls.ControlPositionHelper.CombinePosition(nIndex, nLen);
                }
			}
			// Also reached when the active mode has no selection, so a selection in the index
			// field still produces a position.
			if ((_iecTextEdIndex != null && _iecTextEdIndex.SelectionLength > 0) || _tbIndex.SelectionLength > 0)
			{
                if (_iecTextEdIndex != null)
                {
                    nIndex = _iecTextEdIndex.SelectionStart;
                    nLen = _iecTextEdIndex.SelectionLength;
                }
                else
                {
                    nIndex = _tbIndex.SelectionStart;
                    nLen = _tbIndex.SelectionLength;
                }
			    // Tags the position with field 2. For example, a start of 7 becomes 0x20007.
			    nIndex = nIndex |= 2 << 16;
			    return PELTELOR.ElreVia.Controls.Controls.ControlPositionHelper.CombinePosition(nIndex, nLen);
			}

			return 0;
		}

		#endregion

		public void InitializeIntellisense(int nProjectHandle, Guid gdOwningObj)
		{
			_nProjectHandle = nProjectHandle;

			// The null checks make repeated calls replace each text box and button pair only once.
			// The expression field uses the NonAppObject variant of the replacement helper.
			if(_iecTextEdFrameExpr == null)
				_iecTextEdFrameExpr = InputAssistantUtilities.ReplaceControlsWithSingleLineIecTextEditorOfNonAppObject(_tbAssignExpr, 
					_btnPossibleExpressions, CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(
					nProjectHandle, gdOwningObj),
					EditorIntellisenseCallback, nProjectHandle, gdOwningObj);

			if (_iecTextEdIndex == null)
				_iecTextEdIndex = InputAssistantUtilities.ReplaceControlsWithSingleLineIecTextEditor(_tbIndex,
					this._btnInputAssistIndex,CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(
					nProjectHandle, gdOwningObj), EditorIntellisenseCallback, nProjectHandle, gdOwningObj);

			// Applies the current radio state to the editors that were just created.
			UpdateControlStates();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrameSelectionGloballyControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._btnInputAssistIndex = new System.Windows.Forms.Button();
            this._tbIndex = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this._btnPossibleExpressions = new System.Windows.Forms.Button();
            this._btnPossibleVisus = new System.Windows.Forms.Button();
            this._tbAssign = new System.Windows.Forms.TextBox();
            this._rbAssign = new System.Windows.Forms.RadioButton();
            this._rbAssignExpression = new System.Windows.Forms.RadioButton();
            this._tbAssignExpr = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._btnInputAssistIndex);
            this.groupBox1.Controls.Add(this._tbIndex);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this._btnPossibleExpressions);
            this.groupBox1.Controls.Add(this._btnPossibleVisus);
            this.groupBox1.Controls.Add(this._tbAssign);
            this.groupBox1.Controls.Add(this._rbAssign);
            this.groupBox1.Controls.Add(this._rbAssignExpression);
            this.groupBox1.Controls.Add(this._tbAssignExpr);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // _btnInputAssistIndex
            // 
            resources.ApplyResources(this._btnInputAssistIndex, "_btnInputAssistIndex");
            this._btnInputAssistIndex.Name = "_btnInputAssistIndex";
            // 
            // _tbIndex
            // 
            resources.ApplyResources(this._tbIndex, "_tbIndex");
            this._tbIndex.Name = "_tbIndex";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _btnPossibleExpressions
            // 
            resources.ApplyResources(this._btnPossibleExpressions, "_btnPossibleExpressions");
            this._btnPossibleExpressions.Name = "_btnPossibleExpressions";
            // 
            // _btnPossibleVisus
            // 
            resources.ApplyResources(this._btnPossibleVisus, "_btnPossibleVisus");
            this._btnPossibleVisus.Name = "_btnPossibleVisus";
            this._btnPossibleVisus.Click += new System.EventHandler(this._btnPossibleVisus_Click);
            // 
            // _tbAssign
            // 
            resources.ApplyResources(this._tbAssign, "_tbAssign");
            this._tbAssign.Name = "_tbAssign";
            // 
            // _rbAssign
            // 
            resources.ApplyResources(this._rbAssign, "_rbAssign");
            this._rbAssign.Name = "_rbAssign";
            this._rbAssign.CheckedChanged += new System.EventHandler(this._rbAssign_CheckedChanged);
            // 
            // _rbAssignExpression
            // 
            resources.ApplyResources(this._rbAssignExpression, "_rbAssignExpression");
            this._rbAssignExpression.Name = "_rbAssignExpression";
            this._rbAssignExpression.CheckedChanged += new System.EventHandler(this._rbAssignExpression_CheckedChanged);
            // 
            // _tbAssignExpr
            // 
            resources.ApplyResources(this._tbAssignExpr, "_tbAssignExpr");
            this._tbAssignExpr.Name = "_tbAssignExpr";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // FrameSelectionGloballyControl
            // 
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Name = "FrameSelectionGloballyControl";
            resources.ApplyResources(this, "$this");
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

		#region Properties


		/// <summary>
		/// Any state other than the direct radio being checked, including neither being checked,
		/// reads as Expression.
		/// </summary>
		public AssignType AssignType
		{
			get
			{
				if (_rbAssign.Checked)
					return AssignType.Directly;
				else
					return AssignType.Expression;
			}
			// Checking a radio raises its CheckedChanged event, which calls UpdateControlStates.
			set
			{
				if (value == AssignType.Directly)
					_rbAssign.Checked = true;
				else
					_rbAssignExpression.Checked = true;
			}
		}

		public string AssignDirectlyValue
		{
			get{ return this._tbAssign.Text; }
            set { _tbAssign.Text = value;  }
		}

		public string AssignExpressionValue
		{
            get
            {
                if (_iecTextEdFrameExpr != null)
                    return _iecTextEdFrameExpr.Text;
                else
                    return _tbAssignExpr.Text;
            }
            set
            {
                // A null value is stored as an empty string.
                string stText = value != null ? value : string.Empty;
                if (_iecTextEdFrameExpr != null)
                {
                    _iecTextEdFrameExpr.Text = stText;
                }
                else
                {
                    _tbAssignExpr.Text = stText;
                }
            }
		}
	
		public string AssignIndexValue
		{
			get 
            { 
                if (_iecTextEdIndex != null)
                {
                    return _iecTextEdIndex.Text;
                }
                else
                {
                    return _tbIndex.Text;
                }
            }
			set
			{
                string stText = value != null ? value : string.Empty;
                if (_iecTextEdIndex != null)
                {
                    _iecTextEdIndex.Text = stText;
                }
                else
                {
				    this._tbIndex.Text = value;
                }
			}
		}

		public Guid CallingObject
		{
			get { return _gdCallingObject; }
			set { _gdCallingObject = value; }
		}
		#endregion

        private void _btnPossibleVisus_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Opens the input assistant with a single category that lists the frames available
                // in the project.
                IInputAssistantService service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
                IInputAssistantCategory[] categories = new IInputAssistantCategory[1] 
				{ 
					(IInputAssistantCategory) ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.AvailableProjectFrames)
				};
                    
                // Uses the primary project's handle rather than _nProjectHandle, and passes the
                // calling object as context.
                string stValue = service.Invoke(categories, null, null, null, null, null, 
					SystemInstances.Engine.Projects.PrimaryProject.Handle, this._gdCallingObject, this);

                // A null result leaves _tbAssign unchanged. Any exception thrown by the service is
                // discarded, so the text also stays as it was.
                if(stValue != null)
                    _tbAssign.Text = stValue;
            }
            catch
            {}

        }

        private void _rbAssign_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }

        private void _rbAssignExpression_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }

		/// <summary>
		/// Direct mode enables the name box and its browse button. Expression mode enables the
		/// expression input and its button. The index field is not touched here.
		/// </summary>
		private void UpdateControlStates()
		{
			this._tbAssign.Enabled = this._btnPossibleVisus.Enabled 
                = this._rbAssign.Checked;
            this._btnPossibleExpressions.Enabled = this._rbAssignExpression.Checked;
            
            if (_iecTextEdFrameExpr != null)
            {
                InputAssistantUtilities.EnableIecTextEditor(this._rbAssignExpression.Checked, _iecTextEdFrameExpr);
            }
            else
            {
                this._tbAssignExpr.Enabled = this._rbAssignExpression.Checked;
            }
		}

        /// <summary>
        /// Forwards to the shared helper with the stored project handle and calling object. The
        /// last argument is false.
        /// </summary>
        private void EditorIntellisenseCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
        {
            InputAssistantUtilities.GeneralIntellisenseCallbackHelper(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, _nProjectHandle, _gdCallingObject, false);
        }
    }
}
