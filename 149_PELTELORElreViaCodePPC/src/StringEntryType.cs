/*
 * Defines a one-byte tag that marks a string entry's kind.
 */
namespace PELTELOR.ElreVia.CodePPC
{
    internal enum StringEntryType : byte
    {
        /// <summary>
        /// Being zero, this is the value of any default-initialized entry type.
        /// </summary>
        Unknown = 0,
        Comment = 1,
        Error = 2,
    }
}
