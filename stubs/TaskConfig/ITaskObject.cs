// Part of the stand-in for the platform: a task of a task configuration (part 146 TaskConfigObject).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TaskConfig
{
    public interface ITaskObject : IObject
    {
        string Name { get; }
    }
}
