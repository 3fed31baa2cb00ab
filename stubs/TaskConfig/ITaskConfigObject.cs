// Part of the stand-in for the platform: the task configuration of an application (part 146).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TaskConfig
{
    public interface ITaskConfigObject : IObject
    {
        ITaskObject[] Tasks { get; }
    }
}
