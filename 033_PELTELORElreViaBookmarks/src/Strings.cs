/*
 * Empty class whose type the resource manager uses to find the bookmark strings.
 */
namespace PELTELOR.ElreVia.Bookmarks
{
	internal class Strings
	{
	}
}
