/*
 * Disables the enabled breakpoint found at the current cursor location, as a menu, context-menu
 * and batch command. Enabled chains its checks so each cast and dereference comes after the null
 * test before it. It also requires the front editor's online application to match the active one.
 * IsVisible reuses Enabled for the context menu, and ExecuteBatch repeats the breakpoint lookup
 * and hands the result to the shared breakpoint manager.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.Breakpoints
{
	#region << DisableBreakpoint >>
	[TypeGuidAttribute("{79F0A788-5E37-4F60-8C12-A320B09194C1}")]
	public class DisableBreakpoint : IStandardCommand
	{
		#region "IBatchableCommand"
		private static readonly string[] BATCH_COMMAND = new string[] { "breakpoints", "disable" };
		/// <summary>
		/// Always empty, matching ExecuteBatch, which rejects any argument.
		/// </summary>
		public string[] CreateBatchArguments() {return new string[0];}
		#endregion

		#region "IStandardCommand"
		public string ToolTipText { get { return this.Name; } }
		public bool IsVisible(bool bContextMenu)
		{
			if (bContextMenu) 
			{
				// In the context menu the entry only appears when it can act. The toolbar button
				// stays visible whenever the device supports the feature, even while Enabled is
				// false.
				return this.Enabled;
			}
			else // toolbar
			{
				return OnlineDeviceFeatureHelper.CheckFeatureSupport(OnlineFeatureEnum.ProceedToLine);
			}
		}
		public System.Drawing.Icon LargeIcon { get { return this.SmallIcon; } } 
		#endregion

		#region "ICommandPart"
		public string Description   { get { return Strings.DisableBreakpointCommandDescription; } }
		public string Name          { get { return Strings.DisableBreakpointCommandName; } }
		public bool Enabled
        {
			get
			{
				IBP bpCurrent = Common.FindCurrentBreakpoint();

                // The && chain short-circuits, so the cast of EditorViewInFront to IHasOnlineMode
                // only happens after the is test succeeded. The breakpoint must also be of the
                // concrete BP type and currently enabled.
                return  bpCurrent != null &&
                        bpCurrent as BP  != null &&
						bpCurrent.IsEnabled &&
						SystemInstances.Engine.Projects.PrimaryProject != null &&
                        SystemInstances.Engine.Frame != null &&
                        OnlineDeviceFeatureHelper.CheckFeatureSupport(OnlineFeatureEnum.ProceedToLine) &&
                        SystemInstances.Engine.Frame.EditorViewInFront != null &&
                        SystemInstances.Engine.Frame.EditorViewInFront is IHasOnlineMode &&
                        ((IHasOnlineMode)SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication != System.Guid.Empty &&
                        Common.ActiveApplicationGuid != System.Guid.Empty &&
                        Common.ActiveApplicationGuid == ((IHasOnlineMode)SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication;
			}
		}
		#endregion

		#region "IBatchableCommand"
		/// <summary>
		/// Guards against re-entry: a nested ExecuteBatch call while one is running returns at once
		/// instead of acting twice.
		/// </summary>
		private bool _bIsCommandoExecuting;

		public void ExecuteBatch(string[] arguments)
		{
			if (this._bIsCommandoExecuting) return;

			if (arguments == null)
				throw new System.ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(this.BatchCommand);

			// The flag is cleared in finally so that an exception from the breakpoint manager does
			// not leave the command ignoring every later call.
			try
			{
				this._bIsCommandoExecuting = true;

				// Use cursor position information to get IBP.
				IBP bpCurrent = Common.FindCurrentBreakpoint();

				// No breakpoint at the cursor, or one that is already disabled, is a silent no-op
				// rather than an error.
				if (bpCurrent != null && bpCurrent.IsEnabled)
				{
					Common.BPManager.DisableBreakpoint(bpCurrent);
				}
			}
			finally
			{
				this._bIsCommandoExecuting = false;
			}
		}
		#endregion

		#region "IObjectWithSite"
		public void AddedToUI() {}
		#endregion

		#region "ICommandPart"
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				// Get Disable Breakpoint Icon
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.DisabledBreakpoint.ico");				
			}
		}

		#endregion

		#region "IObjectWithSite"
		public void RemovedFromUI() {}
		#endregion

		#region "IMenuEntry"
		public Guid Category { get { return BreakpointCommandCategory.TypeGuid; } }
		#endregion

		#region "IBatchableCommand"
		public string[] BatchCommand { get { return BATCH_COMMAND; } }
		#endregion		
	}
	#endregion
}
