/*
 * Empty class with only a parameterless constructor and no state.
 */
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VarDeclObject
{
	class Strings
	{
		public Strings()
		{
		}
	}
}
