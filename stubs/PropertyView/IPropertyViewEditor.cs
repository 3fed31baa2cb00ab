// Part of the stand-in for the platform: the in-place editors of property view cells (IPropertyViewEditorFactory, IPropertyViewEditor, IPropertyViewEditor3, IPropertyViewNodeDescription).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewNodeDescription
    {
        object Value { get; }
        Rectangle Bounds { get; }
        Font Font { get; }
        Color BackColor { get; }
        Color ForeColor { get; }
        HorizontalAlignment Alignment { get; }
    }

    public interface IPropertyViewNodeDescription2 : IPropertyViewNodeDescription
    {
        /// <summary>The visible part of the view (in the cell's coordinates).</summary>
        Rectangle ViewBounds { get; }
    }

    public interface IPropertyViewEditor
    {
        Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete);
        object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control);
        bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex);
    }

    public interface IPropertyViewEditor3 : IPropertyViewEditor
    {
        void SetPositionOffset(long lPositionOffset, Control control);
        long GetPositionOffset(Control control);
        Control PerformButtonClick(IWin32Window owner, Control control);
        bool IsTextEditable(Control control);
        string ConvertToString(Control control);
        void ConvertFromString(string stText, Control control);
    }

    public interface IPropertyViewEditorFactory
    {
        IPropertyViewEditor CreatePropertyViewEditor(Guid guid);
    }
}
