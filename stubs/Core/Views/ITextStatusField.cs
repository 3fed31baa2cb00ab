// Part of the stand-in for the platform: a status bar field that shows a text.
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface ITextStatusField : IStatusField
    {
        string Text { get; }
        Color BackColor { get; }
        Color ForeColor { get; }
        bool Visible { get; }
    }
}
