// Part of the stand-in for the platform: a command with a name of its own for places where its
// context (menu) is not shown, such as the keyboard and toolbar configuration.
namespace PELTELOR.ElreVia.Core.Commands
{
    public interface IHasContextlessName
    {
        string ContextlessName { get; }
    }
}
