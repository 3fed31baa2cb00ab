/*
 * Decides whether a network variables properties page is offered for a global variable list, and
 * creates it. AcceptsObjectType admits any IGVLObject type. Create then loads the object and finds
 * its parent application. It returns a page only when that application's network settings list at
 * least one protocol, and null otherwise.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.GVLObject;

namespace PELTELOR.ElreVia.GVLEditor
{
    [TypeGuid("{5E681329-858F-4b28-8F8B-9E57F2E0541B}")]
    public class NetVarPropertiesControlFactory : IPropertiesEditorViewFactory
    {
        #region IPropertiesEditorFactory Members

        public IPropertiesEditorView Create(IMetaObjectStub mos)
        {
            // Each failed step returns null, which means no page for this object.
            IMetaObject placeholder = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
            if (placeholder == null)
                return null;

            IGVLObject2 gvlObject = (IGVLObject2)placeholder.Object;
            if (gvlObject == null)
                return null;

            IApplicationObject2 applicationObject = FindApplication(gvlObject);
            if (applicationObject == null)
                return null;

            INetVarTargetSettings netVarSettings = applicationObject.NetVarTargetSettings;
            if (netVarSettings == null || netVarSettings.ProtocolCount <= 0)
                return null; // No network settings

            // The control is created without the object or the settings; only the decision uses
            // them.
            return new NetVarPropertiesControl();
        }

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            return objectType != null && typeof(IGVLObject).IsAssignableFrom(objectType);
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public System.Drawing.Icon SmallIcon
        {
            // The icon is looked up by this factory's type and the resource name; LargeIcon
            // returns the same icon.
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.GVLObject.Resources.GVLSmall.ico"); }
        }

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NetworkPropertiesControlFactory_Description"); }
        }

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NetworkPropertiesControlFactory_Name"); }
        }

        #endregion

        private static IApplicationObject2 FindApplication(IGVLObject gvl)
        {
            // check if parent is an applcation - this is the standard
            int projectHandle = gvl.MetaObject.ProjectHandle;
            // Only the direct parent is examined: a list whose parent is not an application gets
            // null, and no further ancestors are searched.
            IMetaObjectStub parentStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, gvl.MetaObject.ParentObjectGuid);
            // The stub's type is tested before the object is loaded for reading.
            if (typeof(IApplicationObject).IsAssignableFrom(parentStub.ObjectType))
            {
                IMetaObject parentObject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, gvl.MetaObject.ParentObjectGuid);
                if (parentObject == null)
                    return null;

                // The "as" cast gives null when the parent application does not implement
                // IApplicationObject2, so Create then offers no page.
                return parentObject.Object as IApplicationObject2;
            }

            return null;
        }
    }
}
