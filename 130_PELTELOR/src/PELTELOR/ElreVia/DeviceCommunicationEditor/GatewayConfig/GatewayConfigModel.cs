/*
 * Tree-table model for the gateway configuration editor, with an interface column and a setting
 * column, both drawn by ConfigNodeRenderer and edited by the shared ConfigNodeEditor. AddNode and
 * RemoveNode change the ConfigNode tree and raise inserted and removed events with the child's
 * index, so the view stays in step. Root nodes go to the underlying model.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
	public class GatewayConfigModel : AbstractTreeTableModel
	{
		public GatewayConfigModel()
		{
			UnderlyingModel.AddColumn(Res.ParamInterface, System.Windows.Forms.HorizontalAlignment.Left, new ConfigNodeRenderer(), ConfigNodeEditor.Singleton, true);
			UnderlyingModel.AddColumn(Res.ParamSetting, System.Windows.Forms.HorizontalAlignment.Left, new ConfigNodeRenderer(), ConfigNodeEditor.Singleton, true);
		}
		
		/// <summary>
		/// Returns -1 when the parent refuses the child or when any exception is thrown, which is
		/// swallowed; checking CanAddChildNode first keeps AddChild from throwing.
		/// </summary>
		public int AddNode(ConfigNode parent, ConfigNode child)
		{
			try
			{
				if (parent == null)
				{
					return UnderlyingModel.AddRootNode(child);
				}
				if (parent.CanAddChildNode(child))
				{
					int nIndex = parent.AddChild(child);
					this.RaiseInserted(new TreeTableModelEventArgs(parent, nIndex, child));
					return nIndex;
				}
			}
			catch
			{
			}
			return -1;
		}
		
		public void ClearNodes()
		{
			// Removing from the last index down keeps the indices that are still to be removed
			// unchanged.
			for (int i = UnderlyingModel.Sentinel.ChildCount - 1; i >= 0; i--)
			{
				UnderlyingModel.RemoveRootNode(i);
			}
		}
		
		public void RemoveNode(ConfigNode parent, ConfigNode child)
		{
			try
			{
				if (parent == null)
				{
					UnderlyingModel.RemoveRootNode(child);
				}
				else
				{
					// The index is found before RemoveChild, because the removed event carries the
					// child's old position. The search is by unique guid first, then by reference;
					// errors are shown through the message service rather than thrown.
					int nIndex = -1;
					
					for(int i = 0; i < parent.Children.Length; i++)
					{
						if(((ConfigNode)parent.GetChild(i)).UniqueInstanceObjectGuid == child.UniqueInstanceObjectGuid)
						{
							nIndex = i;
							break;
						}
					}
					
					if(nIndex == -1)
						nIndex = parent.GetIndex(child);
					
					parent.RemoveChild(child);
					this.RaiseRemoved(new TreeTableModelEventArgs(parent, nIndex, child));
				}
			}
			catch (Exception exc)
			{
				SystemInstances.Engine.MessageService.Error(exc.Message);
			}
		}
	}
}
