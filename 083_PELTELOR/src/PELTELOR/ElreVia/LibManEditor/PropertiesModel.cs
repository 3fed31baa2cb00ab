/*
 * Builds a two-column key/value tree-table model from a project info object, with one flat root
 * node per key. Both columns use a plain label renderer and a text-box editor.
 */
using System;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.LibManEditor
{
  internal class PropertiesModel : AbstractTreeTableModel
  {
    public PropertiesModel(IProjectInfoObject projectInfo)
		{
			if (projectInfo == null)
				throw new ArgumentNullException("projectInfo");

      this.UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnKey"), HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
      this.UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnValue"), HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

      string[] keys = projectInfo.Keys;
      // Sorting the keys with the default string comparison makes the rows appear in sorted key
      // order.
      Array.Sort(keys);

      foreach (string key in keys)
      {
        // PropertyNode throws on a null value, so a key whose GetValue returns null aborts
        // building the model.
        object value = projectInfo.GetValue(key);
        this.UnderlyingModel.AddRootNode(new PropertyNode(key, value));
      }
    }
  }
}
