/*
 * Dialog that asks for a new name for a language and enables OK only when the typed name is
 * usable; the caller reads NewName after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    public partial class RenameLanguageDlg : Form
    {
        HashSet<string> _existingLanguages;
        string _previousName;
        
        public RenameLanguageDlg( string currentName, IEnumerable<string> existingLanguages )
        {
            InitializeComponent();
            _existingLanguages = new HashSet<string>( existingLanguages );
            _previousName = currentName;

            Utilities.AddCulturesToAutoCompletion( _language );

            _lbl.Text = string.Format( PELTELOR.ElreVia.VisualStyles.Resources.Strings.RenameLanguagePattern, currentName );
            // Sets the initial OK state for the text box's starting content, since TextChanged has
            // not fired yet.
            UpdateControlStates();
        }

        void UpdateControlStates()
        {
            // OK needs non-empty text that is neither an existing language nor the current name;
            // with current "de" and existing {"en","fr"}, typing "fr" or "de" disables it and "it"
            // enables it. Names are matched with the set's default case-sensitive comparison.
            _ok.Enabled = _language.Text != string.Empty && !_existingLanguages.Contains( _language.Text ) && _language.Text != _previousName;
        }

        public string NewName
        {
            get
            {
                return _language.Text;
            }
        }

        private void _language_TextChanged( object sender, EventArgs e )
        {
            UpdateControlStates();
        }
    }
}
