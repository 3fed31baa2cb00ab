// Part of the stand-in for the platform: a view that offers tool box items (IHasToolBoxItems, IHasToolBoxItems2).
namespace PELTELOR.ElreVia.ToolBox
{
    public interface IHasToolBoxItems
    {
        IToolBoxItem[] ToolBoxItems { get; }
    }

    public interface IHasToolBoxItems2 : IHasToolBoxItems
    {
        bool HasToolBoxItems { get; }
    }
}
