/*
 * Lets the object framework offer and create unit conversion objects. It reports the namespace,
 * name, description and icons, and supplies one wizard page whose name text box is also exposed on
 * its own. It creates instances through the component manager by Guid and limits which parents the
 * object may have.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// Foctory for ELREVIA UnitConvesionObjects
    /// </summary>
	[TypeGuid("{3017336F-46C2-4D41-B1B6-6D15D5EC4C1E}")]
	class UnitConversionObjectFactory : IObjectFactory
    {           
		/// <summary>
		/// One page per factory instance; WizardPage and ObjectNameControl both hand out parts of
		/// this same page, so the name box always belongs to the returned page.
		/// </summary>
		private UnitConversionWizardPage _wizardPage = new UnitConversionWizardPage();

        #region IObjectFactory-Members

        public Guid Namespace
        {
            get	{ return Guids.NamespaceGuid; }
        }
           
        public string Name
        {
            get	{ return Strings.UnitConversion; }
        }

        public string Description
        {
            get	{ return Strings.UnitConversionDescription; }
        }

        /// <summary>
        /// Icons are loaded from embedded resources on every read; the small and large icons differ
        /// only by resource name.
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                string resourceName = "PELTELOR.ElreVia.UnitConversionObject.Resources.UnitConversion_Editor.ico";
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), resourceName);
            }
        }

        public Icon LargeIcon
        {
            get 
            {
                string resourceName = "PELTELOR.ElreVia.UnitConversionObject.Resources.UnitConversion_EditorLarge.ico";
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), resourceName);
            }
        }

        public Control WizardPage
        {
            get	{ return _wizardPage; }
        }

        public Control ObjectNameControl
        {
            get { return _wizardPage.ObjectNameControl; }
        }

        public string ObjectBaseName => "UnitConversion";

        #endregion

        #region IObjectCreator Member

        public IObject Create()
        {
            // The cast throws InvalidCastException if the component registered under that Guid is
            // of another type.
            return (UnitConversionObject)ComponentManager.Singleton.CreateInstance(Guids.UnitConversionObject);
        }

        public void ObjectCreated(int nProjectHandle, Guid guidObject)
        {
        }

        #endregion

        #region IObjectCreator2 Member

        /// <summary>
        /// The batch arguments are not read, so batch creation gives the same kind of object as
        /// Create().
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return this.Create();
        }

        #endregion

        #region IObjectType Member

        public Type ObjectType
        {
            get { return typeof(UnitConversionObject); }
        }

        /// <summary>
        /// Builds a new one-element array on each read, so a caller that changes it does not affect
        /// later results.
        /// </summary>
        public Type[] EmbeddedObjectTypes
        {
            get 
            {
				Type[] embedTypes;
				embedTypes = new Type[1];

                embedTypes[0] = typeof(List<IUnitConversionBase>);

                return embedTypes; 
            }
        }

        /// <summary>
        /// Same rule as Relationships.AcceptsParentObject: a null parent is accepted, and otherwise
        /// only a parent that implements IApplicationObject.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            if (parentObject != null)
            {
                if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName))
                    return true;
            }
            else
                return true;

            return false;
        }

        #endregion
    }
}
