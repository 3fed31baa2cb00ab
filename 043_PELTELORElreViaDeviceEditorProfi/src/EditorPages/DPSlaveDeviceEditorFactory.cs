using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave.EditorPages
{
	/// <summary>
	/// Makes the editor of the DP slave device connector (ModuleTypeID.Device), whose page is the
	/// DP slave configuration page.
	/// </summary>
	[TypeGuid("{5C1C6C2E-0F43-4B8A-9D0B-43DA0B5A7C11}")]
	public class DPSlaveDeviceEditorFactory : IConnectorEditorFactory
	{
		public int GetMatch(IDeviceObject deviceObject, IConnector connector)
		{
			if (connector.ModuleType == ModuleTypeID.Device)
				return 100;
			return -1;
		}

		public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
		{
			if (connector.ModuleType == ModuleTypeID.Device)
				return new DPSlaveDeviceEditor();
			return null;
		}
	}

	/// <summary>
	/// The connector editor with the DP slave configuration page; the page registers at its first
	/// Reload and unregisters when it is disposed.
	/// </summary>
	public class DPSlaveDeviceEditor : AbstractDeviceEditor
	{
		private bool _bInit = false;
		private DPSlaveDeviceConfigPage _configPage = new DPSlaveDeviceConfigPage();

		public override bool HideGenericEditor
		{
			get { return true; }
		}

		public override void Reload()
		{
			try
			{
				if (!_bInit)
				{
					_configPage.register(this);
					_configPage.Disposed += delegate(object o, EventArgs a) { _configPage.unregister(); };
					_bInit = true;
				}
				_configPage.Reload();
			}
			catch (Exception e)
			{
				SystemInstances.Engine.MessageService.Information(e.ToString());
			}
		}

		public override void Save(bool bCommit)
		{
			if (bCommit)
			{
				try
				{
					_configPage.Save(bCommit);
				}
				catch (Exception e)
				{
					SystemInstances.Engine.MessageService.Information(e.ToString());
				}
			}
		}

		public override IEditorPage[] Pages
		{
			get { return new IEditorPage[] { _configPage }; }
		}

		protected override void OnParameterChanged(object sender, ParameterChangedEventArgs e)
		{
		}
	}
}
