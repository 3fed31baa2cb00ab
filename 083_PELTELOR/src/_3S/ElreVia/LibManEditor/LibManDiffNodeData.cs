/*
 * Holds the immutable display record that LibManDiffNode.GetValue returns for one cell: the text,
 * foreground and background colours, font style and icon that LibManDiffNodeRenderer uses to draw,
 * measure and describe that cell.
 */
using System.Drawing;


namespace PELTELOR.ElreVia.LibManEditor
{
    class LibManDiffNodeData
    {
        internal readonly string Name;
        internal readonly Color ForeColor;
        internal readonly Color BackColor;
        internal readonly FontStyle FontStyle;
        internal readonly Image Image;

        internal LibManDiffNodeData(string stName,
                                    Color foreColor,
                                    Color backColor,
                                    FontStyle fontStyle,
                                    Image image)
        {
            Name = stName;
            ForeColor = foreColor;
            BackColor = backColor;
            FontStyle = fontStyle;
            Image = image;
        }
    }
}
