// Part of the stand-in for the platform: the project model that a navigator control shows (a tree of
// nodes over a project's structured view), the provider that a navigator's owner may set to give its
// own model, and the comparer that orders the nodes.
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.NavigatorControl
{
    public interface IProjectModelNode
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        string Name { get; }
        /// <summary>The node of the structured view, null where the model node has none.</summary>
        ISVNode SVNode { get; }
        IProjectModelNode Parent { get; }
        IProjectModelNode[] Children { get; }
        void Rename(string stNewName);
    }

    public interface IProjectModel
    {
        int ProjectHandle { get; }
        Guid StructuredViewGuid { get; }
        /// <summary>The nodes at the top of the tree.</summary>
        IProjectModelNode[] Children { get; }
        /// <summary>The node of the object, null where the model has none.</summary>
        IProjectModelNode GetNode(Guid objectGuid);
    }

    public interface IProjectModelProvider
    {
        IProjectModel CreateProjectModel(int nProjectHandle, Guid structuredViewGuid);
    }

    public interface IProjectModelNodeComparer
    {
        bool SortByType { get; set; }
        bool SortAscending { get; set; }
    }
}
