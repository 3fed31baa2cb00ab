/*
 * Looks up text by id through the engine's resource manager, using the Strings type as the lookup
 * key.
 */
namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	using PELTELOR.ElreVia.Core;

	internal abstract class Strings
	{
		public static string GetString(string id)
		{
			return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), id);
		}
	}
}
