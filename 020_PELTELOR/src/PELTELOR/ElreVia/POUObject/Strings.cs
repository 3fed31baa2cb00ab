/*
 * Declares an empty internal Strings class in this namespace.
 */
namespace PELTELOR.ElreVia.POUObject
{
	internal class Strings
	{
	}

}
