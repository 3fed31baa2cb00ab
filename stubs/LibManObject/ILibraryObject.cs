// Part of the stand-in for the platform: a library object of a library project (part 027).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibraryObject
    {
        string LibraryPath { get; }
        /// <summary>The converter of a library of another format (set only).</summary>
        IProjectConverter ProjectConverter { set; }
    }
}
