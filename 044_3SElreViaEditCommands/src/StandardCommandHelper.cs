/*
 * Shared logic for the edit commands. IsEnabled and ExecuteBatch route a standard command to the
 * engine's active view, but only while that view's control contains focus. AnyEnabled lets context
 * menus show the clipboard group when any of its commands is available.
 * GetFocusedTextEditorIfHandlesCmdDirectly is called first by every command, to decide whether a
 * focused text control takes the command instead of the view.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.EditCommands
{
	/// <summary>
	/// Abstract with only static members, so it is never instantiated.
	/// </summary>
	internal abstract class StandardCommandHelper
	{
		public static bool IsEnabled(Guid commandGuid)
        {
            // Each && guards the next dereference. A missing frame or view, or a view without
            // focus, yields false before CanExecuteStandardCommand is asked.
            return (SystemInstances.Engine.Frame != null
                && SystemInstances.Engine.Frame.ActiveView != null
                && SystemInstances.Engine.Frame.ActiveView.Control.ContainsFocus
                && SystemInstances.Engine.Frame.ActiveView.CanExecuteStandardCommand(commandGuid));
		}

        public static bool AnyEnabled()
        {
            // Only commands registered under the clipboard category are considered.
            ICommand[] commands = SystemInstances.Engine.CommandManager.GetCommands(EditClipboardCommandCategory.Guid);
            foreach (ICommand command in commands)
            {
                bool enabled;
                // ICommandManager3 is preferred and asked by command Guid; otherwise the command's
                // own Enabled is read.
                if (SystemInstances.Engine.CommandManager is ICommandManager3)
                {
                    Guid cmdGuid = TypeGuidAttribute.FromObject(command).Guid;
                    enabled = ((ICommandManager3)SystemInstances.Engine.CommandManager).GetCommandEnabled(cmdGuid);
                }
                else enabled = command.Enabled;
                // Stops at the first enabled command; an empty category returns false.
                if (enabled) return true;
            }
            return false;
        }

		public static void ExecuteBatch(Guid commandGuid, string[] batchCommand, string[] arguments)
        {
            if (batchCommand == null) throw new ArgumentNullException("batchCommand");
            if (arguments == null) throw new ArgumentNullException("arguments");
            // Standard commands take no batch arguments, so even one argument raises
            // BatchTooManyArgumentsException with an expected count of 0.
            if (arguments.Length > 0) throw new BatchTooManyArgumentsException(batchCommand, arguments.Length, 0);
            // Without a frame there is no interactive UI to act on.
            if (SystemInstances.Engine.Frame == null) throw new BatchInteractiveException(batchCommand);

            // If no view is active or it lacks focus, the call returns silently without error.
            if (SystemInstances.Engine.Frame.ActiveView != null
                    && SystemInstances.Engine.Frame.ActiveView.Control.ContainsFocus)
            {
                SystemInstances.Engine.Frame.ActiveView.ExecuteStandardCommand(commandGuid);
            }
		}

        /// <summary>
        /// Retrieves a textbox that has focus and does not handle the specified standard command itself.
        /// </summary>
        /// <param name="cmdGuid">Standard command identifier.</param>
        /// <returns>Textbox control that has focus or null, if currently focused controls do not relate to the standard command.</returns>
        /// <remarks>Usually, the se method determines, which textbox control have to handle a standard command like Undo, Redo, Copy, etc.</remarks>
        public static object GetFocusedTextEditorIfHandlesCmdDirectly(Guid cmdGuid)
        {
            // find control with focus
            System.Windows.Forms.Control[] focused = UIHelper.GetFocusedControls();
            if (focused != null) 
            {
                foreach (System.Windows.Forms.Control control in focused)
                {
                    // For the syntax editor the decision belongs to its Parent. If the parent
                    // claims the command for the view, null is returned at once and later focused
                    // controls are not examined.
                    if (control.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl") {
                        ISuppressStandardControlHandling ctrlContainer = control.Parent as ISuppressStandardControlHandling;
                        if ((ctrlContainer != null) && ctrlContainer.HandleStandardCommandByView(cmdGuid))
                            return null;
                        else
                            return control;
                    }
                    else if (control is System.Windows.Forms.TextBoxBase) {
                        // For a text box the control itself is checked. If it defers to the view,
                        // the loop goes on to the next focused control instead of returning null.
                        ISuppressStandardControlHandling ctrlContainer = control as ISuppressStandardControlHandling;
                        if ((ctrlContainer == null) || !ctrlContainer.HandleStandardCommandByView(cmdGuid))
                            return control;
                    }
                }
            }
            return null;        
        }
    }
}
