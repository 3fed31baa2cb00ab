/*
 * Builds data source objects for the host's object framework and supplies the icons, texts and
 * wizard pages that go with them. A wizard page holds the chosen provider, and the parameterless
 * Create reads it from there, so ObjectNameControl, WizardPage or GetWizardPage must have run
 * first. Batch creation takes a provider guid followed by provider-specific strings.
 * CreateBatchArgumentsFromWizardPage writes that layout and AssignBatchArgumentsToWizardPage reads
 * it back. AcceptsParentObject stores the project handle and parent guid that later wizard pages
 * are built with.
 */
namespace PELTELOR.ElreVia.DataSourceObject
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	
	[TypeGuid("{77CEACC8-0846-449f-9068-5D5859DC3AEF}")]
	public class DataSourceObjectFactory : IObjectFactory3
	{
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			// The library is inserted before the provider is notified. Any exception from reading
			// the object, casting it or the provider callback is caught and discarded.
			LibraryUtility.TryToInsertDataServerLibrary( nProjectHandle, Common.GetApplicationGuid(nProjectHandle, guidObject) );
			try { 
				IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead( nProjectHandle, guidObject );
				IDataSourceObject dsoObj = (IDataSourceObject)metaObject.Object;
				if( dsoObj.Provider is IDataSourceProviderNotifyCreated)
					((IDataSourceProviderNotifyCreated)dsoObj.Provider).ObjectCreated( nProjectHandle, guidObject );
			}
			catch {}

		}

		/// <summary>
		/// Set by AcceptsParentObject and passed to each new wizard page. Until then they stay 0
		/// and Guid.Empty.
		/// </summary>
		private int _compatibilityProjectHandle;
		private DataSourceConfigWizardPage _wizard;
		private Guid _compatibiliyParentObjectGuid = Guid.Empty;
		
		public Control ObjectNameControl
		{
			get
			{
				// Built only on first use, so the name control and a later Create share this page
				// unless WizardPage or GetWizardPage replaces it.
				if (_wizard == null)
				{
					_wizard = new DataSourceConfigWizardPage(_compatibilityProjectHandle, _compatibiliyParentObjectGuid);
				}
				return _wizard.NameControl;
			}
		}
		
		public Icon LargeIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.DataSourceObject.Resources.DataSourceLarge.ico");
			}
		}
		
		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DataSourceObject_Description");
			}
		}
		
		public Guid Namespace
		{
			get
			{
				return DataSourceObject.GUID_NAMESPACE;
			}
		}
		
		public IObject Create(string[] stBatchArguments)
		{
			// Fewer than two arguments fall back to the wizard-based Create. For example, a lone
			// {"{guid}"} ignores the guid.
			if(stBatchArguments==null || stBatchArguments.Length<2)
				return Create();
			Guid gdProvider;
			string[] stProviderSpecificData;
			if (!ParseCreateParams(stBatchArguments, out gdProvider, out stProviderSpecificData))
				throw new ArgumentException("stBatchArguments");

			DataSourceObject obj = new DataSourceObject();
			
			// The cast throws if the component is not an IDataSourceProvider. The check below
			// additionally requires batch initialization support.
			IDataSourceProvider provider = (IDataSourceProvider)ComponentManager.Singleton.CreateInstance(gdProvider);
			
			if (!(provider is IParameterizableDataSourceProvider))
			{
				throw new InvalidOperationException("DataSourceProvider does not support IParameterizableDataSourceProvider");
			}
			((IParameterizableDataSourceProvider)provider).Initialize(stProviderSpecificData);
			
			obj.Provider = provider;
			obj.Selection = new DataSourceSelection();
			
			return obj;
		}
		
		/// <summary>
		/// Treats args[0] as the provider guid and the rest as provider data. For example,
		/// {"{g}","a","b"} gives g and {"a","b"}. A malformed guid or a null or empty array is
		/// caught and yields false with Guid.Empty and null.
		/// </summary>
		private bool ParseCreateParams(string[] args, out Guid gdProvider, out string[] stProviderSpecificData)
		{
			try
			{
				gdProvider = new Guid( args[0] );
				stProviderSpecificData = new string[args.Length - 1];
				
				Array.Copy( args, 1, stProviderSpecificData, 0, args.Length - 1 );
				
				return true;
			}
			catch
			{
				gdProvider = Guid.Empty;
				stProviderSpecificData = null;
				return false;
			}
		}
		
		public IObject Create()
		{
			// _wizard is null if no wizard page was created yet, which makes this throw.
			IDataSourceProvider provider = _wizard.Provider;
			DataSourceObject obj = new DataSourceObject() { Provider = provider, Selection = new DataSourceSelection() };
			return obj;
		}
		
		public string ObjectBaseName
		{
			get
			{
				return "DataSource";
			}
		}
		
		public Type ObjectType
		{
			get
			{
				return typeof(DataSourceObject);
			}
		}
		
		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DataSourceObject_Name");
			}
		}
		
		public Type[] EmbeddedObjectTypes
		{
			get
			{
				return null;
			}
		}
		
		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.DataSourceObject.Resources.DataSourceSmall.ico");
			}
		}
		
		public Control WizardPage
		{
			get
			{
				// Always creates a fresh page, replacing any page built by ObjectNameControl.
				_wizard = new DataSourceConfigWizardPage(_compatibilityProjectHandle, _compatibiliyParentObjectGuid);
				return _wizard;
			}
		}
		
		public Boolean AcceptsParentObject(IObject parentObject)
		{
			if(parentObject==null)
				return false;
			
			// Stored before the acceptance check, so these values change even when the parent is
			// rejected.
			_compatibilityProjectHandle = parentObject.MetaObject.ProjectHandle;
			_compatibiliyParentObjectGuid = parentObject.MetaObject.ObjectGuid;
			
			return Common.AcceptsParentObjectDataSource(parentObject, false);
		}

		public Control GetWizardPage(int projectHandle, Guid optParentObjectGuid)
		{
			_wizard = new DataSourceConfigWizardPage(projectHandle, optParentObjectGuid);
			return _wizard;
		}

		public string[] CreateBatchArgumentsFromWizardPage(Control wizardPage)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			DataSourceConfigWizardPage dscPage = (DataSourceConfigWizardPage)wizardPage;
			List<string> result = new List<string>();
			// With no provider chosen, Guid.Empty is written. ParseCreateParams still accepts it.
			Guid gd = Guid.Empty;
			if (dscPage.Provider != null)
				gd = TypeGuidAttribute.FromObject(dscPage.Provider).Guid;
			// The "B" format gives the braced form, which the Guid constructor in
			// ParseCreateParams parses back.
			result.Add(gd.ToString("B"));
			IParameterizableDataSourceProvider2 parmProvider = dscPage.Provider as IParameterizableDataSourceProvider2;
			// Only IParameterizableDataSourceProvider2 providers contribute settings. Other
			// providers produce only the guid, which sends a later batch Create down the wizard
			// path.
			if(parmProvider!=null)
				result.AddRange(parmProvider.ConfigurationArguments);
			return result.ToArray();
		}

		public void AssignBatchArgumentsToWizardPage(Control wizardPage, string[] stsArguments)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			Guid gdProvider;
			string[] stProviderSpecificData;
			if (!ParseCreateParams(stsArguments, out gdProvider, out stProviderSpecificData))
				throw new ArgumentException("stsArguments");
			DataSourceConfigWizardPage dscPage = (DataSourceConfigWizardPage)wizardPage;
			dscPage.ConfigureByBatchArguments(gdProvider, stProviderSpecificData);
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject, string[] stsArguments)
		{
			// The batch arguments are ignored here.
			this.ObjectCreated(nProjectHandle, guidObject);
		}
	}
}
