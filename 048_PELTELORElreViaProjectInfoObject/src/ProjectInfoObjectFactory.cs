/*
 * Describes the project information object to the host. Create builds a new ProjectInfoObject and
 * ignores any batch arguments. The display name, description and small icon come from the engine's
 * resource manager. The object has no name control, wizard page or embedded types, it rejects
 * every parent object, and the creation callback does nothing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ProjectInfoObject
{
    [TypeGuid("{045B9B01-FF24-46da-BCCD-2555A26FF8AD}")]
	public class ProjectInfoObjectFactory : IObjectFactory
	{

		#region IObjectFactory Members

        public Control ObjectNameControl
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            // Reuses the small icon, so both sizes come from the one embedded .ico resource.
            get { return SmallIcon; }
        }
        
        public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "ProjectInfoObject_Description"); }
        }

        public Guid Namespace
		{
            get { return Guid.Empty; }
        }

		public IObject Create (string[] stBatchArguments)
		{
            return Create();
        }

        public IObject Create()
        {
            return new ProjectInfoObject();
        }

        public void ObjectCreated(int nProjectHandle, Guid guidObject)
        {
        }

        public string ObjectBaseName
        {
            // A fixed literal, unlike Name and Description, which are read from resources.
            get { return "Project Information"; }
        }

        public Type ObjectType
        {
            get { return typeof(ProjectInfoObject); }
        }

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "ProjectInfoObject_Name"); }
		}

		public Type[] EmbeddedObjectTypes
		{
			get { return null; }
		}

        public Icon SmallIcon
        {
            get {
                // The resource name must match the embedded icon's full manifest name exactly, or
                // the lookup finds nothing.
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ProjectInfoObject.Resources.ProjectInfoSmall.ico");
            }
        }
        
        public Control WizardPage
        {
            get { return null; }
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            return false;
        }

        #endregion
	}
}
