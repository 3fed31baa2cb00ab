/*
 * Empty class whose type serves as the lookup key for localized strings.
 */
namespace PELTELOR.ElreVia.DUTObject
{
	class Strings
	{
		public Strings()
		{
		}
	}
}
