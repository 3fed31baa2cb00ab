/*
 * Holds a navigator's previous filter callback and its data for chaining.
 */
using PELTELOR.ElreVia.NavigatorControl;

namespace PELTELOR.ElreVia.ObjectCommands
{
	internal class OldCallbackData
	{
		public NavigatorControlFilterCallback Callback;
		public object CallbackData;
	}
}
