/*
 * Provides the editor objects for CAN bus connectors. The abstract base holds the frame, the
 * connector id and the parameter filter. It also holds the page list that GeneralReload builds
 * from a single control. Each derived editor creates its pages in Reload, hands each page the
 * frame and connector id before that page's own Reload, and forwards Save to the pages. The remote
 * device editor owns five pages and picks which of them to show from a host parameter. A wrapper
 * passes a CAN EDS file through several numbered interfaces, and a helper gathers a device's child
 * module objects into a list ordered by module number.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.CanEds;


namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	#region Base class

	/// <summary>
	/// Shared state for every CAN connector editor. ConnectorEditorFrame and ConnectorId must be
	/// set before a derived Reload runs, because each Reload reads both of them.
	/// </summary>
	public abstract class CANbusConnectorEditorBase : IConnectorEditor, IBaseDeviceEditor, IBaseDeviceEditor2
	{
		protected HideParameterDelegate	_paramFilter;
		protected int _iConnectorId;
		protected IConnectorEditorFrame _parentFrame;
		/// <summary>
		/// _control, _page and _pages are written only by GeneralReload, so they stay null until a
		/// derived Reload calls it.
		/// </summary>
		protected UserControl _control;
		protected IEditorPage _page;
		protected IEditorPage[] _pages;

		#region IConnectorEditor Members
		public abstract void Reload();
		public abstract void Save(bool bCommit);

		/// <summary>
		/// Only the parameter filter is kept; the device object and connector arguments are not
		/// stored by the base.
		/// </summary>
		public CANbusConnectorEditorBase(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
		{
			_paramFilter = paramFilter;
		}

		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get
			{
				return _parentFrame;
			}
			// A null assignment is ignored, so once a frame has been set it cannot be cleared and
			// keeps its previous value.
			set
			{
				if (value!=null)
				{
					_parentFrame = value;
				}
			}
		}

		#endregion

		#region IBaseDeviceEditor Members

		public HideParameterDelegate GetParameterFilter()
		{
			return _paramFilter;
		}

		#endregion

		#region IBaseDeviceEditor2 Members

		public int ConnectorId
		{
			get
			{
				return _iConnectorId;
			}
			set
			{
				_iConnectorId = value;
			}
		}

		#endregion

		#region IBaseDeviceEditor Members

		/// <summary>
		/// Returns the array built by GeneralReload, which is null if GeneralReload has not run
		/// yet.
		/// </summary>
		public virtual IEditorPage[] Pages
		{
			get { return _pages;	}
		}

		/// <summary>
		/// Get the information, wether the Generic Editor is to be displayed or not.
		/// Return true, if it is not to be displayed.
		/// </summary>
		public virtual bool HideGenericEditor
		{
			get { return true; }
		}

		#endregion

		/// <summary>
		/// Rebuilds the single-page list from the control. If a non-null control does not implement
		/// IEditorPage, the as-cast yields null, and the list then holds one null entry instead of
		/// being empty.
		/// </summary>
		protected virtual void GeneralReload(UserControl control)
		{
			_control = control;
			if(control != null)
			{
				_page = _control as IEditorPage;
				_pages = new IEditorPage[] { _page };
			}
			else
			{
				_page = null;
				_pages = new IEditorPage[0];	//empty Array to indicate deselecting of the page if page is null
			}
		}

		/// <summary>
		/// Offset and length are ignored; every non-zero position yields null.
		/// </summary>
		public virtual IEditorPage Select(long lPosition, int nOffset, int nLength)
		{
			// return the only page if postition is 0
			if (lPosition == 0)
				return _page;
			return null;
		}

		/// <summary>
		/// Every pair of positions compares as equal.
		/// </summary>
		public int ComparePositions(long nPosition1, int nOffset1, long nPosition2, int nOffset2)
		{
			return 0;
		}
	}

	#endregion

	#region Master
	/// <summary>
	/// Master editor with a single bus page. That page is recreated on each Reload.
	/// </summary>
	public class CANbusConnectorEditor : CANbusConnectorEditorBase
	{
		private BusEditorPage _editor;

		public CANbusConnectorEditor(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
			: base(deviceObject, connector, paramFilter)
		{
		}

		/// <summary>
		/// Built from _editor on each call rather than taken from _pages; before Reload the array
		/// holds one null entry.
		/// </summary>
		public override IEditorPage[] Pages
		{
			get
			{
				return new IEditorPage[] { _editor };
			}
		}

		/// <summary>
		/// The frame and id are copied onto the new page before its Reload is called. GeneralReload
		/// then stores the page as _page, so that base Select can return it for position 0.
		/// </summary>
		public override void Reload()
		{
			_editor = new BusEditorPage();
            _editor.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_editor.ConnectorId = this.ConnectorId;
			_editor.Reload();

			GeneralReload(_editor);
		}

		/// <summary>
		/// Requires a prior Reload, because _editor is null until then.
		/// </summary>
		public override void Save(bool bCommit)
		{
			_editor.Save(bCommit);
		}
	}
	#endregion

	#region CANopenMaster

	/// <summary>
	/// Editor with a single master page. Unlike the base, it lets that page claim positions other
	/// than 0.
	/// </summary>
	public class CANopenMasterConnectorEditor : CANbusConnectorEditorBase
	{
		private MasterEditorPage _editor;

		public CANopenMasterConnectorEditor(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
			: base(deviceObject, connector, paramFilter)
		{
		}

		/// <summary>
		/// Same order as the master bus editor: configure the page, reload it, then register it
		/// through GeneralReload.
		/// </summary>
		public override void Reload()
		{
			_editor = new MasterEditorPage();
            _editor.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_editor.ConnectorId = this.ConnectorId;
			_editor.Reload();

			GeneralReload(_editor);
		}

		public override void Save(bool bCommit)
		{
			_editor.Save(bCommit);
		}

		/// <summary>
		/// TrySelect runs before the position test, so the page sees every request, including
		/// position 0. For example, position 5 returns the page only when TrySelect accepts it, and
		/// returns null otherwise.
		/// </summary>
		public override IEditorPage Select(long lPosition, int nOffset, int nLength)
		{
            if (_editor.TrySelect(lPosition, nLength) || lPosition == 0)
                return _page;

			return null;
		}
	}

	#endregion

	#region CANopenDevice

	/// <summary>
	/// Editor with no pages of its own.
	/// </summary>
	public class CANopenDeviceConnectorEditor : CANbusConnectorEditorBase
	{
        public CANopenDeviceConnectorEditor(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
            : base(deviceObject, connector, paramFilter)
        {
        }

        /// <summary>
        /// Passing null leaves Pages as an empty array and _page as null, so Select returns null
        /// even for position 0.
        /// </summary>
        public override void Reload()
        {
            GeneralReload(null);
        }

        public override void Save(bool bCommit)
        {
        }
	}
	#endregion

	#region CANopenRemoteDevice

	/// <summary>
	/// Remote device editor with five pages that share this editor through their Editor property.
	/// It overrides Pages and Select and never calls GeneralReload, so the base _page and _pages
	/// are not used.
	/// </summary>
	public class CANopenRemoteDeviceConnectorEditor : CANbusConnectorEditorBase, IDisposable
	{
		private RemoteDeviceEditorPage	_RemoteDevicepage				= null;
		private RemoteDevicePDOPage		_RemoteDevicepdoreceivepage = null;		// PDO
		private RemoteDevicePDOPage		_RemoteDevicepdosendpage = null;		// PDO		
		private RemoteDeviceSDOPage		_RemoteDevicesdopage = null;			// SDO
		private RemoteDevicePDOSimplePage _RemoteDevicePDOSimplepage = null;    // PDO

		private EDSFileHelper			_edshelper = null;

		/// <summary>
		/// Written both by the Pages getter, from the host parameter, and by the ExpertPDOSettings
		/// setter.
		/// </summary>
		private bool _bExpertPDOSettings = false;

        public CANopenRemoteDeviceConnectorEditor(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
			:base(deviceObject, connector, paramFilter)
		{
		}

		/// <summary>
		/// Re-reads the expert flag from the connector's host parameters on every call. A value
		/// that bool.TryParse rejects, such as "yes", sets the flag to false. A missing or empty
		/// parameter leaves the flag as it was. In expert mode five pages are returned, including
		/// the receive and send PDO pages; otherwise three are returned.
		/// </summary>
		public override IEditorPage[] Pages
		{
			get
			{
				IConnector connector = this.ConnectorEditorFrame.GetConnector(this.ConnectorId, false);
				if (connector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EXPERTSETTINGS))
				{
					string stValue = connector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS).Value;
					if (!string.IsNullOrEmpty(stValue))
						bool.TryParse(stValue, out _bExpertPDOSettings);
				}

				if (_bExpertPDOSettings)
					return (new IEditorPage[] { _RemoteDevicepage, _RemoteDevicePDOSimplepage, _RemoteDevicepdoreceivepage, _RemoteDevicepdosendpage, _RemoteDevicesdopage });
				else
					return (new IEditorPage[] { _RemoteDevicepage, _RemoteDevicePDOSimplepage, _RemoteDevicesdopage });
			}
		}

		/// <summary>
		/// Position 0 always maps to the first page, the device page, whichever page set is
		/// visible.
		/// </summary>
		public override IEditorPage Select(long lPosition, int nOffset, int nLength)
		{
			if (lPosition == 0)
				return _RemoteDevicepage;
			return null;
		}

		/// <summary>
		/// All five pages in the expert order, regardless of the flag.
		/// </summary>
		public IEditorPage[] AllPages
		{
			get
			{
				return (new IEditorPage[] { _RemoteDevicepage, _RemoteDevicePDOSimplepage, _RemoteDevicepdoreceivepage, _RemoteDevicepdosendpage, _RemoteDevicesdopage });
			}
		}

		/// <summary>
		/// Saves all five pages, including the two that are hidden when expert mode is off. All of
		/// them must exist, so Reload has to run first.
		/// </summary>
		public override void Save(bool bCommit)
		{
			_RemoteDevicepage.Save(bCommit);
			_RemoteDevicepdoreceivepage.Save(bCommit);
			_RemoteDevicepdosendpage.Save(bCommit);
			_RemoteDevicesdopage.Save(bCommit);
			_RemoteDevicePDOSimplepage.Save(bCommit);
		}

		/// <summary>
		/// Replaces the EDS helper, then builds the five pages in a fixed order. Each page gets the
		/// frame, the connector id and this editor before its own Reload runs. The frame must
		/// already be set, because GetAssociatedDeviceObject is called on it first.
		/// </summary>
		public override void Reload()
		{
            _edshelper = new EDSFileHelper(this.ConnectorEditorFrame.GetAssociatedDeviceObject(false).MetaObject);

            _RemoteDevicepage = new RemoteDeviceEditorPage();
			_RemoteDevicepage.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_RemoteDevicepage.ConnectorId = this.ConnectorId;
			_RemoteDevicepage.Editor = this;
			_RemoteDevicepage.Reload();

			// The receive page is constructed with true and the send page with false.
			_RemoteDevicepdoreceivepage= new RemoteDevicePDOPage(true);
			_RemoteDevicepdoreceivepage.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_RemoteDevicepdoreceivepage.ConnectorId = this.ConnectorId;
			_RemoteDevicepdoreceivepage.Editor = this;
			_RemoteDevicepdoreceivepage.Reload();

			_RemoteDevicepdosendpage = new RemoteDevicePDOPage(false);
			_RemoteDevicepdosendpage.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_RemoteDevicepdosendpage.ConnectorId = this.ConnectorId;
			_RemoteDevicepdosendpage.Editor = this;
			_RemoteDevicepdosendpage.Reload();

			_RemoteDevicesdopage = new RemoteDeviceSDOPage();
			_RemoteDevicesdopage.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_RemoteDevicesdopage.ConnectorId = this.ConnectorId;
			_RemoteDevicesdopage.Editor = this;
			_RemoteDevicesdopage.Reload();

			_RemoteDevicePDOSimplepage = new RemoteDevicePDOSimplePage();
			_RemoteDevicePDOSimplepage.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_RemoteDevicePDOSimplepage.ConnectorId = this.ConnectorId;
			_RemoteDevicePDOSimplepage.Editor = this;
			_RemoteDevicePDOSimplepage.Reload();
        }

        #region Members


        public bool ExpertPDOSettings
        {
            get { return _bExpertPDOSettings; }
            set { _bExpertPDOSettings = value; }
        }

        /// <summary>
        /// Created lazily from the associated device object's meta object when Reload has not
        /// created one yet.
        /// </summary>
        public EDSFileHelper EDSHelper
        {
            get
            {
                if (_edshelper == null)
                    _edshelper = new EDSFileHelper(this.ConnectorEditorFrame.GetAssociatedDeviceObject(false).MetaObject);
                return _edshelper;
            }
        }

        /// <summary>
        /// Calls CreateObjectDirectory on every access, so each read returns the result of a new
        /// call rather than a cached dictionary.
        /// </summary>
        public ObjectDictionary OD
        {
            get
            {
                if (this.EDSHelper != null)
                    return this.EDSHelper.CreateObjectDirectory();
                else
                    return null;
            }
        }
        #endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes only the two PDO pages; each is checked for null in case Reload has not run.
		/// </summary>
		public void Dispose()
		{
			if (_RemoteDevicepdoreceivepage != null)
				_RemoteDevicepdoreceivepage.Dispose();
			if (_RemoteDevicepdosendpage != null)
				_RemoteDevicepdosendpage.Dispose();
		}

		#endregion
	}

	#endregion

	#region Helper Classes

	/// <summary>
	/// Adapter over a loaded CAN EDS file. Each member forwards to _edsfile, and enum results such
	/// as access and data types are cast to int.
	/// </summary>
	public class DefaultCanEdsFile : ICanEdsFile5, ICanEdsFile4, ICanEdsFile3, ICanEdsFile2, ICanEdsFile
	{
		private CanEdsFile _edsfile;

		/// <summary>
		/// Despite its name this is an ordinary method, not a constructor. It must be called before
		/// any other instance member, which would otherwise dereference a null _edsfile.
		/// </summary>
		public void CanEdsFile(Stream stream, string stFilePath)
		{
			_edsfile = new PELTELOR.ElreVia.EdsFiles.CanEdsFile(stream, stFilePath);
		}

		#region ICanEdsFile4 Members

		public bool HasModules
		{
			get { return _edsfile.bHasModules; }
		}

		public ICollection Modules
		{
			get { return _edsfile.Modules; }
		}

		public int NbrSupportedObjects
		{
			get { return _edsfile.nSupportedObjects; }
		}

		public int GetAccessType(int nIndex, int nSubIndex)
		{
			return (int)_edsfile.GetAccessType(nIndex, nSubIndex);
		}

		public string GetAccessTypeString(int nIndex, int nSubIndex)
		{
			return _edsfile.GetAccessTypeString(nIndex, nSubIndex);
		}

		/// <summary>
		/// Forwards to a static method, so it does not need a loaded file.
		/// </summary>
		public int GetBase(ref string str)
		{
			return PELTELOR.ElreVia.EdsFiles.CanEdsFile.GetBase(ref str);
		}

		public int GetDataType(int nIndex, int nSubIndex)
		{
			return (int)_edsfile.GetDataType(nIndex, nSubIndex);
		}

		public int GetDataTypeIndex(int nIndex, int nSubIndex)
		{
			return _edsfile.GetDataTypeIndex(nIndex, nSubIndex);
		}

		public string GetDefaultValue(int nIndex, int nSubIndex)
		{
			return _edsfile.GetDefaultValue(nIndex, nSubIndex);
		}

		public int GetHighLimit(int nIndex, int nSubIndex)
		{
			return _edsfile.GetHighLimit(nIndex, nSubIndex);
		}

		public int GetLowLimit(int nIndex, int nSubIndex)
		{
			return _edsfile.GetLowLimit(nIndex, nSubIndex);
		}

		public uint GetNrOfRXPDO()
		{
			return _edsfile.GetNrOfRXPDO();
		}

		public int GetNrOfSupportedModules()
		{
			return _edsfile.GetNrOfSupportedModules();
		}

		public int GetNrOfSupportedObjects(int iSubModule)
		{
			return _edsfile.GetNrOfSupportedObjects(iSubModule);
		}

		public uint GetNrOfTXPDO()
		{
			return _edsfile.GetNrOfTXPDO();
		}

		public uint GetObjectIndexInRange(int nLowerBound, int nUpperBound, int iNum)
		{
			return _edsfile.GetObjectIndexInRange(nLowerBound, nUpperBound, iNum);
		}

		public int GetObjectIndexModule(int iSubModule, int iEntry)
		{
			return _edsfile.GetObjectIndexModule(iSubModule, iEntry);
		}

		public int GetObjectModuleCount(int iSubModule, int iIndex, out bool bDataInBit)
		{
			return _edsfile.GetObjectModuleCount(iSubModule, iIndex, out bDataInBit);
		}

		public int GetParameterIntValue(int nIndex, int nSubIndex)
		{
			return _edsfile.GetParameterIntValue(nIndex, nSubIndex);
		}

		public string GetParameterName(int nIndex, int nSubIndex)
		{
			return _edsfile.GetParameterName(nIndex, nSubIndex);
		}

		public bool GetPDOMapping(int nIndex, int nSubIndex)
		{
			return _edsfile.GetPDOMapping(nIndex, nSubIndex);
		}

		public string GetProductName()
		{
			return _edsfile.GetProductName();
		}

		public string GetProductNameOfModule(int modulnr)
		{
			return _edsfile.GetProductNameOfModule(modulnr);
		}

		public int GetSubNumber(int nIndex, bool bAllowGaps)
		{
			return _edsfile.GetSubNumber(nIndex, bAllowGaps);
		}

		public string GetValue(int nIndex, int nSubIndex)
		{
			return _edsfile.GetValue(nIndex, nSubIndex);
		}

		public bool HasObject(int nIndex, int nSubIndex)
		{
			return _edsfile.HasObject(nIndex, nSubIndex);
		}

		public int ReadIntValue(int nIndex, int nSubIndex, string pszDefault)
		{
			return _edsfile.ReadIntValue(nIndex, nSubIndex, pszDefault);
		}

		#region ICanEdsFile3 Members

		public int GetNrOfFixedObjects(int iSubModule)
		{
			return _edsfile.GetNrOfFixedObjects(iSubModule);
		}

		public int GetFixedObjectModule(int iSubModule, int iEntry)
		{
			return _edsfile.GetFixedObjectModule(iSubModule, iEntry);
		}

		#endregion

		#region ICanEdsFile2 Members

		public byte DCFGetNodeId()
		{
			return _edsfile.DCFGetNodeId();
		}

		public ushort DCFGetBaudrate()
		{
			return _edsfile.DCFGetBaudrate();
		}

		public string DCFGetNodeName()
		{
			return _edsfile.DCFGetNodeName();
		}

		public bool DCFHasModuleList()
		{
			return _edsfile.DCFHasModuleList();
		}

		public List<ushort> DCFGetModuleList()
		{
			return _edsfile.DCFGetModuleList();
		}

		public bool IsCANopenDCF
		{
			get { return _edsfile.IsCANopenDCF; }
		}

		public bool IsCANopenEDS
		{
			get { return _edsfile.IsCANopenEDS; }
		}


		#endregion

		#region ICanEdsFile4 Members

		public string GetObjectName(int nIndex, int nSubIndex)
		{
			return _edsfile.GetObjectName(nIndex, nSubIndex);
		}

		#endregion

		#region ICanEdsFile5 Members

		/// <summary>
		/// Converts each access type in the file's list to its integer value and keeps the original
		/// order.
		/// </summary>
		public List<int> GetSDOServerChannelAccessRights()
		{
			List<int> list = new List<int>();
			List<AccessType> types = _edsfile.GetSDOServerChannelAccessRights();
			foreach (AccessType type in types)
			{
				list.Add((int)type);
			}
			return list;
		}

		public int GetModuleIdByIdentNr(ushort uiIdentNumber)
		{
			return _edsfile.GetModuleIdByIdentNr(uiIdentNumber);
		}

		/// <summary>
		/// Module-aware overloads from here on take a module number and the bSubExtends flag in
		/// addition to index and subindex.
		/// </summary>
		public bool GetPDOMapping(int nIndex, int nSubIndex, int iModule, bool bSubExtends)
		{
			return _edsfile.GetPDOMapping(nIndex, nSubIndex, iModule, bSubExtends);
		}

		public int GetAccessType(int nIndex, int nSubIndex, int iModule, bool bSubExtends)
		{
			return (int)_edsfile.GetAccessType(nIndex, nSubIndex, iModule, bSubExtends);
		}

		public int GetDataTypeIndex(int nIndex, int nSubIndex, int iModule, bool bSubExtends)
		{
			return _edsfile.GetDataTypeIndex(nIndex, nSubIndex, iModule, bSubExtends);
		}

		public string GetDefaultValue(int nIndex, int nSubIndex, int iModule, bool bSubExtends)
		{
			return _edsfile.GetDefaultValue(nIndex, nSubIndex, iModule, bSubExtends);
		}

		public string GetParameterName(int nIndex, int nSubIndex, int iModule, bool bSubExtends)
		{
			return _edsfile.GetParameterName(nIndex, nSubIndex, iModule, bSubExtends);
		}

		public int GetSubNumber(int nIndex, int iModule, bool bAllowGaps)
		{
			return _edsfile.GetSubNumber(nIndex, iModule, bAllowGaps);
		}

		public string GetValue(int nIndex, int nSubIndex, int iModule, bool bSubExtends)
		{
			return _edsfile.GetValue(nIndex, nSubIndex, iModule, bSubExtends);
		}

		public bool HasObject(int nIndex, int nSubIndex, int iModule, bool bSubExtends)
		{
			return _edsfile.HasObject(nIndex, nSubIndex, iModule, bSubExtends);
		}

		public string GetObjectName(int nIndex, int nSubIndex, int iModule, bool bSubExtends)
		{
			return _edsfile.GetObjectName(nIndex, nSubIndex, iModule, bSubExtends);
		}

		public string GetHighLimitString(int nIndex, int nSubIndex, int iModule, bool bSubExtends)
		{
			return _edsfile.GetHighLimitString(nIndex, nSubIndex, iModule, bSubExtends);
		}

		public string GetLowLimitString(int nIndex, int nSubIndex, int iModule, bool bSubExtends)
		{
			return _edsfile.GetLowLimitString(nIndex, nSubIndex, iModule, bSubExtends);
		}
		#endregion
		#endregion

	}


	public class SubModuleHelper
	{
		/// <summary>
		/// Orders RemoteModules by uiModuleNumber in ascending order. Any other element type throws
		/// InvalidCastException from the casts.
		/// </summary>
		private class Comparer : IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
                RemoteModules mod1 = (RemoteModules)x;
                RemoteModules mod2 = (RemoteModules)y;

				if (mod1.uiModuleNumber == mod2.uiModuleNumber)
					return 0;

				if (mod1.uiModuleNumber < mod2.uiModuleNumber)
					return -1;

				return 1;
			}

			#endregion
		}

		private ArrayList _subModules;

		protected ArrayList Modules
		{
			get{ return _subModules; }
		}

		/// <summary>
		/// Returns 0 until LoadSubModules has created the list.
		/// </summary>
		public int GetSubModuleCount
		{
			get
			{
				if (_subModules != null)
					return _subModules.Count;
				else
					return 0;
			}
		}

		/// <summary>
		/// Reads the modules plugged into the device: its child objects of the CANopen module
		/// type, in their order (module number 1, 2, ...); the module ID is the number in the
		/// module's identification (the module's position in the EDS).
		/// </summary>
		protected void LoadSubModules(IDeviceObject device)
		{
			// A fresh list replaces any earlier result. A null device or meta object leaves the
			// list empty rather than null.
			_subModules = new ArrayList();
			if (device == null || device.MetaObject == null)
				return;
			int nProjectHandle = device.MetaObject.ProjectHandle;
			foreach (Guid guid in device.MetaObject.SubObjectGuids)
			{
				// Each child GUID is loaded for reading. Children that are not device objects, or
				// whose identification type is not the CAN module type, are skipped.
				PELTELOR.ElreVia.Core.Objects.IMetaObject meta = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid);
				IDeviceObject module = meta.Object as IDeviceObject;
				if (module == null || module.DeviceIdentification.Type != CANConstants.CAN_MODULE)
					continue;
				RemoteModules remoteModule = new RemoteModules();
				remoteModule.stModuleName = meta.Name;
				// Numbers count only accepted modules. If the second child is skipped, the third
				// child gets module number 2.
				remoteModule.uiModuleNumber = (uint)_subModules.Count + 1;
				PELTELOR.ElreVia.Core.Device.IModuleIdentification moduleId = module.DeviceIdentification as PELTELOR.ElreVia.Core.Device.IModuleIdentification;
				uint uiModuleID;
				// Uses the parsed ModuleId when the identification is a module identification and
				// the id parses as an unsigned number. For example, "7" gives 7, while an
				// unparsable id falls back to the module number.
				remoteModule.uiModuleID = moduleId != null && uint.TryParse(moduleId.ModuleId, out uiModuleID) ? uiModuleID : remoteModule.uiModuleNumber;
				remoteModule.iProjectHandle = nProjectHandle;
				remoteModule.guidObject = guid;
				_subModules.Add(remoteModule);
			}
			// Numbers are assigned in ascending order and are unique, so the sort keeps the
			// insertion order.
			_subModules.Sort(new Comparer());
		}

		/// <summary>
		/// The index is zero-based, so index 0 is module number 1. An index outside the list
		/// throws, and calling this before LoadSubModules dereferences a null list.
		/// </summary>
		public RemoteModules GetSubModule(int iIndex)
		{
            return (_subModules[iIndex] as RemoteModules);
		}
	}
	#endregion
}
