// Part of the stand-in for the platform: a cell editor that picks a file in an open-file dialog
// (part 027's library mapping, part 121's style images).
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class FileTreeTableViewEditor : ITreeTableViewEditor
    {
        private readonly string _stFilter;
        private readonly string _stTitle;

        public FileTreeTableViewEditor(string stFilter, string stTitle)
        {
            _stFilter = stFilter;
            _stTitle = stTitle;
        }

        /// <summary>The guid names the folder that the dialog remembers; the stand-in remembers none.</summary>
        public FileTreeTableViewEditor(string stFilter, string stTitle, Guid lastFolderGuid)
            : this(stFilter, stTitle)
        {
        }

        /// <summary>A text box with the path the user picks in the dialog, which completes the edit; a cancelled dialog
        /// ends the edit without a value (null).</summary>
        public virtual Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            object value = node.CellValues[nColumnIndex];
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = _stFilter;
                dialog.Title = _stTitle;
                dialog.FileName = value == null ? string.Empty : value.ToString();
                if (dialog.ShowDialog() != DialogResult.OK)
                    return null;
                bEditComplete = true;
                return new TextBox { Text = dialog.FileName };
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
