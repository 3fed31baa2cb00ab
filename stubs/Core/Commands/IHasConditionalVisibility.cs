// Part of the stand-in for the platform: a command that can be hidden from the user interface.
namespace PELTELOR.ElreVia.Core.Commands
{
    public interface IHasConditionalVisibility
    {
        bool Hidden { get; }
    }
}
