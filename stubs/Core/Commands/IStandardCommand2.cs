// Part of the stand-in for the platform: a standard command whose batch arguments depend on
// whether it was picked from a context menu.
namespace PELTELOR.ElreVia.Core.Commands
{
    public interface IStandardCommand2 : IStandardCommand
    {
        string[] CreateBatchArguments(bool bInvokedByContextMenu);
    }
}
