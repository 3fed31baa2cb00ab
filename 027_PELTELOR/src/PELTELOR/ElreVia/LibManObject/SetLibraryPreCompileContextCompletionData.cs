using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>
    /// What the library loader hands to the language model manager with a queued library: the
    /// library's project, and the objects whose language models are still to be given, one per
    /// post-processing step.
    /// </summary>
    internal class SetLibraryPreCompileContextCompletionData
    {
        private readonly Queue<Guid> _pendingObjectGuids = new Queue<Guid>();

        internal SetLibraryPreCompileContextCompletionData(IProject project)
        {
            Project = project;
        }

        internal IProject Project { get; private set; }

        internal void SetPendingObjectGuids(IEnumerable<Guid> objectGuids)
        {
            _pendingObjectGuids.Clear();
            foreach (Guid objectGuid in objectGuids)
                _pendingObjectGuids.Enqueue(objectGuid);
        }

        internal bool HasNextPendingObjectGuid
        {
            get { return _pendingObjectGuids.Count > 0; }
        }

        internal Guid GetNextPendingObjectGuid()
        {
            return _pendingObjectGuids.Dequeue();
        }
    }
}
