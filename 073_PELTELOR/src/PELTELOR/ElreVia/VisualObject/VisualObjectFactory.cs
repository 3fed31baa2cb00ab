/*
 * Makes visualizations a creatable object type. VisualObjectFactory supplies the localized name
 * and description, icons and wizard page, and creates VisualObject instances through the component
 * manager. After an object is created, it adds a visual manager and a visu task to the project if
 * needed. Visualizations are accepted at the root or below an application object.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VarDeclObject;

using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.VisualObject
{
    [TypeGuid("{C351E8A2-C063-47de-A429-EE0BED555955}")]
    public class VisualObjectFactory : IObjectFactory
    {
        
		#region Members
        /// <summary>
        /// The factory keeps one wizard page for its whole lifetime, and ObjectNameControl is taken
        /// from that same page.
        /// </summary>
        VisualWizardPage _wizardPage = new VisualWizardPage();
        /// <summary>
        /// Name and Description look up their text in the Strings resources on each read.
        /// </summary>
        System.Resources.ResourceManager _resourceMgr = new System.Resources.ResourceManager(typeof(Strings));
        #endregion

        #region IObjectFactory Members

        public Guid Namespace
        {
            get
            {
                return VisualObject.NamespaceGuid;
            }
        }

        public string Name
        {
            get
            {
                return _resourceMgr.GetString("VisualObjectName");
            }
        }

        public string Description
        {
            get
            {
                return _resourceMgr.GetString("VisualObjectDescription");
            }
        }

        public System.Drawing.Icon SmallIcon
        {
            get
            {
                // The icon is loaded from the embedded resource on every access.
                return ResourceHelper.LoadIcon(this.GetType(), "PELTELOR.ElreVia.VisualObject.Resources.VisualSmall.ico");
            }
        }

        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return ResourceHelper.LoadIcon(this.GetType(), "PELTELOR.ElreVia.VisualObject.Resources.VisualLarge.ico");
            }
        }

        public Control WizardPage
        {
            get
            {
                return _wizardPage;
            }
        }

        public Control ObjectNameControl
        {
            get { return _wizardPage.ObjectNameControl; }
        }

        public string ObjectBaseName
        {
            get { return "Visualization"; }
        }

        public IObject Create()
        {
            // The instance is made by type GUID through the component manager; the cast throws if
            // that GUID yields something other than a VisualObject.
            VisualObject o = (VisualObject)ComponentManager.Singleton.CreateInstance(VisualObject.TypeGuid);
            return o;
        }

        /// <summary>
        /// The batch arguments are ignored, so a batch creation gives the same result as the
        /// interactive one.
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return Create();
        }

        public void ObjectCreated(int nProjectHandle, Guid guidObject)
        {
            // The visual manager is added before the visu task; both calls add their item only if
            // the project needs it.
            VisuTaskUpdater updater = new VisuTaskUpdater(nProjectHandle, guidObject);
            updater.AddVisualManagerIfNeeded();
            updater.AddVisuTaskIfNeeded();
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            // A null parent, meaning the project root, is accepted, as is any object implementing
            // IApplicationObject, which is checked by its interface name.
            bool bAccepted = parentObject == null || ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName);
            return bAccepted;
        }

        public Type ObjectType
        {
            get
            {
                return typeof(VisualObject);
            }
        }

        public Type[] EmbeddedObjectTypes
        {
            get
            {
                // Only IVisualElem objects can be embedded in a visualization.
                return new Type[]{typeof(IVisualElem)};
            }
        }

        #endregion
    }
}
