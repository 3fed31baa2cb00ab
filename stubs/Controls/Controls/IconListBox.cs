// Part of the stand-in for the platform: a list box whose items are drawn with an icon before
// their text, and the base class of its items.
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public abstract class IconListboxItem
    {
        protected IconListboxItem(object tag, Icon icon)
        {
            Tag = tag;
            Icon = icon;
        }

        public object Tag { get; private set; }

        public Icon Icon { get; private set; }

        public abstract string TextToDisplay { get; }

        public override string ToString()
        {
            return TextToDisplay;
        }
    }

    public class IconListBox : ListBox
    {
        private int _nFixedItemHeight = 16;

        public IconListBox()
        {
            DrawMode = DrawMode.OwnerDrawVariable;
        }

        /// <summary>The height of each item (at least that of the font).</summary>
        public int FixedItemHeight
        {
            get { return _nFixedItemHeight; }
            set { _nFixedItemHeight = value; }
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            e.ItemHeight = System.Math.Max(_nFixedItemHeight, Font.Height);
            base.OnMeasureItem(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                object item = Items[e.Index];
                IconListboxItem iconItem = item as IconListboxItem;
                int x = e.Bounds.Left;
                if (iconItem != null && iconItem.Icon != null)
                {
                    int size = System.Math.Min(16, e.Bounds.Height);
                    e.Graphics.DrawIcon(iconItem.Icon, new Rectangle(x, e.Bounds.Top, size, size));
                    x += size + 2;
                }
                string text = iconItem != null ? iconItem.TextToDisplay : (item == null ? string.Empty : item.ToString());
                TextRenderer.DrawText(e.Graphics, text, e.Font, new Point(x, e.Bounds.Top), e.ForeColor);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
