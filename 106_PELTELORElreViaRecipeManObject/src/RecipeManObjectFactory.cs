/*
 * Lets the object framework add a recipe manager, supplying the name, description and embedded
 * icons shown to the user and creating new RecipeManObject instances. Common decides whether a
 * given parent accepts one. One configuration wizard page is created with the factory and serves
 * both as WizardPage and as the source of the name control. After an object is created,
 * ObjectCreated tries to insert the recipe library into the project.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;


namespace PELTELOR.ElreVia.RecipeManObject
{
	[TypeGuid("{E0FF89FC-3462-44FD-9A21-620B3680F5E6}")]
	public class RecipeManObjectFactory : IObjectFactory
	{
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			Common.TryToInsertRecipeLibrary(nProjectHandle, guidObject);
		}

		public Control ObjectNameControl
		{
			get { return _wizard.NameControl; }
		}

		public Icon LargeIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.RecipeManObject.Resources.RecipeManLarge.ico"); }
		}

		public String Description
		{
			get { return Strings.RecipeManObject_Description; }
		}

		public Guid Namespace
		{
			get { return Guid.Empty; }
		}

		public IObject Create(string[] stBatchArguments)
		{
		    // Batch arguments are ignored, so both overloads create the same default object.
		    return new RecipeManObject();
		}
		
		public IObject Create()
		{
		    return new RecipeManObject();
		}

		public string ObjectBaseName
		{
			get { return "RecipeManager"; }
		}

		public Type ObjectType
		{
			get { return typeof(RecipeManObject); }
		}

		public string Name
		{
			get { return Strings.RecipeManObject_Name; }
		}

		public Type[] EmbeddedObjectTypes
		{
			get { return null; }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.RecipeManObject.Resources.RecipeManSmall.ico"); }
		}

		private RecipeManConfigWizardPage _wizard = new RecipeManConfigWizardPage();
		public Control WizardPage
		{
			get { return _wizard; }
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			return Common.AcceptsParentObjectRecipeMan(parentObject, false);
		}

	}
}
