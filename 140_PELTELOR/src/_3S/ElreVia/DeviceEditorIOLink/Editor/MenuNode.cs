/*
 * Represents one IODD menu as a row of the editor's tree table. The constructor adds the node to
 * its parent's children and stores the parent. GetValue fills the NAME column with a folder icon,
 * loaded once and shared by all menu nodes, and the menu name in the current language. A menu
 * without a Name gets an empty label. Every other column shows an empty string.
 */
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    internal class MenuNode : IOLinkNode
    {
        private static readonly Image folderImage = ResourceManager.GetIconFromResource("Resources.IO-Link_Menu.ico").ToBitmap();
        public MenuT menu;
        private IODDTools ioddTools;

        public MenuNode(MenuT menu, IOLinkNode parent, IODDTools ioddTools)
        {
            if (parent != null) parent.children.Add(this);
            this.menu = menu;
            this.ioddTools = ioddTools;
            this.parent = parent;
        }

        public override object GetValue(int nColumnIndex)
        {
            if (nColumnIndex == ColumnConfig.NAME)
            {
                string text = "";
                if (menu.Name != null)
                {
                    text = ioddTools.GetTextActualLang(menu.Name.TextId);
                }
                return new IconLabelTreeTableViewCellData(folderImage, text);
            }

            return "";
        }
    }
}
