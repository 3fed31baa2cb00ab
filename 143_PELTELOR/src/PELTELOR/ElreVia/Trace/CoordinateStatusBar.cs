/*
 * Supplies a 400-pixel status bar field that is visible while a trace is active. It shows the
 * cursor time, or the mouse position when the cursor time string is empty, followed by notes for a
 * stopped trace, a reached trigger or a pending trigger. Online state comes from the trace itself
 * when it is running, from its manager when one is set, or otherwise from the online manager's
 * login state for the trace's object.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;


namespace PELTELOR.ElreVia.Trace
{
	[TypeGuid("{E19803AF-AB5F-461e-A1F7-5E29D4214219}")]
	public class CoordinateStatusBar : ITextStatusField
	{
		#region IStatusField Members

		public int Width
		{
			get { return 400; }
		}

		public ICommand DoubleClickCommand
		{
			get { return null; }
		}

		public Color BackColor
		{
			get { return Color.Transparent; }
		}

		public Color ForeColor
		{
			get { return Color.Black; }
		}

		public bool Visible
		{
			get { return (TraceBaseCommand.ActiveTrace != null); }
		}

		public string Text
		{
			get
			{
				try
				{
					ITraceEditor trace = TraceBaseCommand.ActiveTrace;
					if(trace == null || trace.MetaObject == null)
						return null;
					//sometimes the trigger time is more important ...
					string stPos = trace.GetCursorTimeString();
					if(stPos == String.Empty)
						stPos = trace.MousePositionString;
					

					//check online state ...
					bool bOnline = false;
					bool bRunning = false;
					// A running trace counts as online without asking the manager or the online
					// manager.
					if(trace.IsRunning()) 
					{
						bRunning = true;
						bOnline = true;
					}
					else if(trace.Manager != null)
						//generic(ex. LogicalDevice)
						bOnline = trace.IsOnline();
					else
					{
						IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(trace.MetaObject.ObjectGuid);
						bOnline = (app != null && app.IsLoggedIn);
					}

					if(bOnline && !bRunning)
						stPos += "  " + Strings.TraceStopped;
					
					// A reached trigger takes precedence. The waiting note needs both a running
					// trace and the Enabled trigger flag.
					if(trace.Record.Status.tsTriggerState == TriggerState.reached)
						stPos += "  " +Strings.TriggerReached;
					else if(bRunning && (trace.Record.TriggerFlags & TriggerFlags.Enabled) != 0)
						stPos += "  " +Strings.WaitingForTrigger;

					return stPos;
				}
				catch	//it's a status-field: there are to many chances to cause exception at loading plugins (at least before IEC-Project existed).
				{ return null; }
			}
		}
		#endregion
	}
}
