/*
 * Provides the CIP connector editors that the factory creates. The abstract base holds the frame
 * and connector id set by the host. Each derived editor's Reload builds its pages, passes each
 * page the editor, frame and id, then reloads it. Save forwards to those same pages, so Reload has
 * to run before Save. The target editor also builds a device object from the connector and reads
 * generic options, which decide whether the parameter page is listed.
 */
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.IniFiles;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP;
using PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	#region CIPEditorBase

	public abstract class CIPEditorBase : IConnectorEditor, IBaseDeviceEditor
	{		
		protected CIPEditorBase()
		{
		}

		#region IConnectorEditor Members

		public abstract void Reload();
		public abstract void Save(bool bCommit);

		private IConnectorEditorFrame _ParentFrame;
		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get { return _ParentFrame; }
			set
			{
				// A null frame is ignored, so any earlier frame stays in place.
				if (value == null) return;
				this._ParentFrame = value;
			}
		}

		private int _ConnectorId;
		public int ConnectorId
		{
			get { return _ConnectorId; }
			set { _ConnectorId = value; }
		}

		public HideParameterDelegate GetParameterFilter()
		{
			// These editors never supply a parameter filter.
			return null;
		}

		public bool HideGenericEditor
		{
			// Always true, so the host hides its generic editor and shows these pages instead.
			get { return true; }
		}

		/// <summary>
		/// The default is an empty page list, which the module editor keeps.
		/// </summary>
		public virtual IEditorPage[] Pages { get { return new IEditorPage[0]; } }

		#endregion
	}
	#endregion

	#region Scanner Editor Base Class
	public class CIPScannerEditorBase : CIPEditorBase
	{
		//private var
		private ScannerEditorPage	_Scannerpage;
			
		//Interface implementations

		public override IEditorPage[] Pages
		{
			get
			{
				return new IEditorPage[] { (IEditorPage)_Scannerpage };
			}
		}

		public override void Reload()
		{
			// Each Reload replaces the page with a new one, and sets editor, frame and id before
			// calling the page's own Reload.
			_Scannerpage = new ScannerEditorPage();
			_Scannerpage.Editor = this;
			_Scannerpage.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_Scannerpage.ConnectorId = this.ConnectorId;
			_Scannerpage.Reload();
		}

		public override void Save(bool bCommit)
		{
			_Scannerpage.Save(bCommit);
		}
	}
	#endregion

	#region Target Editor Base Class
	public class CIPTargetEditorBase : CIPEditorBase, IBaseDeviceEditor2
	{
		#region member vars
			private TargetEditorPage	_Targetpage;
			private ConnectionEditorPage	_configpage;
			private ParameterEditorPage	_parampage;
			private CIPDeviceBase _device;
			/// <summary>
			/// Reload reads these options from the connector, and their flag decides whether Pages
			/// lists the parameter page.
			/// </summary>
			GenericDeviceOptions _deviceoptions = new GenericDeviceOptions();
			public GenericDeviceOptions DeviceOptions { get { return _deviceoptions; } }
			public CIPDeviceBase device
			{
				get
				{
					return _device;
				}
			}
		#endregion

		#region Parameterpage export
		public override IEditorPage[] Pages
		{
			get
			{	
				// Fills a three-slot buffer, then copies out only the used part. With the flag off
				// the result is the target and connection pages (2); with it on, all three.
				int pages = 0;
				IEditorPage[] ret = new IEditorPage[3];
				ret[pages] = _Targetpage;
				pages++;
				ret[pages] = _configpage;
				pages++;
				if (_deviceoptions._bShowUserParameterPage)
				{
					ret[pages] = _parampage;	
					pages++;
				}

				IEditorPage[] pg = new IEditorPage[pages];
				for (int n = 0; n < pages; n++) pg[n] = ret[n];
	
				return pg;
			}
		}
		#endregion

		#region CIPEditorBase Members

		public override void Reload()
		{
			IConnector connector = this.ConnectorEditorFrame.GetConnector(this.ConnectorId, false);
			// Only codes 49 and 101 create a device. For any other code the earlier device, or
			// null, is kept.
			if (connector.ModuleType == 49)
				_device = new DeviceNetDevice(connector);
			else if (connector.ModuleType == 101)
				_device = new EthernetIPDevice(connector);
				

			// The options are read before any page is built and reloaded.
			DeviceOptions.ReadGenericeDeviceOptions(connector);

			_Targetpage = new TargetEditorPage();
			_Targetpage.Editor = this;
			_Targetpage.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_Targetpage.ConnectorId = this.ConnectorId;
			_Targetpage.Reload();
		
			_configpage = new ConnectionEditorPage();
			_configpage.Editor = this;
			_configpage.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_configpage.ConnectorId = this.ConnectorId;
			_configpage.Reload();

			_parampage = new ParameterEditorPage();
			_parampage.Editor = this;
			_parampage.ConnectorEditorFrame = this.ConnectorEditorFrame;
			_parampage.ConnectorId = this.ConnectorId;
			_parampage.Reload();
		}

		public override void Save(bool bCommit)
		{
			_Targetpage.Save(bCommit);
			_configpage.Save(bCommit);
			// The parameter page is saved even when Pages does not list it.
			_parampage.Save(bCommit);
		}

		#endregion

		#region IBaseDeviceEditor2

		/// <summary>
		/// Asks the target page first and then the connection page, returning the first that claims
		/// the position. The parameter page is never asked, and nOffset is not used; returns null
		/// when neither page matches.
		/// </summary>
		public virtual IEditorPage Select(long lPosition, int nOffset, int nLength)
		{
			if (_Targetpage.TrySelect(lPosition, nLength))
				return _Targetpage;

			if (_configpage.TrySelect(lPosition, nLength))
				return _configpage;

			return null;
		}

		public int ComparePositions(long nPosition1, int nOffset1, long nPosition2, int nOffset2)
		{
			// Always reports the two positions as equal.
			return 0;
		}

		#endregion

	}
	#endregion

	#region Modul Editor Base Class
	public class CIPModulEditorBase : CIPEditorBase
	{
		#region CIPEditorBase Members

		/// <summary>
		/// The module editor has nothing to load or save.
		/// </summary>
		public override void Reload()
		{
		}

		public override void Save(bool bCommit)
		{
		}
		#endregion
	}
	#endregion
}
