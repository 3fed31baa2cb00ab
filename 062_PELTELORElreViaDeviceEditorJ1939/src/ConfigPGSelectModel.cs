/*
 * Serves as the table model behind a tree-table view of parameter groups. The constructor
 * registers five columns on the underlying model and keeps the view it was built for. Each
 * ConfigParameterGroup added through AddConfigPGNode is wrapped in a ConfigPGNode that receives
 * this model and is appended as a root node. Removal goes back through the same underlying model
 * and reports failure as false instead of throwing.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorJ1939.Controls.PropertyGridHelper;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    class ConfigPGSelectModel : AbstractTreeTableModel
    {
        #region Attributes
        private TreeTableView _view;
        #endregion Attributes

        #region constructor

        public ConfigPGSelectModel(TreeTableView view)
        {
            _view = view;

            // Only the enable column uses the checkbox renderer and editor and passes true as the
            // last argument; the other four share the label renderer and text box editor and pass
            // false.
            this.UnderlyingModel.AddColumn(Strings.EnableColumn, HorizontalAlignment.Left, PGOnlyCheckboxTreeTableViewRenderer.Singleton, CheckBoxTreeTableViewEditor.CheckBox, true);
            this.UnderlyingModel.AddColumn(Strings.PGNSPNColumn, HorizontalAlignment.Left, ConfigPGLabelViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.Name, HorizontalAlignment.Left, ConfigPGLabelViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.Length, HorizontalAlignment.Left, ConfigPGLabelViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.PGTypeColumn, HorizontalAlignment.Left, ConfigPGLabelViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }

        public ConfigPGNode AddConfigPGNode(ConfigParameterGroup item)
        {
            ConfigPGNode newNode = null;
            newNode = new ConfigPGNode(item, this);
            this.UnderlyingModel.AddRootNode(newNode);
            return newNode;
        }
        /// <summary>
        /// Removes the given root node from the model
        /// </summary>
        /// <param name="node"></param>
        public bool RemoveConfigPGNode(ConfigPGNode node)
        {            
            try
            {
                this.UnderlyingModel.RemoveRootNode(node);
                return true;
            }
            catch
            {
                // Any exception from the underlying model is swallowed and turned into false, so
                // callers must check the result.
                return false;
            }
        }

        #endregion constructor

        #region properties
        /// <summary>
        /// TreeTableView
        /// </summary>
        public TreeTableView View
        {
            get
            {
                return _view;
            }
        }
        #endregion properties
    }
}
