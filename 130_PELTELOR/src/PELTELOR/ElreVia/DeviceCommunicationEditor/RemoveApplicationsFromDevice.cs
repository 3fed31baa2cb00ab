/*
 * Batch counterpart that calls RemoveAllApplications on the active applications page. IsVisible
 * always returns false and Enabled always returns true, so the command appears in no menu and is
 * reached through its batch command. ExecuteBatch fetches the page again on every call and does
 * nothing when none is found.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[TypeGuidAttribute("{F6818F3A-4BB9-43E5-98B9-F122EE191717}")]
	public class RemoveApplicationsFromDevice :IStandardCommand
	{
		/// <summary>
		/// Refreshed by each TryToGetAppPage call, and null when no applications page is active.
		/// </summary>
		private ApplicationsPage _apppage;
		public string[] CreateBatchArguments()
		{
			return new string[] { };
		}

		
		public void AddedToUI() {}
		public void RemovedFromUI() {}
		public System.Guid Category
		{
			get
			{
				return DeviceCommunicationCommandCategory.COMMUNICATION_CATEGORY;
			}
		}
		
		public string Name
		{
			get
			{
				return Strings.Command_RemoveApplication;
			}
		}
		
		public string Description
		{
			get
			{
				return this.Name;
			}
		}
		
		public string ToolTipText
		{
			get
			{
				return this.Name;
			}
		}
		
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return null;
			}
		}
		
		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return null;
			}
		}
		
		public bool Enabled
		{
			get
			{
				return true;
			}
		}
		
		public bool IsVisible(bool bContextMenu)
		{
			return false;	
		}
	

		private static readonly string[] BATCH_COMMAND = new string[] { "devicecommunication", "removeapplications" };
		
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		/// <summary>
		/// The arguments are ignored. The page decides how all applications are removed.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if(TryToGetAppPage())
			{
				_apppage.RemoveAllApplications();
			}
		}

		private bool TryToGetAppPage()
		{
			_apppage = ApplicationPageHelper.GetAppPage();
			return _apppage != null;
		}
	}
}
