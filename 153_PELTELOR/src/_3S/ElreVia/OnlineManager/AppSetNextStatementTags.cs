/*
 * Numeric tags, held as uint, of the set next statement service. The values 17 and 18 also appear
 * in the breakpoint tags.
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

	// Used as Tag for device command 
	internal enum AppSetNextStatementTags : uint
	{
		Info = 129,
		Application = 17,
		Position = 18
	}

	#endregion

}
