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
  /// The router Instance node is a kind of virtual interface. It used to administer the root router nodes.
  /// </summary>
  public class CmpRouterInstance : AbstractViewModel, IDataErrorInfo, ICheckError, IGatewayConfigInterface
  {
    private List<GatewayDefaultConfigSetting> _InterfaceSettings = null;
    /// <summary>
    /// Never assigned in this class, so InterfaceSettingsOnline returns null.
    /// </summary>
    private List<GatewayOnlineConfigSetting> _InterfaceSettingsOnline = null;
    /// <summary>
    /// A new GUID for each instance, so it differs between instances and between runs.
    /// </summary>
    private readonly Guid _guidAssociatedDriver = System.Guid.NewGuid();
    /// <summary>
    /// Stays -1 until InstanceNr is assigned.
    /// </summary>
    private int _instanceNr = -1;
    private string _Name = string.Empty;
    private IBlockDriverReference _MainNet = null;
    private int _NumSubnets = 0;
    /// <summary>
    /// Both timing values are held as text and are null until set. They are checked as UInt32 only
    /// when the indexer is queried.
    /// </summary>
    private string _InactivityTimeout = null;
    private string _AddressUpdateInterval = null;
    private List<IBlockDriverReference> _SubnetInterfaces = new List<IBlockDriverReference>();
    private string _lastError = string.Empty;

    #region IGatewayConfigInterface

    /// <summary>
    /// The "name" of the interface, returns the fixed name of the router instance
    /// </summary>
    public string HumanReadableName
    {
      get
      {
        // A fixed string that is not taken from the resources, unlike the name of CmpRouter.
        return "ROUTER_INSTANCE";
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
    /// This type has no extra settings
    /// </summary>
    /// <param name="data">the settings from the node</param>
    public void UpdateSetting(ConfigNodeData data)
    {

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
      // InterfaceSettingsAvailable is always empty here, so the loop never runs and nothing is
      // added.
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
        if (_InterfaceSettings == null)
        {
          // Stays empty, because this node defines no settings of its own.
          _InterfaceSettings = new List<GatewayDefaultConfigSetting>();
        }

        return _InterfaceSettings;
      }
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
        // Any other column clears it.
        switch (columnName)
        {
          case "InactivityTimeout":
            // The value is passed to Validator as it stands, including null before it is set.
            Validator.CheckNumber<UInt32>(this.InactivityTimeout, out _lastError);
            break;
          case "AddressUpdateInterval":
            Validator.CheckNumber<UInt32>(this.AddressUpdateInterval, out _lastError);
            break;
          default:
            _lastError = string.Empty;
            break;
        }

        return _lastError;
      }
    }
    #endregion
    #region ICheckError Members

    /// <summary>
    /// The real checks are located in the object but there must be an entry to mark this object as an object to check
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public bool CheckError(out string message)
    {
      // Always returns false with an empty message.
      message = String.Empty;
      return false;
    }

    #endregion
    #region Properties


    /// <summary>
    /// The numeric instance number. This property defines the instance.
    /// </summary>
    public int InstanceNr
    {
      get { return _instanceNr; }
      set { _instanceNr = value; }
    }

    /// <summary>
    /// Name of virtual node
    /// </summary>
    public string Name
    {
      get { return _Name; }
      set { _Name = value; NotifyPropertyChanged("Name"); }
    }


    /// <summary>
    /// The driver reference objet
    /// </summary>
    public IBlockDriverReference MainNet
    {
      get { return _MainNet; }
      set { _MainNet = value; NotifyPropertyChanged("MainNet"); }
    }

    /// <summary>
    /// The number of allowed subnets for mainnet
    /// </summary>
    public int NumSubnets
    {
      get { return _NumSubnets; }
      set { _NumSubnets = value; NotifyPropertyChanged("NumSubnets"); }
    }


    /// <summary>
    /// Time in seconds during which the main_net process is waiting for a reponse from a subnet
    /// </summary>
    public string InactivityTimeout
    {
      get { return _InactivityTimeout; }
      set { _InactivityTimeout = value; NotifyPropertyChanged("InactivityTimeout"); }
    }


    /// <summary>
    /// Maximum interval in seconds for address request at the subnet's main_gw
    /// </summary>
    public string AddressUpdateInterval
    {
      get { return _AddressUpdateInterval; }
      set { _AddressUpdateInterval = value; NotifyPropertyChanged("AddressUpdateInterval"); }
    }


    /// <summary>
    /// List of driver references
    /// </summary>
    public List<IBlockDriverReference> SubnetInterfaces
    {
      get
      {
        // Returns the live list, so additions made by callers change this object directly without
        // a change notification.
        return _SubnetInterfaces;
      }
      set
      {
        // Replaces the list reference without a change notification. A list obtained earlier from
        // the getter no longer belongs to this object.
        _SubnetInterfaces = value;
      }
    }

    #endregion

  }
}
