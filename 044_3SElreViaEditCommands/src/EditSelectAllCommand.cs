/*
 * Implements Select All in the clipboard category, also runnable as the batch command "edit
 * selectall". A focused text box or syntax editor that handles the command itself selects its
 * whole content. Otherwise the active view receives the command through StandardCommandHelper. No
 * icon is supplied, so toolbars and menus get null for both icon sizes.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.EditCommands
{
	[TypeGuidAttribute("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}")]
	[AssociatedOnlineHelpTopicAttribute("core.editCommands.clipboard.chm::/select_all.htm")]
    public class EditSelectAllCommand : IStandardCommand
    {
        #region ICommand Members

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// Read from the TypeGuidAttribute each call; the helper uses it to ask the view.
        /// </summary>
        public static Guid Guid
        {
            get
            {
                return ((TypeGuidAttribute)typeof(EditSelectAllCommand).GetCustomAttributes(
                    typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }

        /// <summary>
        /// Empty, since the batch form takes no arguments.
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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditSelectAllDescription"); }
        }

        /// <summary>
        /// Unlike the other clipboard commands, context-menu visibility follows this command's own
        /// Enabled rather than the whole category.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            if (!bContextMenu) return true;
            return Enabled;
        }

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditSelectAllName"); }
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
                        // A focused text box always enables Select All, even when it holds no
                        // text.
                        return true;
                    }
                    else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
                    {
                        // CanSelectAll is read from the syntax editor by reflection and must be a
                        // public bool property.
                        return (bool)oEditor.GetType().GetProperty("CanSelectAll").GetGetMethod().Invoke(oEditor, null);
                    }
                }
                // With no text control in charge, the active view decides, provided it has focus.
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
                    // Selects the box's entire text.
                    textbox.SelectAll();
                    return;
                }
                else if (oEditor.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl")
                {
                    // Invokes the editor's public SelectAll by name.
                    oEditor.GetType().GetMethod("SelectAll").Invoke(oEditor, null);
                    return;
                }
            }
            StandardCommandHelper.ExecuteBatch(Guid, BatchCommand, arguments);
        }

        public System.Drawing.Icon SmallIcon
        {
            // Null here also makes LargeIcon null, because LargeIcon returns SmallIcon.
            get { return null; }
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
        /// A single word, so the batch line is "edit selectall".
        /// </summary>
        private static readonly string[] BATCH_COMMAND = { "edit", "selectall" };

        #endregion //IBatchExecute Members

    }
}
