using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Factory class to create a <see cref="GlobalTextListObject"/> object.
	/// </summary>
	[TypeGuid("{029F2DBF-8D08-438c-92FB-D470B1A6A13D}")]
	public class GlobalTextListObjectFactory : IObjectFactory
	{
		#region IObjectFactory Members

		/// <summary>
		/// Definition of a control which is used to let the user enter the ObjectName.
		/// </summary>
		/// <remarks>Not Supported.</remarks>
		public Control ObjectNameControl
		{
			get { return null; }
		}

        /// <summary>
        /// Returns the small icon.
        /// </summary>
        public Icon LargeIcon
        {
            // The large icon reuses the small one, so both come from the same resource.
            get { return this.SmallIcon; }
        }

		/// <summary>
		/// Description of the object factory.
		/// </summary>
		public string Description
		{
			get { return Strings.GlobalTextListObject_Description; }
		}

		/// <summary>
		/// ID of the Namespace the Factory creates an Objects for.
		/// </summary>
		public Guid Namespace
		{
			// Empty here, while GlobalTextListObject.Namespace returns NamespaceGuid.
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Creates an instance of a GlobalTextListObject.
		/// </summary>
		/// <returns>An instance of a GlobalTextListObject.</returns>
		public IObject Create(string[] stBatchArguments)
		{
			// Batch arguments are ignored; the result equals the parameterless Create.
			return Create();
		}

		/// <summary>
		/// Creates an instance of a GlobalTextListObject.
		/// </summary>
		/// <returns>An instance of a GlobalTextListObject.</returns>
		public IObject Create()
		{
			// The constructor clears the rows the base class adds, so a new list starts with no
			// entries.
			return new GlobalTextListObject();
		}

		/// <summary>
		/// Called by librarymanager after the object was created in the cloned project
		/// </summary>
		/// <param name="nProjectHandle"></param>
		/// <param name="guidObject"></param>
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{ }

		/// <summary>
		/// Name of the Object to be created.
		/// </summary>
		public string ObjectBaseName
		{
			get { return "GlobalTextList"; }
		}

		/// <summary>
		/// The class type of the GlobalTextListObject.
		/// </summary>
		public Type ObjectType
		{
			get { return typeof(GlobalTextListObject); }
		}

		/// <summary>
		/// Localized name of the factory.
		/// </summary>
		public string Name
		{
			get { return Strings.GlobalTextListObject_Name; }
		}

		/// <summary>
		/// Definition of the embedded object.
		/// </summary>
		/// <remarks>The GlobalTextList has no children.</remarks>
		public Type[] EmbeddedObjectTypes
		{
			get { return null; }
		}

        /// <summary>
        /// A localized description of the small icon for the object created by the factory.
        /// </summary>
		public Icon SmallIcon
		{
			// The icon is requested on each access, and the resource name must match the embedded
			// resource exactly.
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.TextList.Resources.GlobalTextListSmall.ico"); }
		}

		/// <summary>
		/// Control which is used this object factory in the standard create dialog. The
		/// control can be acquired from the IObjectFactoryWizardUI interface.
		/// </summary>
		/// <remarks>Not Supported.</remarks>
		public Control WizardPage
		{
			get { return null; }
		}

		/// <summary>
		/// Determines if the factory accepts the specified parent object. 
		/// </summary>
		/// <param name="parentObject">Parent object.</param>
		/// <returns><c>true</c> if the factory accepts the specified parent object, otherwise <c>false</c>.</returns>
		public bool AcceptsParentObject(IObject parentObject)
		{
			// Every parent, including null, is refused. GlobalTextListSearcher creates these lists
			// itself by adding them through ObjectMgr.
			return false;
		}
		#endregion
	}
}
