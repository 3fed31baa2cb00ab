/*
 * Provides the connector editors for Profinet IO slave, module and submodule connectors. They
 * share a base that keeps the connector id, the hosting frame and a list of parameter ids to hide.
 * Each editor creates its pages once in the constructor and stays registered with GsdmlBuffer
 * until Dispose. The first Reload registers the pages, and every Reload refreshes the hidden ids
 * from a safety configuration before reloading the pages. The hidden ids come from XML stored on a
 * device mapped to the edited device, and the base hands them to the host through the filter
 * delegate.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProfinetIO.Config;
using PELTELOR.ElreVia.ProfinetIO.IOxS;
using PELTELOR.ElreVia.Ethercat;
using ParameterSetAdapter = PELTELOR.ElreVia.DeviceEditorProfibus.Util.ParameterSetAdapter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;

namespace PELTELOR.ElreVia.ProfinetIO
{
	#region PNIOMasterConfigConnectorEditorBase
	class PNIOMasterConfigConnectorEditorBase
	{
		#region Members

		private int _ConnectorId;
		private IConnectorEditorFrame _ParentFrame;
		/// <summary>
		/// Null means nothing is hidden. Each GetHiddenParams call rebuilds this list.
		/// </summary>
		private List<int> _hiddenParams;

		#endregion Members

		#region Props

		public int ConnectorId
		{
			get { return _ConnectorId; }
			set { _ConnectorId = value; }
		}

		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get { return _ParentFrame; }
			set
			{
				// A null frame is ignored, so once a frame is set it is kept.
				if (value == null)
					return;
				_ParentFrame = value;
			}
		}

		public virtual bool HideGenericEditor { get { return true; } }

		#endregion Props

		#region Parameter filter

		public HideParameterDelegate GetParameterFilter()
		{
			// The delegate reads _hiddenParams at call time, so ids loaded by later Reload calls
			// also apply to a filter handed out earlier.
			return new HideParameterDelegate(CheckHide);
		}

		private bool CheckHide(int paramID, string[] componentPath)
		{
			return _hiddenParams != null && _hiddenParams.Contains(paramID);
		}

		/// <summary>
		/// Any failure while reading the safety configuration is swallowed and leaves no ids
		/// hidden. Examples are no frame being set, a device info that is not IDeviceInfo4, or XML
		/// that does not deserialize.
		/// </summary>
		protected void GetHiddenParams()
		{
			SafetyConfig safetyConfig = null;
			try
			{
				safetyConfig = GetSafetyConfig();
			}
			catch (Exception) { }

			if (safetyConfig != null && safetyConfig.DeviceParameters != null)
			{
				_hiddenParams = new List<int>();
				foreach (SafetyConfigParameter param in safetyConfig.DeviceParameters)
				{
					// Each device parameter listed in the safety configuration is hidden by its
					// ParamID. A duplicate id simply appears twice in the list.
					_hiddenParams.Add(param.ParamID);
				}
			}
			else
			{
				_hiddenParams = null;
			}
		}

		private SafetyConfig GetSafetyConfig()
		{
			IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
			if (connector != null)
			{
				IDeviceObject device = connector.GetDeviceObject();
				ILogicalDevice logicalDevice = device as ILogicalDevice;
				// Only a physical logical device is searched; any other device yields null.
				if (logicalDevice != null && logicalDevice.IsPhysical)
				{
					foreach (IMappedDevice mappedDevice in logicalDevice.MappedDevices)
					{
						if (mappedDevice.IsMapped)
						{
							Guid mappedGuid = mappedDevice.GetMappedDevice;
							if (mappedGuid != Guid.Empty)
							{
								int projectHandle = ((IObject)device).MetaObject.ProjectHandle;
								IDeviceObject mappedObject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, mappedGuid).Object as IDeviceObject;
								if (mappedObject != null)
								{
									// The first mapped entry with a non-empty guid that resolves
									// to a device object ends the search. Its Custom text is read
									// as a SafetyConfig.
									string custom = ((IDeviceInfo4)mappedObject.DeviceInfo).Custom;
									XmlSerializer serializer = new XmlSerializer(typeof(SafetyConfig));
									XmlReaderSettings settings = new XmlReaderSettings();
									// DTDs are skipped, and with no resolver no external resources
									// are fetched while parsing.
									settings.DtdProcessing = DtdProcessing.Ignore;
									settings.XmlResolver = null;
									using (XmlReader reader = XmlReader.Create(new StringReader(custom), settings))
									{
										return serializer.Deserialize(reader) as SafetyConfig;
									}
								}
							}
						}
					}
				}
			}
			return null;
		}

		#endregion Parameter filter
	}
	#endregion

	#region PNIOSlaveConnectorEditor
	class PNIOSlaveConnectorEditor : PNIOMasterConfigConnectorEditorBase, IConnectorEditor, IBaseDeviceEditor, IDisposable
	{
		#region Members

		private PNIOSlaveParametersPage parameterpage;
		private PNIODeviceIdentificationPage identificationPage;
    private IOxSControl ioxsPage;
		private IEditorPage[] _pages;
		private bool _bInit;
		#endregion Members		
		#region Props

		public IEditorPage[] Pages
		{
			get
			{
				return this._pages;
			}
		}

		/// <summary>
		/// Bit set of IOxS modes read from the master connector. It stays zero when reading fails.
		/// </summary>
		public uint IoxsModes { get; set; }

		#endregion Props

		#region Creator

		public PNIOSlaveConnectorEditor(IConnector slaveCon)
		{
			try
			{
				// Finds the master connector for this slave and reads SupportedIOXS from its
				// parameter set. Any exception leaves IoxsModes at 0.
				IConnector masterCon = ConfigController.GetInstance().ConfigManager.GetPNMasterConnector(slaveCon);
				IParameterSet2 paraSet = masterCon.HostParameterSet as IParameterSet2;

				ParameterSetAdapter paramRoot = new ParameterSetAdapter(paraSet);
				IoxsModes = paramRoot.ReadNumber<uint>(ProfinetMasterConstants.SupportedIOXS);
			}
			catch (Exception) { }
			parameterpage = new PNIOSlaveParametersPage();
			identificationPage = new PNIODeviceIdentificationPage();
			// The IOxS page exists only when the master reports a nonzero value. The page list is
			// fixed here, and Reload does not read IoxsModes again.
			if (IoxsModes > 0)
			{
				ioxsPage = new IOxSControl();
				_pages = new IEditorPage[] { parameterpage, identificationPage, ioxsPage };
			}
			else _pages = new IEditorPage[] { parameterpage, identificationPage };
			
			// The registration is undone only in Dispose, so the editor stays in GsdmlBuffer until
			// it is disposed.
			GsdmlBuffer.AddEditor(this);
		}

		public void Dispose()
		{
			GsdmlBuffer.RemoveEditor(this);
		}

		#endregion

		#region Overrides

		public void Reload()
		{
			try
			{
				// Guards the one-time page registration and Disposed handlers, so repeated Reload
				// calls add no duplicates.
				if (!_bInit)
				{
					this.parameterpage.register(this);
					// When the page is disposed, it unregisters this editor.
					this.parameterpage.Disposed += (e, i) =>
					{
						this.parameterpage.unregister(this);
					};

					this.identificationPage.register(this);
					this.identificationPage.Disposed += (e, i) =>
					{
						this.identificationPage.unregister(this);
					};
          if (this.ioxsPage != null)
          {
            this.ioxsPage.Register(this);
            this.ioxsPage.Disposed += (e, i) => 
            {
              this.ioxsPage.Unregister(this);
            };
          }
          this._bInit = true;
				}
        // Runs on every Reload, so a filter already handed out reflects the current safety
        // configuration by the time the pages reload.
        this.GetHiddenParams();
				this.parameterpage.Reload();
				this.identificationPage.Reload();
        if (this.ioxsPage != null)
        {
          this.ioxsPage.Reload();
        }
      }
			catch (Exception theException)
			{
				// Errors are shown as an information message and not passed to the caller.
				SystemInstances.Engine.MessageService.Information(theException.ToString());
			}
		}


		public void Save(bool bCommit)
		{
			// Nothing is written unless bCommit is true. The IOxS page is not saved here, and an
			// exception from the parameter page skips the identification page.
			if (bCommit)
			{
				try
				{
					this.parameterpage.Save(bCommit);
					this.identificationPage.Save(bCommit);
				}
				catch (Exception e)
				{
					SystemInstances.Engine.MessageService.Information(e.ToString());
				}
			}
		}

		#endregion Overrides
	}
	#endregion

	#region PNIOModuleConnectorEditor
	class PNIOModuleConnectorEditor : PNIOMasterConfigConnectorEditorBase, IConnectorEditor, IBaseDeviceEditor, IDisposable
	{
		#region Members
		private PNIOModuleParametersPage _configPage;
		private IEditorPage[] _pages;
		private bool _bInit;
		#endregion Members	
		#region Props

		public IEditorPage[] Pages
		{
			get { return this._pages; }
		}
		#endregion Props

		#region Creator

		/// <summary>
		/// Follows the slave editor's pattern with a single parameters page and no IOxS lookup.
		/// </summary>
		public PNIOModuleConnectorEditor()
		{
			this._configPage = new PNIOModuleParametersPage();
			this._pages = new IEditorPage[] { this._configPage };
			
			GsdmlBuffer.AddEditor(this);

		}

		public void Dispose()
		{
			GsdmlBuffer.RemoveEditor(this);
		}
		#endregion

		#region Overrides

		public void Reload()
		{
			try
			{
				// Registers once, so the page gets one Disposed handler however often Reload runs.
				if (!_bInit)
				{
					this._configPage.register(this);
					this._configPage.Disposed += (e, i) =>
					{
						this._configPage.unregister(this);
					};
					this._bInit = true;
				}
				this.GetHiddenParams();
				this._configPage.Reload();
			}
			catch (Exception theException)
			{
				SystemInstances.Engine.MessageService.Information(theException.ToString());
			}
		}


		public void Save(bool bCommit)
		{
			if (bCommit)
			{
				try
				{
					this._configPage.Save(bCommit);
				}
				catch (Exception e)
				{
					SystemInstances.Engine.MessageService.Information(e.ToString());
				}
			}
		}

		#endregion Overrides
	}
	#endregion

	#region PNIOSubmoduleConnectorEditor
	class PNIOSubmoduleConnectorEditor : PNIOMasterConfigConnectorEditorBase, IConnectorEditor, IBaseDeviceEditor, IDisposable
	{
		#region Members
		private PNIOSubmoduleParametersPage _configPage;
		private IEditorPage[] _pages;
		private bool _bInit;
		#endregion Members	
		#region Props
		public IEditorPage[] Pages
		{
			get { return this._pages; }
		}
		#endregion Props
		#region Creator

		/// <summary>
		/// Mirrors the module editor, using the submodule parameters page.
		/// </summary>
		public PNIOSubmoduleConnectorEditor()
		{
			this._configPage = new PNIOSubmoduleParametersPage();
			this._pages = new IEditorPage[] { this._configPage };

			GsdmlBuffer.AddEditor(this);
		}

		public void Dispose()
		{
			GsdmlBuffer.RemoveEditor(this);
		}
		#endregion


		#region Overrides

		public void Reload()
		{
			try
			{
				if (!_bInit)
				{
					this._configPage.register(this);
					this._configPage.Disposed += (e, i) =>
					{
						this._configPage.unregister(this);
					};
					this._bInit = true;
				}
				this.GetHiddenParams();
				this._configPage.Reload();
			}
			catch (Exception theException)
			{
				SystemInstances.Engine.MessageService.Information(theException.ToString());
			}
		}


		#endregion

		public void Save(bool bCommit)
		{
			// Writes only on commit, and any error is reported as an information message.
			if (bCommit)
			{
				try
				{
					this._configPage.Save(bCommit);
				}
				catch (Exception e)
				{
					SystemInstances.Engine.MessageService.Information(e.ToString());
				}
			}
		}
	}
	#endregion

}
