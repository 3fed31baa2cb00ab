using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
  /// <summary>
  /// View model for the router's general settings. It describes the ROUTER options and validates
  /// MaxRouters.
  /// </summary>
  [TypeGuid("{D15E8D7B-CFC7-40D7-83DF-280F5D1A7A6B}")]
  public class CmpRouter : AbstractViewModel, IDataErrorInfo, IGatewayConfigInterface
  {
    private List<GatewayDefaultConfigSetting> _InterfaceSettings = null;

    /// <summary>
    /// A new GUID for each instance, so it differs between instances and between runs.
    /// </summary>
    private readonly Guid _guidAssociatedDriver = System.Guid.NewGuid();
    private int _NumRouters = 1;
    private bool _EnableParallelRouting = true;
    private string _MaxRouters = null;
    private string _lastError = string.Empty;

    #region IGatewayConfigInterface

    /// <summary>
    /// The "name" of the interface, returns a translated version of "ParamGeneralSettings"
    /// </summary>
    public string HumanReadableName
    {
      get
      {
        return global::PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig.Res.ParamGeneralSettings;
      }
    }

    /// <summary>
    /// Type of interface
    /// </summary>
    public GatewayConfigInterfaceType InterfaceType
    {
      get
      {
        return GatewayConfigInterfaceType.ROUTER;
      }
    }

    /// <summary>
    /// The guid defines the assocaited interface for special drivers
    /// </summary>
    public Guid AssociatedDriverGuid
    {
      get
      {
        return _guidAssociatedDriver;
      }
    }

    /// <summary>
    /// updates the specified settings from the configuration node
    /// </summary>
    /// <param name="data">the settings from the node</param>
    public void UpdateSetting(ConfigNodeData data)
    {
      // Null data, unknown keys and values that fail to parse are ignored, and the current value
      // is kept.
      if (data != null)
      {
        switch (data.ConfigString)
        {
          case "EnableParallelRouting":
            bool bvalue = false;
            // The offered option texts are matched first. bool.TryParse accepts "true" or "false"
            // in any letter case, but not "1" or "0".
            if (data.Setting == Strings.TRUE || data.Setting == Strings.FALSE)
            {
              EnableParallelRouting = data.Setting == Strings.TRUE;
            }
            else if (bool.TryParse(data.Setting, out bvalue))
            {
              EnableParallelRouting = bvalue;
            }
            break;
          case "NumRouters":
            int numRouters = 0;
            if (int.TryParse(data.Setting, out numRouters))
            {
              NumRouters = numRouters;
            }
            break;
          case "MaxRouters":
            int maxRouters = 0;
            if (int.TryParse(data.Setting, out maxRouters))
            {
              // The original text is kept once it parses as an int, because MaxRouters is a
              // string. The byte check happens only in the indexer below.
              MaxRouters = data.Setting;
            }
            break;
        }
      }
    }

    /// <summary>
    /// Adds a online configuration setting.
    /// The AssociatedInterface and ConfigString is compared to the vallues in InterfaceSettingsAvailable.
    /// If found the online setting is combined with the kown default setting.
    /// 
    /// The result is added to the list InterfaceSettingsOnline,
    /// the list contains all settings available in the online plc
    /// </summary>
    /// <param name="AssociatedInterface">Type of interface</param>
    /// <param name="ConfigString">Config key string</param>
    /// <param name="Value">config value</param>
    public void AddGatewayOnlineConfigSetting(GatewayConfigInterfaceType AssociatedInterface, string ConfigString, string Value)
    {
      // Only ROUTER settings are taken. Each default with a matching ConfigString adds one entry,
      // and calling again with the same key adds another.
      if (AssociatedInterface == GatewayConfigInterfaceType.ROUTER)
      {
        foreach (GatewayDefaultConfigSetting setting in InterfaceSettingsAvailable)
        {
          if (setting.ConfigString == ConfigString)
          {
            GatewayOnlineConfigSetting comboSetting = new GatewayOnlineConfigSetting(setting, AssociatedInterface, ConfigString, Value);
            _InterfaceSettingsOnline.Add(comboSetting);
          }
        }
      }
    }

    private List<GatewayOnlineConfigSetting> _InterfaceSettingsOnline = new List<GatewayOnlineConfigSetting>();

    /// <summary>
    /// the settings returned from the online configuration
    /// </summary>
    public List<GatewayOnlineConfigSetting> InterfaceSettingsOnline
    {
      get { return _InterfaceSettingsOnline; }
    }

    /// <summary>
    /// The available settings are all possible options from the driver description
    /// </summary>
    public List<GatewayDefaultConfigSetting> InterfaceSettingsAvailable
    {
      get
      {
        // Built on first access and cached. Every call returns the same list object, so changes
        // made by callers persist.
        if (_InterfaceSettings == null)
        {
          _InterfaceSettings = new List<GatewayDefaultConfigSetting>();
          List<String> list = new List<string>();
          list.Add(Strings.TRUE);
          list.Add(Strings.FALSE);
          GatewayDefaultConfigSetting newGeneral = new GatewayDefaultConfigSetting(GatewayConfigInterfaceType.ROUTER, GatewayConfigNodeEditorType.EditorEnum,
              Res.ParamEnableParallelRouting, "EnableParallelRouting", Strings.Docu_EnableParallelRouting,
              list, false, false);
          _InterfaceSettings.Add(newGeneral);

          // A new list is created for each setting, so the list handed to the previous setting is
          // never changed afterwards.
          list = new List<string>();
          list.Add("0");
          list.Add("10");
          list.Add("2");
          newGeneral = new GatewayDefaultConfigSetting(GatewayConfigInterfaceType.ROUTER, GatewayConfigNodeEditorType.EditorNumericalUpDown,
              Res.ParamNumRouters, "NumRouters", Strings.Docu_NumRouters,
              list, false, false);
          _InterfaceSettings.Add(newGeneral);

          list = new List<string>();
          list.Add("0");
          list.Add("10");
          list.Add("8");
          newGeneral = new GatewayDefaultConfigSetting(GatewayConfigInterfaceType.ROUTER, GatewayConfigNodeEditorType.EditorNumericalUpDown,
              Res.ParamMaxRouters, "MaxRouters", Strings.Docu_MaxRouters,
              list, false, true);
          _InterfaceSettings.Add(newGeneral);
        }

        return _InterfaceSettings;
      }
    }
    #endregion

    #region Properties

    /// <summary>
    /// Maps to settings "NumRouters"
    /// </summary>
    public int NumRouters
    {
      get { return _NumRouters; }
      set { _NumRouters = value; NotifyPropertyChanged("NumRouters"); }
    }

    /// <summary>
    /// Maps to settings "MaxRouters"
    /// </summary>
    public string MaxRouters
    {
      get { return _MaxRouters; }
      set { _MaxRouters = value; NotifyPropertyChanged("MaxRouters"); }
    }

    /// <summary>
    /// Maps to settings "EnableParallelRouting"
    /// </summary>
    public bool EnableParallelRouting
    {
      get { return _EnableParallelRouting; }
      set { _EnableParallelRouting = value; NotifyPropertyChanged("EnableParallelRouting"); }
    }
    #endregion
    #region IDataErrorInfo Members
    /// <summary>
    /// The last validation error, empty if none
    /// </summary>
    public string Error
    {
      get { return _lastError; }
    }

    /// <summary>
    /// Validates changes
    /// </summary>
    /// <param name="columnName">the searched column</param>
    /// <returns>error string, empty if not error</returns>
    public string this[string columnName]
    {
      get
      {
        // _lastError is overwritten on every call, so Error reflects only the last column queried.
        // Querying any other column clears it.
        switch (columnName)
        {
          case "MaxRouters":
            // The text is checked as byte, and Validator supplies the message.
            bool result = Validator.CheckNumber<byte>(this.MaxRouters, out _lastError);
            break;
          default:
            _lastError = string.Empty;
            break;
        }

        return _lastError;
      }
    }

    #endregion


  }
}
