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
    /// Context-menu command that disconnects the selected DTM. It is enabled while the DTM is
    /// online or NonVolatileNotUploaded.
    /// </summary>
    [TypeGuid("{C2B8FB4C-11EC-43a5-8CCB-6639190BCBD2}")]
	public class GoOfflineCommand : IStandardCommand
	{
		#region IListCommand implementation

		/// <summary>
		/// Filled on demand by Initialize. It stays null while FdtHelper returns none.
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
		private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "gooffline" };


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
            get { return Strings.CommandDtmGoOffline_Name; }
		}

		/// <summary>
		/// Command is enabled.
		/// </summary>
        private int _nProjectHandle;
        private Guid _objectGuid;
		public bool Enabled
		{
			get
			{
				Initialize();
                // The conditions short-circuit. The state is queried only after project load, a
                // DTM-enabled selection and a successful lock call.
                if (_fdt != null && _fdt.CheckProjectLoadFinished() && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid) && DtmInstanceController.LockDtmInstanceForCommand(_objectGuid)) { 
                    OEMFDTContainer.Runtime.DTMStateEnum stat = _fdt.GetDtmState(_nProjectHandle, _objectGuid);
                    // Offline and every other state leave the command disabled. These two states
                    // are the only ones that offer going offline.
                    if (stat == OEMFDTContainer.Runtime.DTMStateEnum.DtmStateOnline || stat == OEMFDTContainer.Runtime.DTMStateEnum.DtmStateNonVolatileNotUploaded)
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
            // The selection is checked again because it may have changed since Enabled ran. If it
            // is no longer DTM enabled, the call does nothing.
            if(_fdt != null && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid))
                _fdt.GoOffline(_nProjectHandle, _objectGuid, false);
        }

        public bool IsVisible(bool bContextMenu)
        {
            if (bContextMenu)
            {
                Initialize();
                // Shown only in context menus over a navigator view. Enablement is checked
                // separately.
                if (_fdt != null && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid))
                {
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
            get { return Strings.CommandDtmGoOffline_Name; }
		}

		/// <summary>
		/// The current command was removed from the UI
		/// </summary>
		public void RemovedFromUI()
		{
			// no specific UI elements were created
		}

		/// <summary>
		/// Text for Tooltip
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
