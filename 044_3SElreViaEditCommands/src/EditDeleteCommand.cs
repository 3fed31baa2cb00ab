/*
 * Implements the Delete command of the clipboard category, which removes the current selection and
 * can run as the batch command "edit delete". Like the other edit commands, it hands the work to a
 * focused text box, to the syntax editor by reflection, or to the active view through
 * StandardCommandHelper. In the text box case nothing passes through the clipboard; the selection
 * is simply replaced with an empty string.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.EditCommands
{
	[TypeGuidAttribute("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}")]
	[AssociatedOnlineHelpTopicAttribute("core.editCommands.clipboard.chm::/delete_command.htm")]
    public class EditDeleteCommand : IStandardCommand
    {
        #region ICommand Members

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// Read from the TypeGuidAttribute on the class; index 0 depends on that attribute staying
        /// declared.
        /// </summary>
        public static Guid Guid
        {
            get
            {
                return ((TypeGuidAttribute)typeof(EditDeleteCommand).GetCustomAttributes(
                    typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }

        /// <summary>
        /// No batch arguments exist for Delete; a non-empty array would be rejected by the helper.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditDeleteDescription"); }
        }

        /// <summary>
        /// In a context menu the item shows only if some clipboard-category command is enabled.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            if (!bContextMenu) return true;
            return StandardCommandHelper.AnyEnabled();
        }

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditDeleteName"); }
        }

        public bool Enabled
        {
            get
            {
                // Null when no focused text control should handle Delete itself, which sends the
                // decision to the view.
                object oEditor = StandardCommandHelper.GetFocusedTextEditorIfHandlesCmdDirectly(Guid);
                if (oEditor != null)
                {
                    System.Windows.Forms.TextBoxBase textbox = oEditor as System.Windows.Forms.TextBoxBase;
                    if (textbox != null)
                    {
                        // Enabled by any non-empty selection, whether or not the box is read-only.
                        return (textbox.SelectionLength > 0);
                    }
                    else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
                    {
                        // CanDelete is read by reflection from the syntax editor and cast to bool.
                        return (bool)oEditor.GetType().GetProperty("CanDelete").GetGetMethod().Invoke(oEditor, null);
                    }
                }
                return StandardCommandHelper.IsEnabled(Guid);
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            object oEditor = StandardCommandHelper.GetFocusedTextEditorIfHandlesCmdDirectly(Guid);
            if (oEditor != null)
            {
                System.Windows.Forms.TextBoxBase textbox = oEditor as System.Windows.Forms.TextBoxBase;
                if (textbox != null)
                {
                    // Assigning an empty string removes the selection: "hello" with "ll" selected
                    // becomes "heo". A read-only box is left unchanged, and the method still
                    // returns without consulting the view.
                    if (!textbox.ReadOnly)
                        textbox.SelectedText = string.Empty;
                    return;
                }
                else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
                {
                    // Calls the editor's public parameterless Delete by name; a missing method
                    // makes GetMethod return null and Invoke throw.
                    oEditor.GetType().GetMethod("Delete").Invoke(oEditor, null);
                    return;
                }
            }
            // Fallback to the active view, which must contain focus for anything to happen.
            StandardCommandHelper.ExecuteBatch(Guid, BatchCommand, arguments);
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.EditCommands.Resources.EditDelete.ico"); }
        }
        #endregion

        #region IStandardCommand Members

        public Guid Category
        {
            get { return EditClipboardCommandCategory.Guid; }
        }

        #endregion

        #region IBatchExecute Members

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        private static readonly string[] BATCH_COMMAND = { "edit", "delete" };

        #endregion //IBatchExecute Members

    }
}
