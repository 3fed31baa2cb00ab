/*
 * Collects pending synchronization work in three lists: Guids to delete, Guids to duplicate, and
 * source/HMI pairs to update. The properties hand out the live lists, so callers see any later
 * additions.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    class SynchronizingObjects
    {
        List<Guid> _objectsToDelete = new List<Guid>();
        List<Guid> _objectsToDuplicate = new List<Guid>();
        List<SynchronizedObjectsPair> _objectsToUpdate = new List<SynchronizedObjectsPair>();

        /// <summary>
        /// No duplicate check is made, so adding the same Guid twice counts it twice in
        /// OverallModificationCount.
        /// </summary>
        internal void AddObjectToDelete(Guid gd)
        { _objectsToDelete.Add(gd); }
        internal void AddObjectToDuplicate(Guid gd)
        { _objectsToDuplicate.Add(gd); }
        internal void AddObjectToUpdate(Guid sourceObject, Guid destObject)
        { _objectsToUpdate.Add(new SynchronizedObjectsPair(sourceObject, destObject)); }

        internal ICollection<Guid> ObjectGuidsToDelete
        { get { return _objectsToDelete; } }
        internal ICollection<Guid> ObjectGuidsToDuplicate
        { get { return _objectsToDuplicate; } }
        internal ICollection<SynchronizedObjectsPair> ObjectsToUpdate
        { get { return _objectsToUpdate; } }

        internal int OverallModificationCount
        {
            get
            { return _objectsToDelete.Count + _objectsToDuplicate.Count + _objectsToUpdate.Count; }
        }

        /// <summary>
        /// Searches the duplicate list, then the update pairs by source Guid only. A Guid that
        /// appears only as an HMI destination or only in the delete list yields false.
        /// </summary>
        internal bool ContainsToDuplicateOrUpdate(Guid gd)
        {
            if (_objectsToDuplicate.Contains(gd))
            { return true; }
            SynchronizedObjectsPair pair =
                _objectsToUpdate.Find(
                    delegate(SynchronizedObjectsPair objects)
                    {
                        return objects.SourceObject == gd;
                    });
            return null != pair;
        }
    }
}
