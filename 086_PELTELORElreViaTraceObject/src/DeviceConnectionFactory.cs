/*
 * Two object factories share a base that supplies the created type (TraceObject), icons from
 * embedded resources, a wizard page built on first use, one fixed namespace GUID and creation that
 * takes no input. The derived factories differ in their display strings and in which parent
 * objects they accept, and both decide by asking TargetInfo about the root device above the
 * proposed parent. TargetInfo climbs parent links from a meta object to its topmost ancestor and
 * reads two target-setting values for that device, with false and -1 as fallbacks. ObjectCreated
 * runs after creation, copying the object's name into its trace record and writing the object
 * back.
 */
#region Using directives

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;

#endregion

namespace PELTELOR.ElreVia.TraceObject
{
	public class TraceFactoryBase
	{
		/// <summary>
		/// Stays null until WizardPage is first read, then is reused; ObjectNameControl goes
		/// through WizardPage, so reading it also builds the wizard.
		/// </summary>
		private TraceObjectWizard m_confWizard;

		public TraceFactoryBase()
		{
			m_confWizard = null;
		}
		
		/// <summary>
		/// Fetches the new object from the primary project for modification, sets its record name
		/// to the object name and commits it with SetObject; the int argument is not used, and
		/// nothing happens when the GUID is not found.
		/// </summary>
		public void ObjectCreated(int i, Guid gd)
		{
			IProject proj=SystemInstances.Engine.Projects.PrimaryProject;
			IMetaObject moc=SystemInstances.ObjectMgr.GetObjectToModify(proj.Handle, gd);
			if(moc!=null){
				ITraceObject6 tr=moc.Object as ITraceObject6;				
				tr.Record.stRecordName=moc.Name;
				SystemInstances.ObjectMgr.SetObject(moc, true, null);
			}
			
		}


		#region IObjectFactory Members

		public Type ObjectType
		{
			get { return typeof(TraceObject); }
		}

		public Type[] EmbeddedObjectTypes
		{
			get{ return null; }
		}

		public Icon SmallIcon
		{
			get { 
				// The icon is looked up relative to this.GetType(), so for a derived factory the
				// derived type is the one used.
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.TraceObject.Resources.TraceSmall.ico");
			}
		}

		public Icon LargeIcon
		{
			get { 
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.TraceObject.Resources.TraceLarge.ico");
			}
		}

		public Control WizardPage
		{
			get { 
				if(m_confWizard==null){
					m_confWizard=new TraceObjectWizard();	
				}

				return m_confWizard;
			}
		}

		public Control ObjectNameControl
		{
			get { 
				return (WizardPage as TraceObjectWizard).NameControl;
			}
		}

        /// <summary>
        /// Declared in the base, so TraceObjectFactory and DeviceTraceObjectFactory report the same
        /// namespace.
        /// </summary>
        private static readonly Guid GUID_NAMESPACE = new Guid("{CB50B5A1-F9F6-4743-ACD6-E9918DFCD607}");

		public Guid Namespace
		{
			get { 
                return GUID_NAMESPACE;
			}
		}

		/// <summary>
		/// The batch arguments are ignored, so both Create overloads return an equivalent new
		/// TraceObject.
		/// </summary>
		public PELTELOR.ElreVia.Core.Objects.IObject Create(string[] stBatchArguments)
		{
			return new TraceObject();
		}

		public PELTELOR.ElreVia.Core.Objects.IObject Create()
		{
			return new TraceObject();
		}

		#endregion
	}

	
    [TypeGuid("{8AAB342B-2B2B-47c1-8735-10E4CF3C6D8E}")]
	public class TraceObjectFactory : TraceFactoryBase, IObjectFactory
	{
        public string Name
        {
            get { return Strings.TraceFactoryName; }
        }

        public string Description
        {
            get { return Strings.TraceFactoryDescription; }
        }

        public string ObjectBaseName
        {
            get { return Strings.TraceObjectBaseName; }
        }

		public bool AcceptsParentObject(IObject objPar)
		{
			return AcceptsParent(objPar);
		}

		/// <summary>
		/// Static so the rule can be checked without a factory instance; null parents, or parents
		/// without a meta object or root device, are rejected.
		/// </summary>
		public static bool AcceptsParent(IObject objPar)
		{
			if(objPar==null || objPar.MetaObject==null)
				return false;

			IDeviceObject rootdev = TargetInfo.FindRootDevice(objPar.MetaObject);
			if(rootdev==null)
				return false;
			TargetInfo ti = TargetInfo.Get(rootdev);
		
			// Example: with no trace manager, iMaxNumberOfApps -1 (no settings or no value) or 3
			// passes, but 1 fails; with a trace manager any count passes. The parent must also be
			// an IApplicationObject.
			return (ti.bTraceManager || ti.iMaxNumberOfApps == -1 || ti.iMaxNumberOfApps > 1) && typeof (PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(objPar.GetType());
		}
	}


    [TypeGuid("{91215326-F394-4a3a-86FA-9F56013E45B8}")]
    public class DeviceTraceObjectFactory : TraceFactoryBase, IObjectFactory
    {
        public string Name
        {
            get { return Strings.DeviceTraceFactoryName; }
        }

        public string Description
        {
            get { return Strings.DeviceTraceFactoryDescription; }
        }

        public string ObjectBaseName
        {
            get { return Strings.DeviceTraceObjectBaseName; }
        }

        public bool AcceptsParentObject(IObject objPar)
        {
            return AcceptsParent(objPar);
        }

        /// <summary>
        /// Accepts only the root device itself, found by comparing its GUID with the parent's, and
        /// only when its settings report a trace manager.
        /// </summary>
        public static bool AcceptsParent(IObject objPar)
        {
            if (objPar == null || objPar.MetaObject == null)
                return false;

            IDeviceObject rootdev = TargetInfo.FindRootDevice(objPar.MetaObject);
            if (rootdev == null)
                return false;

            TargetInfo ti = TargetInfo.Get(rootdev);
            return objPar.MetaObject.ObjectGuid == rootdev.MetaObject.ObjectGuid && ti.bTraceManager;
        }
    }

    /// <summary>
    /// Snapshot of two target-setting values for one device, copied out of the settings when Get
    /// runs.
    /// </summary>
    public struct TargetInfo
    {
        public bool bTraceManager;
        public int iMaxNumberOfApps;

        private TargetInfo(bool bTraceM, int iMaxApps)
        {
            bTraceManager = bTraceM;
            iMaxNumberOfApps = iMaxApps;
        }

        /// <summary>
        /// Falls back to false and -1 both when the device has no settings entry and when a key is
        /// absent, so callers cannot tell those cases apart.
        /// </summary>
        public static TargetInfo Get(IDeviceObject dev)
        {
            System.Diagnostics.Debug.Assert(dev != null);
            Core.TargetSettings.ITargetSettingsList tsList = SystemInstances.TargetSettingsMgr.Settings;
            Core.TargetSettings.ITargetSettings ts = tsList.GetTargetSettingsById(dev.DeviceIdentification);
            return ts != null ? new TargetInfo(ts.GetBoolValue("trace\\tracemanager", false), ts.GetIntValue("runtime_features\\max_number_of_apps", -1))
                : new TargetInfo(false, -1);
        }

        public static IDeviceObject FindRootDevice(IMetaObject mo)
        {
            System.Diagnostics.Debug.Assert(mo != null);
            return FindRootDevice(mo.ProjectHandle, mo.ObjectGuid);
        }

        /// <summary>
        /// Returns null when the start object does not exist or when the topmost ancestor is not an
        /// IDeviceObject.
        /// </summary>
        public static PELTELOR.ElreVia.DeviceObject.IDeviceObject FindRootDevice(int nProj, Guid gdObj)
        {
            IObjectManager om = SystemInstances.ObjectMgr;
            
            if (!om.ExistsObject(nProj, gdObj))
            {
                return null;
            }

            IMetaObjectStub mos = om.GetMetaObjectStub(nProj, gdObj);

            // Climbs through lightweight stubs and stops at the first object whose parent GUID is
            // Guid.Empty; only that top object is then opened for reading.
            while (mos.ParentObjectGuid != Guid.Empty)
            {
                mos = om.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
            }

            IMetaObject mo = om.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
            return mo.Object as IDeviceObject;
        }
    }
}
