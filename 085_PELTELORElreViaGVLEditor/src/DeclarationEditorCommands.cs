/*
 * Defines a command category and three editor commands that act on the persistent variable list
 * shown in the focused GVL editor. Each command is visible only when Common.ExtendedPersistent
 * holds, and finds its target again through Common.FocusedGVLEditor when run. Save and restore are
 * enabled only while the editor's online state names an application, and clearing only while it
 * does not, so the two groups are never enabled together for the same editor. All three accept no
 * batch arguments and do nothing when no editor is focused or the object is not an
 * IPersistentGVLObject2.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.GVLEditor
{
    #region GVLCommandCategory
    /// <summary>
    /// Groups the commands below: each returns TheGuid as its Category, and the same value appears
    /// in this type's TypeGuid attribute.
    /// </summary>
    [TypeGuid("{A5AF936C-AEB4-4467-AD07-A8F333E08490}")]
    class GVLCommands : ICommandCategory
    {
        internal static Guid TheGuid = new Guid("{A5AF936C-AEB4-4467-AD07-A8F333E08490}");

        #region ICategory Members

        public string Text
        {
            get
            {
                // The category text and description are looked up in the Strings resources on
                // every access.
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_PersistentCategory");
            }
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_PersistentDescription");
            }
        }
        #endregion
    }
    #endregion

    #region SaveFlashValuesCommand
    [TypeGuid("{88B99E55-2D0D-4385-8329-104DA9403895}")]
    public class SaveActualValues : IStandardCommand
    {
        /// <summary>
        /// Words under which the command is invoked in batch mode; they are also passed to
        /// BatchTooManyArgumentsException when arguments are rejected.
        /// </summary>
        static readonly string[] BATCH_COMMAND = new string[] { "Save", "acutal", "values" };
        #region IStandardCommand Members

        /// <summary>
        /// Produces no arguments, matching ExecuteBatch, which throws for any non-empty argument
        /// array.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public void AddedToUI() { }

        public void RemovedFromUI() { }

        public Guid Category
        {
            get { return GVLCommands.TheGuid; }
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_Save_Name");
            }
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_Save_Desc");
            }
        }

        public string ToolTipText
        {
            get { return Description; }
        }

        /// <summary>
        /// No icon; LargeIcon forwards here, so both are null.
        /// </summary>
        public System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public bool Enabled
        {
            get
            {
                GVLEditor gvlEditor = Common.FocusedGVLEditor;
                if (gvlEditor == null)
                    return false; // No view is focused

                // Enabled only when online: a non-empty OnlineApplication GUID means the editor's
                // online state refers to an application, and Guid.Empty means it does not.
                return gvlEditor.OnlineState.OnlineApplication != Guid.Empty;
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            // Visibility follows the loaded object's ExtendedPersistent answer, apart from the
            // online state that governs Enabled, so the command can be shown yet disabled.
            return Common.ExtendedPersistent;
        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            // Expects exactly zero arguments; for example, a one-element array throws with count 1
            // and expected 0.
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);


            GVLEditor gvlEditor = Common.FocusedGVLEditor;
            if (gvlEditor == null)
                return; // No view is focused

            // Saving only reads the object, so the read view is enough; restore and clear below
            // ask for the object to modify.
            IMetaObject placeholder = gvlEditor.GetObjectToRead();
            if (placeholder == null)
                return;

            if (placeholder.Object is IPersistentGVLObject2)
            {
                IPersistentGVLObject2 gvl = placeholder.Object as IPersistentGVLObject2;

                const int ERROR = -1;
                const int CANCEL = 1;
                // The result is an int code: -1 reports an error and stops, 1 reports a cancel as
                // information, and any other value, such as 0, finishes without a message.
                int result = gvl.SaveActualValues();
                string sMessage = string.Empty;
                if (result == ERROR)
                {
                    sMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrMes_Save_Failed");
                    SystemInstances.Engine.MessageService.Error(sMessage);
                    return;
                }
                else if (result == CANCEL)
                {
                    sMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrMess_Save_Cancelled");
                    SystemInstances.Engine.MessageService.Information(sMessage);
                }

            }
        }

        #endregion
    }
    #endregion

    #region RestoreValuesCommand
    [TypeGuid("{9FBE59CA-5228-4342-9118-B73CBB065EA4}")]
    public class RestoreValues : IStandardCommand
    {
        /// <summary>
        /// Batch words for this command; like the others, it takes no arguments after them.
        /// </summary>
        static readonly string[] BATCH_COMMAND = new string[] { "Restore", "values" };

        #region IStandardCommand Members

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public void AddedToUI() { }

        public void RemovedFromUI() { }

        public Guid Category
        {
            get { return GVLCommands.TheGuid; }
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_Restore_Name");
            }
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_Restore_Desc");
            }
        }

        public string ToolTipText
        {
            get { return Description; }
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public bool Enabled
        {
            get
            {
                GVLEditor gvlEditor = Common.FocusedGVLEditor;
                if (gvlEditor == null)
                    return false; // No view is focused

                // Same online test as SaveActualValues, so restore and save are always available
                // together.
                return gvlEditor.OnlineState.OnlineApplication != Guid.Empty;
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return Common.ExtendedPersistent;
        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);

            GVLEditor gvlEditor = Common.FocusedGVLEditor;
            if (gvlEditor == null)
                return; // No view is focused

            // Restoring changes the list, so the object is obtained for modification rather than
            // for reading.
            IMetaObject placeholder = gvlEditor.GetObjectToModify();
            if (placeholder == null)
                return;

            // Other object types are ignored without a message, as are a missing editor or object.
            if (placeholder.Object is IPersistentGVLObject2)
            {
                IPersistentGVLObject2 gvl = placeholder.Object as IPersistentGVLObject2;

                // A false result is reported as an error; true finishes silently.
                bool result = gvl.RestoreValues();
                if (!result)
                {
                    string sMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrMes_Restore_Failed");
                    SystemInstances.Engine.MessageService.Error(sMessage);
                    return;
                }
                    
            }
        }

        #endregion
    }
    #endregion

    #region ClearListCommand
    [TypeGuid("{E6FD1BFD-16E8-4b72-8674-CBF23A018243}")]
    public class ClearList : IStandardCommand
    {
        static readonly string[] BATCH_COMMAND = new string[] { "Clear" };

        #region IStandardCommand Members

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public void AddedToUI() { }

        public void RemovedFromUI() { }

        public Guid Category
        {
            get { return GVLCommands.TheGuid; }
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_ClearList_Name");
            }
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Command_ClearList_Desc");
            }
        }

        public string ToolTipText
        {
            get { return Description; }
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public bool Enabled
        {
            get
            {
                GVLEditor gvlEditor = Common.FocusedGVLEditor;
                if (gvlEditor == null)
                    return false; // No view is focused

                // The inverse of the save and restore commands: clearing is enabled only when the
                // online state names no application.
                return gvlEditor.OnlineState.OnlineApplication == Guid.Empty;
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return Common.ExtendedPersistent;

        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);


            // The focused editor is looked up again at run time rather than remembered from the
            // Enabled check, so any focus change between the two is followed.
            GVLEditor gvlEditor = Common.FocusedGVLEditor;
            if (gvlEditor == null)
                return; // No view is focused

            IMetaObject placeholder = gvlEditor.GetObjectToModify();
            if (placeholder == null)
                return;

            if (placeholder.Object is IPersistentGVLObject2)
            {
                IPersistentGVLObject2 gvl = placeholder.Object as IPersistentGVLObject2;

                // Clearing has no return value, so no message follows either way.
                gvl.CleanList();
            }
        }

        #endregion
    }
    #endregion
}
