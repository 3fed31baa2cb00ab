// Part of the stand-in for the platform: the editor of a Color cell, a color dialog
// (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class ColorTreeTableViewEditor : ITreeTableViewEditor
    {
        private readonly bool _bAllowFullOpen;
        private readonly bool _bAnyColor;
        private object _result;

        /// <summary>A shared instance with the full colour dialog (part 121's style editor).</summary>
        public static readonly ColorTreeTableViewEditor ColorEditor = new ColorTreeTableViewEditor(true, true);

        public ColorTreeTableViewEditor(bool bAllowFullOpen, bool bAnyColor)
        {
            _bAllowFullOpen = bAllowFullOpen;
            _bAnyColor = bAnyColor;
        }

        /// <summary>The property view's (part 046) form: bSolidColorOnly is kept by the colour dialog's own rule.</summary>
        public ColorTreeTableViewEditor(bool bAllowFullOpen, bool bAnyColor, bool bSolidColorOnly)
            : this(bAllowFullOpen, bAnyColor)
        {
        }

        /// <summary>An editor that offers the named colours of a visualization style (NamedColorHelper's layout).</summary>
        public ColorTreeTableViewEditor(object[][] namedColors, bool bAnyColor)
            : this(true, bAnyColor)
        {
            NamedColors = namedColors;
        }

        public object[][] NamedColors { get; private set; }

        /// <summary>The colours offered as the dialog's custom colours; null: none.</summary>
        public Color[] Colors { get; set; }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            object value = node.CellValues[nColumnIndex];
            _result = value;
            using (ColorDialog dialog = new ColorDialog())
            {
                dialog.AllowFullOpen = _bAllowFullOpen;
                dialog.AnyColor = _bAnyColor;
                if (value is Color)
                    dialog.Color = (Color)value;
                if (Colors != null)
                    dialog.CustomColors = System.Array.ConvertAll(Colors, c => ColorTranslator.ToWin32(c));
                if (dialog.ShowDialog() == DialogResult.OK)
                    _result = dialog.Color;
            }
            bEditComplete = true;
            return new Label();
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return _result;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }
    }
}
