/*
 * Empty class whose type keys the resource manager's lookup of tool box strings.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Controls;


namespace PELTELOR.ElreVia.ToolBox
{
	#region class Strings

	class Strings
	{
		public Strings()
		{
		}
	}
	#endregion
}
