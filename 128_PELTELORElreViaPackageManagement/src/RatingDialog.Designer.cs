namespace PELTELOR.ElreVia.PackageManagementUI
{
    partial class RatingDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RatingDialog));
            this._emailLabel = new System.Windows.Forms.Label();
            this._ratingDetailLabel = new System.Windows.Forms.Label();
            this._ratingTitel = new System.Windows.Forms.Label();
            this._nicknameLabel = new System.Windows.Forms.Label();
            this._passwordLabel = new System.Windows.Forms.Label();
            this._emailTextbox = new System.Windows.Forms.TextBox();
            this._passwordTextbox = new System.Windows.Forms.TextBox();
            this._nameTextBox = new System.Windows.Forms.TextBox();
            this._titleTextbox = new System.Windows.Forms.TextBox();
            this._detailTextbox = new System.Windows.Forms.TextBox();
            this._groupBox1 = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this._functionalityRadioButton5 = new System.Windows.Forms.RadioButton();
            this._functionalityRadioButton4 = new System.Windows.Forms.RadioButton();
            this._functionalityRadioButton3 = new System.Windows.Forms.RadioButton();
            this._functionalityRadioButton2 = new System.Windows.Forms.RadioButton();
            this._functionalityRadioButton1 = new System.Windows.Forms.RadioButton();
            this._functionalityRadioButton0 = new System.Windows.Forms.RadioButton();
            this._groupBox2 = new System.Windows.Forms.GroupBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this._qualityRadioButton5 = new System.Windows.Forms.RadioButton();
            this._qualityRadioButton4 = new System.Windows.Forms.RadioButton();
            this._qualityRadioButton3 = new System.Windows.Forms.RadioButton();
            this._qualityRadioButton2 = new System.Windows.Forms.RadioButton();
            this._qualityRadioButton1 = new System.Windows.Forms.RadioButton();
            this._qualityRadioButton0 = new System.Windows.Forms.RadioButton();
            this._cancelButton = new System.Windows.Forms.Button();
            this._sendButton = new System.Windows.Forms.Button();
            this._infoLabel = new System.Windows.Forms.Label();
            this._productLabel = new System.Windows.Forms.Label();
            this._packageLabel = new System.Windows.Forms.Label();
            this._remindLaterButton = new System.Windows.Forms.Button();
            this._remindNeverButton = new System.Windows.Forms.Button();
            this._groupBox3 = new System.Windows.Forms.GroupBox();
            this._groupBox4 = new System.Windows.Forms.GroupBox();
            this._groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this._groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this._groupBox3.SuspendLayout();
            this._groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // _emailLabel
            // 
            resources.ApplyResources(this._emailLabel, "_emailLabel");
            this._emailLabel.Name = "_emailLabel";
            // 
            // _ratingDetailLabel
            // 
            resources.ApplyResources(this._ratingDetailLabel, "_ratingDetailLabel");
            this._ratingDetailLabel.Name = "_ratingDetailLabel";
            // 
            // _ratingTitel
            // 
            resources.ApplyResources(this._ratingTitel, "_ratingTitel");
            this._ratingTitel.Name = "_ratingTitel";
            // 
            // _nicknameLabel
            // 
            resources.ApplyResources(this._nicknameLabel, "_nicknameLabel");
            this._nicknameLabel.Name = "_nicknameLabel";
            // 
            // _passwordLabel
            // 
            resources.ApplyResources(this._passwordLabel, "_passwordLabel");
            this._passwordLabel.Name = "_passwordLabel";
            // 
            // _emailTextbox
            // 
            resources.ApplyResources(this._emailTextbox, "_emailTextbox");
            this._emailTextbox.Name = "_emailTextbox";
            // 
            // _passwordTextbox
            // 
            resources.ApplyResources(this._passwordTextbox, "_passwordTextbox");
            this._passwordTextbox.Name = "_passwordTextbox";
            // 
            // _nameTextBox
            // 
            resources.ApplyResources(this._nameTextBox, "_nameTextBox");
            this._nameTextBox.Name = "_nameTextBox";
            // 
            // _titleTextbox
            // 
            resources.ApplyResources(this._titleTextbox, "_titleTextbox");
            this._titleTextbox.Name = "_titleTextbox";
            // 
            // _detailTextbox
            // 
            this._detailTextbox.AcceptsReturn = true;
            this._detailTextbox.AcceptsTab = true;
            resources.ApplyResources(this._detailTextbox, "_detailTextbox");
            this._detailTextbox.Name = "_detailTextbox";
            // 
            // _groupBox1
            // 
            this._groupBox1.Controls.Add(this.pictureBox1);
            this._groupBox1.Controls.Add(this._functionalityRadioButton5);
            this._groupBox1.Controls.Add(this._functionalityRadioButton4);
            this._groupBox1.Controls.Add(this._functionalityRadioButton3);
            this._groupBox1.Controls.Add(this._functionalityRadioButton2);
            this._groupBox1.Controls.Add(this._functionalityRadioButton1);
            this._groupBox1.Controls.Add(this._functionalityRadioButton0);
            resources.ApplyResources(this._groupBox1, "_groupBox1");
            this._groupBox1.Name = "_groupBox1";
            this._groupBox1.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // _functionalityRadioButton5
            // 
            resources.ApplyResources(this._functionalityRadioButton5, "_functionalityRadioButton5");
            this._functionalityRadioButton5.Name = "_functionalityRadioButton5";
            this._functionalityRadioButton5.TabStop = true;
            this._functionalityRadioButton5.UseVisualStyleBackColor = true;
            // 
            // _functionalityRadioButton4
            // 
            resources.ApplyResources(this._functionalityRadioButton4, "_functionalityRadioButton4");
            this._functionalityRadioButton4.Name = "_functionalityRadioButton4";
            this._functionalityRadioButton4.TabStop = true;
            this._functionalityRadioButton4.UseVisualStyleBackColor = true;
            // 
            // _functionalityRadioButton3
            // 
            resources.ApplyResources(this._functionalityRadioButton3, "_functionalityRadioButton3");
            this._functionalityRadioButton3.Name = "_functionalityRadioButton3";
            this._functionalityRadioButton3.TabStop = true;
            this._functionalityRadioButton3.UseVisualStyleBackColor = true;
            // 
            // _functionalityRadioButton2
            // 
            resources.ApplyResources(this._functionalityRadioButton2, "_functionalityRadioButton2");
            this._functionalityRadioButton2.Name = "_functionalityRadioButton2";
            this._functionalityRadioButton2.TabStop = true;
            this._functionalityRadioButton2.UseVisualStyleBackColor = true;
            // 
            // _functionalityRadioButton1
            // 
            resources.ApplyResources(this._functionalityRadioButton1, "_functionalityRadioButton1");
            this._functionalityRadioButton1.Name = "_functionalityRadioButton1";
            this._functionalityRadioButton1.TabStop = true;
            this._functionalityRadioButton1.UseVisualStyleBackColor = true;
            // 
            // _functionalityRadioButton0
            // 
            resources.ApplyResources(this._functionalityRadioButton0, "_functionalityRadioButton0");
            this._functionalityRadioButton0.Name = "_functionalityRadioButton0";
            this._functionalityRadioButton0.TabStop = true;
            this._functionalityRadioButton0.UseVisualStyleBackColor = true;
            // 
            // _groupBox2
            // 
            this._groupBox2.Controls.Add(this.pictureBox2);
            this._groupBox2.Controls.Add(this._qualityRadioButton5);
            this._groupBox2.Controls.Add(this._qualityRadioButton4);
            this._groupBox2.Controls.Add(this._qualityRadioButton3);
            this._groupBox2.Controls.Add(this._qualityRadioButton2);
            this._groupBox2.Controls.Add(this._qualityRadioButton1);
            this._groupBox2.Controls.Add(this._qualityRadioButton0);
            resources.ApplyResources(this._groupBox2, "_groupBox2");
            this._groupBox2.Name = "_groupBox2";
            this._groupBox2.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // _qualityRadioButton5
            // 
            resources.ApplyResources(this._qualityRadioButton5, "_qualityRadioButton5");
            this._qualityRadioButton5.Name = "_qualityRadioButton5";
            this._qualityRadioButton5.TabStop = true;
            this._qualityRadioButton5.UseVisualStyleBackColor = true;
            // 
            // _qualityRadioButton4
            // 
            resources.ApplyResources(this._qualityRadioButton4, "_qualityRadioButton4");
            this._qualityRadioButton4.Name = "_qualityRadioButton4";
            this._qualityRadioButton4.TabStop = true;
            this._qualityRadioButton4.UseVisualStyleBackColor = true;
            // 
            // _qualityRadioButton3
            // 
            resources.ApplyResources(this._qualityRadioButton3, "_qualityRadioButton3");
            this._qualityRadioButton3.Name = "_qualityRadioButton3";
            this._qualityRadioButton3.TabStop = true;
            this._qualityRadioButton3.UseVisualStyleBackColor = true;
            // 
            // _qualityRadioButton2
            // 
            resources.ApplyResources(this._qualityRadioButton2, "_qualityRadioButton2");
            this._qualityRadioButton2.Name = "_qualityRadioButton2";
            this._qualityRadioButton2.TabStop = true;
            this._qualityRadioButton2.UseVisualStyleBackColor = true;
            // 
            // _qualityRadioButton1
            // 
            resources.ApplyResources(this._qualityRadioButton1, "_qualityRadioButton1");
            this._qualityRadioButton1.Name = "_qualityRadioButton1";
            this._qualityRadioButton1.TabStop = true;
            this._qualityRadioButton1.UseVisualStyleBackColor = true;
            // 
            // _qualityRadioButton0
            // 
            resources.ApplyResources(this._qualityRadioButton0, "_qualityRadioButton0");
            this._qualityRadioButton0.Name = "_qualityRadioButton0";
            this._qualityRadioButton0.TabStop = true;
            this._qualityRadioButton0.UseVisualStyleBackColor = true;
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _sendButton
            // 
            resources.ApplyResources(this._sendButton, "_sendButton");
            this._sendButton.Name = "_sendButton";
            this._sendButton.UseVisualStyleBackColor = true;
            this._sendButton.Click += new System.EventHandler(this._sendButton_Click);
            // 
            // _infoLabel
            // 
            resources.ApplyResources(this._infoLabel, "_infoLabel");
            this._infoLabel.Name = "_infoLabel";
            // 
            // _productLabel
            // 
            resources.ApplyResources(this._productLabel, "_productLabel");
            this._productLabel.Name = "_productLabel";
            // 
            // _packageLabel
            // 
            resources.ApplyResources(this._packageLabel, "_packageLabel");
            this._packageLabel.Name = "_packageLabel";
            // 
            // _remindLaterButton
            // 
            resources.ApplyResources(this._remindLaterButton, "_remindLaterButton");
            this._remindLaterButton.Name = "_remindLaterButton";
            this._remindLaterButton.UseVisualStyleBackColor = true;
            this._remindLaterButton.Click += new System.EventHandler(this._rememberLaterButton_Click);
            // 
            // _remindNeverButton
            // 
            resources.ApplyResources(this._remindNeverButton, "_remindNeverButton");
            this._remindNeverButton.Name = "_remindNeverButton";
            this._remindNeverButton.UseVisualStyleBackColor = true;
            this._remindNeverButton.Click += new System.EventHandler(this._remeberNeverButton_Click);
            // 
            // _groupBox3
            // 
            this._groupBox3.Controls.Add(this._packageLabel);
            this._groupBox3.Controls.Add(this._ratingDetailLabel);
            this._groupBox3.Controls.Add(this._ratingTitel);
            this._groupBox3.Controls.Add(this._productLabel);
            this._groupBox3.Controls.Add(this._groupBox2);
            this._groupBox3.Controls.Add(this._groupBox1);
            this._groupBox3.Controls.Add(this._titleTextbox);
            this._groupBox3.Controls.Add(this._detailTextbox);
            resources.ApplyResources(this._groupBox3, "_groupBox3");
            this._groupBox3.Name = "_groupBox3";
            this._groupBox3.TabStop = false;
            // 
            // _groupBox4
            // 
            this._groupBox4.Controls.Add(this._emailLabel);
            this._groupBox4.Controls.Add(this._emailTextbox);
            this._groupBox4.Controls.Add(this._passwordLabel);
            this._groupBox4.Controls.Add(this._passwordTextbox);
            this._groupBox4.Controls.Add(this._nicknameLabel);
            this._groupBox4.Controls.Add(this._nameTextBox);
            resources.ApplyResources(this._groupBox4, "_groupBox4");
            this._groupBox4.Name = "_groupBox4";
            this._groupBox4.TabStop = false;
            // 
            // RatingDialog
            // 
            this.AcceptButton = this._sendButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._groupBox4);
            this.Controls.Add(this._groupBox3);
            this.Controls.Add(this._remindNeverButton);
            this.Controls.Add(this._remindLaterButton);
            this.Controls.Add(this._infoLabel);
            this.Controls.Add(this._sendButton);
            this.Controls.Add(this._cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RatingDialog";
            this.ShowInTaskbar = false;
            this._groupBox1.ResumeLayout(false);
            this._groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this._groupBox2.ResumeLayout(false);
            this._groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this._groupBox3.ResumeLayout(false);
            this._groupBox3.PerformLayout();
            this._groupBox4.ResumeLayout(false);
            this._groupBox4.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label _emailLabel;
        private System.Windows.Forms.Label _ratingDetailLabel;
        private System.Windows.Forms.Label _ratingTitel;
        private System.Windows.Forms.Label _nicknameLabel;
        private System.Windows.Forms.Label _passwordLabel;
        private System.Windows.Forms.TextBox _emailTextbox;
        private System.Windows.Forms.TextBox _passwordTextbox;
        private System.Windows.Forms.TextBox _nameTextBox;
        private System.Windows.Forms.TextBox _titleTextbox;
        private System.Windows.Forms.TextBox _detailTextbox;
        private System.Windows.Forms.GroupBox _groupBox1;
        private System.Windows.Forms.RadioButton _functionalityRadioButton5;
        private System.Windows.Forms.RadioButton _functionalityRadioButton4;
        private System.Windows.Forms.RadioButton _functionalityRadioButton3;
        private System.Windows.Forms.RadioButton _functionalityRadioButton2;
        private System.Windows.Forms.RadioButton _functionalityRadioButton1;
        private System.Windows.Forms.RadioButton _functionalityRadioButton0;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox _groupBox2;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.RadioButton _qualityRadioButton5;
        private System.Windows.Forms.RadioButton _qualityRadioButton4;
        private System.Windows.Forms.RadioButton _qualityRadioButton3;
        private System.Windows.Forms.RadioButton _qualityRadioButton2;
        private System.Windows.Forms.RadioButton _qualityRadioButton1;
        private System.Windows.Forms.RadioButton _qualityRadioButton0;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _sendButton;
        private System.Windows.Forms.Label _infoLabel;
        private System.Windows.Forms.Label _productLabel;
        private System.Windows.Forms.Label _packageLabel;
        private System.Windows.Forms.Button _remindLaterButton;
        private System.Windows.Forms.Button _remindNeverButton;
        private System.Windows.Forms.GroupBox _groupBox3;
        private System.Windows.Forms.GroupBox _groupBox4;
    }
}
