/*
 * Byte-backed enum classifying a string entry as unknown, comment or error.
 */
namespace PELTELOR.ElreVia.CodeTriCore
{
    internal enum StringEntryType : byte
    {
        /// <summary>
        /// Value zero, so default-initialized fields read as Unknown.
        /// </summary>
        Unknown,
        Comment,
        Error,
    }    
}
