/*
 * Empty class used as the type key for resource string lookups.
 */
namespace PELTELOR.ElreVia.BuildCommands
{
	internal class Strings
	{
		#region constructor Strings()
		public Strings()
		{
		}
		#endregion
	}
}
