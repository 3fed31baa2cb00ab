/*
 * Represents one I/O channel of a submodule as a row in a tree table. It supplies the cell
 * contents for each column, picks an icon, and builds a NodeID from the submodule's device, slot
 * and subslot plus the channel's posId. Reading values stays inside the node. Edits of columns 1
 * to 3 are passed to the shared IOxSController, which opens the mapping editor for this node. The
 * icons are static bitmaps that are loaded once, when the first IONode is constructed.
 */
using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProfinetIO.RecordDataEditor;
using PELTELOR.ElreVia.ProfinetIO.OnlineStatus;
using PELTELOR.ElreVia.ProfinetIO.PNStructures;
using PELTELOR.ElreVia.ProfinetIO.Scan;
using PELTELOR.ElreVia.ProfinetIO.Util;
using PELTELOR.ElreVia.ProfinetIO.OnlineServices;

namespace PELTELOR.ElreVia.ProfinetIO.IOxS
{
    internal class IONode : IOxSNodeBase
    {
        /// <summary>
        /// These images are shared by all IONode instances. They are filled on the first
        /// construction, not when the type loads, and are kept apart from the images of IOxSNode.
        /// </summary>
        private static System.Drawing.Image s_paramImage = null;
        private static System.Drawing.Image s_structuredParamImage = null;
        private static System.Drawing.Image s_inputChannelImage = null;
        private static System.Drawing.Image s_outputChannelImage = null;
        private static System.Drawing.Image s_manualAddressImage = null;
        
        private IOxSController controller;
       
        private SubmoduleNode submoduleNode;
        internal SubmoduleNode SubmoduleNode
        { get { return submoduleNode; } }

        private ChannelInfo channelInfo;
        internal ChannelInfo ChannelInfo
        {
            get { return channelInfo; }
        }

        private ChannelType _channelType;
        public ChannelType ChannelType
        {
            get { return _channelType;  }
            set { _channelType = value; }
        }

		internal IONode(IOxSController controller, SubmoduleNode submoduleNode, ChannelInfo channelInfo)
        {
			// Only s_structuredParamImage is tested because all five images are assigned together
			// in this block.
			if (s_structuredParamImage == null)
			{
				s_paramImage = Strings.ParameterSmall.ToBitmap();
				s_structuredParamImage = Strings.StructuredParameterSmall.ToBitmap();
				s_inputChannelImage = Strings.InputChannelSmall.ToBitmap();
				s_outputChannelImage = Strings.OutputChannelSmall.ToBitmap();

                s_manualAddressImage = Strings.ManualAddress.ToBitmap();
			}

            this.controller = controller;
            this.submoduleNode = submoduleNode;
            this.channelInfo = channelInfo;
        }

		#region Virtual methods

		/// <summary>
		/// The slot comes from the module of a ModuleConfig or SlaveConfig. For a SubmoduleConfig
		/// it is copied from the parent's ID, which needs the parent to be a PNDeviceNode. Any
		/// other device type leaves slot at its default of 0.
		/// </summary>
		protected override NodeID GetID()
		{
			NodeID nodeID = new NodeID();
			PNIODevice device = SubmoduleNode.PnDevice;
			nodeID.guid = device.guid;
			if (device is ModuleConfig) nodeID.slot = (device as ModuleConfig).module.slotNumber;
			else if (device is SlaveConfig) nodeID.slot = (device as SlaveConfig).module.slotNumber;
			else if (device is SubmoduleConfig)
			{
				PNDeviceNode deviceNode = SubmoduleNode.Parent as PNDeviceNode;
				nodeID.slot = deviceNode.ID.slot;
			}
			nodeID.subslot = submoduleNode.Submodule.subslotNumber;
			nodeID.posId = channelInfo.posId;
			return nodeID;
		}
        
        /// <summary>
        /// Get display value of specified column of this node.
        /// </summary>
        /// <param name="nColumnIndex">Index of column whose value to get.</param>
        /// <returns>Display value value for the specified column.</returns>
        public override object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case 0:
                    // Column 0 pairs the icon chosen by GetImage with the channel name.
                    return new PELTELOR.ElreVia.Controls.Controls.IconLabelTreeTableViewCellData(GetImage(), channelInfo.name);
                case 1:
                    {
                        IIoMapping mapping = channelInfo.mapping;
                        // The variable name is shown only when the IEC address is automatic and at
                        // least one variable mapping exists. A manual address or an empty mapping
                        // list gives an empty cell.
                        if (mapping.AutomaticIecAddress && mapping.VariableMappings.Count > 0) return mapping.VariableMappings[0].Variable;
                        else return string.Empty;
                    }
                case 4:
                    return channelInfo.type;
                case 2:
                    {
                        string address = channelInfo.mapping.IecAddress;
                        // A manual address is marked with the manual-address icon, while an
                        // automatic one shows only the address text.
                        System.Drawing.Image image = (channelInfo.mapping.AutomaticIecAddress) ? null : s_manualAddressImage;
                        return new PELTELOR.ElreVia.Controls.Controls.IconLabelTreeTableViewCellData(image, address);
                    }
                // Column 3 also lands here and shows an empty string, yet its edits still go to
                // the mapping editor through SetValue.
                default:
                    {
                        return string.Empty;
                    }
            }
        }

        private System.Drawing.Image GetImage()
        {
            System.Drawing.Image image;
            // A node whose parent is another IONode is a nested element, so only top-level nodes
            // get the input or output channel icon. A node with children gets the structured icon
            // before either of these is checked.
            bool isParam = !(Parent is IONode);
            if(ChildCount > 0)
                image = s_structuredParamImage;
            else if(isParam && ChannelType == ChannelType.Input)
                image = s_inputChannelImage;
            else if(isParam && ChannelType == ChannelType.Output)
                image = s_outputChannelImage;
            else
                image = s_paramImage;
            return image;
        }

        /// <summary>
        /// Determines if specified column is editable.
        /// </summary>
        /// <param name="nColumnIndex">Index of column to determine editable state.</param>
        /// <returns>True if specified column is editable, false otherwise.</returns>
        public override bool IsEditable(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case 1:
                case 2:
                case 3:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Set new display value for the specified column.
        /// </summary>
        /// <param name="nColumnIndex">Index of column to set value.</param>
        /// <param name="value">New display value.</param>
        public override void SetValue(int nColumnIndex, object value)
        {
            switch(nColumnIndex)
            {
                case 1:
                case 2:
                case 3:
                    // The value argument is not used. Editing columns 1 to 3 only asks the
                    // controller to open the mapping editor for this node, and other columns do
                    // nothing.
                    controller.OpenMappingEditor(this);
                    break;
            }
        }

        #endregion
    }
} // namespace PELTELOR.ElreVia.ProfinetIO.IOxS
