// Part of the stand-in for the platform: a node of a library manager's library hierarchy (part 027).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibManNode
    {
        ILibManNode ParentNode { get; }
        IEnumerable<ILibManNode> ChildNodes { get; }
        /// <summary>The ancestor node of the same library, where the hierarchy recurses; else null.</summary>
        ILibManNode RecursionNode { get; }
        long Id { get; }
        IManagedLibrary ManagedLibrary { get; }
    }
}
