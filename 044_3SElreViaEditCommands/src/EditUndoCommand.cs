using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.EditCommands
{
	/// <summary>
	/// Represents a command which is able to execute an Undo.
	/// </summary>
	[TypeGuidAttribute("{9ECCAF22-3293-4165-943E-88C2C40B4A58}")]
	[AssociatedOnlineHelpTopicAttribute("core.editCommands.undoredo.chm::/Undo.htm")]
	public class EditUndoCommand : IStandardCommand
	{
        #region ICommand Members

        public void AddedToUI()
        {
            //do nothing
        }

        public void RemovedFromUI()
        {
            //do nothing
        }

        /// <summary>
        /// The Guid of this type.  Retrieved from the TypeGuidAttribute that was set on this type.
        /// </summary>
        public static Guid Guid
        {
            get
            {
                // Reads the GUID from the attribute on every access. If the TypeGuidAttribute is
                // removed, indexing the empty array throws IndexOutOfRangeException.
                return ((TypeGuidAttribute)typeof(EditUndoCommand).GetCustomAttributes(
                    typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }

        #endregion  //ICommand Members

        #region IBatchExecute Members

        /// <summary>
        /// The command part of the batch command line associated with this command.
		/// Hard coded to "edit undo", because it must not be influenced by trafos.
        /// </summary>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// The same array instance is returned on every call to BatchCommand, so callers must not
        /// modify its elements.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = { "edit", "undo" };
        #endregion //IBatchExecute Members

        #region ICommand Members

        /// <summary>
        /// The Guid of the category, to which this command belongs.
        /// </summary>
        public Guid Category
        {
            get { return EditUndoRedoCommandCategory.Guid; }
        }

        /// <summary>
        /// Returns the description of this command.
        /// </summary>
        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditUndoDescription"); }
        }

        /// <summary>
        /// Returns whether the command is enabled and can therefore be executed.
        /// </summary>
        public bool Enabled
        {
            get 
            {
                // Non-null only when a focused text box or syntax editor handles undo itself. Null
                // hands the decision to the active view.
                object oEditor = StandardCommandHelper.GetFocusedTextEditorIfHandlesCmdDirectly(Guid);
                if (oEditor != null)
                {
                    System.Windows.Forms.TextBoxBase textbox = oEditor as System.Windows.Forms.TextBoxBase;
                    if (textbox != null) {
                        // handle as standard text control
                        return textbox.CanUndo;
                    }
                    else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl") {
                        return (bool)oEditor.GetType().GetProperty("CanUndo").GetGetMethod().Invoke(oEditor, null);
                    }
                }
                // This path is enabled only while focus lies inside the active view.
                return StandardCommandHelper.IsEnabled(Guid);
            }
        }

        /// <summary>
        /// Executes the standard command with the specified batch command arguments.
        /// </summary>
        /// <param name="arguments">The batch command arguments.</param>
        public void ExecuteBatch(string[] arguments)
        {
            object oEditor = StandardCommandHelper.GetFocusedTextEditorIfHandlesCmdDirectly(Guid);
            if (oEditor != null)
            {
                System.Windows.Forms.TextBoxBase textbox = oEditor as System.Windows.Forms.TextBoxBase;
                if (textbox != null)
                {
                    // handle as standard text control
                    textbox.Undo();
                    // Return here so the active view does not undo a second time.
                    return;
                }
                else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl") {
                    oEditor.GetType().GetMethod("Undo").Invoke(oEditor, null);
                    return;
                }
            }
            // Non-empty arguments are rejected only on this view path. The direct editor paths
            // above ignore them.
            StandardCommandHelper.ExecuteBatch(Guid, BatchCommand, arguments);
        }

        /// <summary>
        /// Returns the image, which should be used for tool bar buttons.
        /// </summary>
        public System.Drawing.Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Returns the name of this command.
        /// </summary>
        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditUndoName"); }
        }

        /// <summary>
        /// Returns the image, which should be used for tool bar buttons.
        /// </summary>
        public System.Drawing.Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.EditCommands.Resources.EditUndo.ico"); }
        }

        /// <summary>
        /// Returns the tool tip text, which should be displayed.
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Returns true if this command should be visible to the UI.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            // Undo shows in menus and tool bars but never in context menus.
            return !bContextMenu;
        }

        /// <summary>
        /// Creates an array of arguments for a batch command line, which must reflect the command instance unambiguously.
        /// </summary>
        /// <returns> Returns the array of arguments.</returns>
        public string[] CreateBatchArguments()
        {
            // No arguments, so the full batch line is exactly "edit undo".
            return new string[0];
        }

        #endregion
    }
}
