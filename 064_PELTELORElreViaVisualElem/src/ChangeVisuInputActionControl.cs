#region IEC-Compliance Checker Options
// Compiler Options : noctrl
#endregion
#region Using
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisuGenerated;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.ObjectCommands;
using PELTELOR.ElreVia.VisualElem.InputAssistant;
#endregion

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Contols for defining a 'Change Visu' action.
	/// </summary>
	public class ChangeVisuInputActionControl: UserControl, IInputActionControl
	{
		#region Fields
		// child Windows-Controls
		private Label label1;
		/// <summary>
		/// The four radio buttons share groupBox1; TypeOf reads and sets the action type through
		/// them.
		/// </summary>
		private RadioButton _rbAssign;
		private GroupBox groupBox1;
		private RadioButton _rbAssignExpression;
		private RadioButton _rbPrevious;
		private RadioButton _rbNext;
		private System.Windows.Forms.TextBox _tbAssign;
		private System.Windows.Forms.Button _btnPossibleVisus;
		private System.Windows.Forms.Button _btnPossibleExpressions;
		private System.Windows.Forms.TextBox _tbAssignExpr;
		/// <summary>
		/// Set by the action's Load. It is passed to the visualization picker and the intellisense
		/// callback.
		/// </summary>
		private Guid _gdObject;
		private int _nProjectHandle;
		/// <summary>
		/// Null until InitializeIntellisense runs; after that it takes the place of _tbAssignExpr.
		/// Every reader and writer of the expression text checks it first.
		/// </summary>
		private ISingleLineIECTextEditor _iecTextEd;
		#endregion

		#region Constructor
		/// <summary>
		/// C'tor.
		/// </summary>
		public ChangeVisuInputActionControl()
		{
			InitializeComponent();
			// Assignment is checked by default, so a fresh control starts with only the name box
			// enabled.
			_rbAssign.Checked = true;
			UpdateControlStates();
		}
		#endregion

		#region IInputActionControl Members
		/// <summary>
		///	Initialize intellisense support for control.
		///	</summary>
		///	<param name="nProjectHandle">Project handle.</param>
		///	<param name="gdOwningObj">Owning object.</param>
		public void InitializeIntellisense(int nProjectHandle, Guid gdOwningObj)
		{
			// The editor is created only on the first call, which is also the only place
			// _nProjectHandle is stored. Later calls just refresh the enabled states.
			if (this._iecTextEd == null)
			{
				this._nProjectHandle = nProjectHandle;
				this._iecTextEd = InputAssistantUtilities.ReplaceControlsWithSingleLineIecTextEditorOfNonAppObject(this._tbAssignExpr, this._btnPossibleExpressions,
					CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(nProjectHandle, gdOwningObj), EditorIntelliSenseItemsCallback,
					nProjectHandle, gdOwningObj);
			}
			UpdateControlStates();
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Form Designer support.
		/// Do not change the content of this method with the Code Editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ChangeVisuInputActionControl ) );
			this.label1 = new System.Windows.Forms.Label();
			this._rbAssign = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._btnPossibleExpressions = new System.Windows.Forms.Button();
			this._btnPossibleVisus = new System.Windows.Forms.Button();
			this._tbAssign = new System.Windows.Forms.TextBox();
			this._rbAssignExpression = new System.Windows.Forms.RadioButton();
			this._rbPrevious = new System.Windows.Forms.RadioButton();
			this._rbNext = new System.Windows.Forms.RadioButton();
			this._tbAssignExpr = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources( this.label1, "label1" );
			this.label1.Name = "label1";
			// 
			// _rbAssign
			// 
			resources.ApplyResources( this._rbAssign, "_rbAssign" );
			this._rbAssign.Name = "_rbAssign";
			this._rbAssign.CheckedChanged += new System.EventHandler( this._rbAssign_CheckedChanged );
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add( this._btnPossibleExpressions );
			this.groupBox1.Controls.Add( this._btnPossibleVisus );
			this.groupBox1.Controls.Add( this._tbAssign );
			this.groupBox1.Controls.Add( this._rbAssign );
			this.groupBox1.Controls.Add( this._rbAssignExpression );
			this.groupBox1.Controls.Add( this._rbPrevious );
			this.groupBox1.Controls.Add( this._rbNext );
			this.groupBox1.Controls.Add( this._tbAssignExpr );
			resources.ApplyResources( this.groupBox1, "groupBox1" );
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// _btnPossibleExpressions
			// 
			resources.ApplyResources( this._btnPossibleExpressions, "_btnPossibleExpressions" );
			this._btnPossibleExpressions.Name = "_btnPossibleExpressions";
			// 
			// _btnPossibleVisus
			// 
			resources.ApplyResources( this._btnPossibleVisus, "_btnPossibleVisus" );
			this._btnPossibleVisus.Name = "_btnPossibleVisus";
			this._btnPossibleVisus.Click += new System.EventHandler( this._btnPossibleVisus_Click );
			// 
			// _tbAssign
			// 
			resources.ApplyResources( this._tbAssign, "_tbAssign" );
			this._tbAssign.Name = "_tbAssign";
			// 
			// _rbAssignExpression
			// 
			resources.ApplyResources( this._rbAssignExpression, "_rbAssignExpression" );
			this._rbAssignExpression.Name = "_rbAssignExpression";
			this._rbAssignExpression.CheckedChanged += new System.EventHandler( this._rbAssignExpression_CheckedChanged );
			// 
			// _rbPrevious
			// 
			resources.ApplyResources( this._rbPrevious, "_rbPrevious" );
			this._rbPrevious.Name = "_rbPrevious";
			this._rbPrevious.CheckedChanged += new System.EventHandler( this._rbPrevious_CheckedChanged );
			// 
			// _rbNext
			// 
			resources.ApplyResources( this._rbNext, "_rbNext" );
			this._rbNext.Name = "_rbNext";
			this._rbNext.CheckedChanged += new System.EventHandler( this._rbNext_CheckedChanged );
			// 
			// _tbAssignExpr
			// 
			resources.ApplyResources( this._tbAssignExpr, "_tbAssignExpr" );
			this._tbAssignExpr.Name = "_tbAssignExpr";
			// 
			// ChangeVisuInputActionControl
			// 
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.groupBox1 );
			this.Name = "ChangeVisuInputActionControl";
			resources.ApplyResources( this, "$this" );
			this.groupBox1.ResumeLayout( false );
			this.groupBox1.PerformLayout();
			this.ResumeLayout( false );

		}
		#endregion

		#region Properties
		/// <summary>
		/// Type of 'Change visu' action.
		/// </summary>
		public ChangeVisuType TypeOf
		{
			get
			{
				// The radio buttons are tested in order. When none of the others is checked, the
				// result falls back to Assignment.
				if ( _rbAssignExpression.Checked )
					return ChangeVisuType.AssignExpression;
				if ( _rbNext.Checked )
					return ChangeVisuType.Next;
				if ( _rbPrevious.Checked )
					return ChangeVisuType.Previous;
				return ChangeVisuType.Assignment;
			}
			set
			{
				// Checking one radio button unchecks the others in the same group box.
				// UpdateControlStates is also called directly after the switch.
				switch ( value )
				{
					case ChangeVisuType.Assignment:
						_rbAssign.Checked = true;
						break;
					case ChangeVisuType.AssignExpression:
						_rbAssignExpression.Checked = true;
						break;
					case ChangeVisuType.Previous:
						_rbPrevious.Checked = true;
						break;
					case ChangeVisuType.Next:
						_rbNext.Checked = true;
						break;
				}
				UpdateControlStates();
			}
		}

		/// <summary>
		/// Value for assign.
		/// </summary>
		public string AssignValue
		{
			get { return _tbAssign.Text; }
			set { _tbAssign.Text = value; }
		}

		/// <summary>
		/// Value for assign-expression.
		/// </summary>
		public string AssignExpressionValue
		{
			get
			{
				if (_iecTextEd != null)
				{
					return _iecTextEd.Text;
				}
				return _tbAssignExpr.Text;
			}
			set
			{
				// Null is stored as an empty string.
				string text = value ?? String.Empty;
				if (_iecTextEd != null)
				{
					_iecTextEd.Text = text;
				}
				else
				{
					_tbAssignExpr.Text = text;
				}
			}
		}

		/// <summary>
		/// Guid of the owning object.
		/// </summary>
		public Guid ObjectGuid
		{
			get { return _gdObject; }
			set { _gdObject = value; }
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Adjust state of controls.
		/// </summary>
		private void UpdateControlStates()
		{
			// Only the input for the selected type is enabled. For Next or Previous, both text
			// inputs and both buttons are disabled.
			_tbAssign.Enabled = _rbAssign.Checked;
			_btnPossibleVisus.Enabled = _rbAssign.Checked;
			if (_iecTextEd != null)
			{
				InputAssistantUtilities.EnableIecTextEditor(_rbAssignExpression.Checked, _iecTextEd);
			}
			else
			{
				_tbAssignExpr.Enabled = _rbAssignExpression.Checked;
			}
			_btnPossibleExpressions.Enabled = _rbAssignExpression.Checked;
		}
		#endregion

		#region Event Handlers
		// update enable/disable status subcontrols
		private void _rbAssign_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		// update enable/disable status subcontrols
		private void _rbAssignExpression_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		// update enable/disable status subcontrols
		private void _rbNext_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		// update enable/disable status subcontrols
		private void _rbPrevious_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		// possibel visus button
		private void _btnPossibleVisus_Click(object sender, EventArgs e)
		{
			try
			{
				// Offers visualizations from the project and from libraries. A null result leaves
				// the text unchanged, and any exception is swallowed, leaving the text box as it
				// was.
				IInputAssistantService inputAssistantService = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
				IInputAssistantCategory[] inputAssistantCategories = new IInputAssistantCategory[] 
				{
					(IInputAssistantCategory) ComponentManager.Singleton.CreateInstance( InputAssistantCategoryGuids.AvailableVisualizationsProject ),
					(IInputAssistantCategory) ComponentManager.Singleton.CreateInstance( InputAssistantCategoryGuids.AvailableVisualizationsLibraries ),
				};
				string stResult = inputAssistantService.Invoke(
					inputAssistantCategories,
					null, null, null, null, null, 
					PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle,
					_gdObject, 
					this);
				if (stResult != null)
				{
					_tbAssign.Text = stResult;
				}
			}
			catch
			{}
		}

		#endregion

		#region IInputActionControl Members

		/// <summary>
		/// <see cref="IInputActionControl.InitializeBounds"/>
		/// </summary>
		public void InitializeBounds(System.Drawing.Rectangle nodeBounds, System.Drawing.Rectangle viewBounds)
		{
			// Places the control at a fixed location and size with a single border.
			this.Location = new System.Drawing.Point(20, 30);
			this.Size = new System.Drawing.Size(246, 231);
			BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		}

		/// <summary>
		/// <see cref="IInputActionControl.SetPositionOffset"/>
		/// </summary>
		public void SetPositionOffset(long lPositionOffset, Control control)
		{
			int nPosition;
			int nLength;

			// The packed value holds a start index and a length. They select text in the input of
			// the selected type; for Next or Previous nothing is selected.
			ControlPositionHelper.SplitPosition(lPositionOffset, out nPosition, out nLength);

			this.Focus();

			if (this._rbAssign.Checked)
			{
				this._tbAssign.Focus();
				this._tbAssign.Select(nPosition, nLength);
			}
			else if (this._rbAssignExpression.Checked)
			{
				if (_iecTextEd != null)
				{
					_iecTextEd.Select(nPosition, nLength);
				}
				else
				{
					this._tbAssignExpr.Focus();
					this._tbAssignExpr.Select(nPosition, nLength);
				}
			}
		}

		/// <summary>
		/// <see cref="IInputActionControl.GetPositionOffset"/>
		/// </summary>
		public long GetPositionOffset(Control control)
		{
			// Next and Previous leave both values at zero, so the combined position encodes start
			// 0 and length 0.
			int nPosition = 0;
			int nLength = 0;

			// ONLY get rectangle of control that is focused!
			if (this._rbAssign.Checked)
			{
				nPosition = this._tbAssign.SelectionStart;
				nLength = this._tbAssign.SelectionLength;
			}
			else if (this._rbAssignExpression.Checked)
			{
				if (_iecTextEd != null)
				{
					nPosition = _iecTextEd.SelectionStart;
					nLength = _iecTextEd.SelectionLength;
				}
				else
				{
					nPosition = this._tbAssignExpr.SelectionStart;
					nLength = this._tbAssignExpr.SelectionLength;
				}
			}

			return ControlPositionHelper.CombinePosition(nPosition, nLength);
		}

		private void EditorIntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
		{
			// Forwards to the shared helper with the first-stored project handle and the owning
			// object GUID.
			InputAssistantUtilities.GeneralIntellisenseCallbackHelper(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, this._nProjectHandle, this._gdObject, false);
		}
		#endregion
	}
}
