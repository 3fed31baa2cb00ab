/*
 * A tree-table model whose root rows are DeviceNet connections, and whose child rows are their I/O
 * entries as built by DeviceNetConnectionSelectNode. The constructor registers three columns that
 * all use the shared bold-root renderer. AddConnection builds a node and adds it as a root while
 * the view's redraws are batched. Nodes read ShowConnectionNumber when they build their
 * first-column text, so it should be set before connections are added.
 */
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
	/// <summary>
	/// Das Model für eine DeviceNetConnectionSelectTreeView ist mit der DeviceNetConnectionSelectNode-Klasse
	/// aufgebaut.
	/// </summary>
	public class DeviceNetConnectionSelectModel : AbstractTreeTableModel
	{
        /// <summary>
        /// This view is used to batch redraws in AddConnection and is exposed through View.
        /// </summary>
        TreeTableView _view;

        /// <summary>
		/// Confgiures wether to show connection number.
		/// Can be used before call to AddConnection,
		/// </summary>
        private bool _bShowConnectionNumber = false;
        public bool ShowConnectionNumber
        {
            get { return this._bShowConnectionNumber; }
            set { this._bShowConnectionNumber = value; }
        }

        #region Construction
        public DeviceNetConnectionSelectModel(TreeTableView view)
		{
			_view = view;
			// The column order must match the node's column indices: 0 for the message type, 1 for
			// the size and 2 for the data.
			UnderlyingModel.AddColumn(Strings.TreeTableMessageTypeColumn, 
									HorizontalAlignment.Left, 
									DeviceNetConnectionRenderer.NormalString, 
									TextBoxTreeTableViewEditor.TextBox, 
									false);
			UnderlyingModel.AddColumn(Strings.TreeTableSizeColumn, 
									HorizontalAlignment.Left, 
									DeviceNetConnectionRenderer.NormalString, 
									TextBoxTreeTableViewEditor.TextBox, 
									true);
			UnderlyingModel.AddColumn(Strings.TreeTableDataColumn,
									HorizontalAlignment.Left, 
									DeviceNetConnectionRenderer.NormalString, 
									TextBoxTreeTableViewEditor.TextBox, 
									true);

        }
        #endregion

        public DeviceNetConnectionSelectNode AddConnection(DeviceNetConnection item)
		{
			DeviceNetConnectionSelectNode node = null;
			// The finally block makes EndUpdate run even when building the node throws, for
			// example when item is null, so the view is never left stuck in update mode.
			try
			{
				_view.BeginUpdate();

                node = new DeviceNetConnectionSelectNode(item, this);

                UnderlyingModel.AddRootNode(node);
			}
			finally
			{
				_view.EndUpdate();
			}

            return node;
		}

        public TreeTableView View
        {
            get { return _view; }
        }
    }
}
