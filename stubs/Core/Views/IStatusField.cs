// Part of the stand-in for the platform: a field of the frame's status bar that a part offers
// (found by [TypeGuid]). The stand-in frame (MainFrame) shows owner-drawn fields.
using System.Drawing;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IStatusField
    {
        int Width { get; }
        /// <summary>The command that a double-click on the field runs, or null.</summary>
        ICommand DoubleClickCommand { get; }
    }

    public interface IHasToolTip
    {
        string ToolTipText { get; }
    }

    public interface IOwnerDrawnStatusField : IStatusField, IHasToolTip
    {
        Color ForeColor { get; }
        Color BackColor { get; }
        bool Visible { get; }
        /// <summary>Whether what Draw would draw now differs from what it drew last.</summary>
        bool NeedsRedraw { get; }
        void Draw(Graphics g, Rectangle rect);
    }
}
