// Part of the stand-in for the platform: merges embedded objects of one kind (declarations, bodies)
// for the project merge, and the texts of them (PELTELOR.ElreVia.ProjectCompare).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProjectCompare
{
    /// <summary>What a merge may do.</summary>
    [Flags]
    public enum MergeFlags
    {
        None = 0
    }

    public enum MergeResult
    {
        Success,
        Conflict,
        Failure,
        Abort
    }

    public interface IEmbeddedObject3WayMerger
    {
        bool AcceptsObjectType(Type embeddedObjectType);

        MergeFlags GetSupportedMergeFlags(Type embeddedObjectType);

        /// <summary>Merges the changes from base to incoming into the destination.</summary>
        MergeResult Merge(MergeFlags flags, IEmbeddedObject destinationObject, IEmbeddedObject baseObject, IEmbeddedObject incomingObject);

        MergeResult Merge(MergeFlags flags, IEmbeddedObject destinationObject, IEmbeddedObject baseObject, IEmbeddedObject incomingObject, IEmbeddedObject olderObject);
    }

    /// <summary>Merges texts.</summary>
    public interface IString3WayMerger
    {
        MergeFlags SupportedMergeFlags { get; }

        MergeResult Merge(MergeFlags flags, ref string stDestination, string stBase, string stIncoming);

        MergeResult Merge(MergeFlags flags, ref string stDestination, string stBase, string stIncoming, string stOlder);
    }
}
