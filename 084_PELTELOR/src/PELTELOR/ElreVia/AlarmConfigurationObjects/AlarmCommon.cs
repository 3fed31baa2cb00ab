/*
 * Shared helpers for alarm configuration objects. It provides a parent check for children of an
 * alarm configuration, a lazily created object-manager utilities component, an in-place string
 * splice, and a lookup of a boolean target setting on the device that owns a given object.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	static internal class AlarmCommon
	{
		static internal bool AcceptsParentObject(IObject parentObject)
		{
			return parentObject is IAlarmConfigurationObject;
		}

		private static IObjectManagerUtilities s_ObjectManagerUtilities = null;
		/// <summary>
		/// Created on first access through the component manager and then cached. If creation
		/// returns null or an object of a non-matching type, the `as` cast leaves the field null
		/// and the next access tries again.
		/// </summary>
		internal static IObjectManagerUtilities ObjectManagerUtilities
		{
			get
			{
				if (s_ObjectManagerUtilities == null)
				{
					s_ObjectManagerUtilities = ComponentManager.Singleton.
						CreateInstance(Guids.OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities;
				}

				return s_ObjectManagerUtilities;
			}
		}

		/// <summary>
		/// Splices stString in place. Example: "abcdef" with offset 2, length 2 and "XY" becomes
		/// "abef" after Remove and "abXYef" after Insert. An offset or length outside the string
		/// throws from String.Remove.
		/// </summary>
		internal static void Replace(ref String stString, short nPositionOffset, int nLength, String stReplacement)
		{
			stString = stString.Remove(nPositionOffset, nLength);
			stString = stString.Insert(nPositionOffset, stReplacement);
		}

		internal static bool IsTargetSettingKeySet(IObject obj, String stKey, bool bDefaultValue)
		{
			bool bTargetSettingValue = bDefaultValue;
			// With no owning device, bDefaultValue is returned unchanged. Otherwise the device's
			// target settings are looked up by its identification, and the key is read with the
			// same default.
			IMetaObjectStub deviceStub = AlarmCommon.ObjectManagerUtilities.FindOwningObject(obj.MetaObject.ProjectHandle,
				obj.MetaObject.ObjectGuid, typeof(IDeviceObject));
			if (deviceStub != null)
			{
				IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(deviceStub.ProjectHandle, deviceStub.ObjectGuid);
				IDeviceObject deviceObject = metaObject.Object as IDeviceObject;
				IDeviceIdentification deviceIdentification = deviceObject.DeviceIdentification;
				ITargetSettings targetSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceIdentification);
				bTargetSettingValue = targetSettings.GetBoolValue(stKey, bDefaultValue);
			}
	
			return bTargetSettingValue;
		}
	}
}
