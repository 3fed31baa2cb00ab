/*
 * Implements the Paste command of the clipboard category, also runnable as the batch command "edit
 * paste". Enabled and ExecuteBatch first ask StandardCommandHelper for a focused text control that
 * should handle Paste directly. A plain text box uses TextBoxBase.Paste, the syntax editor is
 * driven by reflection, and anything else goes to the active view through the helper.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.EditCommands
{
	/// <summary>
	/// Represents a command which is able to execute a Paste.
	/// </summary>
	[TypeGuidAttribute("{73A7678B-2707-44f6-963B-8A4B3C05A331}")]
	[AssociatedOnlineHelpTopicAttribute("core.editCommands.clipboard.chm::/Paste.htm")]
	public class EditPasteCommand : IStandardCommand
    {
        #region ICommand Members

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// Looked up from the TypeGuidAttribute each time; the same value identifies the command to
        /// the helper and the view.
        /// </summary>
        public static Guid Guid
        {
            get
            {
                return ((TypeGuidAttribute)typeof(EditPasteCommand).GetCustomAttributes(
                    typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }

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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditPasteDescription"); }
        }

        /// <summary>
        /// In context menus Paste is visible only while at least one clipboard-category command is
        /// enabled.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            if (!bContextMenu) return true;
            return StandardCommandHelper.AnyEnabled();
        }

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditPasteName"); }
        }

        public bool Enabled
        {
            get
            {
                object oEditor = StandardCommandHelper.GetFocusedTextEditorIfHandlesCmdDirectly(Guid);
                if (oEditor != null)
                {
                    System.Windows.Forms.TextBoxBase textbox = oEditor as System.Windows.Forms.TextBoxBase;
                    if (textbox != null)
                    {
                        // A focused text box always enables Paste; the clipboard's content is not
                        // checked here.
                        return true;
                    }
                    else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
                    {
                        // Reflection by name: the syntax editor must expose a public CanPaste
                        // property returning bool, or the cast or call fails at runtime.
                        return (bool)oEditor.GetType().GetProperty("CanPaste").GetGetMethod().Invoke(oEditor, null);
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
                    // Inserts clipboard text at the caret, replacing any selection.
                    textbox.Paste();
                    return;
                }
                else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
                {
                    // GetMethod("Paste") finds a public method by name alone, so an overloaded
                    // Paste on the editor would make the lookup ambiguous and throw.
                    oEditor.GetType().GetMethod("Paste").Invoke(oEditor, null);
                    return;
                }
            }
            // Reached only when no text control took the command; the active view receives it only
            // if it holds focus.
            StandardCommandHelper.ExecuteBatch(Guid, BatchCommand, arguments);
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.EditCommands.Resources.EditPaste.ico"); }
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

        /// <summary>
        /// Fixed words naming the command on a batch command line.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = { "edit", "paste" };

        #endregion //IBatchExecute Members

    }
}
