/*
 * Static checks that decide where an application object may be placed in the project tree. A
 * parent is accepted when it is a PLC logic or application object and its owning device has not
 * reached the application limit set in its target settings. The limit check climbs from the parent
 * toward the root and stops at a device that allows direct communication. It then counts the
 * application objects below that node's PLC logic children and compares the count with
 * runtime_features\max_number_of_apps.
 */
using System;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ApplicationObject
{
	/// <summary>
	/// Commonly used methods.
	/// </summary>
	internal abstract class Common
	{
		/// <summary>
		/// Validate whether the childObjectType is acceptable or not.
		/// </summary>
		/// <param name="childObjectType"></param>
		/// <returns>true if accepted, false if not.</returns>
		public static bool AcceptsChildObject(Type childObjectType)
		{
			// Every child type is accepted.
			return true;
		}

		//--------------------------------------------------------------------------------------------
		public static bool AcceptsParentObject(IObject parentObject)
		{
			// The interfaces are checked by full type name through the reflection helper. The
			// limit check runs only after the null test and the type test pass.
			return (parentObject != null &&
          (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IPlcLogicObject).FullName)
          || ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName))
          && CheckMaxNumOfApplications(parentObject));
		}

		public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			// Returns -1 for a null parent or for one that is neither PLC logic nor application,
			// and 0 otherwise; the child objects are not examined.
			if ( null == parentObject || !(parentObject is IPlcLogicObject ||(parentObject is IApplicationObject)))
				return -1;
			return 0;
		}

        /// <summary>
        /// Only the given node's direct children that implement IPlcLogicObject are searched. Below
        /// each of them the tree is walked one level at a time: lOldGuids holds the current level,
        /// lGuids collects the next one, and the loop ends when a level has no children.
        /// Application objects are counted at any depth, including nested ones. For example, a PLC
        /// logic node with two applications, one of which holds a child application, gives 3.
        /// </summary>
        private static int GetCurrentNumOfApplications(IMetaObjectStub topLevelDeviceMos)
        {
            int n = 0;
            List<Guid> lApps = new List<Guid>();
            foreach (Guid g in topLevelDeviceMos.SubObjectGuids)
            {
                var mos = SystemInstances.ObjectMgr.GetMetaObjectStub(topLevelDeviceMos.ProjectHandle, g);
                if (ReflectionHelper.CheckImplementsInterface(mos.ObjectType, typeof(IPlcLogicObject).FullName))
                    lApps.Add(g);
            }
            foreach (Guid g in lApps)
            {
                var mos=SystemInstances.ObjectMgr.GetMetaObjectStub(topLevelDeviceMos.ProjectHandle,g );
                List<Guid> lGuids = new List<Guid>();
                foreach (Guid gSub in mos.SubObjectGuids)
                    lGuids.Add(gSub);
                bool bAppFound = true;
                while (bAppFound)
                {
                    var lOldGuids = new List<Guid>();
                    lOldGuids.AddRange(lGuids);
                    lGuids.Clear();
                    bAppFound = false;
                    foreach (Guid k in lOldGuids)
                    {
                        var ist = SystemInstances.ObjectMgr.GetMetaObjectStub(topLevelDeviceMos.ProjectHandle, k);
                        if (ReflectionHelper.CheckImplementsInterface(ist.ObjectType, typeof(IApplicationObject).FullName))
                            n++;
                        foreach (Guid kkk in ist.SubObjectGuids)
                        {
                            bAppFound = true;
                            lGuids.Add(kkk);
                        }
                    }
                }
            }
            return n;
        }

		private static bool CheckMaxNumOfApplications(IObject parentObject)
		{
            int nMax = 0;
            // A parent at the top of the tree is accepted without counting.
            if (parentObject.MetaObject.ParentObjectGuid == Guid.Empty)
                return true;
            //Find Device, Container, Common Container
            var mos =SystemInstances.ObjectMgr.GetMetaObjectStub (parentObject .MetaObject .ProjectHandle ,parentObject .MetaObject.ParentObjectGuid );
            // The loop ends at the root, whose parent guid is empty, or earlier at a device that
            // allows direct communication. The root itself is not tested as a device inside the
            // loop, but it is read as one below.
            while (mos.ParentObjectGuid != Guid.Empty)
            {
                if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
                {
                    IDeviceObject devobjInternal = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object as IDeviceObject;
                    if (devobjInternal != null && devobjInternal.AllowsDirectCommunication)
                        break;
                }
                mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
            }
            nMax = GetCurrentNumOfApplications(mos);

			IDeviceObject devobj =SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle,mos.ObjectGuid).Object as IDeviceObject;
			if (devobj != null)
			{
				Core.TargetSettings.ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);
				if (ts != null)
				{
					// A value of -1 means the setting is absent, so there is no limit. With a
					// limit of 2 and two applications already present, nMax >= nRead rejects a
					// third one; with only one present, the new application is accepted.
					int nRead = ts.GetIntValue(@"runtime_features\max_number_of_apps", -1);
					if (nRead == -1)
						return true;
					else
					{
						if (nMax >= nRead)
							return false;
                        return true;
                    }
				
				}
			}
			// A node that is not a device, or a device without target settings, sets no limit.
			return true;
		}
	}
}
