// Part of the stand-in for the platform: the helper of the project compare ({4495E454-...}) for viewers made of
// several embedded diff viewers (the POU and transition viewers), and the callback that copies an embedded object.
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProjectCompare
{
    /// <summary>Copies the compared embedded object of sourceObject into destObject.</summary>
    public delegate void TransferEmbeddedObjectDelegate(IObject sourceObject, IObject destObject);

    public interface IMultiEmbeddedDiffViewerHelper
    {
        /// <summary>The viewer itself if it is an IEmbeddedDiffViewer2, else one that takes everything over by the transfer callback.</summary>
        IEmbeddedDiffViewer2 WrapEmbeddedToVersion2IfNeeded(IEmbeddedDiffViewer viewer, int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, TransferEmbeddedObjectDelegate transfer);

        DiffDisplayMode GetCombinedCurrentDisplayMode(params IEmbeddedDiffViewer2[] viewers);

        DiffDisplayMode GetCombinedSupportedDisplayModes(params IEmbeddedDiffViewer2[] viewers);

        void SetDisplayModes(DiffDisplayMode mode, params IEmbeddedDiffViewer2[] viewers);

        int? GetAcceptionCount(DiffState state, params IEmbeddedDiffViewer2[] viewers);
    }
}
