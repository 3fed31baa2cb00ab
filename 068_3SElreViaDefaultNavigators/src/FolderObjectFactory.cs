/*
 * Registers the folder type with the object framework. Both Create overloads return a new
 * FolderObject, and batch arguments are ignored. The name, description and icons are fetched from
 * the resource manager on each property read. The factory offers no name control, wizard page,
 * base name or embedded types, and it rejects every parent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using IObject = PELTELOR.ElreVia.Core.Objects.IObject;


namespace PELTELOR.ElreVia.DefaultNavigators
{
	/// <summary>
	/// Factory for folder that represent a graphical grouping in a project.
	/// </summary>
	/// <since>2.2.0.0</since>
	[TypeGuid("{BA66A801-C738-4176-B072-DFE26ACE36D3}")]
	public class FolderObjectFactory : IObjectFactory
	{
		#region IObjectFactory Members

		public Control ObjectNameControl
		{
			get
			{
				return null;
			}
		}

		public Icon LargeIcon
		{
			get
			{
				// Uses GetType(), so a subclass would look up this icon relative to its own type;
				// each read calls the resource manager again.
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
					"PELTELOR.ElreVia.DefaultNavigators.Resources.FolderLarge.ico");
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Folder_Description");
			}
		}

		public Guid Namespace
		{
			get {
				return Guid.Empty;
			}
		}

		/// <summary>
		/// The batch arguments are ignored.
		/// </summary>
		public IObject Create(string[] stBatchArguments)
		{
			return Create();
		}

		public IObject Create()
		{
			return new FolderObject();
		}

		/// <summary>
		/// No post-creation work is done for folders.
		/// </summary>
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{

		}

		public string ObjectBaseName
		{
			get
			{
				return null;
			}
		}
		
		public Type ObjectType
		{
			get
			{
				return typeof(FolderObject);
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Folder_Name");
			}
		}

		public Type[] EmbeddedObjectTypes
		{
			get { return null; }
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
					"PELTELOR.ElreVia.DefaultNavigators.Resources.FolderSmall.ico");
			}
		}

		public System.Windows.Forms.Control WizardPage
		{
			get { return null; }
		}

        #endregion

        #region IObjectFactory Members


        /// <summary>
        /// Returns false for every parent, including null, whereas FolderObject.AcceptsParentObject
        /// accepts a null parent.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return false;
        }

        #endregion
    }
}
