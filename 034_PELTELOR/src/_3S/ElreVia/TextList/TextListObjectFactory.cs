using System;
using System.Collections;
using System.Resources;
using System.Windows.Forms;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Factory class to create a <see cref="TextListObject"/> object.
	/// </summary>
	[TypeGuid("{7A60005B-E690-45b3-8ACA-CD15950A3E73}")]
	public class TextListObjectFactory : IObjectFactory
	{
		/// <summary>
		/// Returns the defined GUID for the TextList-Factory namespace.
		/// </summary>
		public Guid Namespace
		{
			get { return TextListObject.NamespaceGuid; }
		}

		/// <summary>
		/// Localized name of this factory.
		/// </summary>
		public string Name
		{
			// The key must exist in the Strings resources, or ResourceManager.GetString returns
			// null.
			get { return _resourceMgr.GetString("TextListFactory_Name"); }
		}

		/// <summary>
		/// Localized description of this Factory.
		/// </summary>
		public string Description
		{
			get { return _resourceMgr.GetString("TextListFactory_Description"); }
		}

		/// <summary>
		/// Icon of this Factory.
		/// </summary>
		public System.Drawing.Icon SmallIcon
		{
            get { return ResourceHelper.LoadIcon(this.GetType(), "PELTELOR.ElreVia.TextList.Resources.TextListSmall.ico"); }
		}

		/// <summary>
		/// Icon of this Factory.
		/// </summary>
		public System.Drawing.Icon LargeIcon
		{
            get { return ResourceHelper.LoadIcon(this.GetType(), "PELTELOR.ElreVia.TextList.Resources.TextListLarge.ico"); }
		}


		#region WizardPage Connections
		/// <summary>
		/// One wizard page per factory instance, created with the factory and handed out on every
		/// WizardPage access.
		/// </summary>
		private TextListWizardPage _wizardPage = new TextListWizardPage();

		/// <summary>
		/// Control which is showed to be filled up by the user to specify this TextList
		/// </summary>
		public Control WizardPage
		{
			get { return _wizardPage; }
		}

		/// <summary>
		/// Returns the NameTextBox from the WizardPage.
		/// </summary>
		public Control ObjectNameControl
		{
			// The cast holds because WizardPage always returns the TextListWizardPage field.
			get { return ((TextListWizardPage)this.WizardPage).ObjectNameControl; }
		}

		/// <summary>
		/// Resourcemanager to have access to the Strings.resx to get some Information about the States.
		/// </summary>
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));
		#endregion


		#region Create Methods
		/// <summary>
		/// The BaseName of the Namespace.
		/// </summary>
		public string ObjectBaseName
		{
			get { return "TextList"; }
		}

		/// <summary>
		/// Creates an instance of this namespace.
		/// </summary>
		/// <returns>An instance of a TextListObject.</returns>
		public IObject Create()
		{
			// Created through ComponentManager by TextListObject.TypeGuid rather than with new.
			// The registered type must derive from TextListObject for the cast to succeed.
			return (TextListObject)ComponentManager.Singleton.CreateInstance(TextListObject.TypeGuid);
		}

		/// <summary>
		/// Creates an instance of the given namespace.
		/// </summary>
		/// <returns>An instance of a TextListObject.</returns>
		public IObject Create(string[] stBatchArguments)
		{
			return Create();
		}

		/// <summary>
		/// Called by librarymanager after the object was created in the cloned project
		/// </summary>
		/// <param name="nProjectHandle"></param>
		/// <param name="guidObject"></param>
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
        { }
		#endregion


		#region Relationship Methods

		/// <summary>
		/// Verifies if a given parent object is accepted.
		/// </summary>
		/// <param Name="parentObject">Potential parent object</param>
		/// <returns><c>true</c> if the given parent is accepted, else <c>false</c>.</returns>
		public bool AcceptsParentObject(IObject parentObject)
		{
            // The feature switch is checked first, so when text lists are disabled even a null
            // parent is refused.
            if (!SupportsTextList)
                return false;

			if (parentObject == null)
			{
				return true;
			}
            // The device check runs before the type check, so an application on a device without
            // text list support is refused.
            if (!Utilities.SupportsTextListByDevice(parentObject.MetaObject))
            {
                return false;
            }

            if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName) ||
                ReflectionHelper.CheckImplementsInterface(parentObject, "PELTELOR.ElreVia.AlarmConfigurationObjects.IAlarmConfigurationObject"))
				return true;
			else
				return false;
		}
		#endregion

        /// <summary>
        /// Is this feature supported in the current view mode? For simple mode this should be false
        /// </summary>
        private static bool SupportsTextList
        {
            get
            {
                // With no feature settings manager registered, text lists stay enabled.
                if (!ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager).FullName))
                    return true; // default

                PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager manager = (PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager).FullName);
                return manager.GetFeatureSettingValue("create-object", "text-list", true);
            }
        }

        /// <summary>
        /// Class type of the TextList.
        /// </summary>
        public Type ObjectType
		{
			get { return typeof(TextListObject); }
		}

		/// <summary>
		/// A list of all object types that can be created as children to a textList (only for the <c>EnumAvailableObjects</c> methods).
		/// </summary>
		public Type[] EmbeddedObjectTypes
		{
            get { return new Type[] { typeof(ArrayList) }; }
		}
	}
}
