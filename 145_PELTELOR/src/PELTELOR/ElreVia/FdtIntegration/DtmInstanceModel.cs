/*
 * Builds a tree-table of DTM instances, one root row per instance, with a dispose checkbox column
 * followed by five read-only status columns. Before each row is created, the user's online flag is
 * checked against the DTM's actual state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using static PELTELOR.ElreVia.Core.SystemInstances;
using OEMFDTContainer.Runtime;

namespace PELTELOR.ElreVia.FdtIntegration
{
    internal class DtmInstanceModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dtmInstances"></param>
        internal DtmInstanceModel(List<DtmInstance> dtmInstances, FdtIntegration fdt)
            : base()
        {
            if (dtmInstances == null)
            {
                throw new ArgumentNullException("dtmInstances");
            }

            // Column order must match DtmInstanceNode.GetValue: 0 dispose checkbox (the only
            // column created editable), 1 name, 2 editor opened, 3 online, 4 tree interaction, 5
            // lock state.
            UnderlyingModel.AddColumn(Strings.Dispose, HorizontalAlignment.Left, CheckBoxTreeTableViewRenderer.CheckBox, CheckBoxTreeTableViewEditor.CheckBox, true);
            UnderlyingModel.AddColumn(Strings.Name, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.EditorOpenedByUser, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.OnlineByUser, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreeInteraction, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Implicitly, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			foreach (DtmInstance instance in dtmInstances)
			{
				// Online is re-checked only when the user set it and a primary project is open;
				// otherwise the user flag is used as it is.
				bool bIsOnline = instance.IsOnlineByUser;
				if (bIsOnline && SystemInstances.Engine.Projects.PrimaryProject != null)
				{
					// Any failure of the state query is swallowed, which leaves the user flag in
					// place.
					try
					{
						DTMStateEnum state = fdt.GetDtmState(SystemInstances.Engine.Projects.PrimaryProject.Handle, instance.ObjectGuid);
						// A DTM that is not interacting or is already disposed is shown offline,
						// even if the user put it online.
						if (state == DTMStateEnum.DTM_NotInteracting || state == DTMStateEnum.DTM_Disposed)
						{
							bIsOnline = false;
						}
						else
						{
							bIsOnline = true;
						}
					}
					catch
					{
					}
				}
				// The online flag passed here decides whether the node lets the dispose checkbox
				// be ticked.
				DtmInstanceNode node = new DtmInstanceNode(instance, fdt.GetDtmDeviceTreeName(instance.ObjectGuid, false), this, bIsOnline);
                UnderlyingModel.AddRootNode(node);
            }
        }
    }
}
