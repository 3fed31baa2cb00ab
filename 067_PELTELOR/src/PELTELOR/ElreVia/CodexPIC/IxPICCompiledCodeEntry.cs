/*
 * Adds an IsBranch query to the RISC compiled-code entry contract.
 */
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodexPIC
{
	public interface IxPICCompiledCodeEntry : IRiscCompiledCodeEntry
	{
		bool IsBranch();
	}
}
