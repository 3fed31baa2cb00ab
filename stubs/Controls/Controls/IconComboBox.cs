// Part of the stand-in for the platform: a combo box whose items (IconComboBoxItem) are drawn with
// their icon before their text (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class IconComboBox : ComboBox
    {
        public IconComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                object item = Items[e.Index];
                IconComboBoxItem iconItem = item as IconComboBoxItem;
                int x = e.Bounds.X;
                if (iconItem != null && iconItem.Icon != null)
                {
                    e.Graphics.DrawIcon(iconItem.Icon, new Rectangle(x, e.Bounds.Y, e.Bounds.Height, e.Bounds.Height));
                    x += e.Bounds.Height + 2;
                }
                TextRenderer.DrawText(e.Graphics, GetItemText(item), e.Font, new Point(x, e.Bounds.Y), e.ForeColor);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
