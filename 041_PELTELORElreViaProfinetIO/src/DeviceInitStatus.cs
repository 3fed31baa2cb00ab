using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProfinetIO
{
	/// <summary>
	/// Marks a device whose settings were set from outside (by the scan), so that its initialization
	/// does not set them back: the device-initialized property of part 069.
	/// </summary>
	internal static class DeviceInitStatus
	{
		private static readonly Guid GUID_MARKINITIALIZEDPROPERTY = new Guid("{AF7C631B-720A-4fd2-9F94-FF20153B8D98}");

		internal static void MarkInitialized(IMetaObject meta)
		{
			meta.AddProperty((IObjectProperty)ComponentManager.Singleton.CreateInstance(GUID_MARKINITIALIZEDPROPERTY));
		}
	}
}
