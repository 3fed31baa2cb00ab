/*
 * Supplies the properties editor view for objects implementing IVisualObject. AcceptsObjectType
 * decides which object types the view applies to, and Create builds a new VisualPropertiesControl
 * on each call. The display name, description and icons are looked up through the engine's
 * resource manager rather than stored in the class.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.VisualObject
{
    [TypeGuid("{358504D1-1E17-43E5-8E66-7E7719E67C39}")]
    public class VisualPropertiesControlFactory : IPropertiesEditorViewFactory, IEditorViewFactory
    {
        public IPropertiesEditorView Create(IMetaObjectStub mos)
        {
            return new VisualPropertiesControl();
        }

        /// <summary>
        /// A null objectType returns false before the interface check runs, and any interface or
        /// class assignable to IVisualObject is accepted.
        /// </summary>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            return objectType != null && typeof(IVisualObject).IsAssignableFrom(objectType);
        }

        #region IObjektViewFactory members
        public Icon LargeIcon
        {
            // The icon lookup passes this instance's runtime type, while the string lookups below
            // pass typeof(Strings).
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualObject.Resources.VisualLarge.ico"); }
        }

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisualPropertiesControlFactory_Description"); }
        }

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisualPropertiesControlFactory_Name"); }
        }

        public Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualObject.Resources.VisualSmall.ico"); }
        }
        #endregion
    }
}
