/*
 * Hosts the address control groups of a slave connector in a top-down scrolling panel. The first
 * Reload that finds an EtherNet/IP or DeviceNet slave creates the groups for that module type;
 * every Reload then has each group load its values from the connector, and each committing Save
 * has each group write them back. A group's settings change marks the page changed unless it fires
 * during Reload, and a frame parameter change only flags a reload that runs when IsHidden turns
 * false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;
using PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet;
using PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP;
using PELTELOR.ElreVia.DeviceEditorCIP.EthernetIP;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	/// <summary>
	/// The target (adapter, DeviceNet slave) page: the address settings of the device, and for an
	/// EtherNet/IP adapter its BootP settings, read from and written to the connector's host
	/// parameters by the control groups.
	/// </summary>
	public class TargetEditorPage : UserControl, IEditorPage, IVisibleEditor
	{
		private IConnectorEditorFrame _ParentFrame;
		private int _ConnectorId;
		private CIPTargetEditorBase _editor;
		private bool _bReload;
		/// <summary>
		/// True while groups load values, so the change events they raise then do not mark the page
		/// as changed.
		/// </summary>
		private bool _bReloadActive;
		private bool _bChanged;
		private bool _bIsHidden = true;
		/// <summary>
		/// Null until a Reload meets a supported module type; for any other type the panel stays
		/// empty and each later Reload tries again.
		/// </summary>
		private IControlGroup[] _controlgroups;
		private readonly FlowLayoutPanel _pnTarget = new FlowLayoutPanel();

		public TargetEditorPage()
		{
			_pnTarget.Dock = DockStyle.Fill;
			_pnTarget.FlowDirection = FlowDirection.TopDown;
			_pnTarget.AutoScroll = true;
			_pnTarget.Name = "_pnTarget";
			Controls.Add(_pnTarget);
			Name = "TargetEditorPage";
		}

		public Control Control
		{
			get { return this; }
		}

		public Icon Icon
		{
			get { return null; }
		}

		public string PageName
		{
			get { return Strings.TargetPageName; }
		}

		public CIPTargetEditorBase Editor
		{
			get { return _editor; }
			set { _editor = value; }
		}

		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get { return _ParentFrame; }
			set
			{
				// Clearing the frame unsubscribes the handler but leaves _ParentFrame set, so the
				// getter still returns the old frame.
				if (value == null && _ParentFrame != null)
				{
					_ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
				}
				else
				{
					_ParentFrame = value;
					if (_ParentFrame != null)
						_ParentFrame.ParameterChanged += new ParameterChangedEventHandler(_ehParameterChanged);
				}
			}
		}

		public int ConnectorId
		{
			get { return _ConnectorId; }
			set { _ConnectorId = value; }
		}

		public void Reload()
		{
			_bReloadActive = true;
			IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
			if (connector != null)
			{
				if (_controlgroups == null)
				{
					ControlGroupBase[] groups = null;
					if (connector.ModuleType == (int)ModuleType.EthIPSlave)
						groups = new ControlGroupBase[] { new EthernetIPTargetAddressCtrl(), new EthernetIPTargetBootPCtrl() };
					else if (connector.ModuleType == (int)ModuleType.DeviceNetSlave)
						groups = new ControlGroupBase[] { new DeviceNetTargetAddressCtrl() };
					if (groups != null)
					{
						_controlgroups = new IControlGroup[groups.Length];
						for (int i = 0; i < groups.Length; i++)
						{
							_pnTarget.Controls.Add(groups[i]);
							groups[i].OnSettingsChanged += new ControlGroupBase.SettingsChangedEvent(_ctrl_OnSettingsChanged);
							// Each group must also implement IControlGroup; otherwise this cast
							// throws.
							_controlgroups[i] = (IControlGroup)groups[i];
						}
					}
				}
				if (_controlgroups != null)
				{
					foreach (IControlGroup group in _controlgroups)
						group.LoadParameter(connector);
				}
			}
			_bReloadActive = false;
		}

		public void Save(bool bCommit)
		{
			if (bCommit && _bChanged)
			{
				_bChanged = false;
				IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, true);
				// The flag is already cleared, so a missing connector or group list drops the
				// pending change.
				if (connector == null || _controlgroups == null)
					return;
				foreach (IControlGroup group in _controlgroups)
					group.SaveParameter(connector);
			}
		}

		/// <summary>The page holds no positions of its own to select.</summary>
		public bool TrySelect(long nPosition, int nLength)
		{
			return false;
		}

		private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
		{
			_bReload = true;
		}

		private void _ctrl_OnSettingsChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
			{
				// The connector returned here is not used.
				ConnectorEditorFrame.GetConnector(ConnectorId, true);
				_bChanged = true;
			}
		}

		public bool IsHidden
		{
			get { return _bIsHidden; }
			set
			{
				_bIsHidden = value;
				// A flagged reload, whether flagged while hidden or while shown, runs only when
				// IsHidden is set to false; a visible page is not refreshed by a parameter change
				// alone.
				if (!_bIsHidden && _bReload)
				{
					_bReload = false;
					this.Reload();
				}
			}
		}
	}
}
