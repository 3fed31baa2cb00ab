/*
 * Serves as the typeof anchor for this assembly's resource string lookups.
 */
namespace PELTELOR.ElreVia.InputAssistant {
	internal class Strings {

		public Strings() {
		}
	}
}
