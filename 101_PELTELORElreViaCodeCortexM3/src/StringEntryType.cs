/*
 * Two kinds of string entry, each stored in one byte.
 */
namespace PELTELOR.ElreVia.CodeCortexM3
{
    internal enum StringEntryType : byte
    {
        Comment,
        Error
    }
}
