// Part of the stand-in for the platform: the link of a global variable list to a file (implemented by part 109's FileLink).
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.GVLObject
{
    /// <summary>Whether the list is written to the file or read from it before compiling, or not at all.</summary>
    [TypeGuid("{A96096C7-65BE-4F28-B77F-77E1BEA31A8B}")]
    public enum LinkType
    {
        Static,
        WriteBeforeCompile,
        ReadBeforeCompile
    }

    public interface IFileLink
    {
        string FileName { get; set; }

        LinkType Linkage { get; set; }

        long TimeStamp { get; set; }
    }
}
