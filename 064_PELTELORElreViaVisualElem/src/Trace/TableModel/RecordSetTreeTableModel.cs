/*
 * Tree table model with one editable Name column whose root is a single RecordNode for a trace
 * packet. Variable nodes are added and removed through that record, which raises the model's
 * change events.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using static PELTELOR.ElreVia.VisualElem.Trace.Common.Utils;
using PELTELOR.ElreVia.Core.Online;


namespace PELTELOR.ElreVia.VisualElem.Trace.TableModel
{
    public sealed class RecordSetTreeTableModel : AbstractTreeTableModel
    {
        internal RecordSetTreeTableModel(ITraceMgrPacket traceMgrPacket)
        {
            base.UnderlyingModel.AddColumn("Name", System.Windows.Forms.HorizontalAlignment.Left, TraceTreeTableViewRenderer.Renderer, new RecordNodeTreeTableViewEditor(), true);
            Refill(traceMgrPacket);
        }

        /// <summary>
        /// The first root node, or null when there is none or it is not a RecordNode.
        /// </summary>
        internal RecordNode RecordNode
        {
            get 
            {
                RecordNode rn = null;
                if (0 < UnderlyingModel.Sentinel.ChildCount)
	            {
                    rn = UnderlyingModel.Sentinel.GetChild(0) as RecordNode; 
                }
                return rn;
            }
        }

        /// <summary>
        /// Replaces any existing roots, leaving exactly one record for the given packet.
        /// </summary>
        private void Refill(ITraceMgrPacket traceMgrPacket)
        {
            Clear();
            RecordNode recordNode = new RecordNode(this, traceMgrPacket);
            UnderlyingModel.AddRootNode(recordNode);
        }

        private void Clear()
        {
            UnderlyingModel.ClearRootNodes();
        }

        /// <summary>
        /// A negative index appends; the returned index is where the node ended up.
        /// </summary>
        internal int AddVariableNode(RecordNode parentNode, VariableNode variableNode, int iIndex)
        {
            iIndex = parentNode.InsertChild(variableNode, iIndex);

            return iIndex;
        }

        /// <summary>
        /// Nodes whose parent is not a RecordNode are ignored.
        /// </summary>
        internal void RemoveNode(ITraceNode traceNode)
        {
            RecordNode recordNode = traceNode.Parent as RecordNode;
            if (recordNode != null)
            {
                recordNode.RemoveChild(traceNode);
            }
        }
    }
}
