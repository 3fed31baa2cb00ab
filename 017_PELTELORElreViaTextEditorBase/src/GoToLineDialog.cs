/*
 * Dialog that asks for a line number between 1 and a given line count. It disables OK and shows an
 * error icon while the typed text is not a valid number in that range. Callers set the start line
 * and the count with Initialize before the form loads and read the result from Line.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TextEditorBase.Properties;

namespace PELTELOR.ElreVia.TextEditorBase {
    [AssociatedOnlineHelpTopic("elrevia.chm::/go_to_line.htm")]
    [AssociatedOnlineHelpTopic("core.TextEditorBase.textEditor.chm::/go_to_line....htm")]
    public class GoToLineDialog : Form {
        
        public GoToLineDialog() {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is shown, because OnLoad copies the line into the text
        /// box.
        /// </summary>
        public void Initialize(int nLine, int nLineCount) {
            _nLine = nLine;
            _nLineCount = nLineCount;
        }
        
        public int Line {
            get { return _nLine; }
            set { _nLine = value; }
        }
        
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            _textBox.Text = _nLine.ToString();
            _errorProvider.SetIconPadding(_textBox, -8);
        }
        
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GoToLineDialog));
            this._label = new System.Windows.Forms.Label();
            this._textBox = new System.Windows.Forms.TextBox();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // _label
            this._label.AccessibleDescription = null;
            this._label.AccessibleName = null;
            resources.ApplyResources(this._label, "_label");
            this._errorProvider.SetError(this._label, resources.GetString("_label.Error"));
            this._label.Font = null;
            this._errorProvider.SetIconAlignment(this._label, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_label.IconAlignment"))));
            this._errorProvider.SetIconPadding(this._label, ((int)(resources.GetObject("_label.IconPadding"))));
            this._label.Name = "_label";
            // _textBox
            this._textBox.AccessibleDescription = null;
            this._textBox.AccessibleName = null;
            resources.ApplyResources(this._textBox, "_textBox");
            this._textBox.BackgroundImage = null;
            this._errorProvider.SetError(this._textBox, resources.GetString("_textBox.Error"));
            this._textBox.Font = null;
            this._errorProvider.SetIconAlignment(this._textBox, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_textBox.IconAlignment"))));
            this._errorProvider.SetIconPadding(this._textBox, ((int)(resources.GetObject("_textBox.IconPadding"))));
            this._textBox.TextChanged += new System.EventHandler(this.OnTextChanged);
            // _okButton
            this._okButton.AccessibleDescription = null;
            this._okButton.AccessibleName = null;
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.BackgroundImage = null;
            this._errorProvider.SetError(this._okButton, resources.GetString("_okButton.Error"));
            this._okButton.Font = null;
            this._errorProvider.SetIconAlignment(this._okButton, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_okButton.IconAlignment"))));
            this._errorProvider.SetIconPadding(this._okButton, ((int)(resources.GetObject("_okButton.IconPadding"))));
            // _cancelButton
            this._cancelButton.AccessibleDescription = null;
            this._cancelButton.AccessibleName = null;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.BackgroundImage = null;
            this._errorProvider.SetError(this._cancelButton, resources.GetString("_cancelButton.Error"));
            this._cancelButton.Font = null;
            this._errorProvider.SetIconAlignment(this._cancelButton, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_cancelButton.IconAlignment"))));
            this._errorProvider.SetIconPadding(this._cancelButton, ((int)(resources.GetObject("_cancelButton.IconPadding"))));
            // _errorProvider
            resources.ApplyResources(this._errorProvider, "_errorProvider");
            this._errorProvider.ContainerControl = this;
            // GoToLineDialog
            this.AcceptButton = this._okButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._textBox);
            this.Controls.Add(this._label);
            this.Icon = null;
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
        /// <summary>
        /// Runs on every edit. A parsed number is stored in _nLine even when out of range, for
        /// example 50 with a count of 40, so Line holds a valid value only while OK is enabled.
        /// Unparsable text leaves _nLine at its previous value.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e) {
            string error = null;
            try {
                _nLine = int.Parse(_textBox.Text);
                if(_nLine < 1 || _nLine > _nLineCount) {
                    error = String.Format(Resources.GoToLine_LineNumberOutOfRange, _nLineCount);
                }
            } catch {
                error = Resources.GoToLine_InvalidLineNumber;
            }
            if(error != null) {
                _errorProvider.SetError(_textBox, error);
                _okButton.Enabled = false;
            } else {
                _errorProvider.SetError(_textBox, null);
                _okButton.Enabled = true;
            }
        }

        private int _nLineCount;
        private int _nLine;

        private Label _label;
        private TextBox _textBox;
        private Button _okButton;
        private Button _cancelButton;
        private ErrorProvider _errorProvider;
        private System.ComponentModel.IContainer components;
    }
}
