/*
 * Empty class whose type keys the resource lookups in I18N and the factory.
 */
using System.Resources;

namespace PELTELOR.ElreVia.TaskConfigObject
{
	internal class Resources
	{
		public Resources()
		{
		}
	}
}
