using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using PELTELOR.VisualStylesEditor.Properties;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Common;

namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a menu / toolbar command for saving the currently used visual style.
    /// </summary>
    [TypeGuid("{76F53F68-736D-4395-B6D5-F658C519567A}")]
    public class FileSaveAsCommand : ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.FileSaveAs_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.FileSaveAs_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public System.Drawing.Icon OptionalIcon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Provides an optional shortcut according to ICommand
        /// </summary>
        public ICommandShortcut OptionalShortcut
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Tells whether this command is currently enabled. VisualStylesEditor's "Save As"-command is enabled when
        /// the content of a style has been visualized.
        /// </summary>
        public bool Enabled (MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException ("form"); 

            // Keeps the command disabled whenever Execute's assertion would fail.
            return form.StyleControlAndModel != null;
        }

        /// <summary>
        /// Provides an optional group according to ICommand
        /// </summary>
        public ICommandGroup Group
        {
            get
            {
                return FileCommandGroup.Singleton;
            }
        }

        /// <summary>
        /// Provides the ordinal according to ICommand
        /// </summary>
        public int Ordinal
        {
            get
            {
                return 30200;
            }
        }

        /// <summary>
        /// Provides the command handling in case, the command is activated (from the menu or the tool bar).
        /// </summary>
        /// <param name="form"></param>
        public void Execute (MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException ("form");
            Debug.Assert (form.StyleControlAndModel != null, "form.StyleControlAndModel != null");

            SaveFileDialog dlg = new SaveFileDialog ();

            dlg.DefaultExt = "visustyle.xml";
            dlg.SupportMultiDottedExtensions = true;
            dlg.Filter = Resources.FileDlgFilter;
            dlg.Title = Resources.FileSaveAs_Title;
            // The dialog starts on the style's current path.
            dlg.FileName = form.StyleControlAndModel.Path;

            // Fixed key for this dialog's stored state, separate from the Open dialog's key.
            Guid guidDlgKey = new Guid ("{22BA4D9B-E73C-40f0-8C88-CDF32D5D4510}");
            FileDialogHelper.RestoreState (dlg, guidDlgKey);
            if (dlg.ShowDialog (form) == DialogResult.OK)
            {
                // Cleaned before saving, e.g. "a.visustyle.visustyle.xml" is saved as
                // "a.visustyle.xml"; the dialog's stored state is not affected by this.
                string fileName = PreventMultipleVisuStyleExtensions (dlg.FileName);

                FileDialogHelper.StoreState (dlg, guidDlgKey);

                // The path enters the recent-files list only when SaveAs reports success.
                if (form.StyleControlAndModel.SaveAs (fileName))
                    FileCommandHelper.AddPickListItem (form, fileName);

                // Runs whether or not SaveAs succeeded.
                form.UpdateCaption ();
            }
        }


        /// <summary>
        /// Omit unnecessary file extensions ".visustyle".
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static string PreventMultipleVisuStyleExtensions(string fileName)
        {
            Debug.Assert (fileName != null, "fileName != null");
            
            // The lazy prefix finds the first place where ".visustyle" repeats two or more times
            // directly before ".xml"; group 1 keeps one capture per repetition. Matching is
            // case-sensitive.
            Regex reVisuStyle = new Regex(@".*?(\.visustyle){2,}\.xml");
            Match m = reVisuStyle.Match(fileName);
            if (m.Success && (m.Groups.Count > 1))
            {
                // Removes captures from the last down to the second so earlier indices stay valid;
                // capture 0 is kept. Example: "a.visustyle.visustyle.visustyle.xml" has captures
                // at 1, 11 and 21; removing 21 and then 11 gives "a.visustyle.xml".
                for (int i = m.Groups[1].Captures.Count - 1; i >= 1; --i)
                {
                    fileName = fileName.Remove (
                        m.Groups[1].Captures[i].Index, m.Groups[1].Captures[i].Length);
                }
            }
            return fileName;
        }
    }
}
