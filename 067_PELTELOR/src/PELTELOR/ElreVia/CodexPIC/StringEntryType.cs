/*
 * Internal byte enum separating comment entries (0) from error entries (1).
 */
using PELTELOR.ElreVia.Core.LanguageModel;
namespace PELTELOR.ElreVia.CodexPIC
{
	internal enum StringEntryType : byte
	{
		Comment = 0,
		Error = 1
	}
}
