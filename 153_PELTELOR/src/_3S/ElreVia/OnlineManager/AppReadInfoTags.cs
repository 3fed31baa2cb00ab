/*
 * Numeric tags of the application info read service. Error has the value of
 * GlobalReplyTags.TAG_ERROR, 65407, and ProjectName through Profile run from 1 to 6.
 */
using System;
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

	internal enum AppReadInfoTags : uint
	{
		ApplicationDesc = 129,
		ApplicationName = 16,
		Info = 135,
		Error = 65407,
		ProjectName = 1,
		Version = 2,
		LastModification = 3,
		Author = 4,
		Description = 5,
		Profile = 6
	}

	#endregion
}
