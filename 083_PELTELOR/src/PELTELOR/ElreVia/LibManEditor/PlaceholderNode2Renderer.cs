/*
 * Renders the library column, showing a placeholder in bold whenever it has a non-empty current
 * redirection. This applies to a stored redirection as well as one just chosen in the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor {
  internal class PlaceholderNode2Renderer : LabelTreeTableViewRenderer {

    private PlaceholderNode2Renderer()
      : base(false) {
    }

    protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex) {
      if (node == null)
        throw new ArgumentNullException("node");

      if (node.View == null)
        throw new ArgumentNullException("node.View");

      ITreeTableNode model = node.View.GetModelNode(node);
      FontStyle style = FontStyle.Regular;

      // The direct cast relies on the model holding only PlaceholderNode2 roots. Any other node
      // type would throw InvalidCastException.
      PlaceholderNode2 phNode = (PlaceholderNode2)model;

      if (phNode.CurrentRedirection != null && phNode.CurrentRedirection.Length > 0) {
        style |= FontStyle.Bold;
      }

      return style;
    }

    internal static readonly PlaceholderNode2Renderer Singleton = new PlaceholderNode2Renderer();
  }

}
