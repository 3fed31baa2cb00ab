// Part of the stand-in for the platform: a cell editor that picks a folder in a folder dialog
// (part 128's target directories).
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class FolderTreeTableViewEditor : ITreeTableViewEditor
    {
        private readonly string _stDescription;
        private readonly bool _bShowNewFolderButton;

        public FolderTreeTableViewEditor(string stDescription, bool bShowNewFolderButton)
        {
            _stDescription = stDescription;
            _bShowNewFolderButton = bShowNewFolderButton;
        }

        /// <summary>A text box with the folder the user picks in the dialog, which completes the edit; a cancelled dialog
        /// ends the edit without a value (null).</summary>
        public virtual Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            object value = node.CellValues[nColumnIndex];
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = _stDescription;
                dialog.ShowNewFolderButton = _bShowNewFolderButton;
                dialog.SelectedPath = value == null ? string.Empty : value.ToString();
                if (dialog.ShowDialog() != DialogResult.OK)
                    return null;
                bEditComplete = true;
                return new TextBox { Text = dialog.SelectedPath };
            }
        }

        public virtual object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return control.Text;
        }

        public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }
    }
}
