/*
 * Sets or removes a breakpoint at the caret of the front online editor, as a menu and batch
 * command. Its label switches to watchpoint wording when the active application only allows
 * watchpoints. ExecuteBatch maps the caret to a breakpoint location in the compiled POU's
 * breakpoint list. It then compares that location with the breakpoints already registered for the
 * same application, object and instance path: a match is cleared, otherwise a new one is created,
 * set and enabled. Caret positions without a breakpoint entry produce a warning.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.OnlineUI;
using System;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Breakpoints
{
	[AssociatedOnlineHelpTopic("core.Breakpoints.Breakpoints.chm::/Toggle_Breakpoint.htm")]
	[TypeGuid("{16992649-CE8C-42ab-8650-1FC941F95AFE}")]
	public class ToggleBreakpointCommand : IStandardCommand
	{
		#region "IBatchableCommand"
		private static readonly string[] BATCH_COMMAND = new string[] { "breakpoints", "toggle" };
		public string[] CreateBatchArguments() {return new string[0];}
		#endregion

		#region "IStandardCommand"
		public string ToolTipText { get { return this.Name; } }
		public bool IsVisible(bool bContextMenu)
		{
			if (bContextMenu) 
			{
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
		public string Description  { get	{ return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ToggleBreakpointCommandDescription"); } }
		public string Name  
		{
			get	
			{
				// The PrimaryProject and Guid.Empty tests run first, so Watchpointsonly is only
				// asked about a real active application.
				if ((SystemInstances.Engine.Projects.PrimaryProject != null) && Common.ActiveApplicationGuid != Guid.Empty && Common.Watchpointsonly( Common.ActiveApplicationGuid))
				{
					return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ToggleWatchpointCommandName");
				}
				else
				{
					return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ToggleBreakpointCommandName");
				}
			}
		}
		public bool Enabled         
		{
			get	
			{		
                // Same gate as the disable command, minus the breakpoint lookup and plus the
                // exclusion of device editor frames. ExecuteBatch depends on these conditions
                // holding, since its Debug.Assert calls only check them in debug builds.
                return  SystemInstances.Engine.Projects.PrimaryProject != null &&
                        SystemInstances.Engine.Frame != null &&
                        OnlineDeviceFeatureHelper.CheckFeatureSupport(OnlineFeatureEnum.ProceedToLine) &&
                        SystemInstances.Engine.Frame.EditorViewInFront != null &&
                        SystemInstances.Engine.Frame.EditorViewInFront is IHasOnlineMode &&
                        !(SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.DeviceEditor.IDeviceEditorFrame)&&
                        ((IHasOnlineMode)SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication != System.Guid.Empty &&
                        Common.ActiveApplicationGuid != System.Guid.Empty &&
						Common.ActiveApplicationGuid == ((IHasOnlineMode)SystemInstances.Engine.Frame.EditorViewInFront).OnlineState.OnlineApplication;
			}
		}
		#endregion

		#region "IBatchableCommand"
		/// <summary>
		/// Re-entry guard: a call arriving while a toggle is in progress returns immediately. It is
		/// reset in finally even when the manager throws.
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
			
			try
			{	
				this._bIsCommandoExecuting = true;

				// Get EditorViewInFront
				Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
				Debug.Assert(SystemInstances.Engine.Frame != null);
				IEditorView editorViewInFront = SystemInstances.Engine.Frame.EditorViewInFront;
				IHasOnlineMode iHasOnlineMode = editorViewInFront as IHasOnlineMode;
				Debug.Assert(iHasOnlineMode != null);
				Debug.Assert(iHasOnlineMode.OnlineState.OnlineApplication != System.Guid.Empty);
			
				// Get the source position of the current caret position. 
				long iPosition;
				int  iLength;
				// The selection start serves as the source position; the selection length is
				// replaced later by the breakpoint entry's own length.
				editorViewInFront.GetSelection(out iPosition, out iLength);

				// Modify the current position at the POU to the next used location there.
				if (editorViewInFront is IHasModifiableBreakpoints)
				{
					// Lets the editor move the position to one usable for a breakpoint, by the
					// editor's own rule, before the lookup.
					iPosition = (editorViewInFront as IHasModifiableBreakpoints).ModifyPositionForBreakpoint(iPosition);
				}

				IBP bpTemp = null;
				long positionCombination = 0;

				// We only need position and length for FindByPosition.
				IBreakpoint bpTempSearch = null;
				// Any step of the context, compiled POU and breakpoint list chain may be null. A
				// null at any step leaves bpTempSearch null and leads to the warning branch.
				ICompileContext compileContextSearch = Common.GetCompileContext(iHasOnlineMode.OnlineState.OnlineApplication);
				if(compileContextSearch != null)
				{
					ICompiledPOU compiledPOUSearch = Common.FindCompiledPOU(compileContextSearch, editorViewInFront);
					if(compiledPOUSearch != null)
					{
						IBreakpointList breakpointListSearch = compiledPOUSearch.BreakpointList;  
						if(breakpointListSearch != null)
						{  
							bpTempSearch = breakpointListSearch.FindBySourcePosition(new MySourcePosition(editorViewInFront.Editor.ProjectHandle, editorViewInFront.Editor.ObjectGuid, iPosition));
							if(bpTempSearch != null)
							{
								iLength					= bpTempSearch.Position.Length;
								// PositionCombination is what existing breakpoints' Position is
								// compared with and what a new breakpoint is created at, not the
								// raw caret position.
								positionCombination		= bpTempSearch.Position.PositionCombination;
							}
						}
					}
				}

				if (bpTempSearch != null)
				{
						// Get already inserted breakpoints
						IBP[] bpOld = Common.BPManager.GetBreakpoints(iHasOnlineMode.OnlineState.OnlineApplication, editorViewInFront.Editor.ProjectHandle, editorViewInFront.Editor.ObjectGuid, iHasOnlineMode.OnlineState.InstancePath);
						Debug.Assert(bpOld != null);

						// Use the FindByPosition function to get breakpoint position and Length.
						ICompileContext compileContext = Common.GetCompileContext(iHasOnlineMode.OnlineState.OnlineApplication);
						if(compileContext != null)
						{
							ICompiledPOU compiledPOU = Common.FindCompiledPOU(compileContext, editorViewInFront);
							if(compiledPOU != null)
							{
								IBreakpointList breakpointList = compiledPOU.BreakpointList;  
								if(breakpointList != null)
								{  
									bpTempSearch = breakpointList.FindBySourcePosition(new MySourcePosition(editorViewInFront.Editor.ProjectHandle, editorViewInFront.Editor.ObjectGuid, iPosition));
									if(bpTempSearch != null)
									{
										iLength					= bpTempSearch.Position.Length;
										positionCombination		= bpTempSearch.Position.PositionCombination;
									}
								}
							}
						}
						
						// take another closer look in the array. maybe there is already a breakpoint at theposition indicated by the found position combination
						foreach (IBP bp in bpOld)
						{	
							// Both position and length must match. If the list entry has Length 4
							// and an existing breakpoint at the same combination has Length 6,
							// that breakpoint is not treated as this location, and a new one is
							// created.
							if(bp.Position == positionCombination && bp.Length == iLength)
							{
								bpTemp = bp;
								break;
							}
						}
						
						if (bpTemp == null)
						{
							// no breakpoint has been found so we insert one
							bpTemp = Common.BPManager.CreateBreakpoint(iHasOnlineMode.OnlineState.OnlineApplication, 
								editorViewInFront.Editor.ProjectHandle, editorViewInFront.Editor.ObjectGuid, positionCombination, iHasOnlineMode.OnlineState.InstancePath, null, HitCountCondition.none, -1);
							Common.BPManager.SetBreakpoint(bpTemp);
							Common.BPManager.EnableBreakpoint(bpTemp);
						}
						else
						{
							// clear the breakpoint
							Common.BPManager.ClearBreakpoint(bpTemp);
						}  
				
				}
				else
				{
					// The resource text is a format string whose placeholder receives the location
					// text of the possibly adjusted caret position.
					string sTextWithPlaceholder = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CannotSetBreakpoint");
					string sLocation = Common.GetLocationText(editorViewInFront.Editor.ProjectHandle, editorViewInFront.Editor.ObjectGuid, iPosition);
					string sText = String.Format(sTextWithPlaceholder, sLocation);
					SystemInstances.Engine.MessageService.Warning(sText);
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
		/// <summary>
		/// No icon; LargeIcon returns this value too, so both are null.
		/// </summary>
		public System.Drawing.Icon SmallIcon { get { return null; } }
		#endregion

		#region "IObjectWithSite"
		public void RemovedFromUI() {}
		#endregion

		#region "IMenuEntry"
		public Guid Category { get {	return BreakpointCommandCategory.TypeGuid; } }
		#endregion

		#region "IBatchableCommand"
		public string[] BatchCommand { get {	return BATCH_COMMAND; } }
		#endregion

	}
}
