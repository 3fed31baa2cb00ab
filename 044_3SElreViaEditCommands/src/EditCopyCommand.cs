/*
 * Implements the Copy command, shown in menus, toolbars and context menus and also runnable as the
 * batch command "edit copy". Enabled and ExecuteBatch make the same three-way choice.
 * StandardCommandHelper may hand back a focused text control that should take the command itself.
 * A plain text box is then served through its own members, and the syntax editor through
 * reflection. Otherwise the request goes to the active view through the helper.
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
	/// Represents a command which performs a copy operation.
	/// </summary>
	[TypeGuidAttribute("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}")]
	[AssociatedOnlineHelpTopicAttribute("core.editCommands.clipboard.chm::/copy.htm")]
	public class EditCopyCommand : IStandardCommand
	{
		#region ICommand Members

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// Read from this class's TypeGuidAttribute on every access; index 0 relies on the
        /// attribute declared on the class.
        /// </summary>
        public static Guid Guid
        {
            get
            {
                return ((TypeGuidAttribute)typeof(EditCopyCommand).GetCustomAttributes(
                    typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }

        /// <summary>
        /// Always empty, because the helper's ExecuteBatch rejects any non-empty argument array.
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditCopyDescription"); }
        }

        /// <summary>
        /// Outside a context menu the command is always visible. Inside one it shows only while
        /// some clipboard-category command is enabled, so the group appears or vanishes together.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            if (!bContextMenu) return true;
            return StandardCommandHelper.AnyEnabled();
        }

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditCopyName"); }
        }

		public bool Enabled
		{
			get 
			{
                // Null unless a focused text box or syntax editor should handle Copy itself.
                object oEditor = StandardCommandHelper.GetFocusedTextEditorIfHandlesCmdDirectly(Guid);
                if (oEditor != null)
                {
                    System.Windows.Forms.TextBoxBase textbox = oEditor as System.Windows.Forms.TextBoxBase;
                    if (textbox != null)
                    {
                        // Copy needs a selection. With two characters selected, SelectionLength is
                        // 2 and the command is enabled; with nothing selected it is disabled.
                        return (textbox.SelectionLength > 0);
                    }
                    else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
                    {
                        // The syntax editor is reached by property name. If CanCopy is missing,
                        // GetProperty returns null and this line throws.
                        return (bool)oEditor.GetType().GetProperty("CanCopy").GetGetMethod().Invoke(oEditor, null);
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
                    // edit control
                    textbox.Copy();
                    return;
                }
                else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
                {
                    // syntax edit control
                    oEditor.GetType().GetMethod("Copy").Invoke(oEditor, null);
                    return;
                }
            }
            // Reached only when no text control took the command. The helper checks the arguments
            // and passes the command to the focused active view.
            StandardCommandHelper.ExecuteBatch(Guid, BatchCommand, arguments);
		}

        public System.Drawing.Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.EditCommands.Resources.EditCopy.ico"); }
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

        private static readonly string[] BATCH_COMMAND = { "edit", "copy" };

        #endregion //IBatchExecute Members
    }
}
