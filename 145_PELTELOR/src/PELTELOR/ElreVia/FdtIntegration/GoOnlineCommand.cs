using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.DeviceObject;


namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Context-menu command that connects the selected DTM. It is enabled only while the DTM is
    /// offline.
    /// </summary>
    [TypeGuid("{93426757-3488-4cb2-B0B7-8351451CDC6A}")]
	public class GoOnlineCommand : IStandardCommand
	{
		#region IListCommand implementation

		/// <summary>
		/// Filled on demand by Initialize. It stays null while FdtHelper returns none, and later
		/// calls try again.
		/// </summary>
		private FdtIntegration _fdt;

        /// <summary>
        /// Returns a list of arguments for the batch execution
        /// </summary>
        /// <returns>batch arguments</returns>
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }
		#endregion

		/// <summary>
		/// Batch name
		/// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "goonline"};

		/// <summary>
		/// The current command was added to the UI
		/// </summary>
		public void AddedToUI()
		{
			// see IListCommand
		}

		#region ICommand

		/// <summary>
		/// Category of the command
		/// </summary>
		public Guid Category
		{
			get { return FdtConstants.GUID_FDTCOMMANDCATEGORY; }
		}

        /// <summary>
        /// Description of the command
        /// </summary>
        public string Description
        {
            get { return Strings.CommandDtmGoOnline_Name; }
        }

		/// <summary>
		/// Command is enabled.
		/// </summary>
        private int _nProjectHandle;
        /// <summary>
        /// Written as out values by every selection check in Enabled, IsVisible and ExecuteBatch.
        /// </summary>
        private Guid _objectGuid;
		public bool Enabled
		{
			get
			{
				Initialize();
                // The conditions short-circuit. The state is read only after the project has
                // finished loading, the selection is DTM enabled and the lock call has returned
                // true.
                if (_fdt != null && _fdt.CheckProjectLoadFinished() && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid) && DtmInstanceController.LockDtmInstanceForCommand(_objectGuid))
                { 
                    OEMFDTContainer.Runtime.DTMStateEnum stat = _fdt.GetDtmState(_nProjectHandle, _objectGuid);
                    // Any other state, including online or NonVolatileNotUploaded, leaves the
                    // command disabled.
                    if (stat == OEMFDTContainer.Runtime.DTMStateEnum.DtmStateOffline)
                        return true;
                }
                return false;
			}
		}

		/// <summary>
		/// Execute command.
		/// </summary>
        public string[] BatchCommand
        {
            get
            {
                return BATCH_COMMAND;
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            Initialize();
            // The selection is read again at execution time because it may have changed since
            // Enabled ran. Nothing happens if it is no longer DTM enabled.
            if (_fdt != null && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid)) 
                _fdt.GoOnline(_nProjectHandle, _objectGuid);
        }

        public bool IsVisible(bool bContextMenu)
        {
            if (bContextMenu)
            {
                Initialize();
                // The command is shown only in context menus, over a navigator view, with a
                // DTM-enabled selection. Enablement is decided separately in Enabled.
                if (_fdt != null && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid)) {
                    INavigatorControl navCtrl = (SystemInstances.Engine.Frame != null) ? SystemInstances.Engine.Frame.ActiveView as INavigatorControl : null;
                    return (navCtrl != null);
                }
            }
            return false;
        }

		/// <summary>
		/// Icon for lists, Treeview
		/// </summary>
		public Icon SmallIcon
		{
			get { return null; }
		}

		/// <summary>
		/// Icon for IconBar
		/// </summary>
		public Icon LargeIcon
		{
			get { return null; }
		}

		/// <summary>
		/// The human readable name for a command
		/// </summary>
		public string Name
		{
            get { return Strings.CommandDtmGoOnline_Name; }
		}

		/// <summary>
		/// The current command was removed from the UI
		/// </summary>
		public void RemovedFromUI()
		{
			// no specific UI elements were created
		}

		/// <summary>
		/// Command description.
		/// </summary>
		public string ToolTipText
		{
			get { return Name; }
		}
		#endregion

		/// <summary>
		/// Retrieve FdtIntegration from projectenvironment
		/// </summary>
		private void Initialize()
		{
			if (_fdt == null)
				_fdt = FdtHelper.GetFdtIntegration();
		}
	}
}
