using System;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
	/// <summary>
	/// Context-menu command that opens the scan dialog for the single selected device.
	/// </summary>
	[TypeGuid("{9e09762c-94a5-4651-a413-1a614eeeed80}")]
	public class ScanASiCommand : IStandardCommand
	{
		public static readonly Guid GUID_DEVICECMDCATEGORY = new Guid( "61ACA6D6-F298-47be-972E-99601E7E9410" );


		#region IStandardCommand Members


		public void ExecuteBatch( string[] arguments )
		{
			IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
			ISVNode[] selected = primaryProject.SelectedSVNodes;
			// Does nothing unless exactly one node is selected.
			if( selected != null && selected.Length == 1 )
			{
				ScanASiCommandHelper.Execute( primaryProject );
			}
		}

		/// <summary>
		/// Command enabled state: via IsVisible and commandstate (greyed out)
		/// </summary>
		public bool Enabled
		{
			get
			{
				IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
				// Enabled only when the selected device has a connector of master module type.
				return primaryProject != null && ScanASiCommandHelper.CheckASiMasterDeviceSelected( primaryProject );
			}
		}
		/// <summary>
		/// Command visible state: overrides supression of context menu commands
		/// </summary>
		public bool IsVisible( bool bContextMenu )
		{
			// Shown in context menus only, never in regular menus or toolbars.
			return bContextMenu;
		}

		public void AddedToUI()
		{
			//nothing to do
		}

		public void RemovedFromUI()
		{
			//nothing to do
		}


		public Guid Category
		{
			get
			{
				return GUID_DEVICECMDCATEGORY;
			}
		}

		public string Name
		{
			get
			{
				return Strings.ScanASiCommandName;
			}
		}

		public string Description
		{
			get
			{
				return Strings.ScanASiCommandDesc;
			}
		}

		public string ToolTipText
		{
			get
			{
				return Strings.ScanASiCommandToolTip;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return null;
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return null;
			}
		}

		//since no batch command is used -> return null
		public string[] BatchCommand
		{
			get { return null; }
		}

		public string[] CreateBatchArguments()
		{
			//not used, since no batchcommando
			return new string[0];
		}

		#endregion
	}
}
