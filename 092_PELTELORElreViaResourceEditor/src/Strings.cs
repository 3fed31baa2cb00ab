using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// Strings used for automatic resource generation.
	/// </summary>
	internal class Strings
	{
	}
}
