using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Parent and relationship rules for HMI visualization objects.
    /// </summary>
    static class HMIVisualizationCommon
    {
        /// <summary>
        /// Compared with DeviceIdentification.Type. It tells whether a parent sits below an HMI
        /// device, and the factory also uses it to choose the default panel device.
        /// </summary>
        public const int HMIDeviceType = 4101;

        #region AcceptsParentObject helper functions
        /// <summary>
        /// helper function that accepts every child object type
        /// </summary>
        /// <param name="childObjectType">type of the child object</param>
        /// <returns>always true</returns>
        public static bool AcceptsChildObject(Type childObjectType)
        {
            return true;
        }
        /// <summary>
        /// helper function that evaluates, if parent object is accepted:
        /// it must be a visual manager that is not located below an HMI device
        /// </summary>
        /// <param name="parentObject">the parent object</param>
        /// <returns>true if the parent object is accepted</returns>
        public static bool AcceptsParentObject(IObject parentObject)
        {
            return null != parentObject && parentObject is IVisualManagerObject && !IsParentOfHMIDeviceType(parentObject);
        }

        /// <summary>
        /// True only when a device is found above the parent and that device has HMIDeviceType. A
        /// parent with no device above it is accepted.
        /// </summary>
        private static bool IsParentOfHMIDeviceType(IObject parent)
        {
            Debug.Assert(null != parent, "parent != null");
            Debug.Assert(null != parent.MetaObject, "parent.MetaObject != null");
            IDeviceObject devObj = Utilities.GetParentDeviceObject(parent.MetaObject.ProjectHandle, parent.MetaObject.ObjectGuid);
            if (null != devObj
                && devObj.DeviceIdentification.Type == HMIDeviceType)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region CheckRelationships Helper function
        /// <summary>
        /// help function to check the relation ship between parent and child object 
        /// </summary>
        /// <param name="parentObject">parent object</param>
        /// <param name="childObjects">child object array (not used)</param>
        /// <returns>0 if the relationship is valid, otherwise -1</returns>
        public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            // Same condition as AcceptsParentObject. Keep both in step so that creation checks and
            // relationship checks agree.
            if (null != parentObject && parentObject is IVisualManagerObject && !IsParentOfHMIDeviceType(parentObject))
            {
                return 0;
            }
            return -1;
        }
        #endregion

    }
}
