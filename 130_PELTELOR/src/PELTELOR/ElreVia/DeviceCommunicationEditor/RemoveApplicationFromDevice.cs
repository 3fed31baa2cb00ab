/*
 * Removes applications from the device through the active applications page. IsVisible always
 * returns false and Enabled always returns true, so the command appears in no menu and runs
 * through its batch command. ExecuteBatch looks up the page again on each call and does nothing
 * when no page is found.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[TypeGuidAttribute("{03178CC9-C563-4066-9D26-3F374ADBBAE4}")]
	public class RemoveApplicationFromDevice :  IStandardCommand
	{
		/// <summary>
		/// Set by every TryToGetAppPage call, and null when the helper finds no applications page.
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
				return Strings.Command_RemoveApplications;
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
	
		
		private static readonly string[] BATCH_COMMAND = new string[] { "devicecommunication", "removeapplication" };
		
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		/// <summary>
		/// The arguments are ignored. The removal itself is done by the page's RemoveApplications.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if(TryToGetAppPage())
			{
				_apppage.RemoveApplications();
			}
		}

		private bool TryToGetAppPage()
		{
			_apppage = PELTELOR.ElreVia.DeviceCommunicationEditor.ApplicationPageHelper.GetAppPage();
			return _apppage != null;
		}
		
	}
}
