/*
 * Edits a condition as two expressions joined by "==", shown in two single-line IEC text editors
 * with IntelliSense. ReloadValues splits a stored setting into the two boxes, and
 * GetCurrentSetting joins them again. When the user types, HandleTextChanged builds the new
 * "left==right" text and passes a ConditionSettingUndoAction to the host editor; if the conversion
 * cannot be found, the old text is put back instead. Text set by code goes through
 * Variable1ExpressionChanged or Variable2ExpressionChanged, which raise _bDuringLoad so that those
 * writes create no undo action. InitializeIntellisenseForConditionVariables must run first,
 * because it stores the host and attaches the text-changed handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConditionSettingControls
{
	/// <summary>
	/// condition settings control without linke to assembly manager or tool box control
	/// </summary>
	public class ConditionVariableControl : UserControl
	{
		public ConditionVariableControl()
		{
			InitializeComponent();
		}
		/// <summary>
		/// While true, HandleTextChanged ignores text changes, so text written by code is not
		/// recorded as a user edit.
		/// </summary>
		private bool _bDuringLoad = false;
		/// <summary>
		/// Set in InitializeIntellisenseForConditionVariables; HandleTextChanged casts it to
		/// UnitConversionEditor to find the selected node and to run undo actions.
		/// </summary>
		private UnitConversionObject.IConversionTypeControlHost _Hosteditor;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private Common.SingleLineIECTextEditorControl _Variable2;
		private Common.SingleLineIECTextEditorControl _Variable1;
		private System.Windows.Forms.Label label2;


		internal void InitializeIntellisenseForConditionVariables(int iProjectHandle, Guid applObjectGuid, UnitConversionObject.IConversionTypeControlHost Hosteditor)
		{
			// The host is stored before the handlers are attached, because any change event
			// reaches HandleTextChanged, which reads it.
			_Hosteditor = Hosteditor;
			this._Variable1.InitializeIntellisense(iProjectHandle, applObjectGuid
				, Common.InputAssistantHelper.NumericLimitExpressionInputAssistant
				, Common.InputAssistantHelper.NumericLimitExpressionIntelliSense
				, true, string.Empty);
			this._Variable2.InitializeIntellisense(iProjectHandle, applObjectGuid
				, Common.InputAssistantHelper.NumericLimitExpressionInputAssistant
				, Common.InputAssistantHelper.NumericLimitExpressionIntelliSense
				, true, string.Empty);
			// The handlers are attached here and not in InitializeComponent, so typing has no
			// effect until this method has run.
			this._Variable1.AttachEventHandler(new System.EventHandler(this._Variable1_TextChanged));
			this._Variable2.AttachEventHandler(new System.EventHandler(this._Variable2_TextChanged));
		}

		internal void SelectVar1()
		{
			this._Variable1.Focus();
		}
		internal void SelectVar2()
		{
			this._Variable2.Focus();
		}

		/// <summary>
		/// Returns 1 or 2 for the box that has focus, or -1 when neither does.
		/// </summary>
		internal int GetSelection()
		{
			if (this._Variable1.Focused)
				return 1;
			if (this._Variable2.Focused)
				return 2;
			return -1;
		}

		internal void ReloadValues(string conditionSetting)
		{
			// Both boxes are cleared first, so a null or empty setting, or one with no right part,
			// leaves no stale text behind.
			Variable1ExpressionChanged(string.Empty);
			Variable2ExpressionChanged(string.Empty);

			if (!String.IsNullOrEmpty(conditionSetting))
			{
				// Only the first '=' is removed, which turns "==" into a single '=' to split on.
				// Example: "a==b" becomes "a=b" and splits to ["a", "b"]. "x" has no '=' and fills
				// only the first box. A single '=' as in "a=b" becomes "ab" and also fills only
				// the first box.
				int pos = conditionSetting.IndexOf('=');
				if (pos >= 0)
					conditionSetting = conditionSetting.Remove(pos, 1);
				string[] values = conditionSetting.Split(new char[] { '=' });
				if (values != null)
				{
					if (values.Length >= 1)
						Variable1ExpressionChanged(values[0]);
					if (values.Length >= 2)
						Variable2ExpressionChanged(values[1]);
				}
			}
		}

		/// <summary>
		/// gets current setting by mergeing the two textboxes of the control
		/// </summary>
		internal string GetCurrentSetting()
		{
			// Uses the same format that HandleTextChanged builds as the new value; two empty boxes
			// give "==".
			return string.Format("{0}=={1}", _Variable1.Text, _Variable2.Text);
		}


		private void _Variable1_TextChanged(object sender, EventArgs e)
		{
			HandleTextChanged();
		}

		private void _Variable2_TextChanged(object sender, System.EventArgs e)
		{
			HandleTextChanged();
		}

		/// <summary>
		/// Runs on every text change in either box unless _bDuringLoad is set, and acts only on the
		/// first node the editor has selected.
		/// </summary>
		private void HandleTextChanged()
		{
			if (!_bDuringLoad)
			{
				ConversionTable.ConversionTableNode currentNode = null;
				UnitConversionEditor editor = _Hosteditor as UnitConversionEditor;
				ConversionTable.ConversionTableNode[] nodes = editor.SelectedNodes;
				if (nodes != null && nodes.Length > 0)
				{
					currentNode = nodes[0];
					if (currentNode != null)
					{
						string OldValue = string.Empty;

						// The old value comes from the conversion type when it implements
						// IConversionTypeUsesConditionSetting, read through the editor's current
						// type control; otherwise it is the node's ConditionValue.
						if (currentNode.Conversion.ConversionType is UnitConversionObject.IConversionTypeUsesConditionSetting)
						{

							UnitConversionObject.IConversionTypeUsesConditionSetting oldValueInterface = currentNode.Conversion.ConversionType as UnitConversionObject.IConversionTypeUsesConditionSetting;

							Control currentControl = editor.GetCurrentTypeControlControl();
							//try to get old condition setting (what will be replaced and what has to be saved to undo)
							OldValue = oldValueInterface.GetOldConditionValueOfSelection(currentControl as Control);
						}
						else
						{
							OldValue = currentNode.Conversion.ConditionValue;
						}
						string newValue = string.Format("{0}=={1}", _Variable1.Text, _Variable2.Text);
						UnitConversionObject.IUnitConversionObject obj = editor.GetConversionObject(false);
						if (obj != null)
						{
							// An undo action is created only when the node's conversion is found
							// by name in the host's conversion object.
							UnitConversionObject.IUnitConversionBase conv = obj.GetConversion(currentNode.Conversion.ConversionName);
							if (conv != null)
							{
								//-> create the undo action
								Core.Objects.IUndoableAction undoAction = new ConditionSettingUndoAction(currentNode, OldValue, newValue, this._Hosteditor);
								_Hosteditor.ExecuteUndoAction(undoAction);
							}
							else
							{
								//reset to old value
								string[] values = OldValue.Split(new string[] { "==" }, StringSplitOptions.None);
								// The old value is put back into the boxes when the conversion is
								// not found by name. Splitting on "==" keeps empty parts, so "a==b"
								// splits to ["a", "b"] and "==b" to ["", "b"].
								if (values != null)
								{
									if (values.Length >= 1)
										Variable1ExpressionChanged(values[0]);
									if (values.Length >= 2)
										Variable2ExpressionChanged(values[1]);
								}
							}

						}


					}
				}
			}
		}


		/// <summary>
		/// Sets or retrieves the expression statement of the first text box
		/// </summary>
		public string Variable1
		{
			get
			{
				if (this._Variable1 != null)
				{
					return this._Variable1.Text;
				}
				// Null only when the box was not created; the setter below turns null into an
				// empty string.
				return null;
			}
			set
			{
				string stExpression = (value == null) ? string.Empty : value;
				if (this._Variable1 != null)
				{
					this._Variable1.Text = stExpression;
				}
			}
		}

		/// <summary>
		/// Sets or retrieves the expression statement of the second text box
		/// </summary>
		public string Variable2
		{
			get
			{
				if (this._Variable2 != null)
				{
					return this._Variable2.Text;
				}
				return null;
			}
			set
			{
				string stExpression = (value == null) ? string.Empty : value;
				if (this._Variable2 != null)
				{
					this._Variable2.Text = stExpression;
				}
			}
		}

		/// <summary>
		/// Write-only, and lets the owner suppress undo recording. Any later call to
		/// Variable1ExpressionChanged or Variable2ExpressionChanged resets it to false.
		/// </summary>
		public bool DuringLoad
		{
			set
			{
				_bDuringLoad = value;
			}
		}
		/// <summary>
		/// Called when the expression statement of the first IIntelliSenseControl changes
		/// </summary>
		/// <param name="stExpression">The new expression statement</param>
		internal void Variable1ExpressionChanged(string stExpression)
		{
			// The flag is raised around the write so that the TextChanged it causes is ignored.
			// The finally block resets the flag to false even if the write throws, whatever its
			// value was before.
			_bDuringLoad = true;
			try
			{
				this._Variable1.Text = stExpression;
				this._Variable1.SetCursorToEnd();
			}
			finally
			{
				_bDuringLoad = false;
			}
		}


		internal void Variable2ExpressionChanged(string stExpression)
		{
			_bDuringLoad = true;
			try
			{
				this._Variable2.Text = stExpression;
				this._Variable2.SetCursorToEnd();
			}
			finally
			{
				_bDuringLoad = false;
			}
		}

		/// <summary>
		/// Releases the designer components, then lets the base class dispose the child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sizes, positions and texts come from the resource file through ApplyResources, and
		/// layout is suspended while the four child controls are added.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConditionVariableControl));
			this.label1 = new System.Windows.Forms.Label();
			this._Variable2 = new Common.SingleLineIECTextEditorControl();
			this._Variable1 = new Common.SingleLineIECTextEditorControl();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _Variable2
			// 
			resources.ApplyResources(this._Variable2, "_Variable2");
			this._Variable2.Name = "_Variable2";
			// 
			// _Variable1
			// 
			resources.ApplyResources(this._Variable1, "_Variable1");
			this._Variable1.Name = "_Variable1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// ConditionVariableControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._Variable2);
			this.Controls.Add(this._Variable1);
			this.Name = "ConditionVariableControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
