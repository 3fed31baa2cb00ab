using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.EditCommands
{
	/// <summary>
	/// Represents a command which is able to execute a Redo.
	/// </summary>
	[TypeGuidAttribute("{871B29A1-9E9F-47f9-A5CE-D56C40976743}")]
	[AssociatedOnlineHelpTopicAttribute("core.editCommands.undoredo.chm::/redo.htm")]
	public class EditRedoCommand : IStandardCommand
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
                // Read from the attribute on each access. Removing the attribute makes the index
                // throw.
                return ((TypeGuidAttribute)typeof(EditRedoCommand).GetCustomAttributes(
                    typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }

        #endregion  //ICommand Members

        #region IBatchExecute Members

        /// <summary>
        /// The command part of the batch command line associated with this command.
		/// Hard coded to "edit redo", because it must not be influenced by trafos.
        /// </summary>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// The same array is returned on every call, so callers must not change its elements.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = { "edit", "redo" };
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditRedoDescription"); }
        }

        /// <summary>
        /// Returns whether the command is enabled and can therefore be executed.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Unlike undo, a focused text box gets no direct handling here. Redo state for it
                // then comes from the active view.
                object oEditor = StandardCommandHelper.GetFocusedTextEditorIfHandlesCmdDirectly(Guid);
                if (oEditor != null)
                {
                    // Matched by full type name and called through reflection. If CanRedo is
                    // renamed on the editor, GetProperty returns null and this getter throws.
                    if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl") { 
                        return (bool)oEditor.GetType().GetProperty("CanRedo").GetGetMethod().Invoke(oEditor, null);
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
            // A focused text box also falls through to the view. Only the syntax editor is redone
            // directly.
            object oEditor = StandardCommandHelper.GetFocusedTextEditorIfHandlesCmdDirectly(Guid);
            if (oEditor != null) {
                if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl") {
                    oEditor.GetType().GetMethod("Redo").Invoke(oEditor, null);
                    // Return here so the view does not redo a second time.
                    return;
                }
            }
            // Arguments are validated only on this path, and any argument throws.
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditRedoName"); }
        }

        /// <summary>
        /// Returns the image, which should be used for tool bar buttons.
        /// </summary>
        public System.Drawing.Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.EditCommands.Resources.EditRedo.ico"); }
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
            // Redo shows in menus and tool bars but never in context menus.
            return !bContextMenu;
        }

        /// <summary>
        /// Creates an array of arguments for a batch command line, which must reflect the command instance unambiguously.
        /// </summary>
        /// <returns> Returns the array of arguments.</returns>
        public string[] CreateBatchArguments()
        {
            // No arguments, so the batch line is exactly "edit redo".
            return new string[0];
        }

        #endregion
    }
}
