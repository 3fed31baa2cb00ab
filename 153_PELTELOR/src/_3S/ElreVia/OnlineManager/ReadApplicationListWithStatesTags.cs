/*
 * Numeric tags of the service that reads the application list with states. Request and Reply share
 * their values with ReadApplicationListTags.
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

	internal enum ReadApplicationListWithStatesTags : uint
	{
		Request = 1,
		Reply = 129,
		StateAndName = 4,
	}

	#endregion
		
}
