/*
 * Decides whether a CAM object may be created under a given parent object.
 */
using System;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CAMObject {
	[
		SystemInterface("PELTELOR.ElreVia.CAMObject.ICAMObjectPermission")
	,	TypeGuid("{8E1732EB-19E7-4EDC-86BC-027A33D94AE4}")
	]
	public class CAMObjectPermissionSM : ICAMObjectPermission {
		/// <summary>
		/// With no parent, creation is allowed only when a primary project exists and its path ends
		/// with library, ignoring case. Otherwise the parent must itself implement the application
		/// interface and have a motion device among itself or its ancestors.
		/// </summary>
		public bool AllowCreationBelow(IObject parentObj) {
			if (parentObj == null)
				return SystemInstances.Engine.Projects.PrimaryProject?.Path.EndsWith("library", StringComparison.InvariantCultureIgnoreCase) == true;
			IDeviceObject devObj = Common.FindDeviceObject(parentObj);
			string stApplicationInterface = typeof(IApplicationObject).FullName;
			return devObj != null && ReflectionHelper.CheckImplementsInterface(parentObj, stApplicationInterface) && Common.IsMotionDevice(devObj);
		}
	}
}
