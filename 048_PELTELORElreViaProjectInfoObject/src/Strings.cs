/*
 * Declares an empty class that the exceptions and the factory pass as the type key for resource
 * string lookups.
 */
namespace PELTELOR.ElreVia.ProjectInfoObject
{
	class Strings
	{
	}
}
