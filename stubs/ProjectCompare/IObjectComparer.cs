// Part of the stand-in for the platform: compares and merges whole objects (with their embedded
// objects) for the project compare and merge (PELTELOR.ElreVia.ProjectCompare).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProjectCompare
{
    public interface IObjectComparer
    {
        bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes);

        bool CheckEquality(IObject leftObject, IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
    }

    public interface IObject3WayMerger
    {
        bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes);

        MergeFlags GetSupportedMergeFlags(Type objectType, Type[] embeddedObjectTypes);

        /// <summary>Merges the changes from base to incoming into the destination.</summary>
        MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject);

        MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject, IObject olderObject);
    }

    /// <summary>Merges objects by merging each of their embedded objects.</summary>
    public interface IGenericEmbeddedObject3WayMerger
    {
        bool AcceptsObjectType(Type[] embeddedObjectTypes);

        MergeFlags GetSupportedMergeFlags(Type[] embeddedObjectTypes);

        MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject);

        MergeResult Merge(MergeFlags flags, IObject destinationObject, IObject baseObject, IObject incomingObject, IObject olderObject);
    }
}
