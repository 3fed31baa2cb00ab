/*
 * Creates external-file objects from the values entered on its wizard page and describes that
 * object type to the host through names, icons and a namespace shared with the object class. One
 * wizard page instance lives as long as the factory, so Create reads whatever path and modes the
 * page holds at that moment. New objects are offered only at the root, and only while the feature
 * settings allow them.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.ExternalFileObject
{
	[TypeGuid("{0A6DAFF5-1070-41c6-BD4E-BC13961A190B}")]
	public class ExternalFileObjectFactory : IObjectFactory
	{
        /// <summary>
        /// One page is shared by WizardPage, ObjectNameControl and Create, so all three see the
        /// same state.
        /// </summary>
        ExternalFileWizardPage				_wizardPage = new ExternalFileWizardPage();

		public Control ObjectNameControl
		{
			get
			{
				return _wizardPage.ObjectNameControl;
			}
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ExternalFileObject.Resources.ExternalFileLarge.ico"); // PreTranslated
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectFactory_Description");
			}
		}

		public Guid Namespace
		{
			get
			{
				return ExternalFileObject.NamespaceGuid;
			}
		}

		public string ObjectBaseName
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Batch arguments are ignored, so this overload also takes the wizard page's current
		/// values.
		/// </summary>
		public IObject Create(string[] stBatchArguments)
		{
			return Create();
		}

		public IObject Create()
		{			
			ExternalFileObject eFileObject = new ExternalFileObject();
			eFileObject.Initialize(_wizardPage.FilePath, _wizardPage.ReferenceMode, _wizardPage.AutoUpdateMode);
			return eFileObject;
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
		}

		public System.Type ObjectType
		{
			get
			{
				return typeof(ExternalFileObject);
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectFactory_Name");
			}
		}

		public Type[] EmbeddedObjectTypes
		{
			get
			{
				return null;
			}
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ExternalFileObject.Resources.ExternalFileSmall.ico"); // PreTranslated
			}
		}

        public System.Windows.Forms.Control WizardPage
        {
            get
            {
                return _wizardPage;
            }
        }

        /// <summary>
        /// Allows only root placement, and none at all while the external-file feature is switched
        /// off.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            if (!SupportsExternalFile)
            {
                return false;
            }

            return parentObject == null;
        }

        private static bool SupportsExternalFile
        {
            get
            {
                // Without a feature settings manager the feature counts as enabled. Otherwise the
                // create-object/external-file setting decides, with true passed as its default.
                if (!ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName))
                {
                    return true;
                }

                IFeatureSettingsManager settings = (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);
                return settings.GetFeatureSettingValue("create-object", "external-file", true);
            }
        }
    }
}
