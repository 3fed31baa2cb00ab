/*
 * Opens and closes visual styles on the main form and records opened paths in the recent-files
 * pick list. OpenFile loads a file into form.StyleControlAndModel under a wait cursor and then
 * adds the path to the pick list. CloseCurrentStyle clears the model, first asking about unsaved
 * changes; a false result means the current style stays loaded.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;


namespace PELTELOR.VisualStylesEditor.Commands
{
    static class FileCommandHelper
    {
        internal static void OpenFile(MainForm form, string filePath)
        {
            Debug.Assert(form != null, "form != null");
            Debug.Assert(filePath != null, "filePath != null");

            try
            {
                form.Cursor = Cursors.WaitCursor;

                form.StyleControlAndModel = ControlAndModel.LoadFromFile(filePath);
                AddPickListItem(form, filePath);
            }
            catch (Exception ex)
            {
                // A file that exists but fails to load is reported, and the user may open it with
                // Process.Start; the exception is then swallowed. Any other failure is rethrown.
                if (File.Exists(filePath))
                {
                    string prompt = string.Format(Properties.Resources.OpeningFileFailedPrompt,
                        Path.GetFileName(filePath), ex.Message);

                    if (PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Prompt(prompt, PromptChoice.YesNo, PromptResult.Yes) == PromptResult.Yes)
                        System.Diagnostics.Process.Start(filePath);
                    return;
                }
                throw;
            }
            finally
            {
                // Runs on success, on the early return and on the rethrow, so the wait cursor is
                // always reset.
                form.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Closes the currently used visual style (in case any).
        /// </summary>
        /// <param name="form"></param>
        internal static bool CloseCurrentStyle(MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException ("form");

            if (form.StyleControlAndModel == null)
                return true;

            // A style with no changes is dropped without a prompt.
            if (!form.StyleControlAndModel.Modified)
            {
                form.StyleControlAndModel = null;
                return true;
            }

            // Yes is the default choice.
            PromptResult pr = PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Prompt (Properties.Resources.StyleUnsavedChanges, PromptChoice.YesNoCancel, PromptResult.Yes);
            switch (pr)
            {
                case PromptResult.Yes:
                    // If the save fails, the style stays open and false stops the caller's open or
                    // new action.
                    if (!form.StyleControlAndModel.Save ())
                        return false;
                    form.StyleControlAndModel = null;
                    return true;
                case PromptResult.No:
                    form.StyleControlAndModel = null;
                    return true;
                case PromptResult.Cancel:
                // Cancel and any unexpected result keep the style loaded.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds an item to the picklist.
        /// </summary>
        /// <param name="form"></param>
        /// <param name="path"></param>
        internal static void AddPickListItem (MainForm form, string path)
        {
            Debug.Assert (form != null, "form != null");
            Debug.Assert (path != null, "path != null");

            OptionsHelper.AddPickListItem (path);
            // The menu is rebuilt so the pick list shows the new path.
            form.RebuildMenu ();
        }
    }
}
