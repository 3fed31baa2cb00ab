/*
 * Edits the factor and offset expressions of an offset-and-factor conversion in two single-line
 * text boxes and turns each edit into an undoable change of the selected conversion. The owning
 * type object fills the boxes through Factor and Offset with the load flag raised. Once
 * InitializeIntellisense has attached the handlers, each text change runs HandleTextChanged. That
 * method copies both texts into a clone of the selected node's conversion type and hands the old
 * and new values to the host as an undo action. The load flag is what keeps programmatic writes
 * from producing such actions, so any code that sets the texts must raise it first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionEditor.Common;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls
{
	public class TypeOffsetAndFactorControl : System.Windows.Forms.UserControl
	{
		private PELTELOR.ElreVia.UnitConversionObject.IConversionTypeControlHost _Hosteditor;
		/// <summary>
		/// While true, HandleTextChanged ignores text changes in either box.
		/// </summary>
		private bool _bDuringLoad;
		private System.ComponentModel.IContainer components;
		private PELTELOR.ElreVia.UnitConversionEditor.Common.SingleLineIECTextEditorControl _factorVar;
		private System.Windows.Forms.Label label1;
		private PELTELOR.ElreVia.UnitConversionEditor.Common.SingleLineIECTextEditorControl _OffsetVal;
		private System.Windows.Forms.Label label2;
		
		public TypeOffsetAndFactorControl(IConversionTypeControlHost Hosteditor)
		{
			InitializeComponent();
			this._Hosteditor = Hosteditor;			
		}

		internal void InitializeIntellisense(int iProjectHandle, System.Guid applObjectGuid)
		{
			// Both boxes get the same numeric limit expression assistance.
			this._factorVar.InitializeIntellisense(iProjectHandle, applObjectGuid, InputAssistantHelper.NumericLimitExpressionInputAssistant, InputAssistantHelper.NumericLimitExpressionIntelliSense, true, string.Empty);
			this._OffsetVal.InitializeIntellisense(iProjectHandle, applObjectGuid, InputAssistantHelper.NumericLimitExpressionInputAssistant, InputAssistantHelper.NumericLimitExpressionIntelliSense, true, string.Empty);

            // The text-change handlers are attached only here, so edits reach HandleTextChanged
            // only after this call.
            this._factorVar.AttachEventHandler(new EventHandler(_factorVar_TextChanged));
            this._OffsetVal.AttachEventHandler(new EventHandler(_OffsetVal_TextChanged));
		}

		internal void SetFocusToFactor()
		{
			this._factorVar.Focus();
		}

		internal void SetFocusToOffset()
		{
			this._OffsetVal.Focus();
		}
		/// <summary>
		/// Returns 1 for the factor box and 2 for the offset box, the same numbers the type object
		/// uses as error positions, and -1 when neither box has focus.
		/// </summary>
		internal int GetSelection()
		{
			if(this._factorVar.Focused)
			{
				return 1;
			}
			
			if(this._OffsetVal.Focused)
			{
				return 2;
			}			
			return -1;
		}

		private void _OffsetVal_TextChanged(object sender, EventArgs e)
		{
			this.HandleTextChanged();
		}

		private void _factorVar_TextChanged(object sender, System.EventArgs e)
		{
			this.HandleTextChanged();
		}

		private void HandleTextChanged()
		{
			if (!_bDuringLoad)
			{
				ConversionTableNode selNode = null; 
			
				UnitConversionEditor editor = _Hosteditor as UnitConversionEditor;			

				// Only the first selected node is edited; an empty or null selection does nothing.
				ConversionTableNode[] nodes = editor.SelectedNodes;

				if(nodes!=null && nodes.Length > 0)
					selNode = nodes[0];

				if (selNode != null)
				{
					TypeOffsetAndFactorObject aNewUnitOffset = (TypeOffsetAndFactorObject)selNode.Conversion.ConversionType;
					// The stored type is cloned so the undo action holds the values before and
					// after the edit. Both box texts go into the clone, so editing one box also
					// records the other box's current text.
					TypeOffsetAndFactorObject aNewUnitOffsetTemp = (TypeOffsetAndFactorObject)aNewUnitOffset.Clone();

					aNewUnitOffsetTemp.Factor = _factorVar.Text;
					aNewUnitOffsetTemp.Offset = _OffsetVal.Text;

					IUnitConversionObject conversionObject = editor.GetConversionObject(false);
					if (conversionObject != null)
					{
						IUnitConversionBase conversion = conversionObject.GetConversion(selNode.Conversion.ConversionName);
						if (conversion != null)
						{
							Core.Objects.IUndoableAction action = new TypeControlUndoAction(selNode, aNewUnitOffset, aNewUnitOffsetTemp, _Hosteditor);
							_Hosteditor.ExecuteUndoAction(action);
						}
						else
						{
							// When the named conversion is not found, the boxes are reset to the
							// stored values. These helpers raise the load flag, so the reset does
							// not re-enter this method.
							this.FactorValExpressionChanged(aNewUnitOffset.Factor);
							this.OffsetValExpressionChanged(aNewUnitOffset.Offset);
						}
					}
				}
			}
		}

		public string Factor
		{
			get
			{
				// Returns null only when the text box does not exist.
				if (this._factorVar != null)
				{
					return this._factorVar.Text;
				}
				return null;
			}
			set
			{
				// Null becomes an empty string, so the box never receives null.
				string val = (value == null ) ? string.Empty : value;
				if (this._factorVar != null)
				{
					this._factorVar.Text = val;
				}
			}
		}

		public string Offset
		{
			get
			{
				if (this._OffsetVal != null)
				{
					return this._OffsetVal.Text;
				}
				return null;
			}
			set
			{
				// Null becomes an empty string, so the box never receives null.
				string val = (value == null ) ? string.Empty : value;
				if (this._OffsetVal != null)
				{
					this._OffsetVal.Text = val;
				}
			}
		}

		public bool DuringLoad
		{
			set
			{
				this._bDuringLoad = value;
			}
		}
		
		internal void FactorValExpressionChanged(string stExpression)
		{
			// The flag is false after the call, whatever it was before.
			_bDuringLoad = true;
			try
			{
				this._factorVar.Text = stExpression;
			}
			finally
			{
				_bDuringLoad = false;				
			}
		}

		internal void OffsetValExpressionChanged(string stExpression)
		{
			_bDuringLoad = true;
			try
			{
				this._OffsetVal.Text = stExpression;
			}
			finally
			{
				_bDuringLoad = false;				
			}
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Code generated by the Windows Form Designer
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeOffsetAndFactorControl));
            this._factorVar = new PELTELOR.ElreVia.UnitConversionEditor.Common.SingleLineIECTextEditorControl();
            this.label1 = new System.Windows.Forms.Label();
            this._OffsetVal = new PELTELOR.ElreVia.UnitConversionEditor.Common.SingleLineIECTextEditorControl();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _factorVar
            // 
            resources.ApplyResources(this._factorVar, "_factorVar");
            this._factorVar.Name = "_factorVar";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _OffsetVal
            // 
            resources.ApplyResources(this._OffsetVal, "_OffsetVal");
            this._OffsetVal.Name = "_OffsetVal";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // TypeOffsetAndFactorControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._OffsetVal);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._factorVar);
            this.Controls.Add(this.label1);
            this.Name = "TypeOffsetAndFactorControl";
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
	}
}
