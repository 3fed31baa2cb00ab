/*
 * Builds POU objects for the project tree through two factories. POUObjectFactory turns a
 * five-slot batch argument array, built from its wizard page or passed in directly, into a POU
 * with interface text, implementation and level. After the object is stored, it tries to insert
 * the methods its interfaces require; if no signature exists yet, a CompleteInterfaceHelper waits
 * for the language model's SignatureInserted event and finishes the job. SpecialPOUFactory creates
 * check-function POUs with an ST implementation, one per selection in its wizard page. Common
 * holds the parent-acceptance checks and the type-Guid lookup that both factories share.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.POUObject
{
	#region POUObjectCheckFunction
		
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{C3FC9989-E24B-4002-A2C7-827A0A2595F4}")]
	public class POUObjectCheckFunction : POUObject
	{
		[StorageVersion("3.3.0.0")]
		[ElreVia.Core.Objects.DefaultSerialization("SpecialFunc")]
		[ElreVia.Core.Objects.DefaultDuplication(DuplicationMethod.AsObject)]
		CheckFunctionSelection _cfs = CheckFunctionSelection.NoSelection;		// Specifies which check function is concern
		public override CheckFunctionSelection KindOfCheckFunction
		{
			get { return this._cfs; }
			set { this._cfs = value; }
		}
		
		public override bool AcceptsParentObject(ElreVia.Core.Objects.IObject parentObject)
		{
			// An application parent is accepted unless its device's target settings turn off user
			// check functions; any other parent is rejected.
			return Common.CheckPouAcceptsParentObject(parentObject);
		}
	}
		
	#endregion
	
	#region class POUObjectFactory
		
	[TypeGuid("{39C4ED2B-903C-464c-9041-7DF4ECEE9609}")]
	public class POUObjectFactory : ElreVia.Core.Objects.IObjectFactory2
	{
		/// <summary>
		/// Cached page, swapped by GetWizardPage for the other page type when the extended-features
		/// setting no longer matches it.
		/// </summary>
		private IPOUWizardPage _wizardPage;
		/// <summary>
		/// Keeps the pending helper referenced until its signature arrives; the helper sets this
		/// back to null itself.
		/// </summary>
		private CompleteInterfaceHelper _itfHelper;
		
		#region IObjectFactory Members
		public Guid Namespace
		{
			get { return POUObject.NamespaceGuid; }
		}
		
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "POUObjectName"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "POUObjectDescription"); }
		}
		
		public Icon SmallIcon
		{
			get
			{
				// Reading the small icon asks the wizard page for SafePOU, so it may create the
				// page.
				if (GetWizardPage().SafePOU)
					return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.POUObject.Resources.SafePOUSmall.ico");
				else
					return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.POUObject.Resources.POUSmall.ico");
			}
		}
		
		public Icon LargeIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.POUObject.Resources.POULarge.ico"); }
		}
		
		public Control WizardPage
		{
			get { return GetWizardPage().Control; }
		}
		
		public Control ObjectNameControl
		{
			get { return GetWizardPage().ObjectNameControl; }
		}
		
		public string ObjectBaseName
		{
			get { return "POU"; }
		}
		
		public IObject Create()
		{
			// Interactive creation goes through the same batch-argument path as scripted creation.
			return Create(CreateBatchArgumentsFromWizardPage(this.GetWizardPage().Control));
		}
		private IObject DoCreate(string stItfText, IImplementationObjectFactory implFactory, POULevel level)
		{
			// The interface must be an ITextVarDeclObject so its declaration text can be set
			// directly.
			POUObject pouObject = (POUObject)ComponentManager.Singleton.CreateInstance(POUObject.TypeGuid);
			
			string stText = stItfText;
			IImplementationObject implObject = implFactory.Create();
			Debug.Assert(pouObject.Interface is ITextVarDeclObject);
			((ITextVarDeclObject)pouObject.Interface).TextDocument.Text = stText;
			pouObject.Implementation = implObject;
			pouObject.Level = level;
			
			return pouObject;
		}
		
		public IObject Create(string[] stBatchArguments)
		{
			// Slot layout: [0] interface Guid (not read here), [1] implementation factory type
			// Guid, [2] method implementation factory Guid or empty, [3] interface text, [4] level
			// as an integer string.
			CheckBatchArguments(stBatchArguments);
			IImplementationObjectFactory implFactory = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stBatchArguments[1]));
			// A null interface text becomes an empty declaration instead of failing.
			string stItfText = (stBatchArguments[3] != null ? stBatchArguments[3] : String.Empty);
			int iLevel;
			// For example "2" is cast to (POULevel)2; text such as "high" throws
			// BatchWrongArgumentTypeException naming index 4 and type int.
			if(!int.TryParse(stBatchArguments[4], out iLevel))
			{
				throw new Core.Commands.BatchWrongArgumentTypeException(new string[0], 4, "int");
			}
			return DoCreate(stItfText, implFactory, (POULevel)iLevel);
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			// Uses the current wizard page state, as Create() does, so both steps see the same
			// arguments.
			ObjectCreated(nProjectHandle, guidObject, CreateBatchArgumentsFromWizardPage(this.GetWizardPage().Control));
		}
		
		public bool AcceptsParentObject(IObject parentObject)
		{
			return Common.AcceptsParentObject(parentObject);
		}

		#endregion

		#region IObjectFactory2 Members

		public Type ObjectType
		{
			get { return typeof(POUObject); }
		}

		public Type[] EmbeddedObjectTypes
		{
			get { return new Type[] { 
				typeof(IVarDeclObject),
				typeof(IImplementationObject) 
			}; }
		}

		public string[] CreateBatchArgumentsFromWizardPage(Control wizardPage)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			// The control must be an IPOUWizardPage; any other Control makes the cast throw.
			IPOUWizardPage ipow = (IPOUWizardPage)wizardPage;
			// Slot 0 is always Guid.Empty, and slot 2 is an empty string when no method factory is
			// chosen. Both factories must carry a TypeGuid attribute, or TypeGuidFromPublicObject
			// throws.
			return new string[] { 
				Guid.Empty.ToString(),											// interface Guid
				Common.TypeGuidFromPublicObject(ipow.ImplementationObjectFactory).ToString(),		// implementation Guid
				ipow.MethodImplementationObjectFactory != null 
					? Common.TypeGuidFromPublicObject(ipow.MethodImplementationObjectFactory).ToString()
					: String.Empty,
				ipow.InterfaceText,												// interface text
				((int)ipow.Level).ToString()				// level
			}; 
		}

		public void AssignBatchArgumentsToWizardPage(Control wizardPage, string[] stsArguments)
		{
			if (wizardPage == null)
				throw new ArgumentNullException("wizardPage");
			// Only slots 1 and 3 are written back to the page; slots 2 and 4 are checked for
			// presence but otherwise ignored.
			CheckBatchArguments(stsArguments);
			IImplementationObjectFactory iof = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stsArguments[1]));
			ImplObjectFactoryEntry ie = new ImplObjectFactoryEntry(iof);
			IPOUWizardPage ipow = (IPOUWizardPage)wizardPage;
			ipow.SelectLanguage(ie.TypeGuidString);
			string stItfText = (stsArguments[3] != null ? stsArguments[3] : String.Empty);
			ipow.FillFromInterfaceText(stItfText);
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject, string[] stsArguments)
		{
			CheckBatchArguments(stsArguments);
			IImplementationObjectFactory implFactory;
			// An empty string or Guid.Empty in slot 2 passes a null factory to
			// CompleteInterfaceMethods.
			if (string.IsNullOrEmpty(stsArguments[2]) || new Guid(stsArguments[2]) == Guid.Empty)
			{
				implFactory = null;
			}
			else
			{
				implFactory = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stsArguments[2]));
			}
			
			IMetaObjectStub mosPou = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
			// A null signature asks CompleteInterfaceMethods to work from what is already known
			// about the stored POU.
			if(!InterfaceHelper.CompleteInterfaceMethods(null, implFactory, mosPou))
			{
				// If no expression could be converted at this point, the parser has not prepared
				// the expression list before the implement interfaces command is started.
				// So we must wait until parser manager sends the SignatureInserted event.
				_itfHelper = new CompleteInterfaceHelper(mosPou, implFactory, this);
			}
		}
		#endregion
		
		#region private helper
		
		private void CheckBatchArguments(string[] stsArguments)
		{
			if (stsArguments == null)
				throw new ArgumentNullException("stsArguments");
			// At least five slots are required; any further slots are ignored.
			if (stsArguments.Length < 5)
				throw new Core.Commands.BatchTooFewArgumentsException(new string[0], stsArguments.Length, 5);			
		}
		
		private IPOUWizardPage GetWizardPage()
		{
			// The full POUWizardPage is used when extended programming features are on, otherwise
			// SimplePOUWizardPage. An existing page of the wrong type is replaced, which discards
			// its state.
			if (SupportsExtendedProgrammingFeatures)
			{
				if (!(_wizardPage is POUWizardPage))
				{
					_wizardPage = new POUWizardPage();					
				}
			}
			else
			{
				if (!(_wizardPage is SimplePOUWizardPage))
				{
					_wizardPage = new SimplePOUWizardPage();
				}			
			}
			Debug.Assert(_wizardPage != null);
			return _wizardPage;
		}
		
		private static ElreVia.Core.Options.IFeatureSettingsManager FeatureSettingsMgr
		{
			get
			{
				// Yields null when no feature settings manager is registered as a system instance.
				if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ElreVia.Core.Options.IFeatureSettingsManager).FullName))
				{
					return (ElreVia.Core.Options.IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ElreVia.Core.Options.IFeatureSettingsManager).FullName);
				}
				else
				{
					return null;
				}
			}
		}

		private static bool SupportsExtendedProgrammingFeatures
		{
			get
			{
				ElreVia.Core.Options.IFeatureSettingsManager fsm = FeatureSettingsMgr;
				// Extended features count as supported when there is no manager or the setting is
				// absent, since the default passed is true.
				return (fsm == null || fsm.GetFeatureSettingValue("language-model", "support-extended-programming-features", true));
			}
		}
		
		#endregion

		/// <summary>
		/// This implications help us to provide a very conveniant interface in the CreateWizard
		/// for creation of POUs. Even if one concrete ImplementationObjectFactory does not support 
		/// the functionality of to inserting all methods that are required from the interface,
		/// in general all ImplemenactionObjectFactories should be tried until the conversion is
		/// performed successfully!
		/// </summary>
		private class CompleteInterfaceHelper
		{
			/// <summary>
			/// Stub of the POU created moments before; its ObjectGuid filters the SignatureInserted
			/// events.
			/// </summary>
			private IMetaObjectStub _mosPou;
			/// <summary>
			/// Method implementation factory from batch slot 2; it may be null.
			/// </summary>
			private IImplementationObjectFactory _implFactory;
			/// <summary>
			/// Owning factory, needed only to clear its _itfHelper reference once the work is done.
			/// </summary>
			private POUObjectFactory _pouFactory;
			
			public CompleteInterfaceHelper(IMetaObjectStub mosPou,
			                               IImplementationObjectFactory implFactory,
			                               POUObjectFactory pouFactory)
			{
				Debug.Assert(pouFactory != null);
				Debug.Assert(mosPou != null);
				// The subscription at the end of the constructor keeps this helper alive through
				// the event until the handler removes it.
				_mosPou = mosPou;
				_implFactory = implFactory;
				_pouFactory = pouFactory;
				(ElreVia.Core.SystemInstances.LanguageModelMgr as ElreVia.Core.LanguageModel.ILanguageModelManager6).SignatureInserted += SignatureInserted;
			}
			
			private void SignatureInserted(object sender, ElreVia.Core.LanguageModel.SignatureChangedEventArgs e)
			{
				// If signature becomes available the interface methods should be inserted
				// by the ImplementationObjectFactory.
				if (_mosPou.ObjectGuid == e.NewSignature.ObjectGuid)
				{
					// The new signature is passed in directly, so completion does not depend on a
					// precompile lookup that may not be ready yet.
					InterfaceHelper.CompleteInterfaceMethods(e.NewSignature as ElreVia.Core.LanguageModel.ISignature2, _implFactory, _mosPou);
					(ElreVia.Core.SystemInstances.LanguageModelMgr as ElreVia.Core.LanguageModel.ILanguageModelManager6).SignatureInserted -= SignatureInserted;
					
					// Reset _itfHelper so that the delegate will not be executed
					// when SignatureInserted is called next time.
					_pouFactory._itfHelper = null;
				}
			}
		}
	}

	#endregion

	#region SpecialPOUFactory
	[TypeGuid("{D4955C6E-C670-4d2e-8BDB-DD1CC034A9E4}")]
	public class SpecialPOUFactory : ElreVia.Core.Objects.IObjectFactory
	{
		/// <summary>
		/// One page lives as long as the factory, so its selection carries from Create to
		/// ObjectCreated.
		/// </summary>
		CheckPOUWizardPage _wizardPage = new CheckPOUWizardPage();

		/// <summary>
		/// Type Guid of the ST implementation factory; it is used both to build implementations and
		/// to probe whether ST is available.
		/// </summary>
		static readonly Guid GUID_STIMPLEMENTATIONOBJECTFACTORY = new Guid("{CC393387-A21C-4f68-A3E3-84C36951965D}");
		
		#region IObjectFactory Members
		public Guid Namespace
		{
			get { return POUObject.NamespaceGuid; }
		}
		
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CheckFunctionsName"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CheckFunctionsDescription"); }
		}
		
		public Icon SmallIcon
		{
			get{ return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.POUObject.Resources.POUSmall.ico");	}
		}
		
		public Icon LargeIcon
		{
			get{ return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.POUObject.Resources.POULarge.ico");}
		}
		
		public Control WizardPage
		{
			get { return this._wizardPage; }
		}
		
		public Control ObjectNameControl
		{
			get{
				// Renames the page's name control to the first selected function before returning
				// it, so the proposed object name follows the selection.
				List<CheckFunctionSelection> lSelected = _wizardPage.SelectedItems;
				if (lSelected.Count > 0)
				{
					_wizardPage.SetName(CheckPOUWizardPage.GetFunctionName(lSelected[0]));					
				}
				return _wizardPage.ObjectNameControl;
			}
		}
		
		public string ObjectBaseName
		{
			get { return "POU"; }
		}
		
		private IObject CreateByCFS(CheckFunctionSelection cfs)
		{
			// Built directly instead of through ComponentManager, with the selected kind set
			// before any text is filled in.
			POUObjectCheckFunction pouObject = new POUObjectCheckFunction();
			pouObject.KindOfCheckFunction = cfs;

			IImplementationObjectFactory implFactory = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(GUID_STIMPLEMENTATIONOBJECTFACTORY);
			pouObject.Implementation = implFactory.Create();
			
			Debug.Assert(pouObject.Interface is ITextVarDeclObject);
			ITextVarDeclObject textIntObject = (ITextVarDeclObject)pouObject.Interface;
			// Interface and default body text both come from CheckPOUWizardPage for the given
			// kind. The ST implementation must expose ISTImplementationObject, or the text
			// assignment fails on null.
			textIntObject.TextDocument.Text = CheckPOUWizardPage.GetInterfaceText(cfs);
			
			Debug.Assert(pouObject.Implementation is ElreVia.STObject.ISTImplementationObject);
			ElreVia.STObject.ISTImplementationObject implObject = pouObject.Implementation as ElreVia.STObject.ISTImplementationObject;
			implObject.TextDocument.Text = CheckPOUWizardPage.GetDefaultImplementationText(cfs);
			
			return pouObject;
		}
		
		public IObject Create()
		{
			List<CheckFunctionSelection> lSelected = _wizardPage.SelectedItems;
			// Returns null when nothing is selected.
			if (lSelected.Count == 0)
				return null;

			// Only the first selection is built here, named after its function; ObjectCreated adds
			// the rest.
			_wizardPage.SetName(CheckPOUWizardPage.GetFunctionName(lSelected[0]));
			return CreateByCFS(lSelected[0]);
		}
		
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			List<CheckFunctionSelection> lSelected = _wizardPage.SelectedItems;
			// Nothing more to do with zero or one selection; for example, with three selected,
			// Create built item 0 and this loop builds items 1 and 2.
			if (lSelected.Count <= 1)
				return;
			
			IMetaObjectStub mosAdd = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
			for(int k=1; k<lSelected.Count; ++k)
			{
				IObject objNewPou = CreateByCFS(lSelected[k]);
				// Each extra POU gets a new Guid and its function name and is added under the same
				// parent as the first one; -1 is passed as the last argument.
				if (objNewPou != null)
					SystemInstances.ObjectMgr.AddObject(nProjectHandle, mosAdd.ParentObjectGuid, Guid.NewGuid(), objNewPou, CheckPOUWizardPage.GetFunctionName(lSelected[k]), -1);
			}
			
		}
		
		public IObject Create(string[] stBatchArguments)
		{
			// Batch arguments are ignored and the wizard page selection decides what is created.
			return Create();
		}

		public Type ObjectType
		{
			get{ return typeof(POUObjectCheckFunction); }
		}

		public Type[] EmbeddedObjectTypes
		{
			get { return new Type[] { 
				typeof(IVarDeclObject),
				typeof(IImplementationObject) 
			}; }
		}
	
		#endregion IObjectFactory Members	
		#region IObjectFactoryAcceptsParentObject
		
		public bool AcceptsParentObject(IObject parentObject)
		{
			// Without a creatable ST implementation factory no parent is accepted, because every
			// check function needs an ST body.
			if (!IsSTImplementationAvailable())
				return false;
			if (parentObject is ElreVia.ApplicationObject.IApplicationObject)
				return (_wizardPage.CheckOfCheckBoxes(parentObject.MetaObject.ObjectGuid)
				        && Common.CheckPouAcceptsParentObject(parentObject));
			else
				return Common.CheckPouAcceptsParentObject(parentObject);
		}
		
		private static bool IsSTImplementationAvailable()
		{
			try
			{
				// Probes by creating and discarding an instance; any exception counts as
				// unavailable.
				ComponentManager.Singleton.CreateInstance(GUID_STIMPLEMENTATIONOBJECTFACTORY);
				return true;
			}
			catch
			{
			}
			return false;
		}
		#endregion 


	}

	#endregion //SpecialPOUFactory


	/// <summary>
	/// Abstract with only static members, so it is never instantiated.
	/// </summary>
	internal abstract class Common
	{
		/// <summary>
		/// POUs are only supported below the application object at the moment.
		/// </summary>
		/// <returns>True, when the <paramref name="childObjectType">type</paramref> is supported.</returns>
		public static bool AcceptsChildObject(Type childObjectType)
		{
			return true;
		}
		
		public static bool CheckPouAcceptsParentObject(IObject parentObject)
		{
			// Only application parents are accepted. Without a device Guid, or when that Guid does
			// not resolve to an IDeviceObject, the result is true.
			ElreVia.ApplicationObject.IApplicationObject appObject = parentObject as ElreVia.ApplicationObject.IApplicationObject;
			if (appObject != null)
			{
				Guid devGuid = appObject.DeviceGuid;
				
				if (devGuid != Guid.Empty)
				{
					IMetaObject it = SystemInstances.ObjectMgr.GetObjectToRead(parentObject.MetaObject.ProjectHandle, devGuid);
					ElreVia.DeviceObject.IDeviceObject iDev = it.Object as ElreVia.DeviceObject.IDeviceObject;
					if (iDev != null)
					{
						Core.Device.IDeviceIdentification devIdent = iDev.DeviceIdentification;
						
						ElreVia.Core.TargetSettings.ITargetSettings settings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devIdent);
						// The target setting decides for applications bound to a device and
						// defaults to true when the target does not define it.
						bool bCanCompileFunctions = settings.GetBoolValue("runtime_features\\support_user_check_functions", true);
						return bCanCompileFunctions;
					}
				}
			}
			
			return appObject != null;
		}
		
		public static bool AcceptsParentObject(IObject parentObject)
		{
			// A null parent and application parents are accepted; PLC logic objects and all other
			// parents are rejected.
			if (parentObject != null)
			{
				if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ElreVia.ApplicationObject.IApplicationObject).FullName))
					return true;
				if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ElreVia.PlcLogicObject.IPlcLogicObject).FullName))
					return false;
			}
			else
				return true;
			return false;
		}

		public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
		
			// Returns 0 when the parent is null, an application or a PLC logic object, and -1
			// otherwise.
			if (parentObject != null)
			{
				if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ElreVia.ApplicationObject.IApplicationObject).FullName)
				    || ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ElreVia.PlcLogicObject.IPlcLogicObject).FullName)
				   )
					return 0;
			}
			else
				return 0;
			return -1;	
		}

		/// <summary>
		/// Retrieves the storage Guid from a public object that is bound to an extension.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <returns>Guid.</returns>
		public static Guid TypeGuidFromPublicObject(object obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			// Only attributes declared on the runtime type itself are read (inherit is false), so
			// a subclass without its own TypeGuid attribute throws ArgumentException.
			object[] a = obj.GetType().GetCustomAttributes(typeof(ElreVia.Core.Components.TypeGuidAttribute), false);
			if (a.Length == 0)
				throw new ArgumentException("obj is no public type because there is no typeguid attribute", "obj");
			return ((ElreVia.Core.Components.TypeGuidAttribute)a[0]).Guid;
		}
	}
}
