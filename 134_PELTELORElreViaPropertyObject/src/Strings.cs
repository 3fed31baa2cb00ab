/*
 * Serves as the type key for this component's resource string lookups.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.PropertyObject
{
	internal class Strings
	{
        public Strings() { }
	}
}
