/*
 * Helpers for HMI objects in a project. They modify objects through the object manager's
 * get-to-modify and set protocol, read a device's communication address, prompt the user, classify
 * build types, and list HMI objects below an application's visual manager. HelpModification wraps
 * HelpModificationMetaObject, which fetches the object for modification, runs the callback and
 * writes the object back in a finally block.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    public static class HMIUtilities
    {
        /// <summary>
        /// Gives the HMI object a newly generated HMIDeviceGuid and stores it through
        /// HelpModification.
        /// </summary>
        public static void AssignNewHMIDeviceGuid(
            Int32 nProjectHandle,
            Guid gdHMI)
        {
            HelpModification<HMIVisualizationObject>(nProjectHandle, gdHMI,
                delegate(HMIVisualizationObject hmi)
                {
                    hmi.HMIDeviceGuid = Guid.NewGuid();
                }
                );
        }
        /// <summary>
        /// Returns the device's communication address as text, or null when the object is not an
        /// IDeviceObject or has no communication settings or address.
        /// </summary>
        public static string SafeGetDeviceCommAddress(
            int nProjectHandle,
            Guid gdDevice)
        {
            System.Diagnostics.Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdDevice),
                "SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdDevice)");
            IMetaObject moDevice = null;
            moDevice = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, gdDevice);
            if (moDevice.Object is IDeviceObject)
            {
                IDeviceObject deviceObject = (IDeviceObject)moDevice.Object;
                if (null == deviceObject.CommunicationSettings ||
                    null == deviceObject.CommunicationSettings.Address)
                {
                    return null;
                }
                else
                {
                    return deviceObject.CommunicationSettings.Address.ToString();
                }
            }
            return null;
        } // SafeGetDeviceCommAddress

        /// <summary>
        /// Uses the IMessageService3 overload when it is available, so the message key is passed
        /// along; otherwise falls back to the plain prompt without the key.
        /// </summary>
        public static PromptResult Prompt(string stMsg, string stMsgKey, PromptChoice choice, PromptResult defaultResult)
        {
            IMessageService3 msgSvc3 = SystemInstances.Engine.MessageService as IMessageService3;
            if (null != msgSvc3)
                return msgSvc3.Prompt(stMsg, choice, defaultResult, stMsgKey, null);
            else
                return SystemInstances.Engine.MessageService.Prompt(stMsg, choice, defaultResult);
        }

        /// <summary>
        /// True for LocalExe and Download; IsHMIToAssignCommunication also accepts Assign, so
        /// Package, for example, gives false in both.
        /// </summary>
        public static bool IsHMIToDownload(HMIBuildType type)
        {
            return type == HMIBuildType.LocalExe || type == HMIBuildType.Download;
        }

        public static bool IsHMIToAssignCommunication(HMIBuildType type)
        {
            return IsHMIToDownload(type) || type == HMIBuildType.Assign;
        }

        public static void HelpModificationMetaObject(
            Int32 nProjectHandle,
            Guid gdObj,
            DoMetaObjectModificationsDelegate callback)
        {
            System.Diagnostics.Debug.Assert(null != callback, "callback != null");
            IMetaObject mo = null;
            try
            {
                // SetObject runs in the finally block, so the object is written back even if the
                // callback throws; if GetObjectToModify itself fails, mo stays null and nothing is
                // written.
                mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, gdObj);
                callback(mo);
            }
            finally
            {
                if (null != mo)
                {
                    SystemInstances.ObjectMgr.SetObject(mo, true);
                }
            }
        }

        public delegate void DoMetaObjectModificationsDelegate(IMetaObject metaObject);

        public static void HelpModification<T>(
            Int32 nProjectHandle,
            Guid gdObj,
            DoObjectModificationsDelegate<T> callback)
        {
            System.Diagnostics.Debug.Assert(null != callback, "callback != null");
            HelpModificationMetaObject(nProjectHandle, gdObj,
                delegate(IMetaObject metaObject)
                {
                    // The cast to T throws if the object has another type; the object is still
                    // written back by the finally block above.
                    callback((T)metaObject.Object);
                }
            );
        }

        public delegate void DoObjectModificationsDelegate<T>(T objToModify);

        /// <summary>
        /// Returns null, not an empty list, when no visual manager is found for the application.
        /// Otherwise it returns the HMI objects among the manager's direct sub-objects, in
        /// sub-object order.
        /// </summary>
        public static IEnumerable<IHMIVisualizationObject> GetAllHMIObjectsForApplication(int nProjectHandle, Guid gdApp)
        {
            IMetaObjectStub moVisuMgrStub = Utilities.FindAccordingVisualManagerStub(nProjectHandle, gdApp);
            if (null == moVisuMgrStub)
            {
                return null;
            }

            List<IHMIVisualizationObject> lstObjs = new List<IHMIVisualizationObject>();
            foreach (Guid gdSubObject in moVisuMgrStub.SubObjectGuids)
            {
                IMetaObjectStub subMoStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdSubObject);
                // The stub's ObjectType is checked first, so only matching objects are loaded for
                // reading.
                if (typeof(IHMIVisualizationObject).IsAssignableFrom(subMoStub.ObjectType))
                {
                    IHMIVisualizationObject hmi = (IHMIVisualizationObject)
                        SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, gdSubObject).Object;
                    lstObjs.Add(hmi);
                }
            }

            return lstObjs;
        }
    }
}
