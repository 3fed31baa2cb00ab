/*
 * Represents one of the two provider-status rows, input or output, that a submodule has in the I/O
 * tree table. Column 0 shows a check box image driven by Active together with a localized name,
 * and edits there pass the new bool to IOxSController.UpdateIOXS. Edits of columns 1 to 3 open the
 * mapping editor through the same controller. A node without a ChannelInfo starts inactive and
 * shows only column 0. Its NodeID reuses the submodule's device, slot and subslot and sets posId
 * to a fixed value for each type.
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
    internal class IOxSNode : IOxSNodeBase
    {
        /// <summary>
        /// Selects both the name shown in column 0 and the fixed posId used by GetID.
        /// </summary>
        internal enum IOxSType
        {
            InputPS,
            OutputPS
        }

        private static System.Drawing.Image s_paramImage = null;
        private static System.Drawing.Image s_structuredParamImage = null;
        private static System.Drawing.Image s_inputChannelImage = null;
        private static System.Drawing.Image s_outputChannelImage = null;
        private static System.Drawing.Image s_manualAddressImage = null;
        /// <summary>
        /// Unlike the other images, the check box bitmaps are loaded at type initialization from
        /// embedded resources in the TreeTableView assembly.
        /// </summary>
        private static System.Drawing.Image s_checkedImage = ResourceHelper.LoadBitmap(typeof(PELTELOR.ElreVia.Controls.Controls.TreeTableView), "PELTELOR.ElreVia.Controls.Controls.Checked.bmp", System.Drawing.Point.Empty);
        private static System.Drawing.Image s_uncheckedImage = ResourceHelper.LoadBitmap(typeof(PELTELOR.ElreVia.Controls.Controls.TreeTableView), "PELTELOR.ElreVia.Controls.Controls.Unchecked.bmp", System.Drawing.Point.Empty);

        private IOxSController controller;

        private SubmoduleNode submoduleNode;
        internal SubmoduleNode SubmoduleNode
        { get { return submoduleNode; } }

        private ChannelInfo channelInfo;

        private IOxSType type;
        internal IOxSType Type
        { get { return type; } }

        /// <summary>
        /// The setter only stores the flag, and GetValue reads it to choose the checked or
        /// unchecked image.
        /// </summary>
        private bool active;
        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
            }
        }

        internal IOxSNode(IOxSController controller, SubmoduleNode submoduleNode, ChannelInfo channelInfo, IOxSType type)
        {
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
            this.type = type;
            // A null channelInfo means this status has no mapping, so the node starts unchecked.
            this.active = this.channelInfo != null;
        }

		/// <summary>
		/// The slot is resolved the same way as in IONode.GetID, including the fallback to 0 for
		/// other device types.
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
			// Both IOxS rows of one submodule share guid, slot and subslot. The fixed posIds
			// 0xFFFFFFF0 and 0xFFFFFFF1 are what keep their NodeIDs apart.
			switch (Type)
			{
				case IOxSType.InputPS:
					nodeID.posId = 0xFFFFFFF0;
					break;
				case IOxSType.OutputPS:
					nodeID.posId = 0xFFFFFFF1;
					break;
			}
			return nodeID;
		}
        
        /// <summary>
        /// Get display value of specified column of this node.
        /// </summary>
        /// <param name="nColumnIndex">Index of column whose value to get.</param>
        /// <returns>Display value value for the specified column.</returns>
        public override object GetValue(int nColumnIndex)
        {
			if (nColumnIndex == 0)
			{
				// The check box image follows the stored Active flag, not whether a mapping
				// exists.
				System.Drawing.Image image = (active) ? s_checkedImage : s_uncheckedImage;
				String name = String.Empty;
				switch (type)
				{
					case IOxSType.InputPS:
						name = Strings.IOxS_PSInput;
						break;
					case IOxSType.OutputPS:
						name = Strings.IOxS_PSOutput;
						break;
				}
				return new PELTELOR.ElreVia.Controls.Controls.IconLabelTreeTableViewCellData(image, name);
			}
			else
			{
				// With no ChannelInfo, every column except 0 is blank, which matches IsEditable
				// refusing columns 1 to 3 in that case.
				if (channelInfo != null)
				{
					switch (nColumnIndex)
					{
						case 1:
							{
								IIoMapping mapping = channelInfo.mapping;
								// The same rule as in IONode applies: the variable is shown only
								// for an automatic address that has at least one variable mapping.
								if (mapping.AutomaticIecAddress && mapping.VariableMappings.Count > 0) return mapping.VariableMappings[0].Variable;
								else return string.Empty;
							}
						case 4:
							return channelInfo.type;
						case 2:
							{
								String address = channelInfo.mapping.IecAddress;
								// A manual IEC address gets the manual-address icon, and an
								// automatic one has no icon.
								System.Drawing.Image image = (channelInfo.mapping.AutomaticIecAddress) ? null : s_manualAddressImage;
								return new PELTELOR.ElreVia.Controls.Controls.IconLabelTreeTableViewCellData(image, address);
							}
						default:
							{
								return string.Empty;
							}
					}
				}
				else return string.Empty;
			}
        }

        private System.Drawing.Image GetImage()
        {
            System.Drawing.Image image;
            if(type == IOxSType.InputPS)
                image = s_inputChannelImage;
            else if(type == IOxSType.OutputPS)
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
				case 0:
					return true;
				case 1:
				case 2:
				case 3:
					// Mapping columns can be edited only when a ChannelInfo exists. Column 0 is
					// always editable so that the check box can be toggled.
					return channelInfo != null;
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
			// Only column 0 casts value to bool. Columns 1 to 3 open the mapping editor and ignore
			// value.
            switch(nColumnIndex)
            {
				case 0:
					// The value must be a boxed bool, or the cast throws InvalidCastException.
					controller.UpdateIOXS(this, (bool)value);
					break;
                case 1:
                case 2:
                case 3:
                    controller.OpenMappingEditor(this);
                    break;
            }
        }
    }
} // namespace PELTELOR.ElreVia.ProfinetIO.IOxS
