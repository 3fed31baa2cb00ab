/*
 * Lists candidate signatures as rows and previews the parameters of the selected one. Initialize
 * builds a one-column model with one SignatureTreeTableNode per signature and selects the first
 * row. Each selection change rebuilds the read-only rich text preview in VAR_INPUT, VAR_OUTPUT and
 * VAR_IN_OUT sections. It also stores the row's signature, which the caller reads through
 * SelectedSignature once the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// User interface to choose the desired prototype (signature) in the input assistant.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.InputAssistant.SmartCoding.chm::/Input_Assistant.htm")]
	public class SelectPrototypeDialog : System.Windows.Forms.Form
	{
		#region ' Fields '
		
		/// <summary>
		/// Assigned only by the selection handler when a signature row is selected, so it stays
		/// null until that happens.
		/// </summary>
		private ISignature _selectedSignature;
		
		private System.Windows.Forms.Label _explanationLabel;
		private System.Windows.Forms.Label _signatureLabel;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.RichTextBox _signatureTextBox;
		private TreeTableView _prototypeView;
		/// <summary>
		///	Container for additional components   
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		#endregion

		#region ' Construction '

		public SelectPrototypeDialog()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Call after construction and before showing the dialog. A null pcc or signatures throws.
		/// A null element in signatures makes the node constructor throw. An empty array leaves the
		/// view with no rows and nothing selected.
		/// </summary>
		public void Initialize(IPreCompileContext pcc, ISignature[] signatures, InputAssistantScope assistantScope)
		{
			if (pcc == null)
				throw new ArgumentNullException("pcc");
			if(signatures == null)
				throw new ArgumentNullException("signatures");
			DefaultTreeTableModel dModel = new DefaultTreeTableModel();
			// The single column has an empty header text. Each node supplies its icon-and-label
			// data for column index 0.
			dModel.AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			foreach(ISignature signature in signatures)
			{
				SignatureTreeTableNode node = new SignatureTreeTableNode(pcc, signature, assistantScope);
				dModel.AddRootNode(node);
			}			
			// The view's Nodes are read only after the model is assigned.
			_prototypeView.Model = dModel;
			if(_prototypeView.Nodes.Count > 0)
			{
				// Preselects and focuses the first row so the dialog opens on a signature.
				_prototypeView.Nodes[0].Selected = true;
				_prototypeView.Nodes[0].Focus(0);
			}
		}

		#endregion

		#region ' Properties '
		
		public ISignature SelectedSignature
		{
			get{return _selectedSignature;}
		}
		
		#endregion

		#region ' Implementation '
		
		/// <summary>
		/// Text is inserted at the caret. SelectionColor and SelectionFont are set before
		/// SelectedText so that the inserted caption takes the bold caption style. The temporary
		/// bold font is disposed once the text has been inserted.
		/// </summary>
		private void SignatureTextBox_AddCaptionLine(string stCaption)
		{
			Debug.Assert(stCaption != null);

			using (Font fontBold = new Font(this.Font, FontStyle.Bold))
			{
				_signatureTextBox.SelectionColor = SystemColors.ActiveCaption;
				_signatureTextBox.SelectionFont = fontBold;
				_signatureTextBox.SelectedText = stCaption + Environment.NewLine;
			}
		}

		/// <summary>
		/// Writes one line: the indented name in the form's font, then the type in a lighter italic
		/// font, then a newline. Both style pairs must be set before their text is assigned.
		/// </summary>
		private void SignatureTextBox_AddVariableLine(IVariable variable)
		{
			Debug.Assert(variable != null);

			using (Font fontLightItalics = new Font(this.Font, FontStyle.Italic))
			{
				_signatureTextBox.SelectionColor = SystemColors.WindowText;
				_signatureTextBox.SelectionFont = this.Font;
				_signatureTextBox.SelectedText = "   " + variable.OrgName + "   ";

				_signatureTextBox.SelectionColor = ControlPaint.LightLight(SystemColors.WindowText);
				_signatureTextBox.SelectionFont = fontLightItalics;
				_signatureTextBox.SelectedText = variable.Type.ToString() + Environment.NewLine;
			}
		}
		
		/// <summary>
		/// Inserts only a newline and keeps whatever formatting was set last.
		/// </summary>
		private void SignatureTextBox_AddEmptyLine()
		{
			_signatureTextBox.SelectedText = Environment.NewLine;
		}

		#endregion ' Implementation '

		#region ' Cleanup '
		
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
		
		#region Vom Forms Designer erzeugter Code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectPrototypeDialog));
			this._explanationLabel = new System.Windows.Forms.Label();
			this._prototypeView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._signatureLabel = new System.Windows.Forms.Label();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._signatureTextBox = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// _explanationLabel
			// 
			this._explanationLabel.AccessibleDescription = null;
			this._explanationLabel.AccessibleName = null;
			resources.ApplyResources(this._explanationLabel, "_explanationLabel");
			this._explanationLabel.Font = null;
			this._explanationLabel.Name = "_explanationLabel";
			// 
			// _prototypeView
			// 
			this._prototypeView.AccessibleDescription = null;
			this._prototypeView.AccessibleName = null;
			resources.ApplyResources(this._prototypeView, "_prototypeView");
			this._prototypeView.BackColor = System.Drawing.SystemColors.Window;
			this._prototypeView.BackgroundImage = null;
			this._prototypeView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._prototypeView.DoNotShrinkColumnsAutomatically = false;
			this._prototypeView.Font = null;
			this._prototypeView.GridLines = false;
			this._prototypeView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._prototypeView.HideSelection = false;
			this._prototypeView.ImmediateEdit = false;
			this._prototypeView.Indent = 20;
			this._prototypeView.KeepColumnWidthsAdjusted = true;
			this._prototypeView.Model = null;
			this._prototypeView.MultiSelect = false;
			this._prototypeView.Name = "_prototypeView";
			this._prototypeView.OpenEditOnDblClk = false;
			this._prototypeView.Scrollable = true;
			this._prototypeView.ShowLines = false;
			this._prototypeView.ShowPlusMinus = false;
			this._prototypeView.ShowRootLines = false;
			this._prototypeView.SelectionChanged += new System.EventHandler(this.OnPrototypeViewSelectionChanged);
			// 
			// _signatureLabel
			// 
			this._signatureLabel.AccessibleDescription = null;
			this._signatureLabel.AccessibleName = null;
			resources.ApplyResources(this._signatureLabel, "_signatureLabel");
			this._signatureLabel.Font = null;
			this._signatureLabel.Name = "_signatureLabel";
			// 
			// _okButton
			// 
			this._okButton.AccessibleDescription = null;
			this._okButton.AccessibleName = null;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.BackgroundImage = null;
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Font = null;
			this._okButton.Name = "_okButton";
			// 
			// _cancelButton
			// 
			this._cancelButton.AccessibleDescription = null;
			this._cancelButton.AccessibleName = null;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.BackgroundImage = null;
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Font = null;
			this._cancelButton.Name = "_cancelButton";
			// 
			// _signatureTextBox
			// 
			this._signatureTextBox.AccessibleDescription = null;
			this._signatureTextBox.AccessibleName = null;
			resources.ApplyResources(this._signatureTextBox, "_signatureTextBox");
			this._signatureTextBox.BackgroundImage = null;
			this._signatureTextBox.Font = null;
			this._signatureTextBox.Name = "_signatureTextBox";
			this._signatureTextBox.ReadOnly = true;
			// 
			// SelectPrototypeDialog
			// 
			this.AcceptButton = this._okButton;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._signatureTextBox);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._signatureLabel);
			this.Controls.Add(this._prototypeView);
			this.Controls.Add(this._explanationLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectPrototypeDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		
		#endregion ' Cleanup '

		#region ' Callbacks '

		/// <summary>
		/// Rebuilds the preview from scratch on every selection change and enables OK only while a
		/// signature row is selected.
		/// </summary>
		private void OnPrototypeViewSelectionChanged(object sender, EventArgs e)
		{
			// Determine selected item. 
			TreeTableViewNode selectedNode = (_prototypeView.SelectedNodes.Count > 0) ?
				_prototypeView.SelectedNodes[0] : null;
			// GetModelNode maps the view node back to its model node. The as cast yields null for
			// any node that is not a SignatureTreeTableNode.
			SignatureTreeTableNode stnode = (selectedNode != null) ?
				_prototypeView.GetModelNode(selectedNode) as SignatureTreeTableNode : null;
			_okButton.Enabled = (stnode != null);
			// Clearing first keeps the preview limited to the current row.
			_signatureTextBox.Clear();
			if(stnode != null)
			{
				// A group that is null or empty is skipped together with its caption. A blank line
				// follows each of the first two groups, and none follows VAR_IN_OUT.
				if (stnode.Signature.Inputs != null && stnode.Signature.Inputs.Length > 0)
				{
					SignatureTextBox_AddCaptionLine("VAR_INPUT");
					foreach(IVariable variable in stnode.Signature.Inputs)
					{
						SignatureTextBox_AddVariableLine(variable);
					}
					SignatureTextBox_AddEmptyLine();
				}
				if (stnode.Signature.Outputs != null && stnode.Signature.Outputs.Length > 0)
				{
					SignatureTextBox_AddCaptionLine("VAR_OUTPUT");
					foreach(IVariable variable in stnode.Signature.Outputs)
					{
						SignatureTextBox_AddVariableLine(variable);
					}
					SignatureTextBox_AddEmptyLine();
				}
				if (stnode.Signature.InOuts != null && stnode.Signature.InOuts.Length > 0)
				{
					SignatureTextBox_AddCaptionLine("VAR_IN_OUT");
					foreach(IVariable variable in stnode.Signature.InOuts)
					{
						SignatureTextBox_AddVariableLine(variable);
					}
				}
				// Stored only after the preview is written, and only for a non-null signature row.
				_selectedSignature = stnode.Signature;
			}
		}
		#endregion
	}
}
