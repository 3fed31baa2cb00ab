/*
 * An empty class that serves as the type key for this assembly's localized resource lookups.
 */
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.STObject
{
	internal class Strings
	{
        public Strings()
        { 
        }
	}
}
