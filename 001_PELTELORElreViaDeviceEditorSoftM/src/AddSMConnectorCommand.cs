/*
 * Defines two menu commands that attach a generic DSP402 axis connector to the device selected in
 * the project tree. One command uses the SM drive types and the other the SML drive types.
 * Visibility comes from CH.CanAppendGenericDSP402Axis, which decides whether the selected device
 * may take such a connector. On execution, each command reads the selection again, builds the
 * connector XML with CH.CreateConnector according to the device's type, and passes it to
 * CH.AddConnector. Neither command uses batch arguments, icons or the UI add and remove hooks.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.DeviceObject;

#endregion

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	/// <summary>
	/// SM variant: it requires the root of the selection to be an SM PLC, and it may show the
	/// Info_DS402 message before adding the connector.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.SoftMotion.chm::/add_SoftMotion_DSP402_axis.htm")]
	[TypeGuid("{645705C7-5921-4059-BB72-F5DCC6A0BC64}")]
	public class AddSMConnectorCommand : IStandardCommand
	{
		#region ICommand Members
        /// <summary>
        /// This is the same category GUID as in CH and AddSMLConnectorCommand, and Category returns
        /// it.
        /// </summary>
        public static readonly Guid GUID_DEVICECMDCATEGORY = new Guid("61ACA6D6-F298-47be-972E-99601E7E9410");
		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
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
                return Strings.Cmd_AddSMConnector_Name;
			}
		}

		public string Description
		{
			get
			{
				return Strings.Cmd_AddSMConnector_Desc;
			}
		}

		public string ToolTipText
		{
			get
			{
				return Name;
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

        public Boolean Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// Passing true for bNeedsSoftMotionPLC means the axis is offered only when the topmost
        /// parent object of the selection is a device of SMConstants.SM_PLC_TYPE. When called for a
        /// context menu, the device tree must also be the active view.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return CH.CanAppendGenericDSP402Axis(bContextMenu, true);
		}

		public string[] BatchCommand
		{
			get
			{
				return null;
			}
		}
        /// <summary>
        /// Holds the Id of the device for which Info_DS402 was last shown. Because it is static,
        /// every instance shares it for the whole process. Adding axes to the same device again
        /// does not show the message again, but selecting a different device shows it once more.
        /// </summary>
        public static string s_sLastAttachedConnector = "";
        public void ExecuteBatch(string[] arguments)
        {
            IDeviceObject deviceR = CH.GetSelectedDevice();
            IGenericInterfaceExtensionProvider giep = deviceR as IGenericInterfaceExtensionProvider;
            // The selection is checked again here because execution does not depend on IsVisible
            // having been called first. A device without the "AddConnector" extension function is
            // left unchanged.
            if (deviceR != null && giep != null && giep.IsFunctionAvailable("AddConnector"))
            {
                if (s_sLastAttachedConnector != deviceR.DeviceIdentification.Id)
                {
                    s_sLastAttachedConnector = deviceR.DeviceIdentification.Id;
                    SystemInstances.Engine.MessageService.Information(Strings.Info_DS402);
                }
                string conn = null;
                if (deviceR.DeviceIdentification.Type == SMConstants.ETC_SLAVE_TYPE)
                {
                    conn = CH.CreateConnector(1000, 1, "Common.SoftMotion.EtherCAT.DSP402", SMConstants.SM_DRIVE_DS402_GENERIC, SMConstants.SM_DRIVE_ETHERCAT, new System.Version(3,5,4,10));
                }
                else if (deviceR.DeviceIdentification.Type == SMConstants.CAN_REMOTE_DEVICE)
                {
                    conn = CH.CreateConnector(1000, 0, "Common.SoftMotion.CAN.DSP402", SMConstants.SM_DRIVE_DS402_GENERIC, SMConstants.SM_DRIVE_CAN, new System.Version(3, 5, 4, 10));
                }
                else
                {
                    // Any other device type gets no connector, although the message above may
                    // already have been shown by this point.
                    return;
                }

                CH.AddConnector(deviceR, conn);
            }

        }

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}
		#endregion
	}

	#region AddSMLConnectorCommand
	[AssociatedOnlineHelpTopic("elrevia.chm::/add_softmotionlight_dsp402_axis.htm")]
    [TypeGuid("{6BACCA9E-B0E1-4D69-934E-6AB2767471FA}")]
    public class AddSMLConnectorCommand : IStandardCommand
    {
        #region ICommand Members
        public static readonly Guid GUID_DEVICECMDCATEGORY = new Guid("61ACA6D6-F298-47be-972E-99601E7E9410");
        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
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
                return Strings.Cmd_AddSMLConnector_Name;
            }
        }

        public string Description
        {
            get
            {
                return Strings.Cmd_AddSMLConnector_Desc;
            }
        }

        public string ToolTipText
        {
            get
            {
                return Name;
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

        public Boolean Enabled
        {
            get { return true; }
        }

        public bool IsVisible(bool bContextMenu)
        {
            // Passing false accepts any root device. The selected device must still be of
            // ETC_SLAVE_TYPE or CAN_REMOTE_DEVICE type and must not already have a generic DS402
            // parent connector of either variant.
            return CH.CanAppendGenericDSP402Axis(bContextMenu, false);
        }


        public string[] BatchCommand
        {
            get
            {
                return null;
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            IDeviceObject deviceR = CH.GetSelectedDevice();
            IGenericInterfaceExtensionProvider giep = deviceR as IGenericInterfaceExtensionProvider;
            if (deviceR != null && giep != null && giep.IsFunctionAvailable("AddConnector") )
            {
                string conn = null;
                if (deviceR.DeviceIdentification.Type == SMConstants.ETC_SLAVE_TYPE)
                {
                    conn = CH.CreateConnector(1000, 1, "Common.SoftMotionLight.EtherCAT.DSP402", SMConstants.SML_DRIVE_DS402_GENERIC, SMConstants.SML_DRIVE_ETHERCAT, new Version(3,5,4,0));
                }
                else if (deviceR.DeviceIdentification.Type == SMConstants.CAN_REMOTE_DEVICE)
                {
                    conn = CH.CreateConnector(1000, 0, "Common.SoftMotionLight.CAN.DSP402", SMConstants.SML_DRIVE_DS402_GENERIC, SMConstants.SML_DRIVE_CAN, new Version(3,5,4,0));
                }
                else
                {
                    return;
                }

                CH.AddConnector(deviceR, conn);
            }

        }

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }
        #endregion
    }
    #endregion


}
