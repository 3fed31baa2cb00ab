/*
 * Decides where an alarm configuration may be created. A parent is accepted only if all of these
 * hold: it is an application, it has no alarm configuration yet, it is not nested inside another
 * application, and its owning device's target settings set the alarmmanager\alarms key. The key
 * defaults to false, so a parent with no owning device is rejected.
 */
using System;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	static internal class AlarmConfigurationCommon
	{
		static internal bool AcceptsParentObject(IObject parentObject)
		{
			bool bAccept = false;
			if (parentObject is IApplicationObject)
			{
				// only accept if there is not yet an alarm configuration
				Int32 iAlarmConfigurationCount = AlarmCommon.ObjectManagerUtilities.
					GetChildObjectCount(parentObject, typeof(IAlarmConfigurationObject));
				bAccept = (0 == iAlarmConfigurationCount);

				if (bAccept)
				{
					// only accept if application is not owned by another application
					IMetaObjectStub applicationObject = AlarmCommon.ObjectManagerUtilities.FindOwningObject(
						parentObject.MetaObject.ProjectHandle,
						parentObject.MetaObject.ObjectGuid,
						typeof(IApplicationObject));
					bAccept = (null == applicationObject);
				}
			}

			if (bAccept)
			{
				bAccept = AlarmCommon.IsTargetSettingKeySet(parentObject, "alarmmanager\\alarms", false);
			}

			return bAccept;
		}	
	}
}
