using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// TreeTableModel for Heartbeat-Dialog
    /// </summary>
    internal class HeartbeatSelectModel : AbstractTreeTableModel
    {
        /// <summary>
        /// backreference
        /// </summary>
        private TreeTableView _view;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="view"></param>
        public HeartbeatSelectModel(TreeTableView view)
        {
            _view = view;

            // Columns are the enable checkbox, node ID 0..127, and time 0..65535 in steps of 10,
            // all editable.
            this.UnderlyingModel.AddColumn(Strings.Heartbeat_Enable, System.Windows.Forms.HorizontalAlignment.Left,
                CheckBoxTreeTableViewRenderer.CheckBox, CheckBoxTreeTableViewEditor.CheckBox, true); // Checkbox 
            this.UnderlyingModel.AddColumn(Strings.Heartbeat_NodeID, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, NumericTableViewEditor.HeartbeatNodeID, true); // Device nodeid
            this.UnderlyingModel.AddColumn(Strings.Heartbeat_Time, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, NumericTableViewEditor.GuardTime, true); 

        }

        /// <summary>
        /// Adds a Heartbeat to the Treetable
        /// </summary>
        /// <param name="item">HeartbeatProperties object containing all parameters (by reference)</param>
        /// <returns>Tree node</returns>
        public HeartbeatNode AddHeartbeatNode(HeartbeatProperties item)
        {
            HeartbeatNode node = null;
            try
            {
                // EndUpdate sits in finally so drawing resumes even if the node cannot be created
                // or added.
                this._view.BeginUpdate(); // disable drawing to avoid flickering

                // Nodes are added as roots with no parent, giving a flat list in the order given.
                node = new HeartbeatNode(item, this, null);
                this.UnderlyingModel.AddRootNode(node);
            }
            finally
            {
                this._view.EndUpdate();
            }
            return node;
        }

        /// <summary>
        /// Returns the TreeTableView-Object
        /// </summary>
        public TreeTableView View
        {
            get
            {
                return _view;
            }
        }
    }
}
