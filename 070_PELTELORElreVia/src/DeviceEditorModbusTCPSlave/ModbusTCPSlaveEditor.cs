/*
 * Connector editor for the Modbus TCP slave with a single configuration page; it hides the generic
 * parameter editor and passes reload and save on to that page. On first reload it registers itself
 * with the page, and it unregisters when the page is disposed. Exceptions from reload or save are
 * shown as information messages instead of being propagated.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorModbusTCPSlave.EditorPages;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditor.Util;

namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave
{
  public class ModbusTCPSlaveEditor : AbstractDeviceEditor
  {
    private bool _bInit = false;
    private ConfigPage _configPage = new ConfigPage();

    #region overridden methods of AbstractDeviceEditor
    public override bool HideGenericEditor
    {
      get
      {
        return true;
      }
    }

    public override void Reload()
    {
      try
      {
        // _bInit stops the registration and the Disposed handler from being added again on every
        // reload.
        if (!_bInit)
        {
          _configPage.register(this);
          _configPage.Disposed += delegate(object o, EventArgs a)
          {
            _configPage.unregister(this);
          };

          _bInit = true;
        }

        _configPage.Reload();
      }
      catch (Exception e)
      {
        SystemInstances.Engine.MessageService.Information(e.ToString());
      }
    }

    /// <summary>
    /// Does nothing unless bCommit is true.
    /// </summary>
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
      get
      {
        return new IEditorPage[] { _configPage };
      }
    }
    #endregion

    protected override void OnParameterChanged(object sender, ParameterChangedEventArgs e)
    {
    }
  }
}
