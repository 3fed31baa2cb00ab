/*
 * Has no members; its type only serves as the key for resource string lookups.
 */
namespace PELTELOR.ElreVia.InterfaceObject
{
	internal class Strings
	{
	}
}
