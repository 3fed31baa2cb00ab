/*
 * Lets the user build an ARRAY type declaration from up to three dimension bounds and a base type,
 * and shows the text as it is built. Initialize can be called before the dialog is shown. It
 * parses an existing declaration and fills the text boxes from it. Every edit, and the form load,
 * reruns UpdateControlStates. That method rebuilds the text into _stResult, marks empty required
 * fields and enables OK only when nothing is missing. The base-type button opens a menu from which
 * a nested instance of this dialog can build an array base type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AutoDeclare
{
	public partial class ArrayTypeDialog : Form
	{
		/// <summary>
		/// Last text built by UpdateControlStates, read through Result. It stays null until that
		/// method first runs.
		/// </summary>
		private string _stResult;

		private IContainer components;

		private Button _cancelButton;

		private Button _okButton;

		private TextBox _dim0ToTextBox;

		private TextBox _dim0FromTextBox;

		private TextBox _dim2ToTextBox;

		private TextBox _dim2FromTextBox;

		private TextBox _dim1ToTextBox;

		private TextBox _dim1FromTextBox;

		private TextBox _baseTypeTextBox;

		private Button _baseTypeButton;

		private TextBox _resultTextBox;

		private ErrorProvider _errorProvider;

		private ContextMenuStrip _contextMenuStrip;

		private ToolStripMenuItem _inputAssistantMenuItem;

		private ToolStripMenuItem _arrayWizardMenuItem;

		public ArrayTypeDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Fills the boxes from stType, reading at most the first three dimensions. If the text
		/// does not parse as an array type, or anything throws, the boxes are left as they were.
		/// </summary>
		internal void Initialize(string stType)
		{
			try
			{
				// The parse result is cast with "as", so a declaration that is not an array type
				// gives null here rather than an exception.
				IArrayType arrayType = SystemInstances.LanguageModelMgr.CreateParser(SystemInstances.LanguageModelMgr.CreateScanner(stType, false, false, false, false)).ParseTypeDeclaration() as IArrayType;
				if (arrayType == null)
				{
					return;
				}
				// Any bound or base that is missing stays empty, so UpdateControlStates will mark
				// it as required.
				string dim0From = string.Empty;
				string dim0To = string.Empty;
				string dim1From = string.Empty;
				string dim1To = string.Empty;
				string dim2From = string.Empty;
				string dim2To = string.Empty;
				string baseType = string.Empty;
				if (arrayType.Dimensions.Length > 0)
				{
					if (arrayType.Dimensions[0].LowerBorder != null)
					{
						dim0From = arrayType.Dimensions[0].LowerBorder.ToString();
					}
					if (arrayType.Dimensions[0].UpperBorder != null)
					{
						dim0To = arrayType.Dimensions[0].UpperBorder.ToString();
					}
				}
				if (arrayType.Dimensions.Length > 1)
				{
					if (arrayType.Dimensions[1].LowerBorder != null)
					{
						dim1From = arrayType.Dimensions[1].LowerBorder.ToString();
					}
					if (arrayType.Dimensions[1].UpperBorder != null)
					{
						dim1To = arrayType.Dimensions[1].UpperBorder.ToString();
					}
				}
				if (arrayType.Dimensions.Length > 2)
				{
					if (arrayType.Dimensions[2].LowerBorder != null)
					{
						dim2From = arrayType.Dimensions[2].LowerBorder.ToString();
					}
					if (arrayType.Dimensions[2].UpperBorder != null)
					{
						dim2To = arrayType.Dimensions[2].UpperBorder.ToString();
					}
				}
				if (arrayType.Base != null)
				{
					baseType = arrayType.Base.ToString();
				}
				// Each assignment raises TextChanged, so the preview is rebuilt once per box as
				// they are filled.
				this._dim0FromTextBox.Text = dim0From;
				this._dim0ToTextBox.Text = dim0To;
				this._dim1FromTextBox.Text = dim1From;
				this._dim1ToTextBox.Text = dim1To;
				this._dim2FromTextBox.Text = dim2From;
				this._dim2ToTextBox.Text = dim2To;
				this._baseTypeTextBox.Text = baseType;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Can hold incomplete text containing "?" placeholders, so callers should read it only
		/// after an OK result.
		/// </summary>
		internal string Result
		{
			get
			{
				return this._stResult;
			}
		}

		/// <summary>
		/// Runs the update once on load so that an empty dialog also shows its error marks and a
		/// disabled OK button.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.UpdateControlStates();
		}

		/// <summary>
		/// Whitespace-only input counts as empty, but non-empty input is appended untrimmed. Each
		/// empty required part becomes "?" and sets isIncomplete. For example, 1 and 10 with base
		/// INT give "ARRAY[1..10] OF INT".
		/// </summary>
		private void UpdateControlStates()
		{
			// Clears all marks first so that only fields empty on this pass keep an error.
			this._errorProvider.SetError(this._dim0FromTextBox, null);
			this._errorProvider.SetError(this._dim0ToTextBox, null);
			this._errorProvider.SetError(this._dim1FromTextBox, null);
			this._errorProvider.SetError(this._dim1ToTextBox, null);
			this._errorProvider.SetError(this._dim2FromTextBox, null);
			this._errorProvider.SetError(this._dim2ToTextBox, null);
			this._errorProvider.SetError(this._baseTypeTextBox, null);
			bool isIncomplete = false;
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("ARRAY[");
			if (this._dim0FromTextBox.Text.Trim().Length > 0)
			{
				stringBuilder.Append(this._dim0FromTextBox.Text);
			}
			else
			{
				this._errorProvider.SetError(this._dim0FromTextBox, Strings.LowerBoundExpected);
				isIncomplete = true;
				stringBuilder.Append("?");
			}
			if (this._dim0ToTextBox.Text.Trim().Length > 0)
			{
				stringBuilder.Append(".." + this._dim0ToTextBox.Text);
			}
			else
			{
				this._errorProvider.SetError(this._dim0ToTextBox, Strings.UpperBoundExpected);
				isIncomplete = true;
				stringBuilder.Append("..?");
			}
			// The second dimension becomes required once any later box has text. For example, with
			// only 0 in the third dimension's lower box, the text becomes "ARRAY[1..10, ?..?,
			// 0..?] OF INT".
			if (this._dim1FromTextBox.Text.Trim().Length > 0 || this._dim1ToTextBox.Text.Trim().Length > 0 || this._dim2FromTextBox.Text.Trim().Length > 0 || this._dim2ToTextBox.Text.Trim().Length > 0)
			{
				if (this._dim1FromTextBox.Text.Trim().Length > 0)
				{
					stringBuilder.Append(", " + this._dim1FromTextBox.Text);
				}
				else
				{
					this._errorProvider.SetError(this._dim1FromTextBox, Strings.LowerBoundExpected);
					isIncomplete = true;
					stringBuilder.Append(", ?");
				}
				if (this._dim1ToTextBox.Text.Trim().Length > 0)
				{
					stringBuilder.Append(".." + this._dim1ToTextBox.Text);
				}
				else
				{
					this._errorProvider.SetError(this._dim1ToTextBox, Strings.UpperBoundExpected);
					isIncomplete = true;
					stringBuilder.Append("..?");
				}
			}
			// The third dimension is emitted only when one of its own boxes has text.
			if (this._dim2FromTextBox.Text.Trim().Length > 0 || this._dim2ToTextBox.Text.Trim().Length > 0)
			{
				if (this._dim2FromTextBox.Text.Trim().Length > 0)
				{
					stringBuilder.Append(", " + this._dim2FromTextBox.Text);
				}
				else
				{
					this._errorProvider.SetError(this._dim2FromTextBox, Strings.LowerBoundExpected);
					isIncomplete = true;
					stringBuilder.Append(", ?");
				}
				if (this._dim2ToTextBox.Text.Trim().Length > 0)
				{
					stringBuilder.Append(".." + this._dim2ToTextBox.Text);
				}
				else
				{
					this._errorProvider.SetError(this._dim2ToTextBox, Strings.UpperBoundExpected);
					isIncomplete = true;
					stringBuilder.Append("..?");
				}
			}
			stringBuilder.Append("] OF ");
			if (this._baseTypeTextBox.Text.Trim().Length > 0)
			{
				stringBuilder.Append(this._baseTypeTextBox.Text);
			}
			else
			{
				this._errorProvider.SetError(this._baseTypeTextBox, Strings.BaseTypeExpected);
				isIncomplete = true;
				stringBuilder.Append("?");
			}
			this._stResult = stringBuilder.ToString();
			this._resultTextBox.Text = this._stResult;
			// OK is the AcceptButton, so while it is disabled, Enter cannot close the dialog with
			// an incomplete type.
			this._okButton.Enabled = !isIncomplete;
		}

		/// <summary>
		/// Each box's TextChanged handler does only a full rebuild, so the preview follows every
		/// keystroke.
		/// </summary>
		private void _dim0FromTextBox_TextChanged(object sender, EventArgs e)
		{
			this.UpdateControlStates();
		}

		private void _dim0ToTextBox_TextChanged(object sender, EventArgs e)
		{
			this.UpdateControlStates();
		}

		private void _dim1FromTextBox_TextChanged(object sender, EventArgs e)
		{
			this.UpdateControlStates();
		}

		private void _dim1ToTextBox_TextChanged(object sender, EventArgs e)
		{
			this.UpdateControlStates();
		}

		private void _dim2FromTextBox_TextChanged(object sender, EventArgs e)
		{
			this.UpdateControlStates();
		}

		private void _dim2ToTextBox_TextChanged(object sender, EventArgs e)
		{
			this.UpdateControlStates();
		}

		private void _baseTypeTextBox_TextChanged(object sender, EventArgs e)
		{
			this.UpdateControlStates();
		}

		/// <summary>
		/// Seeds a nested dialog with the current base type and, on OK only, replaces the base type
		/// with its result. This allows multi-level array types.
		/// </summary>
		private void _arrayWizardMenuItem_Click(object sender, EventArgs e)
		{
			using (ArrayTypeDialog arrayTypeDialog = new ArrayTypeDialog())
			{
				arrayTypeDialog.Initialize(this._baseTypeTextBox.Text);
				if (arrayTypeDialog.ShowDialog(this) == DialogResult.OK)
				{
					this._baseTypeTextBox.Text = arrayTypeDialog.Result;
				}
			}
		}

		private void _baseTypeButton_Click(object sender, EventArgs e)
		{
			// Opens the menu just below the button's lower edge.
			this._contextMenuStrip.Show(this._baseTypeButton, new Point(0, this._baseTypeButton.Height + 1));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls, binds every TextChanged and Click handler, and sets OK and Cancel
		/// as the form's accept and cancel buttons.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.GroupBox groupBox = new System.Windows.Forms.GroupBox();
			System.Windows.Forms.Label label = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label4 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label5 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label6 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label7 = new System.Windows.Forms.Label();
			System.Windows.Forms.GroupBox groupBox2 = new System.Windows.Forms.GroupBox();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(global::PELTELOR.ElreVia.AutoDeclare.ArrayTypeDialog));
			this._baseTypeButton = new System.Windows.Forms.Button();
			this._baseTypeTextBox = new System.Windows.Forms.TextBox();
			this._dim2ToTextBox = new System.Windows.Forms.TextBox();
			this._dim2FromTextBox = new System.Windows.Forms.TextBox();
			this._dim1ToTextBox = new System.Windows.Forms.TextBox();
			this._dim1FromTextBox = new System.Windows.Forms.TextBox();
			this._dim0ToTextBox = new System.Windows.Forms.TextBox();
			this._dim0FromTextBox = new System.Windows.Forms.TextBox();
			this._resultTextBox = new System.Windows.Forms.TextBox();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this._contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._inputAssistantMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._arrayWizardMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			groupBox.SuspendLayout();
			groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this._contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox
			// 
			groupBox.Controls.Add(label7);
			groupBox.Controls.Add(this._baseTypeButton);
			groupBox.Controls.Add(this._baseTypeTextBox);
			groupBox.Controls.Add(label5);
			groupBox.Controls.Add(label6);
			groupBox.Controls.Add(this._dim2ToTextBox);
			groupBox.Controls.Add(this._dim2FromTextBox);
			groupBox.Controls.Add(label3);
			groupBox.Controls.Add(label4);
			groupBox.Controls.Add(this._dim1ToTextBox);
			groupBox.Controls.Add(this._dim1FromTextBox);
			groupBox.Controls.Add(label2);
			groupBox.Controls.Add(label);
			groupBox.Controls.Add(this._dim0ToTextBox);
			groupBox.Controls.Add(this._dim0FromTextBox);
			resources.ApplyResources(groupBox, "groupBox1");
			groupBox.Name = "groupBox1";
			groupBox.TabStop = false;
			// 
			// label7
			// 
			resources.ApplyResources(label7, "label7");
			label7.Name = "label7";
			// 
			// _baseTypeButton
			// 
			resources.ApplyResources(this._baseTypeButton, "_baseTypeButton");
			this._baseTypeButton.Name = "_baseTypeButton";
			this._baseTypeButton.UseVisualStyleBackColor = true;
			this._baseTypeButton.Click += new System.EventHandler(this._baseTypeButton_Click);
			// 
			// _baseTypeTextBox
			// 
			this._errorProvider.SetIconPadding(this._baseTypeTextBox, ((int)(resources.GetObject("_baseTypeTextBox.IconPadding"))));
			resources.ApplyResources(this._baseTypeTextBox, "_baseTypeTextBox");
			this._baseTypeTextBox.Name = "_baseTypeTextBox";
			this._baseTypeTextBox.TextChanged += new System.EventHandler(this._baseTypeTextBox_TextChanged);
			// 
			// label5
			// 
			resources.ApplyResources(label5, "label5");
			label5.Name = "label5";
			// 
			// label6
			// 
			resources.ApplyResources(label6, "label6");
			label6.Name = "label6";
			// 
			// _dim2ToTextBox
			// 
			this._errorProvider.SetIconPadding(this._dim2ToTextBox, ((int)(resources.GetObject("_dim2ToTextBox.IconPadding"))));
			resources.ApplyResources(this._dim2ToTextBox, "_dim2ToTextBox");
			this._dim2ToTextBox.Name = "_dim2ToTextBox";
			this._dim2ToTextBox.TextChanged += new System.EventHandler(this._dim2ToTextBox_TextChanged);
			// 
			// _dim2FromTextBox
			// 
			this._errorProvider.SetIconPadding(this._dim2FromTextBox, ((int)(resources.GetObject("_dim2FromTextBox.IconPadding"))));
			resources.ApplyResources(this._dim2FromTextBox, "_dim2FromTextBox");
			this._dim2FromTextBox.Name = "_dim2FromTextBox";
			this._dim2FromTextBox.TextChanged += new System.EventHandler(this._dim2FromTextBox_TextChanged);
			// 
			// label3
			// 
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			// 
			// label4
			// 
			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";
			// 
			// _dim1ToTextBox
			// 
			this._errorProvider.SetIconPadding(this._dim1ToTextBox, ((int)(resources.GetObject("_dim1ToTextBox.IconPadding"))));
			resources.ApplyResources(this._dim1ToTextBox, "_dim1ToTextBox");
			this._dim1ToTextBox.Name = "_dim1ToTextBox";
			this._dim1ToTextBox.TextChanged += new System.EventHandler(this._dim1ToTextBox_TextChanged);
			// 
			// _dim1FromTextBox
			// 
			this._errorProvider.SetIconPadding(this._dim1FromTextBox, ((int)(resources.GetObject("_dim1FromTextBox.IconPadding"))));
			resources.ApplyResources(this._dim1FromTextBox, "_dim1FromTextBox");
			this._dim1FromTextBox.Name = "_dim1FromTextBox";
			this._dim1FromTextBox.TextChanged += new System.EventHandler(this._dim1FromTextBox_TextChanged);
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// label
			// 
			resources.ApplyResources(label, "label1");
			label.Name = "label1";
			// 
			// _dim0ToTextBox
			// 
			this._errorProvider.SetIconPadding(this._dim0ToTextBox, ((int)(resources.GetObject("_dim0ToTextBox.IconPadding"))));
			resources.ApplyResources(this._dim0ToTextBox, "_dim0ToTextBox");
			this._dim0ToTextBox.Name = "_dim0ToTextBox";
			this._dim0ToTextBox.TextChanged += new System.EventHandler(this._dim0ToTextBox_TextChanged);
			// 
			// _dim0FromTextBox
			// 
			this._errorProvider.SetIconPadding(this._dim0FromTextBox, ((int)(resources.GetObject("_dim0FromTextBox.IconPadding"))));
			resources.ApplyResources(this._dim0FromTextBox, "_dim0FromTextBox");
			this._dim0FromTextBox.Name = "_dim0FromTextBox";
			this._dim0FromTextBox.TextChanged += new System.EventHandler(this._dim0FromTextBox_TextChanged);
			// 
			// groupBox2
			// 
			groupBox2.Controls.Add(this._resultTextBox);
			resources.ApplyResources(groupBox2, "groupBox2");
			groupBox2.Name = "groupBox2";
			groupBox2.TabStop = false;
			// 
			// _resultTextBox
			// 
			this._resultTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this._resultTextBox, "_resultTextBox");
			this._resultTextBox.Name = "_resultTextBox";
			this._resultTextBox.ReadOnly = true;
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _okButton
			// 
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			// 
			// _errorProvider
			// 
			this._errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this._errorProvider.ContainerControl = this;
			// 
			// _contextMenuStrip
			// 
			this._contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._inputAssistantMenuItem,
            this._arrayWizardMenuItem});
			this._contextMenuStrip.Name = "_contextMenuStrip";
			this._contextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			resources.ApplyResources(this._contextMenuStrip, "_contextMenuStrip");
			// 
			// _inputAssistantMenuItem
			// 
			this._inputAssistantMenuItem.Name = "_inputAssistantMenuItem";
			resources.ApplyResources(this._inputAssistantMenuItem, "_inputAssistantMenuItem");
			this._inputAssistantMenuItem.Click += new System.EventHandler(this._inputAssistantMenuItem_Click);
			// 
			// _arrayWizardMenuItem
			// 
			this._arrayWizardMenuItem.Name = "_arrayWizardMenuItem";
			resources.ApplyResources(this._arrayWizardMenuItem, "_arrayWizardMenuItem");
			this._arrayWizardMenuItem.Click += new System.EventHandler(this._arrayWizardMenuItem_Click);
			// 
			// ArrayTypeDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(groupBox2);
			this.Controls.Add(groupBox);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ArrayTypeDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			groupBox.ResumeLayout(false);
			groupBox.PerformLayout();
			groupBox2.ResumeLayout(false);
			groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this._contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
