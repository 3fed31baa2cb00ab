namespace PELTELOR.ElreVia.PropertyView
{
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.VisualObject;
    using System;
    using System.Collections;

    public partial class InputForAccessRightsDialog
    {
        /// <summary>
        /// Looks up the visualization user management for the owner object (_parentGuid): the
        /// visual manager beside it or beside one of its parents, and the remote user management
        /// of another application where the manager is set so. The list passed out is new and
        /// empty. Returns whether a user management was found (_userMgmt).
        /// </summary>
        private bool GetVisuUserManagementObject(out ArrayList list)
        {
            list = new ArrayList();
            this._userMgmt = null;
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                return false;
            int iProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid guid = this._parentGuid;
            while (guid != Guid.Empty && this._userMgmt == null && SystemInstances.ObjectMgr.ExistsObject(iProjectHandle, guid))
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, guid);
                foreach (Guid guidSubObject in mos.SubObjectGuids)
                {
                    IMetaObjectStub subStub = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, guidSubObject);
                    if (!typeof(IVisualManagerObject5).IsAssignableFrom(subStub.ObjectType))
                        continue;
                    IVisualManagerObject5 visManObj = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, guidSubObject).Object as IVisualManagerObject5;
                    IVisuUserManagement remoteUserMgmt;
                    this._userMgmt = new UtilitiesVisuUserMgmt().CheckRemoteUserMgmtsSettings(visManObj, out remoteUserMgmt) ? remoteUserMgmt : visManObj.VisuUserMgmt;
                    break;
                }
                guid = mos.ParentObjectGuid;
            }
            return this._userMgmt != null;
        }
    }
}
