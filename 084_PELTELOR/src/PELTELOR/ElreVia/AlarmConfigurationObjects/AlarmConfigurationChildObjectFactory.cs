using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    /// <summary>
    /// Abstract base class for all alarm configuration related object factories.
    /// </summary>
    abstract class AlarmConfigurationChildObjectFactory
    {
        /// <summary>
        /// The wizard page for object creation.
        /// </summary>
        AlarmConfigurationChildWizardPage _wizard = new AlarmConfigurationChildWizardPage();

        /// <summary>
        /// Each factory instance creates its own wizard page when it is constructed.
        /// </summary>
        protected AlarmConfigurationChildObjectFactory()
        {
        }

        ///<summary>
        /// Gets the icon which is used for the object tree and for child nodes.
        ///</summary>
        public abstract Icon SmallIcon { get; }


        /// <summary>
        /// Creates the object directly, without batch arguments.
        /// </summary>
        public abstract IObject Create();

        /// <summary>
        /// Gets the wizard page.
        /// Returns null if no special wizard page should be used
        /// In this case the creation of the object is done directly
        /// </summary>
        public virtual Control WizardPage => _wizard;


        /// <summary>
        /// Gets the control (textbox or combobox) for the object name on the wizard page
        /// In order to use this method WizardPage must return a Control.
        /// </summary>
        public virtual Control ObjectNameControl => _wizard.ObjectNameControl;


        /// <summary>
        /// Gets the icon which is used for object creation. This method is needed if the object
        /// can also be used as a template for other objects (dragged on other objects).
        /// </summary>
        public Icon LargeIcon => SmallIcon;


        /// <summary>
        /// This method is called after this object has been created.
        /// </summary>
        /// <param name="nProjectHandle">Handle of the project the object was created in</param>
        /// <param name="guidObject">new objects guid</param>
        public virtual void ObjectCreated(int nProjectHandle, Guid guidObject) { }

        /// <summary>
        /// Creates an object of the type supported by the engine. Furthermore initializes
        /// the batch arguments stored in stBatchArguments.
        /// </summary>
        /// <remarks>Used for the function block factory interface only.</remarks>
        /// <param name="stBatchArguments">initialization string</param>
        public IObject Create(string[] stBatchArguments)
        {
            // Batch arguments are ignored, so this is the same as the parameterless Create.
            return Create();
        }


        /// <summary>
        /// Returns an array of IObject implementing types (not instances!)
        /// that are accepted to be embedded by this object.
        /// </summary>
        /// <remarks>Special Implementation for IObjectFactory</remarks>
        public Type[] EmbeddedObjectTypes => null;

        /// <summary>
        /// Returns true, if this object accepts the object 'example' as a parent object.
        /// This allows for example restricting the objects, whereto an object can be dragged on.
        /// </summary>
        public virtual bool AcceptsParentObject(IObject parentObject)
        {
            // By default, acceptance of a parent is decided by AlarmCommon. Factories for
            // top-level objects override this.
            return AlarmCommon.AcceptsParentObject(parentObject);
        }
    }
}
