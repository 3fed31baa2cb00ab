/*
 * Builds a flat, three-column tree-table model with one root node per placeholder found among the
 * library object's libraries. Each node is seeded with the placeholder's stored redirection, its
 * effective resolution (which ignores redirection) and its resolution info. The roots are then
 * sorted case-insensitively by name through PlaceholderNodeComparer.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor {
  internal class PlaceholderModel2 : AbstractTreeTableModel {
    public PlaceholderModel2(ILibManObject5 lmo) {
      if (lmo == null)
        throw new ArgumentNullException("lmo");

      UnderlyingModel.AddColumn(Strings.ColumnName, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
      // Column index 1 is the one the dialog treats as the clickable resolution column. A node
      // shows its current redirection here, or its effective resolution when the redirection is
      // empty.
      UnderlyingModel.AddColumn(Strings.ColumnLibrary, HorizontalAlignment.Left, PlaceholderNode2Renderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
      UnderlyingModel.AddColumn(Strings.ColumnInfo, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

      ILibManItem[] allItems = lmo.GetAllLibraries(true);
      Debug.Assert(allItems != null);

      ILibraryProfileManager mgr = Common.LibraryProfileMgr;

      // the placeholder node
      foreach (ILibManItem item in allItems) {
        IPlaceholderLibManItem4 placeholderItem = item as IPlaceholderLibManItem4;

        // for each placeholder...
        if (placeholderItem != null) {
          string redirection = lmo.PlaceholderRedirection.GetRedirectedPlaceholderResolution(placeholderItem.PlaceholderName);
          if (Common.EnableSimplifiedLibraryHandling && placeholderItem.EffectiveResolutionIgnoreRedirection != null) {
            continue; // with simplified library handling, only placeholders without an effective resolution are listed
          }
          // The stored redirection becomes both the original and the current value, so Changed
          // starts out false until the user picks something.
          PlaceholderNode2 node = new PlaceholderNode2(this, placeholderItem.PlaceholderName, redirection, placeholderItem.EffectiveResolutionIgnoreRedirection, placeholderItem.ResolutionInfo);
          UnderlyingModel.AddRootNode(node);
        }
      }

      // sort the child nodes
      UnderlyingModel.Sort(null, true, PlaceholderNodeComparer.Singleton);
    }
  }
}
