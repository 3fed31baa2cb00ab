/*
 * Brings the editor to the statement where the active application is halted, both on request and
 * whenever the online manager reports a new current position. ShowCurrentStatement asks the
 * breakpoint manager for the stop location and opens the matching online editor view there.
 * ExecuteBatch and the position-change handler both route through it. Enabled only allows the
 * command while the active application exists, supports the feature and is stopped at a
 * breakpoint.
 */
using System;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;


namespace PELTELOR.ElreVia.Breakpoints
{
	#region << ShowCurrentStatementCommand >>
	[TypeGuid("{0D232328-C966-41a2-9869-B86ED063B225}")]
	[AssociatedOnlineHelpTopic("core.Breakpoints.Breakpoints.chm::/Show_Current_Statement.htm")]
	public class ShowCurrentStatementCommand : PELTELOR.ElreVia.Core.Commands.IStandardCommand
	{
		#region "constructor"
		/// <summary>
		/// Subscribes once per instance at construction; if no online manager exists at that
		/// moment, this instance never receives position updates.
		/// </summary>
		public ShowCurrentStatementCommand()
		{
			// events of the OnlineManager
			if  (SystemInstances.OnlineMgr != null)
			{
				SystemInstances.OnlineMgr.CurrentPositionChanged += new CurrentPositionChangedEventHandler( this.OnCurrentPositionChanged );
			}
		}
		#endregion

		#region "IBatchableCommand"
		private static readonly string[] BATCH_COMMAND = new string[] { "breakpoints", "showcurrentstatement" };
		public string[] CreateBatchArguments() {return new string[0];}
		#endregion

		#region "IStandardCommand"
		public string ToolTipText { get { return this.Name; } }
		public bool IsVisible(bool bContextMenu) 
		{ 
			if (bContextMenu)
			{
				// Never offered in context menus, only on the toolbar when the device supports the
				// feature.
				return false;
			}
			else // toolbar
			{
				return OnlineDeviceFeatureHelper.CheckFeatureSupport(OnlineFeatureEnum.ProceedToLine);
			}
		}
		public System.Drawing.Icon LargeIcon { get { return this.SmallIcon; } } 
		#endregion
		
		#region "ICommandPart"
		public string Description  { get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ShowCurrentStatementCommandDescription"); } }
		public string Name         { get	{ return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ShowCurrentStatementCommandName"); } }
		public bool Enabled        
		{ 
			get	
			{ 
				if (Common.ActiveApplicationGuid == System.Guid.Empty) { return false; }
				// Check whether debugging is allowed at all for the current device.
				if (!OnlineDeviceFeatureHelper.CheckFeatureSupport(OnlineFeatureEnum.ProceedToLine)) { return false; }
				
				IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(Common.ActiveApplicationGuid);

				// A null application, or any state other than StoppedByBreakpoint, disables the
				// command.
				return app != null && app.ApplicationState == ApplicationState.StoppedByBreakpoint;
			} 
		}
		#endregion

		#region "IBatchableCommand"
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new System.ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BATCH_COMMAND);
			// Failures are shown to the user as an error message carrying the full exception text
			// instead of propagating to the caller.
			try
			{
				this.ShowCurrentStatement();
			}
			catch (System.Exception e)
			{
				SystemInstances.Engine.MessageService.Error(e.ToString());
			}
		}
		private void ShowCurrentStatement()
		{
		    int handle;
			Guid guidPOU;
			long position;
			int  length;
			string sInputParamNames;
			string sInputParamValues;
			int numInputParams;

			// When GetCurrentStatement returns false nothing is opened. Of its outputs, only the
			// handle, POU guid, position and input parameter names are passed on.
			if (Common.BPManager.GetCurrentStatement(Common.ActiveApplicationGuid, out handle, out guidPOU, out position, out length, out sInputParamNames, out sInputParamValues, out numInputParams))
			{
				//open the according POU at the according position
				Common.OpenOnlineEditorView(handle, guidPOU, position, sInputParamNames);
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
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.ShowCurrentStatementSmall.ico");				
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

		#region event handler
		/// <summary>
		/// Runs only when a UI frame is present and swallows every exception, so a failed
		/// navigation does not escape into the online manager's event dispatch.
		/// </summary>
		private void OnCurrentPositionChanged( object sender, OnlineEventArgs e )
		{
			try
			{
				if (SystemInstances.Engine.Frame != null)
				{
					this.ShowCurrentStatement();				
				}
			}
			catch 
			{} // Do nothing
		}
		#endregion
	}
	#endregion
}
