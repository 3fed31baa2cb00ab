/*
 * Tells the host's object creation machinery how to present and create a library manager object.
 * Name and description come from string resources and icons from embedded resources. One wizard
 * page per factory instance supplies both the wizard control and the name control. Create returns
 * a new LibManObject, and placement under a parent is decided by Common.AcceptsParentObject for
 * the relevant project.
 */
#region Using Directives

using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Security;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectInfoObject;


#endregion

namespace PELTELOR.ElreVia.LibManObject
{
	#region CLASS: LibManObjectFactory

	[TypeGuid("{0D8EDE18-D6B2-4ca1-B541-41D7623886A8}")]
	public class LibManObjectFactory : IObjectFactory
	{
		#region Construction
		/// <summary>
		/// Created with the factory, so WizardPage and ObjectNameControl return parts of the same
		/// page instance on every call.
		/// </summary>
		private LibManWizardPage _wizardPage = new LibManWizardPage();
		#endregion

		#region Constants
		#endregion

		#region IObjectFactory Members

		public Guid Namespace
		{
			get { /* returning Guid.Empty adds the created LibraryManger to the root level. */  return Guid.Empty; }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibManObjectName"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibManObjectDescription"); }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.LibManObject.Resources.LibManObjectSmall.ico"); }
		}

		public Icon LargeIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.LibManObject.Resources.LibManObjectLarge.ico"); }
		}

		public Control WizardPage
		{
			get { return _wizardPage; }
		}

		public Control ObjectNameControl
		{
			get { return _wizardPage.ObjectNameControl; }
		}

		public IObject Create()
		{
			return new LibManObject();
		}

		/// <summary>
		/// Batch arguments are ignored; batch creation produces the same object as Create().
		/// </summary>
		public IObject Create(string[] stBatchArguments)
		{
			return Create();
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
		}

		/// <summary>
		/// The check runs against the project that the parent object is in; without a parent, against
		/// the primary project.
		/// </summary>
		public bool AcceptsParentObject(IObject parentObject)
		{
			// With a null parent this relies on the engine having a primary project, whose handle
			// is read here.
			return Common.AcceptsParentObject(parentObject != null ? parentObject.MetaObject.ProjectHandle : SystemInstances.Engine.Projects.PrimaryProject.Handle, parentObject);
		}

		public Type ObjectType
		{
			get { return typeof(LibManObject); }
		}

		public Type[] EmbeddedObjectTypes
		{
			get { return null; }
		}

		public string ObjectBaseName
		{
			// The base name for new objects is the same localized string as Name.
			get { return Name; }
		}

		#endregion
	}


	#endregion
}
