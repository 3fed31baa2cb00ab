namespace PELTELOR.ElreVia.VisualObject
{
    using System.Collections.Generic;
    using PELTELOR.ElreVia.LibManObject;

    /// <summary>
    /// Represents the interface for searching library manager nodes.
    /// </summary>
    /// <remarks>Added in V3.5.4.30</remarks>
    internal interface ISearchLibManNode
    {
        /// <summary>
        /// Gets the identifier of this node.
        /// </summary>
        /// <value>The id.</value>
        long Id { get; }

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        /// <value>The child nodes.</value>
        IEnumerable<ILibManNode> ChildNodes { get; }

        /// <summary>
        /// Gets the managed library.
        /// </summary>
        /// <value>The managed library.</value>
        IManagedLibrary ManagedLibrary { get; }
    }
}
