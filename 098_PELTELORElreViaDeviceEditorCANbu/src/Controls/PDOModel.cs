#region usings
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
#endregion
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    /// <summary>
    /// Treetable Model zur Darstellung der PDO's.
    /// Unterstützt wird nur eine Ebene.
    /// </summary>
    class PDOModel : AbstractTreeTableModel
    {
        /// <summary>
        /// The column order must match the COLUMN_ constants in PDONode and PDOMappingNode: name,
        /// index, subindex, bit length.
        /// </summary>
        public PDOModel(TreeTableView view)
        {
            _view = view;
            UnderlyingModel.AddColumn(Strings.TreetableColumnName, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnIndex, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreeTableColumnSubIndex, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreeTableColumnBitLength, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }

        /// <summary>
        /// Fügt ein PDO Objekt zum Model hinzu.
        /// </summary>
        /// <param name="pdo">Objekt welches hinzugefügt werden soll</param>
        /// <returns>PDONode welcher dem Objekt zugeordnet wird.</returns>
        public PDONode AddPDONode(PDOObject pdo)
        {
            // Each PDO becomes a root node, and PDONode creates its own mapping rows. The tree
            // therefore has PDO rows with exactly one level of mapping rows below them.
            PDONode pdoNode = new PDONode(pdo, this);
            UnderlyingModel.AddRootNode(pdoNode);
            return pdoNode;
        }

        public TreeTableView View
        {
            get { return _view; }
        }

        //Treeview welcher zum anzeigen verwendet wird
        private TreeTableView _view;
    }
}
