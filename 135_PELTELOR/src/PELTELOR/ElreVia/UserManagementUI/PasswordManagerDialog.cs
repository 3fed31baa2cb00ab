/*
 * Lists the password manager's entries in a table and lets the user reveal or remove an entry, or
 * change the master password. Call Initialize with the master password after construction, because
 * it creates the model and binds it to the table. Row actions are chosen from the column under a
 * left mouse click, not through cell editors.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// PasswordManagerDialog.
	/// </summary>
	public class PasswordManagerDialog : System.Windows.Forms.Form
	{
		#region Private members

		private PasswordManagerModel _model = null;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button _changeMasterPasswordButton;
		private System.Windows.Forms.Button _closeButton;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView;
		
		#endregion
	
		#region Constructors

		public PasswordManagerDialog()
		{
			InitializeComponent();
		}

		public void Initialize(string masterPassword)
		{
			_model = new PasswordManagerModel(masterPassword);
			_treeTableView.Model = _model;
		}

		#endregion

		#region Event dispatchers

		private void OnTreeTableViewMouseDown( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			if(e.Button != System.Windows.Forms.MouseButtons.Left)
				return;
			
			int column;
			// Also returns the column under the pointer, which picks the action below.
			TreeTableViewNode viewNode = _treeTableView.GetNodeAt(e.X, e.Y, out column);
			if(viewNode == null)
				return;
			
			PasswordManagerEntryNode model = _treeTableView.GetModelNode(viewNode) as PasswordManagerEntryNode;
			if(model == null)
				return;
			
			// Column 3 toggles whether the entry's password is shown and raises a change event so
			// the row is redrawn. Column 4 asks for confirmation, then deletes the row only if the
			// password manager reports that the entry was removed. Clicks on other columns do
			// nothing.
			switch(column)
			{
				case 3:
				{
					model.Reveal = !model.Reveal;
					_model.RaiseChanged(new TreeTableModelEventArgs(null, -1, model));
					break;
				}
				
				case 4:
				{
					PromptResult result = Engine.MessageService.Prompt(Strings.PromptRemovePasswordManagerEntry, PromptChoice.YesNo, PromptResult.Yes);
					if(result == PromptResult.Yes && Common.PasswordMgr.RemovePassword(model.Subject, model.UserName))
						_model.DeleteNode(model);
					break;
				}
			}			
			
			return;
		}
		
		private void OnChangeMasterPasswordButtonClick( object sender, System.EventArgs e )
		{
			// The using block disposes the dialog once ShowDialog returns.
			using(ChangeMasterPasswordDialog dialog = new ChangeMasterPasswordDialog())
			{
				dialog.ShowDialog(this);
			}
		}
		
		/// <summary>
		/// Runs after every width change and resets both action columns to 32 pixels, so the user
		/// cannot resize them.
		/// </summary>
		private void OnTreeTableViewColumnWidthChanged( object sender, System.EventArgs e )
		{
			// Lock column width for columns 3 and 4
			_treeTableView.Columns[4].Width = 32;
			_treeTableView.Columns[3].Width = 32;
		}

		#endregion

		#region Dispose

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

		#endregion

		#region Class members

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.Windows.Forms.Label label1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordManagerDialog));
			this._changeMasterPasswordButton = new System.Windows.Forms.Button();
			this._closeButton = new System.Windows.Forms.Button();
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _changeMasterPasswordButton
			// 
			resources.ApplyResources(this._changeMasterPasswordButton, "_changeMasterPasswordButton");
			this._changeMasterPasswordButton.Name = "_changeMasterPasswordButton";
			this._changeMasterPasswordButton.UseVisualStyleBackColor = true;
			this._changeMasterPasswordButton.Click += new System.EventHandler(this.OnChangeMasterPasswordButtonClick);
			// 
			// _closeButton
			// 
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._closeButton.Name = "_closeButton";
			this._closeButton.UseVisualStyleBackColor = true;
			// 
			// _treeTableView
			// 
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick = false;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = false;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = false;
			this._treeTableView.ShowPlusMinus = false;
			this._treeTableView.ShowRootLines = false;
			this._treeTableView.ColumnWidthChanged += new System.EventHandler(this.OnTreeTableViewColumnWidthChanged);
			this._treeTableView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTreeTableViewMouseDown);
			// 
			// PasswordManagerDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._closeButton;
			this.Controls.Add(this._treeTableView);
			this.Controls.Add(label1);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this._changeMasterPasswordButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PasswordManagerDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		#endregion
	
		#endregion
	}
}
