/*
 * Tree-table model over a CAN object dictionary. The constructor defines eight columns and then
 * adds one root node per dictionary object, in enumeration order, each built with this model.
 * AddSDONode appends a further root node for a single object and returns it to the caller. View
 * hands back the tree-table view passed to the constructor.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    class ODModel : AbstractTreeTableModel
    {

        /// <summary>
        /// Kept only so that View can return it.
        /// </summary>
        private TreeTableView _view;
        private CANObjectDictionary _OD;

        #region public
        public ODModel(TreeTableView view, CANObjectDictionary OD)
        {
            _view = view;
            _OD = OD;

            // create the columns and root node
            base.UnderlyingModel.AddColumn(Strings.ODIndex, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
            // Columns are added in display order: index, name, data type, default value, access
            // type, mappable, low limit and high limit. Each is left-aligned with a label renderer
            // and a text-box editor.
            base.UnderlyingModel.AddColumn(Strings.ODName, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(Strings.ODDatatype, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(Strings.ODDefaultValue, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(Strings.ODAccessType, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(Strings.OD_Mappable, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(Strings.OD_LowLimit, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(Strings.OD_HighLimit, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox, false);

            // Nodes are added only after all columns exist.
            foreach (IODObject item in _OD)
            {
                ODNode node = new ODNode(item, this);
                base.UnderlyingModel.AddRootNode(node);
            }
        }

        /// <summary>
        /// Adds a node to the model only and leaves the dictionary itself unchanged.
        /// </summary>
        public ODNode AddSDONode(IODObject item)
        {
            ODNode node = new ODNode(item, this);
            base.UnderlyingModel.AddRootNode(node);
            return node;
        }

        public TreeTableView View
        {
            get
            {
                return _view;
            }
        }
        #endregion
    }
}
