/*
 * Connector editor that shows only the configuration page and hides the generic parameter editor.
 * The first Reload registers the page with this editor once, guarded by _bInit, and arranges for
 * unregister when the page is disposed; every Reload then reloads the page. Save forwards only
 * when bCommit is true. Exceptions from either are shown as information messages instead of
 * propagating.
 */
using System;

using System.Windows.Forms;


using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.EditorPages;
using PELTELOR.ElreVia.DeviceEditor.Util;

namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave
{
    public class ModbusSerialSlaveEditor : AbstractDeviceEditor
    {
        ConfigPage _configPage = new ConfigPage();
        bool _bInit = false;
        public ModbusSerialSlaveEditor()
        {
        }

        public override bool HideGenericEditor
        {
            get
            {
                return true;
            }
        }

        public override IEditorPage[] Pages
        {
            get
            {
                return new IEditorPage[] { _configPage };
            }
        }

        public override void Reload()
        {
            try
            {
                // register reads ConnectorEditorFrame and ConnectorId, so both have to be set
                // before the first Reload. A Save before that fails inside the page and ends in
                // the catch of Save.
                if (!_bInit)
                {
                    _configPage.register(this);
                    _configPage.Disposed += new EventHandler((object sender, EventArgs e) =>
                    {
                        _configPage.unregister(this);
                    });
                    _bInit = true;
                }
                _configPage.Reload();
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Information(ex.ToString());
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
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Information(ex.ToString());
                }
            }
        }

        protected override void OnParameterChanged(object sender, ParameterChangedEventArgs e)
        {
        }
    }

}
