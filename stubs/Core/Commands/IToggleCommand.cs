// Part of the stand-in for the platform: a command shown with a check mark (or radio mark) that
// tells its state.
namespace PELTELOR.ElreVia.Core.Commands
{
    public interface IToggleCommand : IStandardCommand
    {
        bool RadioCheck { get; }
        bool Checked { get; }
    }
}
