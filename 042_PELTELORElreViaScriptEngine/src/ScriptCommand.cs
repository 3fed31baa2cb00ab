/*
 * Provides a script command category plus two commands in it: one runs a script file and one
 * toggles script tracing. The file path for the execute command comes either from its batch
 * arguments or from CreateBatchArguments, which asks for it in an open-file dialog. ExecuteBatch
 * then gets the system script engine and creates an executor. It loads drivers, applies the
 * engine's default tracing, compiles the file with a notification handler attached, and runs it.
 * Syntax errors and other exceptions are reported through Common.Error instead of propagating. The
 * tracing toggle flips a static flag in ScriptEngine that later executor setups read as their
 * default.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.OnlineHelp;

using PELTELOR.ElreVia.Controls.Common;

using IronPython.Hosting;
using Microsoft.Scripting;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// Command category <c>ScriptfileLoadingCategory</c>
    /// 
    /// Readable text and description of the category.
    /// </summary>
    [TypeGuid("{4466600D-C2D6-4ac5-9C66-B33D4688ADAA}")]
    public class ScriptCommandCategory : ICommandCategory
    {
        public String               Text            { get { return Resources.CommandCategoryText;  } }
        public String               Description     { get { return Resources.CommandCategoryDescription;  } }
    }

    /// <summary>
    /// Class <c>ExecuteScriptCommand</c>
    /// 
    /// Executes a compiled script which has been loaded.
    /// </summary>
    [TypeGuid("{974E36D0-D2ED-4dcc-9505-2E4F2FB9C70D}")]
    [AssociatedOnlineHelpTopic("core.ScriptEngine.ScriptEngineCommands.chm::/script_execute_scriptfile.htm")]
    public class ExecuteScriptCommand : IStandardCommand
    {
        public void AddedToUI()     {}
        public void RemovedFromUI() {}
        /// <summary>
        /// Matches the TypeGuid on ScriptCommandCategory; both strings must stay identical for the
        /// command to be grouped there.
        /// </summary>
        public Guid     Category    { get { return new Guid("{4466600D-C2D6-4ac5-9C66-B33D4688ADAA}");}}
        public String   Name        { get { return Resources.ExecuteScriptFileName;         } }
        public String   Description { get { return Resources.ExecuteScriptFileDescription;  } }
        public String   ToolTipText { get { return Resources.ExecuteScriptFileDescription;  } }
        public Icon     SmallIcon   { get { return Resources.ScriptSmall;                    } }
        public Icon     LargeIcon   { get { return Resources.ScriptLarge;                    } }
        public Boolean  Enabled     { get { return true;                                    } }
        /// <summary>
        /// Shown in menus and toolbars but hidden from context menus.
        /// </summary>
        public Boolean  IsVisible(Boolean bContextMenu) { return !bContextMenu;             }
        public String[] BatchCommand    { get { return new String[] { "script", "execute" };  } }
        
        /// <summary>
        /// GUID for the execute script command file open dialog
        /// </summary>
        private static readonly Guid DIALOG_STATE_GUID = new Guid(0xF6688F61, 0xC330, 0x41c8, 0xB7, 0x66, 0xA6, 0x3F, 0x86, 0xF6, 0xBF, 0xCD);

        /// <summary>
        /// Argument checks run before the try block, so these exceptions reach the caller; script
        /// failures inside the try do not. With no arguments this throws
        /// BatchTooFewArgumentsException with counts 0 and 1, and with two arguments it throws
        /// BatchTooManyArgumentsException with counts 2 and 1.
        /// </summary>
        public void ExecuteBatch(String[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            if (arguments.Length < 1)
                throw new BatchTooFewArgumentsException(BatchCommand, arguments.Length, 1);

            if (arguments.Length > 1)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);

            string stFileName = arguments[0];

            try
            {
                // The engine is looked up by the IScriptEngine interface name and cast to
                // IScriptEngine2. A failed cast is caught by the general handler below.
                IScriptEngine2 engine =
                    (IScriptEngine2)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
                    typeof(IScriptEngine).FullName);

                IScriptExecutor3 executor =
                    (IScriptExecutor3)engine.CreateScriptExecutor(null);
                // Drivers must be loaded before compiling. Reading TracingEnabledByDefault runs
                // InitializeIfNecessary, which can throw InvalidOperationException if IEngine is
                // not yet available.
                executor.LoadDrivers();
                executor.TraceActive = engine.TracingEnabledByDefault;

                // sets the script-name as command line argument
                executor.ScriptArguments[0] = stFileName;

                // Subscribing HandleNotifications here routes every compile-time notification into
                // the executor's script messages.
                IScriptSource source = executor.CompileFile(stFileName, new EventHandler<ScriptNotificationEventArgs>(this.HandleNotifications));

                executor.Execute(source, null);
            }
            catch (SyntaxErrorException exsyntax)
            {
                String message = String.Format(
                    Resources.ScriptCommandSyntaxErrorMessage,
                    stFileName,
                    exsyntax.Message,
                    exsyntax.Line,
                    exsyntax.Column);

                // When an error handler has already stored a formatted description under this Data
                // key, it is added below the standard line and column text.
                if (exsyntax.Data.Contains("PELTELOR.ElreVia.ScriptEngine.Formatted"))
                    message += Environment.NewLine + exsyntax.Data["PELTELOR.ElreVia.ScriptEngine.Formatted"];

                Common.Error(
                    message,
                    "ScriptCommandSyntaxError",
                    stFileName,
                    exsyntax);
            }
            catch (Exception exception)
            {
                // Only one text is reported: the preformatted Data entry if present, otherwise the
                // resource message built from the file name, exception type and message.
                string stExceptionMessage = "";

                // error handler most likely registered, exception already catched
                if (exception.Data.Contains("PELTELOR.ElreVia.ScriptEngine.Formatted"))
                    stExceptionMessage += exception.Data["PELTELOR.ElreVia.ScriptEngine.Formatted"];
                else
                    stExceptionMessage += String.Format(
                        Resources.ScriptCommandExceptionMessage, 
                        stFileName,
                        exception.GetType().FullName, 
                        exception.Message);

                Common.Error(stExceptionMessage, "ScriptCommandException", stFileName, exception);
            }
        }

        private void HandleNotifications(Object sender, ScriptNotificationEventArgs args)
        {
            String message;
            if (args.StartLine > 0 && args.StartColumn > 0)
                message = String.Format(
                    "{0} in Script '{1}', Line '{2}' Column '{3}'",
                    args.Message,
                    args.Path,
                    args.StartLine,
                    args.StartColumn);
            else
                message = String.Format(
                    "{0} in Script '{1}'",
                    args.Message,
                    args.Path);

            args.Executor.AddScriptMessage(args.Severity, message);
        }

        public String[] CreateBatchArguments()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = Resources.ExecuteScriptFileDialogTitle;
                dlg.Filter = Resources.ExecuteScriptFileDialogFilter;
                dlg.DefaultExt = ".py";
                // The folder and state saved under DIALOG_STATE_GUID are restored before showing
                // the dialog. They are stored again only when the user confirms with OK.
                FileDialogHelper.RestoreState(dlg, DIALOG_STATE_GUID);
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    FileDialogHelper.StoreState(dlg, DIALOG_STATE_GUID);
                    return new string[] { dlg.FileName };
                }
            }
            // A cancelled dialog yields null, which means no arguments, unlike an empty array.
            return null;
        }
	}

    /// <summary>
    /// Class <c>EnableScriptTracing</c>
    /// 
    /// Enables/disables tracing of ScriptEngine. 
    /// 
    /// Subclass of IToggleCommand. Provides the 
    /// Switch to turn the statement trace on and off. 
    /// </summary>
    [TypeGuid("{016DE37C-8107-4b72-AD6B-F84775A45D44}")]
    [AssociatedOnlineHelpTopic("core.ScriptEngine.ScriptEngineCommands.chm::/script_enable_scripttracing.htm")]
    public class EnableScriptTracing : IToggleCommand
    {
        public void AddedToUI() { }
        public void RemovedFromUI() { }
        public Guid Category { get { return new Guid("{4466600D-C2D6-4ac5-9C66-B33D4688ADAA}"); } }
        public String Name { get { return Resources.EnableScriptTracingName; } }
        public String Description { get { return Resources.EnableScriptTracingDescription; } }
        public String ToolTipText { get { return Resources.EnableScriptTracingDescription; } }
        public Icon SmallIcon { get { return Resources.TraceSmall; } }
        public Icon LargeIcon { get { return Resources.TraceLarge; } }
        public Boolean Enabled { get { return true; } }
        public Boolean IsVisible(Boolean bContextMenu) { return !bContextMenu; }
        public String[] BatchCommand { get { return new String[] { "script", "tracing" }; } }

        public void ExecuteBatch(String[] arguments)
        {
            // Flipping the static flag skips InitializeIfNecessary. The new value is used the next
            // time an executor's TraceActive is set from the default.
            ScriptEngine.s_bTracingEnabledByDefault = !ScriptEngine.s_bTracingEnabledByDefault;
        }

        public bool RadioCheck { get { return false; } }

        public bool Checked
        {
            // Reads the same flag that ExecuteBatch flips, so the check mark follows each toggle.
            get { return ScriptEngine.s_bTracingEnabledByDefault; }
        }

        public String[] CreateBatchArguments()
        {
            // The toggle takes no arguments, so an empty array is returned and no dialog is shown.
            return new string[0];
        }
    }
}
