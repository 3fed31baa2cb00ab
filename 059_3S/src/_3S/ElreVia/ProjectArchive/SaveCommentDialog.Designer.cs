namespace PELTELOR.ElreVia.ProjectArchive
{
  using System.ComponentModel;
  using System.Windows.Forms;

	public partial class SaveCommentDialog : Form
	{
      /// <summary>
		/// The required designer variable.
    /// </summary>
		private Container components = null;

      /// <summary>
      /// Standard constructor supporting Windows Form Designer.
    /// </summary>
		public SaveCommentDialog()
		{	
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
      InitializeComponent();
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

      /// <summary>
		/// Required method for Designer support - do not change
		/// the contents of this method with the code editor.
      /// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SaveCommentDialog));
			this._projectArchiveCommentLabel = new System.Windows.Forms.Label();
			this._useCtrlEnterLabel = new System.Windows.Forms.Label();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._textBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// _projectArchiveCommentLabel
			// 
			resources.ApplyResources(this._projectArchiveCommentLabel, "_projectArchiveCommentLabel");
			this._projectArchiveCommentLabel.Name = "_projectArchiveCommentLabel";
			// 
			// _useCtrlEnterLabel
			// 
			resources.ApplyResources(this._useCtrlEnterLabel, "_useCtrlEnterLabel");
			this._useCtrlEnterLabel.Name = "_useCtrlEnterLabel";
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
			// _textBox
			// 
			resources.ApplyResources(this._textBox, "_textBox");
			this._textBox.Name = "_textBox";
			// 
			// SaveCommentDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._textBox);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._useCtrlEnterLabel);
			this.Controls.Add(this._projectArchiveCommentLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SaveCommentDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

        }
		#endregion

		public string Comment
		{
			get
			{
				return _textBox.Text;
			}

			set
			{
				_textBox.Text = value;
			}
		}

    private Button _cancelButton;
    private Button _okButton;
    private TextBox _textBox;
    private Label _projectArchiveCommentLabel;
    private Label _useCtrlEnterLabel;
  }
}
