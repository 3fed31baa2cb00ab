// Part of the stand-in for the platform: the tool box item and category interfaces (IToolBoxItem, IToolBoxCategory).
using System.Drawing;

namespace PELTELOR.ElreVia.ToolBox
{
    public interface IToolBoxCategory
    {
        string Text { get; }
        string Description { get; }
    }

    public interface IToolBoxItem
    {
        IToolBoxCategory Category { get; }
        string Name { get; }
        string Description { get; }
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        bool Enabled { get; }
        bool Draggable { get; }
    }
}
