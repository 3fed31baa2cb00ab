// Part of the stand-in for the platform: a command that the menus show as a list of subcommands
// (a submenu); picking entry n runs ExecuteBatch(CreateBatchArguments(n)).
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Commands
{
    public interface IListCommand : IStandardCommand
    {
        string[] Subcommands { get; }
        string[] CreateBatchArguments(int nIndex);
    }

    public interface IListCommand2 : IListCommand
    {
        Icon[] SubcommandIcons { get; }
    }

    public interface IListCommand3 : IListCommand2
    {
        string[] CreateBatchArguments(int nIndex, bool bInvokedByContextMenu);
    }
}
