using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeTriCore
{
	/// <summary>
	/// An entry of the TriCore code list (instructions, string constants, listing text).
	/// </summary>
	public interface ITriCoreCompiledCodeEntry : IRiscCompiledCodeEntry
	{
	}
}
