/*
 * Byte-sized kinds of string entry: Unknown at zero, Comment, or Error.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.CodeSH
{
	public enum StringEntryType : byte
	{
		Unknown = 0,
		Comment,
		Error
	}
}
