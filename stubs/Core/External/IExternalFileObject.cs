// Part of the stand-in for the platform: an object of a project that links or embeds a file from
// outside (part 019 ExternalFileObject implements it), and how it refers to the file.
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.External
{
    /// <summary>How the project holds the file.</summary>
    public enum ReferenceMode
    {
        /// <summary>Linked: the project keeps the file's path (relative to the project where it lies below it).</summary>
        Relative,
        /// <summary>A copy of the file is kept in the project and follows the file as AutoUpdateMode says.</summary>
        Embedded,
        /// <summary>A copy of the file is kept in the project and never updated.</summary>
        Static
    }

    /// <summary>What happens to an embedded copy when the file outside has changed.</summary>
    public enum AutoUpdateMode
    {
        Never,
        /// <summary>The user is asked whether to update the copy.</summary>
        Prompt,
        Always
    }

    public interface IHasFileReferences
    {
        /// <summary>The files that the object refers to (an empty array where there is none).</summary>
        IFileReference[] FileReferences { get; }
    }

    public interface IExternalFileObject : IObject, IHasFileReferences, IDisposable
    {
        /// <summary>The reference to the file; throws where it can't be made.</summary>
        IFileReference FileReference { get; }

        /// <summary>The file and the modes with which the reference is made once the object is in a project.</summary>
        void Initialize(string stPath, ReferenceMode referenceMode, AutoUpdateMode autoUpdateMode);
    }

    public interface IExternalFileObject2 : IExternalFileObject
    {
        /// <summary>The reference to the file, null where it can't be made (the reason in ex).</summary>
        IFileReference TryGetFileReference(out Exception ex);
    }

    public interface IExternalFileObject3 : IExternalFileObject2
    {
        string Path { get; }

        ReferenceMode ReferenceMode { get; }

        AutoUpdateMode AutoUpdateMode { get; }
    }
}
