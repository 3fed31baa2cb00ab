/*
 * Modal dialog that asks for a new language name and, optionally, an existing language to copy
 * texts from. The constructor fills the copy-from list with a placeholder item followed by the
 * given languages, which it also records in a set. Each text change re-checks that OK is enabled
 * only for a non-empty name that is not already in that set. Callers read NewLanguageName and
 * OptionalCopyFromExisting after the dialog closes.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    public class AddLanguageDlg : Form
    {
        /// <summary>
        /// Placeholder first entry. It is not a string, so OptionalCopyFromExisting returns null
        /// while it is selected.
        /// </summary>
        private class NoCopyFromItem
        {
            public override string ToString()
            {
                return Resources.Strings.NoTextsCopy;
            }
        }

        public AddLanguageDlg( IEnumerable<string> existingLanguages )
        {
            InitializeComponent();
            _copyFrom.Items.Add( new NoCopyFromItem() );
            foreach( string language in existingLanguages )
            {
                _copyFrom.Items.Add( language );
                _existingLanguages.Add( language );
            }

            // Selects the placeholder, so no copy source is chosen by default.
            _copyFrom.SelectedIndex = 0;
            Utilities.AddCulturesToAutoCompletion( _language );
            UpdateButtonStates();
        }

        public string NewLanguageName
        {
            get { return _language.Text; }
        }

        public string OptionalCopyFromExisting
        {
            get { return _copyFrom.SelectedItem as string; }
        }

        private readonly HashSet<string> _existingLanguages =
            new HashSet<string>();

        private void _language_TextChanged( object sender, System.EventArgs e )
        {
            UpdateButtonStates();
        }

        private void UpdateButtonStates()
        {
            // The HashSet uses the default case-sensitive string comparer, so a name that differs
            // from an existing one only in case is accepted.
            _ok.Enabled = ( 0 != _language.Text.Length ) && !_existingLanguages.Contains( _language.Text );
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private Button _ok;
        private Button _cancel;
        private TextBox _language;
        private Label label1;
        private ComboBox _copyFrom;
        private Label label2;

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager( typeof( AddLanguageDlg ) );
            this._ok = new Button();
            this._cancel = new Button();
            this._language = new TextBox();
            this.label1 = new Label();
            this._copyFrom = new ComboBox();
            this.label2 = new Label();
            this.SuspendLayout();
            // 
            // _ok
            // 
            resources.ApplyResources( this._ok, "_ok" );
            this._ok.DialogResult = DialogResult.OK;
            this._ok.Name = "_ok";
            this._ok.UseVisualStyleBackColor = true;
            // 
            // _cancel
            // 
            resources.ApplyResources( this._cancel, "_cancel" );
            this._cancel.DialogResult = DialogResult.Cancel;
            this._cancel.Name = "_cancel";
            this._cancel.UseVisualStyleBackColor = true;
            // 
            // _language
            // 
            resources.ApplyResources( this._language, "_language" );
            this._language.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this._language.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this._language.Name = "_language";
            this._language.TextChanged += new System.EventHandler( this._language_TextChanged );
            // 
            // label1
            // 
            resources.ApplyResources( this.label1, "label1" );
            this.label1.Name = "label1";
            // 
            // _copyFrom
            // 
            resources.ApplyResources( this._copyFrom, "_copyFrom" );
            this._copyFrom.DropDownStyle = ComboBoxStyle.DropDownList;
            this._copyFrom.FormattingEnabled = true;
            this._copyFrom.Name = "_copyFrom";
            // 
            // label2
            // 
            resources.ApplyResources( this.label2, "label2" );
            this.label2.Name = "label2";
            // 
            // AddLanguageDlg
            // 
            this.AcceptButton = this._ok;
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this._cancel;
            this.Controls.Add( this.label2 );
            this.Controls.Add( this._copyFrom );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this._language );
            this.Controls.Add( this._cancel );
            this.Controls.Add( this._ok );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddLanguageDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion
    }
}
