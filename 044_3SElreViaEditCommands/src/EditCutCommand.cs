using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.EditCommands
{
	/// <summary>
	/// Represents a command which is able to execute an Cut.
	/// </summary>
	[TypeGuidAttribute("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}")]
	[AssociatedOnlineHelpTopicAttribute("core.editCommands.clipboard.chm::/Cut.htm")]
	public class EditCutCommand : IStandardCommand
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
                // throw IndexOutOfRangeException.
                return ((TypeGuidAttribute)typeof(EditCutCommand).GetCustomAttributes(
                    typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }

        #endregion  //ICommand Members

        #region IBatchExecute Members

        /// <summary>
        /// The command part of the batch command line associated with this command.
		/// Hard coded to "edit cut", because it must not be influenced by trafos.
        /// </summary>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// The same array instance is shared by every call, so callers must not modify it.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = { "edit", "cut" };
        #endregion //IBatchExecute Members

        #region ICommand Members

        /// <summary>
        /// The Guid of the category, to which this command belongs.
        /// </summary>
        public Guid Category
        {
            get { return EditClipboardCommandCategory.Guid; }
        }

        /// <summary>
        /// Returns the description of this command.
        /// </summary>
        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditCutDescription"); }
        }

        /// <summary>
        /// Returns whether the command is enabled and can therefore be executed.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Non-null only when the focused editor handles cut itself. Null means the active
                // view decides.
                object oEditor = StandardCommandHelper.GetFocusedTextEditorIfHandlesCmdDirectly(Guid);
                if (oEditor != null)
                {
                    System.Windows.Forms.TextBoxBase textbox = oEditor as System.Windows.Forms.TextBoxBase;
                    if (textbox != null)
                    {
                        // standard textbox
                        return (textbox.SelectionLength > 0);
                    }
                    else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
                    {
                        // Looked up by name through reflection. If CanCut is renamed on the
                        // editor, GetProperty returns null and this getter throws.
                        return (bool)oEditor.GetType().GetProperty("CanCut").GetGetMethod().Invoke(oEditor, null);
                    }
                }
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
                    // edit control
                    textbox.Cut();
                    // Return here so the view does not also receive the cut.
                    return;
                }
                else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
                {
                    // syntax edit control
                    oEditor.GetType().GetMethod("Cut").Invoke(oEditor, null);
                    return;
                }
            }
            // Any non-empty arguments throw, but only on this view path.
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditCutName"); }
        }

        /// <summary>
        /// Returns the image, which should be used for tool bar buttons.
        /// </summary>
        public System.Drawing.Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.EditCommands.Resources.EditCut.ico"); }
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
            if (!bContextMenu) return true;
            // In a context menu, cut stays visible while any clipboard-category command is
            // enabled, even if cut itself is not. Example: a syntax editor reporting CanCopy true
            // and CanCut false shows cut disabled next to copy.
            return StandardCommandHelper.AnyEnabled();
        }

        /// <summary>
        /// Creates an array of arguments for a batch command line, which must reflect the command instance unambiguously.
        /// </summary>
        /// <returns> Returns the array of arguments.</returns>
        public string[] CreateBatchArguments()
        {
            // No arguments, so the batch line is exactly "edit cut".
            return new string[0];
        }

        #endregion
	
    }
}
