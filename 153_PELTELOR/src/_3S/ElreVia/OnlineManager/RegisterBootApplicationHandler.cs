/*
 * Tags of the services that load and register a boot application. Both enums hold the same three
 * values, 129, 16 and 1, as AppDeleteTags.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

	
	internal enum LoadBootApplicationTags : uint
	{
		Description = 129,
		AppName = 16,
		Result = 1,
	}



	internal enum RegisterBootApplicationTags : uint
	{
		Description = 129,
		AppName = 16,
		Result = 1,
	}


	#endregion

}
