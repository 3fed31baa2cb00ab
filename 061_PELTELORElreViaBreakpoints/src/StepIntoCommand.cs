/*
 * Provides seven toolbar, menu and batch commands for runtime debugging: step into, step over,
 * step out, set next statement, run to cursor, edit breakpoint and enable breakpoint. Each class
 * implements IStandardCommand the same way, with a localized name and description, an icon, the
 * shared breakpoint category and a two-word batch path under "breakpoints". It forwards
 * ExecuteBatch to the breakpoint manager in Common.BPManager or to the online application. The
 * three step commands share the public static flag StepOverCommand.s_bSteppingActive, which keeps
 * them disabled and makes their ExecuteBatch do nothing while one step is running. The edit and
 * enable commands each guard against re-entry with their own per-instance flag instead.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Resources;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;


using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.Breakpoints
{
    /// <summary>
    /// Steps into the active application through the breakpoint manager. It has no stepping flag of
    /// its own and reads and writes the one declared on StepOverCommand, so a step into, over or
    /// out can never overlap another.
    /// </summary>
    [TypeGuid("{12289edb-4f13-400c-9e9d-35aa46946c51}")]
    [AssociatedOnlineHelpTopic("core.Breakpoints.Breakpoints.chm::/Step_Into.htm")]
    public class StepIntoCommand : IStandardCommand
    {
        #region IStandardCommand Members

      /// <summary>
      /// Returns an empty array because none of these commands take batch arguments, and
      /// ExecuteBatch rejects any non-empty array with BatchTooManyArgumentsException.
      /// </summary>
      public string[] CreateBatchArguments()
      {
         return new string[0];
      }

        /// <summary>
        /// The tooltip reuses the localized Name, so both always show the same text.
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }
        /// <summary>
        /// Never shown in context menus. In the main menu or toolbar it appears only when the
        /// connected device reports runtime debugging support.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu && OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport);
        }
        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }
        public string Description
        {
            // Looks up the text by key through the engine's resource manager, with the Strings
            // type as the resource anchor, so it follows the current UI language.
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StepIntoCommandDescription"); }
        }
        public string Name
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StepIntoCommandName"); }
        }
        public bool Enabled
        {
            // Short-circuit order matters here. A running step disables the command before
            // anything else is asked. An empty active application Guid stops evaluation before the
            // device feature check and before the manager's CanStepInto, so the manager is never
            // queried for Guid.Empty.
            get { return !StepOverCommand.s_bSteppingActive && Common.ActiveApplicationGuid != Guid.Empty && OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport) && ((IBPManager)(Common.BPManager)).CanStepInto(Common.ActiveApplicationGuid); }
        }
        #endregion

        #region IBatchCommand Members

        public void ExecuteBatch(string[] arguments)
        {
            // A second call while any of the three step commands is running returns silently
            // instead of throwing, so a repeated click or batch call is simply dropped.
            if (StepOverCommand.s_bSteppingActive) return;
            try
            {
                // The flag is raised before the arguments are validated. Because of that, an
                // invalid call also passes through the finally block, and the flag is lowered
                // again on every path that gets past the early return.
                StepOverCommand.s_bSteppingActive = true;
                if (arguments == null) throw new ArgumentNullException("arguments");
                if (arguments.Length > 0) throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);
                ((IBPManager)(Common.BPManager)).StepInto(Common.ActiveApplicationGuid);
            }
            finally
            {
                // Clearing the flag in finally means an exception from argument checks or from
                // StepInto cannot leave all three step commands permanently disabled.
                StepOverCommand.s_bSteppingActive = false;
            }
        }
        #endregion

        #region ICommand Members

        public void AddedToUI()
        {
        }

        /// <summary>
        /// The batch path {"breakpoints", "stepinto"} is returned by BatchCommand and also passed
        /// to BatchTooManyArgumentsException, so the error names the command that was called.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "breakpoints", "stepinto" };
        public System.Drawing.Icon SmallIcon
        {
            // Loads the icon by its full embedded resource name, relative to this type's assembly.
            // LargeIcon returns the same small icon.
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.StepIntoSmall.ico"); }
        }

        public void RemovedFromUI()
        {
        }

        #endregion

        #region IStandardCommand Members

        /// <summary>
        /// All commands here report BreakpointCommandCategory.TypeGuid, which groups them in one
        /// command category.
        /// </summary>
        public System.Guid Category
        {
            get { return BreakpointCommandCategory.TypeGuid; }
        }


        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

    /// <summary>
    /// Steps over the current statement of the active application. It also owns the stepping flag
    /// that the step into and step out commands share.
    /// </summary>
    [TypeGuid("{0e79e9b0-7516-456f-b201-c056a02c4876}")]
    [AssociatedOnlineHelpTopic("core.Breakpoints.Breakpoints.chm::/Step_Over.htm")]
    public class StepOverCommand : IStandardCommand
    {
        #region IStandardCommand Members

      public string[] CreateBatchArguments()
      {
         return new string[0];
      }

        public string ToolTipText
        {
            get { return Name; }
        }
        public bool IsVisible(bool bContextMenu)
        {
            // Same visibility rule as the other step commands: hidden in context menus, and
            // otherwise shown only when the device supports runtime debugging.
            return !bContextMenu && OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport);
        }
        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }
        public string Description
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StepOverCommandDescription"); }
        }
        public string Name
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StepOverCommandName"); }
        }
        public bool Enabled
        {
            // Disabled while any step command is running, when there is no active application,
            // when the device lacks runtime debugging support, or when the manager's CanStepOver
            // answers false.
            get { return !s_bSteppingActive && Common.ActiveApplicationGuid != Guid.Empty && OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport) && ((IBPManager)(Common.BPManager)).CanStepOver(Common.ActiveApplicationGuid); }
        }
        #endregion

        #region IBatchCommand Members

        public void ExecuteBatch(string[] arguments)
        {
            // Returns without error while a step into, over or out is still in progress.
            if (s_bSteppingActive) return;
            try
            {
                // The flag is raised before validation so the finally block always has something
                // to undo. Other step commands see it at once through their Enabled and
                // ExecuteBatch checks.
                s_bSteppingActive = true;
                if (arguments == null) throw new ArgumentNullException("arguments");
                if (arguments.Length > 0) throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);
                ((IBPManager)(Common.BPManager)).StepOver(Common.ActiveApplicationGuid);
            }
            finally
            {
                // Lowered in finally so a failing StepOver call or a bad argument array does not
                // lock out stepping.
                s_bSteppingActive = false;
            }
        }
        #endregion

        #region ICommand Members

        public void AddedToUI()
        {
        }

        /// <summary>
        /// Batch path used for "breakpoints stepover" and in argument error messages.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "breakpoints", "stepover" };
        public System.Drawing.Icon SmallIcon
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.StepOverSmall.ico"); }
        }

        public void RemovedFromUI()
        {
        }

        #endregion

        #region IStandardCommand Members

        public System.Guid Category
        {
            get { return BreakpointCommandCategory.TypeGuid; }
        }


        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// A plain static bool shared by StepIntoCommand, StepOverCommand and StepOutCommand. Each
        /// of them sets it to true for the length of one ExecuteBatch call and resets it in
        /// finally. It starts false, so stepping is allowed until a command sets it.
        /// </summary>
        public static bool s_bSteppingActive = false;
        #endregion
    }

    /// <summary>
    /// Moves the stopped application's execution point to the breakpoint position under the editor
    /// cursor. This is allowed only inside the same compiled POU where execution is currently
    /// halted.
    /// </summary>
    [TypeGuid("{d7690922-1594-4dfa-8260-8a14213cf7f2}")]
    [AssociatedOnlineHelpTopic("core.Breakpoints.Breakpoints.chm::/Set_Next_Statement.htm")]
    public class SetNextStatementCommand : IStandardCommand
    {
        #region IStandardCommand Members

      public string[] CreateBatchArguments()
      {
         return new string[0];
      }

        public string ToolTipText
        {
            get { return Name; }
        }
       /// <summary>
       /// Outside a context menu, device support for runtime debugging is enough. In a context menu
       /// the command also needs a primary project and a frame, an active view that is the front
       /// editor, an editor that is not a device editor frame, and an editor that has an online
       /// mode with a non-empty online application.
       /// </summary>
       public bool IsVisible(bool bContextMenu)
       {
          return OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport)
             && (!bContextMenu || (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Frame != null
             && SystemInstances.Engine.Frame.ActiveView == SystemInstances.Engine.Frame.EditorViewInFront
             && SystemInstances.Engine.Frame.EditorViewInFront != null
             && !(SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.DeviceEditor.IDeviceEditorFrame)
             && SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.OnlineUI.IHasOnlineMode
             && (((PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication != Guid.Empty)));
       }
        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }
        public string Description
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SetNextStatementCommandDescription"); }
        }
        public string Name
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SetNextStatementCommandName"); }
        }
        public bool Enabled
        {
            get
            {
                // With no active application there is nothing to redirect, so the rest of the
                // checks are skipped.
                if (Common.ActiveApplicationGuid == Guid.Empty)
                    return false;
                if (!OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport))
                    return false;

                // The online application for the active Guid supplies the current halt position
                // and the run state that the following checks rely on.
                PELTELOR.ElreVia.Core.Online.IOnlineApplication theOnlineApplication = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.GetApplication(Common.ActiveApplicationGuid);
                // The application must be stopped at a known position. The project, the frame and
                // an online-capable front editor bound to a non-empty online application must all
                // exist, or the command stays disabled.
                if (theOnlineApplication == null
                    || theOnlineApplication.CurrentPosition == null
                    || theOnlineApplication.ApplicationState != PELTELOR.ElreVia.Core.Online.ApplicationState.Stopped
                    || theOnlineApplication.CurrentPosition == null
                    || PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject == null
                    || PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame == null
                    || PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront == null
                    || !(PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)
                    || ((PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication == Guid.Empty)
                    return false;
                // The compile context of the active application maps runtime code positions back
                // to breakpoint positions and compiled POUs.
                PELTELOR.ElreVia.Core.LanguageModel.ICompileContext theCompileContext = Common.GetCompileContext(Common.ActiveApplicationGuid);

                PELTELOR.ElreVia.Core.LanguageModel.ICompiledPOU thePOU1 = null, thePOU2;
                IBP theBP;
                // Translates the current halt position, given as code area and absolute offset,
                // into the breakpoint position at that address. Through the ref parameter it also
                // fills thePOU1 with the compiled POU that contains it.
                PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint theBreakpoint = theCompileContext.GetBreakpointByCodePosition(theOnlineApplication.CurrentPosition.Area, (uint)theOnlineApplication.CurrentPosition.Offset, ref thePOU1);
                // Only a code generator that implements ICodegenerator2 and reports
                // SupportSetNextStatement can carry out the change, so any other generator
                // disables the command.
                PELTELOR.ElreVia.Core.LanguageModel.ICodegenerator2 iCodegenerator2 = theCompileContext.Codegenerator as PELTELOR.ElreVia.Core.LanguageModel.ICodegenerator2;
                if (iCodegenerator2 == null || !iCodegenerator2.SupportSetNextStatement)
                    return false;
                if (theBreakpoint == null || thePOU1 == null)
                    return false;
                // The breakpoint offset is relative to the POU's code start, while the halt offset
                // is absolute. For example, with POU code located at 1024 and a halt at 1060, the
                // relative offset is 36, and the command is enabled only if the breakpoint's
                // offset is exactly 36.
                if (theBreakpoint.Offset != theOnlineApplication.CurrentPosition.Offset - thePOU1.CompiledCode.Location.Offset)
                    return false;
                (Common.BPManager as BPManager).GetBreakpointByCurrentEditorPosition(out thePOU2, out theBP);
                // The target must lie in the very POU object where execution stopped. The
                // comparison is by reference between interface values, so two different POU
                // objects never match.
                return thePOU1 != null && thePOU1 == thePOU2;
            }
        }
        #endregion

        #region IBatchCommand Members

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null) throw new ArgumentNullException("arguments");
            if (arguments.Length > 0) throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);
            if (arguments == null) throw new ArgumentNullException("arguments");
            if (arguments.Length > 0) throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            // Without a frame there is no editor cursor to read the target position from, so the
            // command fails as interactive-only.
            if (SystemInstances.Engine.Frame == null) throw new BatchInteractiveException(BatchCommand);
            PELTELOR.ElreVia.Core.LanguageModel.ICompiledPOU thePOU;
            IBP theBP;
            // Resolves the breakpoint position, the compiled POU and the IBP at the current editor
            // cursor. The same lookup is used in Enabled.
            PELTELOR.ElreVia.Core.LanguageModel.IBreakpoint theBreakpoint = (Common.BPManager as BPManager).GetBreakpointByCurrentEditorPosition(out thePOU, out theBP);
            // If the cursor is not on a breakpoint position, or its POU or IBP cannot be resolved,
            // the command quietly does nothing.
            if (theBreakpoint != null && thePOU != null && theBP != null)
            {
                PELTELOR.ElreVia.Core.Online.IOnlineApplication theOnlineApplication = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.GetApplication(Common.ActiveApplicationGuid);
                // The online application is looked up fresh at execution time. If the active
                // application has gone away since, nothing is sent.
                if (theOnlineApplication != null)
                    theOnlineApplication.SetNextStatement(theBreakpoint, thePOU);
            }
        }
        #endregion

        #region ICommand Members

        public void AddedToUI()
        {
        }

        private static readonly string[] BATCH_COMMAND = new string[] { "breakpoints", "setnextstatement" };
        public System.Drawing.Icon SmallIcon
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.SetNextStatementSmall.ico"); }
        }

        public void RemovedFromUI()
        {
        }

        #endregion

        #region IStandardCommand Members

        public System.Guid Category
        {
            get { return BreakpointCommandCategory.TypeGuid; }
        }


        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }

    /// <summary>
    /// Lets the active application run until it reaches the position under the editor cursor, by
    /// handing the request to the breakpoint manager.
    /// </summary>
    [TypeGuid("{3040e1af-a3d0-444f-8905-db5643f7bfbc}")]
    [AssociatedOnlineHelpTopic("core.Breakpoints.Breakpoints.chm::/Run_to_Cursor.htm")]
    public class RunToCursorCommand : IStandardCommand
    {
        #region IStandardCommand Members

      public string[] CreateBatchArguments()
      {
         return new string[0];
      }

        public string ToolTipText
        {
            get { return Name; }
        }
       public bool IsVisible(bool bContextMenu)
       {
          // Same visibility rule as SetNextStatementCommand: device support alone outside context
          // menus, and an online, non-device front editor inside them.
          return OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport)
             && (!bContextMenu || (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Frame != null
             && SystemInstances.Engine.Frame.ActiveView == SystemInstances.Engine.Frame.EditorViewInFront
             && SystemInstances.Engine.Frame.EditorViewInFront != null
             && !(SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.DeviceEditor.IDeviceEditorFrame)
             && SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.OnlineUI.IHasOnlineMode
             && (((PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication != Guid.Empty)));
       }
        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }
        public string Description
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RunToCursorCommandDescription"); }
        }
        public string Name
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RunToCursorCommandName"); }
        }
        public bool Enabled
        {
            get
            {
                // Unlike the step commands, this does not look at the stepping flag. It needs a
                // project and a frame, device support, and an online-capable front editor with a
                // non-empty online application, and the manager's CanRunToCursor then gets the
                // final say.
                return SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Frame != null
                    && OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport)
                    && SystemInstances.Engine.Frame.EditorViewInFront != null
                    && SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.OnlineUI.IHasOnlineMode && ((PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication != Guid.Empty
                    && ((IBPManager)(Common.BPManager)).CanRunToCursor(Common.ActiveApplicationGuid);
            }
        }
        #endregion

        #region IBatchCommand Members

        /// <summary>
        /// Takes no arguments and needs a frame. The run itself is delegated entirely to the
        /// manager's RunToCursor for the active application.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null) throw new ArgumentNullException("arguments");
            if (arguments.Length > 0) throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);
            if (arguments == null) throw new ArgumentNullException("arguments");
            if (arguments.Length > 0) throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            // A batch run without a frame has no editor, so it is refused with
            // BatchInteractiveException rather than forwarded.
            if (SystemInstances.Engine.Frame == null) throw new BatchInteractiveException(BatchCommand);
            ((IBPManager)(Common.BPManager)).RunToCursor(Common.ActiveApplicationGuid);
        }
        #endregion

        #region ICommand Members

        public void AddedToUI()
        {
        }

        /// <summary>
        /// Batch path used for "breakpoints runtocursor" and in argument error messages.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "breakpoints", "runtocursor" };
        public System.Drawing.Icon SmallIcon
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.RunToCursorSmall.ico"); }
        }

        public void RemovedFromUI()
        {
        }

        #endregion

        #region IStandardCommand Members

        public System.Guid Category
        {
            get { return BreakpointCommandCategory.TypeGuid; }
        }


        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }


    /// <summary>
    /// Steps out of the current code of the active application through the breakpoint manager,
    /// under the same shared stepping flag as step into and step over.
    /// </summary>
    [TypeGuid("{417B5C5C-2BB4-4eb6-B19D-4513281BACB0}")]
    [AssociatedOnlineHelpTopic("core.Breakpoints.Breakpoints.chm::/Step_Out.htm")]
    public class StepOutCommand : IStandardCommand
    {
        #region IStandardCommand Members

      public string[] CreateBatchArguments()
      {
         return new string[0];
      }

        public string ToolTipText
        {
            get { return Name; }
        }
        public bool IsVisible(bool bContextMenu)
        {
            // Hidden in context menus, and otherwise shown only when the device supports runtime
            // debugging.
            return !bContextMenu && OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport);
        }
        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }
        public string Description
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StepOutCommandDescription"); }
        }
        public string Name
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "StepOutCommandName"); }
        }
        public bool Enabled
        {
            // Disabled while any step runs, without an active application, without device support,
            // or when the manager's CanStepOut refuses.
            get { return !StepOverCommand.s_bSteppingActive && Common.ActiveApplicationGuid != Guid.Empty && OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport) && ((IBPManager)(Common.BPManager)).CanStepOut(Common.ActiveApplicationGuid); }
        }
        #endregion

        #region IBatchCommand Members

        public void ExecuteBatch(string[] arguments)
        {
            // A call made while another step is running is dropped without error.
            if (StepOverCommand.s_bSteppingActive) return;
            try
            {
                // Set before validation so that every path after the early return, throwing or
                // not, reaches the reset in finally.
                StepOverCommand.s_bSteppingActive = true;
                if (arguments == null) throw new ArgumentNullException("arguments");
                if (arguments.Length > 0) throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);
                ((IBPManager)(Common.BPManager)).StepOut(Common.ActiveApplicationGuid);
            }
            finally
            {
                // Reset in finally so a failure inside StepOut leaves stepping usable for all
                // three step commands.
                StepOverCommand.s_bSteppingActive = false;
            }

        }
        #endregion

        #region ICommand Members

        public void AddedToUI()
        {
        }

        private static readonly string[] BATCH_COMMAND = new string[] { "breakpoints", "stepout" };
        public System.Drawing.Icon SmallIcon
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.StepOutSmall.ico");  }
        }

        public void RemovedFromUI()
        {
        }

        #endregion

        #region IStandardCommand Members

        public System.Guid Category
        {
            get { return BreakpointCommandCategory.TypeGuid; }
        }


        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }


    /// <summary>
    /// Opens the breakpoint dialog for the breakpoint at the current position. It replaces that
    /// breakpoint with the edited one and keeps its enabled state.
    /// </summary>
    [TypeGuid("{8DE52F68-1388-4FC5-B2E1-D640C4C5A3D6}")]
    public class EditBreakpointCommand : IStandardCommand
    {
        /// <summary>
        /// A per-instance re-entry guard. It is true only while ExecuteBatch is inside its try
        /// block, for example while the modal dialog is open.
        /// </summary>
        private bool _bIsCommandoExecuting = false;
        #region IStandardCommand Members

      public string[] CreateBatchArguments()
      {
				 return new string[0]; // keine Parameter gefüllt, darum keine erstellen
      }

        public string ToolTipText
        {
            get { return Name; }
        }
        /// <summary>
        /// In a context menu the entry appears only when it can actually be used. Elsewhere it
        /// appears whenever the device supports runtime debugging, even if it is then disabled.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            if (bContextMenu)
                return Enabled;
            return OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport);
        }
        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }
        public string Description
        {
            get { return Strings.EditBreakpointCommandDescription; }
        }
        public string Name
        {
            get { return Strings.EditBreakpointCommandName; }
        }
        /// <summary>
        /// Requires a breakpoint at the current position, plus a project, a frame, device support
        /// and an online-capable front editor. The editor's online application must be non-empty
        /// and equal to Common.ActiveApplicationGuid, so the breakpoint is edited in the
        /// application the manager is working on.
        /// </summary>
        public bool Enabled
        {
            get
            {
                IBP theIBP = Common.FindCurrentBreakpoint();
                return ((theIBP != null)
                    && (PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject != null)
                    && (PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame != null)
                    && OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport)
                    && (PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront != null)
                    && (PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)
                    && ((PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication != Guid.Empty
                    && Common.ActiveApplicationGuid != Guid.Empty
                    && Common.ActiveApplicationGuid == ((PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication);
            }
        }
        #endregion

        #region IBatchCommand Members

        public void ExecuteBatch(string[] arguments)
        {
            // Checked before any validation, so a nested call while the dialog is open neither
            // throws nor opens a second dialog.
            if (_bIsCommandoExecuting)
                return; // Schutz vor mehrfach reentrant

            if (arguments == null)
                throw new ArgumentNullException("arguments");
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

            // The edit needs a visible dialog, so a run without a frame is refused as
            // interactive-only.
            if (PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame == null)
                throw new BatchInteractiveException(BatchCommand);

            try
            {
                _bIsCommandoExecuting = true;
                // These assertions only repeat what Enabled requires and run in debug builds only.
                // A release build proceeds without them.
                Debug.Assert(PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject != null);
                Debug.Assert(PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame != null);
                PELTELOR.ElreVia.Core.Views.IEditorView editorView = PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront;
                PELTELOR.ElreVia.OnlineUI.IHasOnlineMode online = editorView as PELTELOR.ElreVia.OnlineUI.IHasOnlineMode;
                Debug.Assert(online != null);
                Debug.Assert(online.OnlineState.OnlineApplication != Guid.Empty);

                // The breakpoint is looked up again at execution time. If none is found, the
                // method ends without showing a dialog.
                IBP theIBP = Common.FindCurrentBreakpoint();
                if (theIBP != null)
                {
                    BreakpointDialog theDialog = new BreakpointDialog();
                    // The dialog is tied to the primary project's handle and its active
                    // application, which identify where the breakpoint belongs.
                    ObjectId oid = new ObjectId(PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle, PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication);
                    theDialog.Initialize(oid, theIBP, true);
                    // The enabled state is captured before the dialog opens because the edited
                    // breakpoint is added as a new entry, and this value is reapplied to it
                    // afterwards.
                    bool bWasEnabled = theIBP.IsEnabled;
                    // Cancelling the dialog leaves the existing breakpoint untouched. Only OK
                    // replaces it.
                    if (theDialog.ShowDialog(PELTELOR.ElreVia.Core.SystemInstances.FrameForm) == DialogResult.OK)
                    {
                        ((IBPManager)(Common.BPManager)).ClearBreakpoint(theIBP);
                        ((IBPManager)(Common.BPManager)).SetBreakpoint(theDialog.Breakpoint);
                        // After the old breakpoint is cleared and the dialog's breakpoint is set,
                        // the old enabled or disabled state is restored explicitly. Editing
                        // therefore never switches a breakpoint on or off.
                        if (bWasEnabled)
                            ((IBPManager)(Common.BPManager)).EnableBreakpoint(theDialog.Breakpoint);
                        else
                            ((IBPManager)(Common.BPManager)).DisableBreakpoint(theDialog.Breakpoint);
                    }
                }
            }
            finally
            {
                // Cleared in finally so an exception from the dialog or from the manager does not
                // block later edits through this instance.
                _bIsCommandoExecuting = false;
            }
        }
        #endregion

        #region ICommand Members

        public void AddedToUI()
        {
        }

        private static readonly string[] BATCH_COMMAND = new string[] { "breakpoints", "edit" };
        public System.Drawing.Icon SmallIcon
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.BreakpointPropertiesSmall.ico"); }
        }

        public void RemovedFromUI()
        {
        }

        #endregion

        #region IStandardCommand Members

        public System.Guid Category
        {
            get { return BreakpointCommandCategory.TypeGuid; }
        }


        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion

    }





    /// <summary>
    /// Enables a disabled breakpoint at the current position through the breakpoint manager.
    /// </summary>
    [TypeGuid("{54CBCD5F-8EDB-4261-90C2-9D3B83758B58}")]
    public class EnableBreakpoint : IStandardCommand
    {
        /// <summary>
        /// A per-instance re-entry guard, set only for the duration of the try block in
        /// ExecuteBatch.
        /// </summary>
        private bool _bIsCommandoExecuting = false;
        #region IStandardCommand Members

      public string[] CreateBatchArguments()
      {
				 return new string[0]; // keine Parameter gefüllt, darum keine erstellen
      }

        public string ToolTipText
        {
            get { return Name; }
        }
        /// <summary>
        /// In a context menu it is shown only when enabling is possible right now. Otherwise it
        /// follows device support for runtime debugging.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            if (bContextMenu)
                return Enabled;
            return OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport);
        }
        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }
        public string Description
        {
            get { return Strings.EnableBreakpointCommandDescription; }
        }
        public string Name
        {
            get { return Strings.EnableBreakpointCommandName; }
        }
        /// <summary>
        /// Needs a breakpoint at the current position that is of the concrete BP type and currently
        /// disabled. The front editor must be online for the same application as
        /// Common.ActiveApplicationGuid.
        /// </summary>
        public bool Enabled
        {
            get
            {
                IBP theIBP = Common.FindCurrentBreakpoint();
                return ((theIBP != null)
                    && (theIBP is BP)
                    && !theIBP.IsEnabled
                    && (PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject != null)
                    && (PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame != null)
                    && OnlineDeviceFeatureHelper.CheckFeatureSupport(PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.RuntimeDebuggingSupport)
                    && (PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront != null)
                    && (PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)
                    && ((PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication != Guid.Empty
                    && Common.ActiveApplicationGuid != Guid.Empty
                    && Common.ActiveApplicationGuid == ((PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication);
            }
        }
        #endregion

        #region IBatchCommand Members

        public void ExecuteBatch(string[] arguments)
        {
            // A nested call returns before validation, without error.
            if (_bIsCommandoExecuting)
                return; // Schutz vor mehrfach reentrant

            if (arguments == null)
                throw new ArgumentNullException("arguments");
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

            // Without a frame there is no current position to resolve, so batch use is refused as
            // interactive-only.
            if (PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame == null)
                throw new BatchInteractiveException(BatchCommand);

            try
            {
                _bIsCommandoExecuting = true;
                // The breakpoint and its state are read again at execution time. An already
                // enabled or missing breakpoint results in no call to the manager.
                IBP theIBP = Common.FindCurrentBreakpoint();
                if (theIBP != null && !theIBP.IsEnabled)
                    ((IBPManager)(Common.BPManager)).EnableBreakpoint(theIBP);
            }
            finally
            {
                _bIsCommandoExecuting = false;
            }
        }
        #endregion

        #region ICommand Members

        public void AddedToUI()
        {
        }

        /// <summary>
        /// Batch path used for "breakpoints enable" and in argument error messages.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "breakpoints", "enable" };
        public System.Drawing.Icon SmallIcon
        {
            get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.EnabledBreakpoint.ico"); }
        }

        public void RemovedFromUI()
        {
        }

        #endregion

        #region IStandardCommand Members

        public System.Guid Category
        {
            get { return BreakpointCommandCategory.TypeGuid; }
        }


        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion

    }
}
