/*
 * Creates application objects for the object framework and describes them to the host through
 * names, icons and a wizard page that are loaded from resources. Create builds the object through
 * the component manager and gives it a fresh network-variable GVL guid. After the host has stored
 * the object, ObjectCreated may reopen it to turn on application content download, depending on
 * the runtime version and the device's target settings. A single wizard page instance backs both
 * WizardPage and ObjectNameControl, so the name the user types sits in the same text box that the
 * page validates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ApplicationObject
{
	/// <summary>
	/// Application object factory.
	/// </summary>
	[TypeGuid("{ECADC42E-716E-4ff3-A93C-0CD143F9743F}")]
	public class ApplicationObjectFactory : IObjectFactory
	{
		private ApplicationWizardPage _wizardPage = new ApplicationWizardPage();
		
		#region IObjectFactory Members

		public Control ObjectNameControl
		{
			get
			{
				// The name control is the text box inside the shared wizard page, not a separate
				// control.
				return _wizardPage.ObjectNameControl;
			 }
		}

		public Icon LargeIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ApplicationObject.Resources.ApplicationLarge.ico");
			}
		}

		public string Description
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ApplicationObjectDescription");
			}
		}

		public Guid Namespace
		{
			get 
			{	
				return ApplicationObject.NamespaceGuid;
			 }
		}

		public string ObjectBaseName
		{
			get
			{
				return "App";
			}
		}

		/// <summary>
		/// The batch arguments are ignored, so batch creation yields the same object as the
		/// interactive path.
		/// </summary>
		public IObject Create(string[] stBatchArguments)
		{
			return Create();
		}

		public IObject Create()
		{
			ApplicationObject app = (ApplicationObject)ComponentManager.Singleton.CreateInstance(ApplicationObject.TypeGuid);
			// Each call assigns a newly generated guid, so every created application gets its own
			// network-variable GVL guid.
			app.NetVarGVLGuid = Guid.NewGuid();

			return app;
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			IMetaObject appMo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidObject);
			if (appMo == null) return;
			ApplicationObject app = appMo.Object as ApplicationObject;
			if (app == null) return;

			IMetaObject devMo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, app.DeviceGuid);
			if (devMo == null) return;
			IDeviceObject devobj = devMo.Object as IDeviceObject;
			if (devobj == null) return;

			Core.TargetSettings.ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);
			if (ts == null) return;

			System.Version ver = app.GetRuntimeVersion();
			if (ver != null && ver >= new Version("3.5.0.0"))
			{
				bool bSetting = ts.GetBoolValue(@"runtime_features\default_for_application_info_download", false);
				if (bSetting)
				{
					IMetaObject appMoCreate = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidObject);
					if (appMoCreate == null) return;
					ApplicationObject appCreate = appMoCreate.Object as ApplicationObject;
					appCreate.DownloadApplicationContent = true;
					SystemInstances.ObjectMgr.SetObject(appMoCreate, true, null);
				}
			}
		}

		public string Name
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ApplicationObjectName");
			}
		}

		public Icon SmallIcon
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ApplicationObject.Resources.ApplicationSmall.ico");			
			}
		}

		public Control WizardPage
		{
			get 
			{
				return _wizardPage;
			}
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			return Common.AcceptsParentObject(parentObject);
		}

		public Type ObjectType
		{
			get 
			{
				return typeof(ApplicationObject);
			}
		}

		public Type[] EmbeddedObjectTypes
		{
			get 
			{
				return null;
			}
		}

		#endregion
	}
}
