/*
 * Creates network variable list objects and feeds their setup wizard. AcceptsParentObject runs
 * first: it checks the feature setting and the parent application's protocols, finds the device
 * above the application, and caches the sender GVLs and task names. WizardPage then hands those
 * cached lists to a new NVLWizardPage. Create reads the task, sender GVL and import-file choices
 * from that page, keeping the last two in fields. ObjectCreated, called once the object is in the
 * project, writes those choices into the stored object. Create therefore depends on WizardPage
 * having been read, and WizardPage depends on AcceptsParentObject having filled the lists.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using System.Collections;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.NVLObject
{
	#region class NVLObjectFactory

	[TypeGuid("{F4989267-1574-4123-BF1E-7A7270A8EC83}")]
	public class NVLObjectFactory : IObjectFactory
	{
		#region IObjectFactory Member
		/// <summary>
		/// Valid only after WizardPage has created _wizardPage; before that, reading it throws
		/// NullReferenceException.
		/// </summary>
		public Control ObjectNameControl { get { return _wizardPage.ObjectNameControl; } }
		/// <summary>
		/// The large icon is the same as the small one.
		/// </summary>
		public Icon    LargeIcon         { get { return SmallIcon;                     } }

		public string  Description      { get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NVLObjectDescription"); } }
		public Guid    Namespace        { get { return NVLObject.NamespaceGuid;                                                                   } }
		public string  ObjectBaseName   { get { return "NVL";                                                                                    } }

	    /// <summary>
	    /// The batch arguments are ignored, and creation still reads the wizard page, so a page
	    /// must already exist.
	    /// </summary>
	    public IObject Create(string[] stBatchArguments)
	    {
	        return Create();
	    }

	    /// <summary>
		/// Create the NVLObject
		/// </summary>
		/// <returns>The instance of the created NVLObject object</returns>
		public IObject Create()
		{
			// The instance comes from the component manager by type GUID and is cast directly, so
			// any other registered type would throw InvalidCastException.
			NVLObject nvlobject = (NVLObject)ComponentManager.Singleton.CreateInstance(NVLObject.TypeGuid);

            // Each object gets a fresh task slot GUID, set before the object is added to the
            // project.
            nvlobject.guidTaskSlot = Guid.NewGuid();					// assign the guid before adding the object
			nvlobject.TaskName = _wizardPage.TaskName;                  // use the selected task as default task

            // The sender and import choices cannot be stored on the object yet, so they are kept
            // in fields until ObjectCreated applies them to the added object.
            _referenceGuid = _wizardPage.SelectedGVLGuid;               // default GVL
            _bImportFromFile = _wizardPage.ImportFromFile;              // default sender is a file
            _stImportFileName = _wizardPage.ImportFileName;             // default filename

			System.Diagnostics.Debug.Assert(nvlobject.Interface is ITextVarDeclObject);

			// create initial CodeDeclaration
			((ITextVarDeclObject)nvlobject.Interface).TextDocument.Text = "VAR_GLOBAL\r\nEND_VAR";

			return nvlobject;
		}

		/// <summary>
		/// Gets called after this Object has added to a project
		/// </summary>
		/// <param name="nProjectHandle">The Project Handle for the IProject interface</param>
		/// <param name="guidObject">The tree item guid for this nvl object</param>
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
			// Fetches the added object for modification, applies the sender GVL and import file
			// chosen in Create, and writes it back with SetObject before UpdateFileLink runs. If
			// the object cannot be fetched or is not an NVLObject, nothing is changed.
			IMetaObject optimetaobject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidObject);
			if (optimetaobject == null)
				return;

			NVLObject nvl = optimetaobject.Object as NVLObject;

			if (nvl == null)
				return;

            nvl.SenderGVLGuid = _referenceGuid;
            nvl.SetImportFromFile(_stImportFileName, _bImportFromFile);

            SystemInstances.ObjectMgr.SetObject(optimetaobject, true, nvl);

            nvl.UpdateFileLink();
        }

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NVLObjectName"); }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.NVLObject.Resources.NVLSmall.ico"); }
		}

		public Control WizardPage
		{
			get
			{
                // Each read builds a new page from the lists cached by AcceptsParentObject and
                // replaces the page that Create and ObjectNameControl read.
                _wizardPage = new NVLWizardPage(_htNetVarGVLs, _alTaskNames);
				return _wizardPage;
			}
		}

        /// <summary>
        /// Besides deciding acceptance, a true result also refreshes the cached sender GVLs and
        /// task names used by the next wizard page. A parent is refused when the feature is
        /// switched off, when it is not an IApplicationObject2, when it has no network variable
        /// protocols, or when no device is found above it.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            if( !SupportsNetworkVariableList )
                return false;

            IApplicationObject2 appl = parentObject as IApplicationObject2;
            
            if( appl == null || appl.NetVarTargetSettings.ProtocolCount == 0 )
                return false;

            IDeviceObject myDevice = FindDeviceObject( appl.MetaObject.ProjectHandle, appl.MetaObject.ObjectGuid );

            if( myDevice == null )
                return false;

            _htNetVarGVLs = GetAllSenderGVLs( myDevice, appl );
            _alTaskNames = GetTaskNames( appl );

            return true;
        }

		#endregion IObjectFactory Member

		#region Properties

        /// <summary>
        /// Returns the type of the NVL Object
        /// </summary>
		/// <value>The type of the NVL object</value>
        public Type ObjectType
        {
            get { return typeof(NVLObject); }
        }

        /// <summary>
        /// Each call returns a new one-element array.
        /// </summary>
        public Type[] EmbeddedObjectTypes
        {
            get
            {
                Type[] types = { typeof(IVarDeclObject) };
                return types;
            }
        }

        #endregion Properties

        #region Content

        /// <summary>
        /// Walks up the parent chain from guid and returns the first object that is an
        /// IDeviceObject, including the start object itself. For an application directly under a
        /// device, the first step reads the application and the second reads its parent device,
        /// which is returned. Null comes back when an object cannot be read or the chain reaches a
        /// Guid.Empty parent.
        /// </summary>
        public static IDeviceObject FindDeviceObject(int nProjectHandle, Guid guid)
        {
            Guid nextGuid = guid;

            while (nextGuid != Guid.Empty)
            {
                IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, nextGuid);

                if (metaObj == null)
                    return null;

                if (metaObj.Object is IDeviceObject)
                    return metaObj.Object as IDeviceObject;

                nextGuid = metaObj.ParentObjectGuid;
            }

            return null;
        }

        /// <summary>
        /// Searches the primary project for enabled sender GVLs under the visible applications of
        /// other devices, keeping those whose protocol the given application supports. The result
        /// maps each GVL's full name to its guid. An empty table is returned when there is no
        /// primary project, no object list or no protocol. Only direct children of each application
        /// are examined.
        /// </summary>
        public static Hashtable GetAllSenderGVLs(IDeviceObject myDevice, IApplicationObject2 appl)
        {
            Hashtable htGVLs = new Hashtable();

            IProject prj = SystemInstances.Engine.Projects.PrimaryProject;

            if( prj == null )
                return htGVLs;

            int hProject = prj.Handle;

            Guid[] allGuids = SystemInstances.ObjectMgr.GetAllObjects(hProject);

            if (allGuids == null)
                return htGVLs;

            INetVarTargetSettings targetSettings = appl.NetVarTargetSettings;
            if( targetSettings == null || targetSettings.ProtocolCount == 0 )
                return htGVLs;

            ArrayList alNetVarProtocols = targetSettings.GetProtocolNames();

            foreach (Guid guidCand in allGuids)
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(hProject, guidCand);
                string stObjName = stub.Name;

                // Only visible application objects are considered; hidden ones are skipped.
                if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType) &&
                    !typeof(IHiddenObject).IsAssignableFrom(stub.ObjectType))
                {
                    // find the parent device object

                    IDeviceObject deviceObject = FindDeviceObject(stub.ProjectHandle, stub.ObjectGuid);

                    // Applications with no device above them are skipped, as are those under the
                    // caller's own device, so the list holds only GVLs of other devices.
                    if (deviceObject == null)
                        continue;

                    // exclude my own device
                    if (deviceObject.MetaObject.ObjectGuid == myDevice.MetaObject.ObjectGuid)
                        continue;

                    // find the children GVLs

                    foreach (Guid children in stub.SubObjectGuids)
                    {
                        IMetaObjectStub stubGVL = SystemInstances.ObjectMgr.GetMetaObjectStub(hProject, children);

                        // A child counts when its type implements IGVLObject2, it is not hidden,
                        // network variable sending is enabled, and its protocol name appears in
                        // the application's protocol list.
                        if (typeof(GVLObject.IGVLObject2).IsAssignableFrom(stubGVL.ObjectType) &&
                            !typeof(IHiddenObject).IsAssignableFrom(stubGVL.ObjectType))
                        {
                            IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(hProject, stubGVL.ObjectGuid);
                            GVLObject.IGVLObject2 gvl = metaObj.Object as GVLObject.IGVLObject2;

                            // Is this a Sender GVL?
                            if (gvl.NetVarProperties != null && gvl.NetVarProperties.Enabled)
                                if (alNetVarProtocols.IndexOf(gvl.NetVarProperties.ProtocolName) >= 0)
                                {
                                    // The full name is the key, so Hashtable.Add throws
                                    // ArgumentException if two matching GVLs share the same full
                                    // name.
                                    string stFullName = SystemInstances.ObjectMgr.GetFullName(hProject, stubGVL.ObjectGuid);

                                    // Add this GVL
                                    htGVLs.Add(stFullName, metaObj.ObjectGuid);
                                }
                        }
                    }
                }
            }

            return htGVLs;
        }

        /// <summary>
        /// Lists the names of all tasks in every task configuration directly below the application,
        /// in sub-object order and then task order; duplicate names are kept.
        /// </summary>
        public ArrayList GetTaskNames(IApplicationObject2 appl)
        {
            ArrayList alTaskNames = new ArrayList();

            Guid[] subObjectGuids = appl.MetaObject.SubObjectGuids;

            foreach( Guid guidSub in subObjectGuids )
            {
                if (typeof(TaskConfig.ITaskConfigObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(appl.MetaObject.ProjectHandle, guidSub).ObjectType))
                {
                    TaskConfig.ITaskConfigObject config = (TaskConfig.ITaskConfigObject)SystemInstances.ObjectMgr.GetObjectToRead(appl.MetaObject.ProjectHandle, guidSub).Object;
                    foreach (TaskConfig.ITaskObject task in config.Tasks)
                        alTaskNames.Add(task.Name);
                }
            }

           return alTaskNames;
        }

	    /// <summary>
	    /// Defaults to true when no feature settings manager is registered; otherwise it reads the
	    /// create-object setting, which also defaults to true.
	    /// </summary>
	    private bool SupportsNetworkVariableList {
	        get {
                if (!ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof (Core.Options.IFeatureSettingsManager).FullName))
	                return true;

	            var settings = (Core.Options.IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof (Core.Options.IFeatureSettingsManager).FullName);
	            return settings.GetFeatureSettingValue("create-object", "network-variable-list", true);
	        }
	    }
        #endregion

        /// <summary>
        /// Set by the WizardPage getter; Create and ObjectNameControl read from it.
        /// </summary>
        private NVLWizardPage   _wizardPage;
        /// <summary>
        /// Maps each sender GVL's full name to its guid; filled by AcceptsParentObject.
        /// </summary>
        private Hashtable       _htNetVarGVLs;
        private ArrayList       _alTaskNames;
        /// <summary>
        /// The sender GVL, import flag and file name chosen in Create, held until ObjectCreated
        /// applies them.
        /// </summary>
        private Guid _referenceGuid = Guid.Empty;
        private bool _bImportFromFile;
        private string _stImportFileName = string.Empty;
    }
    #endregion class NVLObjectFactory
}
