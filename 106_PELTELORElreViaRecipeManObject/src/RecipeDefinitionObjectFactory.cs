/*
 * Registers the recipe definition object type with the object framework. It names and describes
 * the type, supplies its icons from embedded resources, creates new RecipeDefinitionObject
 * instances and decides where one may be placed. The factory creates one
 * RecipeDefinitionConfigWizardPage with itself. That page serves both as the wizard page and as
 * the source of the name control, so both refer to the same page.
 */
#region Imports

using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

#endregion

namespace PELTELOR.ElreVia.RecipeManObject
{
	#region RecipeDefinitionObjectFactory
	[TypeGuid("{9A012DC5-D96A-468E-B79B-735DAE2DBD47}")]
	public class RecipeDefinitionObjectFactory : IObjectFactory
	{
	    #region IObjectFactoryImplementation
        public void ObjectCreated(int nProjectHandle, System.Guid guidObject)
        {
            // After an object is created, its project handle and guid are passed to
            // Common.TryToInsertRecipeLibrary.
            Common.TryToInsertRecipeLibrary(nProjectHandle, guidObject);
        }

	    public Control ObjectNameControl
	    {
            get
            {
                return _wizard.NameControl;
            }
	    }

	    public Icon LargeIcon
	    {
            get
            {
                // Icons are looked up by resource name in this assembly's resources, through the
                // engine's resource manager.
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.RecipeManObject.Resources.RecipeDefinitionLarge.ico");
            }
	    }

	    public string Description
	    {
            get
            {
                return Strings.RecipeDefinitionObject_Description;
            }
	    }

	    public System.Guid Namespace
	    {
	        get
	        {
                return RecipeDefinitionObject.GUID_POUNAMESPACE;
	        }
	    }
        /// <summary>
        /// Batch arguments are ignored; both overloads produce a fresh, unconfigured
        /// RecipeDefinitionObject.
        /// </summary>
        public IObject Create(string[] stBatchArguments)
		{
		    return Create();
		}
	    public IObject Create()
	    {
	        return new RecipeDefinitionObject();
	    }

	    public string ObjectBaseName
	    {
	        get
	        {
                return "Recipes";
	        }
	    }

	    public Type ObjectType
	    {
	        get
	        {
                return typeof(RecipeDefinitionObject);
	        }
	    }

	    public string Name
	    {
	        get
	        {
                return Strings.RecipeDefinitionObject_Name;
	        }
	    }

	    public Type[] EmbeddedObjectTypes
	    {
	        get
	        {
                // Returns null rather than an empty array.
                return null;
	        }
	    }

	    public Icon SmallIcon
	    {
	        get
	        {
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.RecipeManObject.Resources.RecipeDefinitionSmall.ico");
	        }
	    }

        public Control WizardPage
        {
            get
            {
                return _wizard;
            }
        }

	    public bool AcceptsParentObject(IObject parentObject)
	    {
	        // Parent acceptance is delegated to Common, with false as the second argument.
	        return Common.AcceptsParentObjectRecipeDef(parentObject, false);
	    }
	    #endregion

        #region private implementation
        /// <summary>
        /// Created once per factory instance, when the factory itself is constructed.
        /// </summary>
        private RecipeDefinitionConfigWizardPage _wizard = new RecipeDefinitionConfigWizardPage();
        #endregion
    }

	#endregion
}
