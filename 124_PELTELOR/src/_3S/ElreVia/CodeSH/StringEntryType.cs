using _3S.ElreVia.Core;
using _3S.ElreVia.Core.LanguageModel;


namespace _3S.ElreVia.CodeSH
{
	/// <summary>
	/// Comment and Error take the implicit values 1 and 2.
	/// </summary>
	public enum StringEntryType : byte
	{
		Unknown = 0,
		Comment,
		Error
	}
}
