/*
 * Declares an empty internal class with only a parameterless constructor.
 */
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.CAMObject {
	internal class Strings {
		public Strings() 
			: base() {
		}
	}
}
