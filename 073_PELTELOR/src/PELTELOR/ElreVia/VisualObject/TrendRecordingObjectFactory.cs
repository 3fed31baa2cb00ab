/*
 * Object factory for trend recording objects. It supplies the wizard page and its name box, the
 * display name, description and icons, and new TrendRecordingObject instances. It also decides
 * which parents may receive a new one. The utilities component it needs is created through
 * ComponentManager by GUID on first use and kept in a static field shared by all factory
 * instances.
 */
using System;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.DeviceObject;
using System.Drawing;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
    internal sealed class TrendRecordingObjectFactory : IObjectFactory
    {
        private static IObjectManagerUtilities s_ObjectManagerUtilities;
        internal static readonly Guid GUID_OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");

        /// <summary>
        /// Created on the first read and reused after that.
        /// </summary>
        internal static IObjectManagerUtilities ObjectManagerUtilities
        {
            get
            {
                if (null == s_ObjectManagerUtilities)
                {
                    s_ObjectManagerUtilities = (IObjectManagerUtilities)
                        ComponentManager.Singleton.CreateInstance(GUID_OBJECT_MANAGER_UTILITIES);
                }
                return s_ObjectManagerUtilities;
            }
        }

        /// <summary>
        /// Each factory instance has its own page; ObjectNameControl exposes that page's name box.
        /// </summary>
        private TrendRecordingWizardPage _wizard = new TrendRecordingWizardPage();

        #region IObjectFactory Members

        public System.Windows.Forms.Control WizardPage
        {
            get
            {
                return _wizard;
            }
        }

        public System.Windows.Forms.Control ObjectNameControl
        {
            get
            {
                return _wizard.ObjectNameControl;
            }
        }

        /// <summary>
        /// Creation needs no follow-up here.
        /// </summary>
        public void ObjectCreated(int nProjectHandle, Guid guidObject)
        {
        }

        public IObject Create()
        {
            return new TrendRecordingObject();
        }

        /// <summary>
        /// The batch arguments are ignored, so this behaves exactly like Create().
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return new TrendRecordingObject();
        }

        /// <summary>
        /// Returning null means the object declares no embedded object types.
        /// </summary>
        public Type[] EmbeddedObjectTypes
        {
            get
            {
                return null;
            }
        }
        #endregion

        #region IDescribedObjectFactory Members

        public Guid Namespace
        {
            get
            {
                return Guid.Empty;
            }
        }

        public string Name                { get { return Strings.TrendRecordingObjectName;        } }
        public string Description         { get { return Strings.TrendRecordingObjectDescription; } }

        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
                    "PELTELOR.ElreVia.VisualObject.Resources.TrendRecordingSmall.ico");
            }
        }

        public Icon LargeIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
                    "PELTELOR.ElreVia.VisualObject.Resources.TrendRecordingLarge.ico");
            }
        }

        public string ObjectBaseName      { get { return "Trend Recording"; } }
        public Type ObjectType            { get { return typeof(TrendRecordingObject); } }
        #endregion

        #region INewObjectFactory Members

        public bool AcceptsParentObject(IObject parentObject)
        {
            // The as-cast yields null for anything that is not an application object, including a
            // null parent, so such parents are refused.
            var result = (null != parentObject as PELTELOR.ElreVia.ApplicationObject.IApplicationObject);
            if (result)
            {
                // A new trend recording is accepted only when the application has none yet; one
                // existing child gives a count of 1 and the result false.
                var objectCount = ObjectManagerUtilities.GetChildObjectCount(parentObject, typeof(ITrendRecordingObject));
                result = (0 == objectCount);
            }
            return result;
        }
        #endregion
    }
}
