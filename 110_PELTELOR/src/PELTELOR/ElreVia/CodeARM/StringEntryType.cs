/*
 * Declares a byte-backed string entry kind whose zero default is Unknown.
 */
namespace PELTELOR.ElreVia.CodeARM
{
    internal enum StringEntryType : byte
    {
        Unknown = 0,
        Comment,
        Error
    }
}
