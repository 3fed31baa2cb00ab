/*
 * Loads a gateway's router and block-driver setup over an online connection into in-memory lists,
 * lets the editor pages change it, and writes it back. Load connects, reads the router, its
 * instances, the COM, UDP, TCP and shared-memory drivers and the component list, then disconnects
 * in a finally block. It links routers to drivers through DriverEvent: each driver reference
 * subscribes, and Create, Update and Delete events bind, rename or unbind references. The driver
 * counts saved at load time are the upper bounds Save uses to delete gateway entries past the
 * current lists. Load must run before the create, delete and Save methods, because the lists stay
 * null until then.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
  public class GatewayController
  {
    /// <summary>
    /// Built in Load from the online device; GetConfigItemForConfigNode wraps it in ConfigComponent
    /// objects to reach gateway settings.
    /// </summary>
    ConfigHandler _configHandler;
    IOnlineDevice5 _gwOnline;
    /// <summary>
    /// Component keys in gateway order; position k in this list matches gateway entry k + 1 in
    /// AdjustComponentEntries.
    /// </summary>
    List<String> _components = new List<String>();
    List<ICmpBlkDrv> drivers = new List<ICmpBlkDrv>();

    BlockDriverPage _driverPage;
    /// <summary>
    /// Used as the owner window of the driver selection dialogs.
    /// </summary>
    RouterPage _routerPage;
    
    #region Get Data from Gateway

    GatewayData _gatewayData;

    CmpRouter _cmpRouter;
    /// <summary>
    /// Router instances loaded from the gateway plus any created in the editor; SaveRouters sorts
    /// this list before writing.
    /// </summary>
    List<CmpRouterInstance> _routers;

    List<ComPortDrv> _comPorts;
    List<UdpDrv> _udpDrivers;
    List<TcpDrv> _tcpDrivers;
    List<ShmDrv> _shmDrivers;

    /// <summary>
    /// Driver counts as read by Load; Save deletes gateway indices from the current list length up
    /// to these values. For example, 3 loaded COM ports of which one was deleted: Save writes
    /// indices 0 and 1 and deletes index 2.
    /// </summary>
    int _numComPorts;
    int _numUdpDrivers;
    int _numShmDrivers;
    int _numTcpDrivers;

    /// <summary>
    /// Finds a local interface address matching the gateway's TCP/IP driver parameter, resolves a
    /// device address for it, and returns the online device for the gateway's name; returns null
    /// when nothing matches or anything throws.
    /// </summary>
    internal static IOnlineDevice5 GetOnlineGateway(IGateway gateway, IPAddress ipaddress, ushort usConfigurationPort)
    {
      IDeviceAddress addr;

      // Any exception here, including one from the address scan, ends in the empty catch and the
      // null return.
      try
      {
        // Default value of the configuration port
        if (usConfigurationPort == 0)
          usConfigurationPort = 11743;

        // Fill in the gateway adress structure
        addr = gateway.Driver.CreateDeviceAddress();

        // Stays null when the parameter is missing or unparsable; then the first usable address of
        // any running interface matches.
        IPAddress driverip = null;
        try
        {
          // Determine the IP address from the TCP/IP driver  
          String addressString = gateway.DriverParameters[0] as String;

          // Only allow local loopback device if explicitly configured
          if (addressString != "localhost")
            driverip = IPAddress.Parse(addressString);
          else
            driverip = System.Net.IPAddress.Loopback;
        }
        catch { }      

        // Holds the mask of the address under test; the all-zero mask marks the default network,
        // which is skipped.
        byte[] subnetMask = new byte[4];

        // The default network is one with subnet mask 0.0.0.0
        String deviceAddress = "0001"; // 0001 means "Default Network"

        // Search for the node containing the IP address in question
        NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

        // Loop through all network interfaces
        foreach (NetworkInterface networkInterface in networkInterfaces)
        {
          // Ignore interfaces that are down
          if (networkInterface.OperationalStatus != OperationalStatus.Up)
            continue;

          // Loopback interface has a different "default network" address
          if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
            if (Object.Equals(driverip, IPAddress.Loopback))
              addr.SetAddress(deviceAddress.ToUpperInvariant());

          UnicastIPAddressInformationCollection addresses = networkInterface.GetIPProperties().UnicastAddresses;

          // Loop over all IP addresses of this network interface
          if (addresses.Count > 0)
          {
            // The method returns on the first address that passes the checks, so interface order
            // decides which one is used when driverip is null.
            foreach (UnicastIPAddressInformation unicastIPAddressInformation in addresses)
            {
              // A null driverip matches every address, and a given IP only the same local address.
              if (driverip == null || driverip.Equals(unicastIPAddressInformation.Address))
              {
                if (unicastIPAddressInformation.IPv4Mask != null)
                {
                  // Addresses without an IPv4 mask skip this check and are accepted as they are.
                  subnetMask = unicastIPAddressInformation.IPv4Mask.GetAddressBytes();

                  // Ignore "default network" ( subnet mask 0.0.0.0 )
                  if (subnetMask[0] == 0 && subnetMask[1] == 0 && subnetMask[2] == 0 && subnetMask[3] == 0)
                    continue;
                }

                // Address found

                // If we are able to use the CommPageHelper
                CommunicationPage comPage = CommPageHelper.GetComPage();
                // With a communication page the gateway is found by a synchronous scan; without
                // one, DeviceAddressHandler computes the address.
                if (comPage != null)
                {
                  // Skip if a scan is already in progress
                  if (comPage.IsScanInProgress(null))
                    continue;

                  // Describes a TCP/IP node on the default network at the matched local address
                  // and the configuration port.
                  NodeResolverInfo nodeResolverInfo = new NodeResolverInfo(unicastIPAddressInformation.Address, usConfigurationPort, BlockDriverType.TcpIp, BlockDriverFlags.DefaultNetwork, "", null, false);

                  // The scanned address replaces the one created from the gateway driver above.
                  addr = comPage.ScanForGatewayByIpAddressSyncronously(nodeResolverInfo);

                  return SystemInstances.OnlineMgr.CreateOnlineDevice(gateway.Name, addr) as IOnlineDevice5;
                }

                // Otherwise use the DeviceAddress helper

                DeviceAddressHandler deviceAddressHandler = new DeviceAddressHandler();

                // Same inputs as the scan path: local address, configuration port, TCP/IP and
                // default-network flag.
                addr = deviceAddressHandler.GetDeviceAddressForIPAddress(unicastIPAddressInformation.Address, usConfigurationPort, gateway, BlockDriverType.TcpIp, BlockDriverFlags.DefaultNetwork);

                return SystemInstances.OnlineMgr.CreateOnlineDevice(gateway.Name, addr) as IOnlineDevice5;
              }
            }
          }
        }
      }
      catch
      {
      }

      // Reached when no interface address matched, when every match was skipped, or after an
      // exception.
      return null;
    }

    // Converts a given byte array to a UINT, most significant byte first
    private static uint ConvertIPtoUINT(byte[] byIP)
    {
      uint ip = 0;
      for (int i = 0; i < 4; ++i)
      {
        // Byte 3 - i goes to bits i*8, so index 0 ends up highest. Example: {192,168,0,1} gives
        // 192<<24 + 168<<16 + 0<<8 + 1 = 0xC0A80001. The array needs at least four bytes.
        ip += ((uint)byIP[3 - i]) << (i * 8);
      }

      return ip;
    }

    /// <summary>
    /// Replaces all controller state from the gateway and returns true on success; a failed
    /// connection throws instead of returning false, after the finally block disconnects.
    /// </summary>
    public bool Load(IOnlineDevice5 gwOnline)
    {
      bool bRetVal = false;

      _gwOnline = gwOnline;
      _configHandler = new ConfigHandler(gwOnline);
      // The router list, driver lists and components all come through this one GatewayData object,
      // which Save reuses.
      _gatewayData = new GatewayData(gwOnline);

      try
      {
        _gwOnline.Connect();

        if (_gwOnline.IsConnected)
        {
          // Open gateway to get items
          _cmpRouter = _gatewayData.LoadRouter();
          // The instance count stored in the router entry decides how many instances are read.
          _routers = _gatewayData.LoadRouterInstances(_cmpRouter.NumRouters);
          _comPorts = _gatewayData.LoadSimpleComPorts();
          _numComPorts = _comPorts.Count;
          _udpDrivers = _gatewayData.LoadUdpDrivers();
          _numUdpDrivers = _udpDrivers.Count;
          _tcpDrivers = _gatewayData.LoadTcpDrivers();
          _numTcpDrivers = _tcpDrivers.Count;
          _shmDrivers = _gatewayData.LoadShmDrivers();
          _numShmDrivers = _shmDrivers.Count;
          _components = _gatewayData.LoadComponents();

          // Becomes true once a shared-memory driver with the default name exists, so at most one
          // default driver is added.
          bool isShmDefined = false;

          // If no shared memory driver is defined but a router uses it, create a default one
          foreach (ICmpBlkDrv driver in _shmDrivers)
          {
            if (driver.Name == DefaultDrivers.SharedMemory)
              isShmDefined = true;
          }

          foreach (CmpRouterInstance router in _routers)
          {
            foreach (IBlockDriverReference driverRef in router.SubnetInterfaces)
            {
              // Checked for every subnet reference of every router; the first reference to the
              // default name creates the driver, and the flag blocks more inserts.
              if (driverRef.Name == DefaultDrivers.SharedMemory && !isShmDefined)
              {
                // Create ShmDrv driver
                ShmDrv instance = new ShmDrv();
                instance.Name = DefaultDrivers.SharedMemory;
                // Inserted at index 0, so SaveShmDrivers writes it as the first shared-memory
                // instance.
                _shmDrivers.Insert(0, instance);
                isShmDefined = true;
              }
            }
          }

          // Link up drivers to routers

          foreach (CmpRouterInstance router in _routers)
          {
            // Subscriptions must come before the AddDriver calls below: AddDriver raises Create
            // events, and a reference loaded with only a name binds to the driver whose name
            // matches.
            if (router.MainNet != null)
              DriverEvent += new DriverEventHandler(router.MainNet.DriverChanged);

            foreach (IBlockDriverReference dref in router.SubnetInterfaces)
              DriverEvent += new DriverEventHandler(dref.DriverChanged);
          }

          // Each AddDriver sets the driver's manager and raises a Create event for the references
          // subscribed above.
          foreach (ICmpBlkDrv driver in _comPorts )
            AddDriver(driver);

          foreach (ICmpBlkDrv driver in _udpDrivers)
            AddDriver(driver);

          foreach (ICmpBlkDrv driver in _tcpDrivers)
            AddDriver(driver);

          foreach (ICmpBlkDrv driver in _shmDrivers)
            AddDriver(driver);

          bRetVal = true;
        }
        else
          throw new Exception("Connecting to Gateway failed !");
      }
      finally
      {
        // Runs after success and failure alike; errors from Disconnect are swallowed so they don't
        // hide the result or the first exception.
        try
        {
          if (_gwOnline != null && _gwOnline.IsConnected)
            _gwOnline.Disconnect();
        }
        catch { }
      }

      return bRetVal;
    }

    internal CmpRouter OnlineRouter
    {
      get { return _cmpRouter; }
    }

    /// <summary>
    /// Matches a router whose main-net driver has the given associated GUID. The driver must
    /// implement IGatewayConfigInterface, otherwise the cast throws.
    /// </summary>
    internal CmpRouterInstance FindRouterInstance(Guid routerInstanceGuid)
    {
      foreach ( CmpRouterInstance routerInstance in _routers)
        if (routerInstance.MainNet != null && routerInstance.MainNet.Driver != null
          && ((IGatewayConfigInterface)routerInstance.MainNet.Driver).AssociatedDriverGuid == routerInstanceGuid)
          return routerInstance;

      return null;
    }

    internal List<CmpRouterInstance> OnlineRouterInstances
    {
      get { return _routers; }
    }

    /// <summary>
    /// Searches the list for the given interface type and returns the first driver with that
    /// associated GUID; other types, and no match, give null.
    /// </summary>
    internal IGatewayConfigInterface FindConfigInterface(GatewayConfigInterfaceType type, Guid guidAssociatedDriver)
    {
      switch (type)
      {
      case GatewayConfigInterfaceType.NONE:
        return null;
      case GatewayConfigInterfaceType.SERIAL_PORT:
        foreach (ComPortDrv comPort in _comPorts)
          if (comPort.AssociatedDriverGuid == guidAssociatedDriver)
            return comPort;
        break;
      case GatewayConfigInterfaceType.UDP:
        foreach (UdpDrv udp in _udpDrivers)
          if (udp.AssociatedDriverGuid == guidAssociatedDriver)
            return udp;
        break;
      case GatewayConfigInterfaceType.SHARED_MEMORY:
        foreach (ShmDrv shm in _shmDrivers)
          if (shm.AssociatedDriverGuid == guidAssociatedDriver)
            return shm;
        break;
      case GatewayConfigInterfaceType.TCP:
        foreach (TcpDrv tcp in _tcpDrivers)
          if (tcp.AssociatedDriverGuid == guidAssociatedDriver)
            return tcp;
        break;
      }

      return null;
    }

    internal GatewayData OnlineGatewayData
    {
      get { return _gatewayData; }
    }

    public BlockDriverPage DriverPage
    {
      get { return _driverPage; }
      set { _driverPage = value; }
    }

    public RouterPage RouterPage
    {
      get { return _routerPage; }
      set { _routerPage = value; }
    }
    #endregion


    #region "Interface"
    public GatewayController()
    {
    }

    public bool Initialize(GatewayNetworkNode gatewayNetworkNode)
    {
      return true;
    }

    private bool _bIsInitialized;
    public bool IsInitialized
    {
      get { return this._bIsInitialized; }
    }

    /// <summary>
    /// Naming uses the count plus one, so with 2 ports the format gets 3. InstanceNr -1 marks the
    /// port as new for SaveComPorts. The Create event goes out before the port joins the list.
    /// </summary>
    internal ComPortDrv CreateComPort()
    {
      ComPortDrv comPort = new ComPortDrv();
      String name = String.Format(Res.DefaultComPortName, _comPorts.Count + 1);
      comPort.Name = name;
      comPort.InstanceNr = -1;

      AddDriver(comPort);

      _comPorts.Add(comPort);

      return comPort;
    }

    /// <summary>
    /// The Delete event is raised only if the port was in the list, so references bound to it drop
    /// their Driver.
    /// </summary>
    public bool DeleteComPort(ComPortDrv comPort)
    {
      if (_comPorts.Remove(comPort))
      {
        RemoveDriver(comPort);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Named like COM ports, from the UDP list count plus one.
    /// </summary>
    internal UdpDrv CreateUdpDriver()
    {
      UdpDrv udpDrv = new UdpDrv();
      udpDrv.Name = String.Format(Res.DefaultUdpDriverName, _udpDrivers.Count + 1);

      AddDriver(udpDrv);

      _udpDrivers.Add(udpDrv);

      return udpDrv;
    }
    internal TcpDrv CreateTcpDriver()
    {
      TcpDrv tcpDrv = new TcpDrv();
      tcpDrv.Name = String.Format(Res.DefaultTcpDriverName, _tcpDrivers.Count + 1);

      AddDriver(tcpDrv);

      _tcpDrivers.Add(tcpDrv);

      return tcpDrv;
    }

    /// <summary>
    /// Delete returns false and raises nothing for a driver not in the list; the TCP and
    /// shared-memory delete methods follow the same rule.
    /// </summary>
    internal bool DeleteUdpDriver(UdpDrv udpDriver)
    {
      if (_udpDrivers.Remove(udpDriver))
      {
        RemoveDriver(udpDriver);
        return true;
      }

      return false;
    }

    internal bool DeleteTcpDriver(TcpDrv tcpDriver)
    {
      if (_tcpDrivers.Remove(tcpDriver))
      {
        RemoveDriver(tcpDriver);
        return true;
      }

      return false;
    }

    public bool DeleteShmDriver(ShmDrv shmDriver)
    {
      if (_shmDrivers.Remove(shmDriver))
      {
        RemoveDriver(shmDriver);
        return true;
      }

      return false;
    }

    /// <summary>
    /// The name argument is the current count, without the plus one the other types use: with one
    /// existing driver it is 1.
    /// </summary>
    internal ShmDrv CreateShmDriver()
    {
      ShmDrv shmDriver = new ShmDrv();
      shmDriver.Name = String.Format(Res.DefaultShmDriverName, _shmDrivers.Count);

      AddDriver(shmDriver);

      _shmDrivers.Add(shmDriver);

      return shmDriver;
    }

    /// <summary>
    /// Only serial, UDP, shared-memory and TCP create a driver; every other type returns null.
    /// </summary>
    internal ICmpBlkDrv CreateDriver(GatewayConfigInterfaceType drivertype)
    {
      switch (drivertype)
      {
      case GatewayConfigInterfaceType.NONE:
        return null;
      case GatewayConfigInterfaceType.SERIAL_PORT:
        return CreateComPort();
      case GatewayConfigInterfaceType.UDP:
        return CreateUdpDriver();
      case GatewayConfigInterfaceType.SHARED_MEMORY:
        return CreateShmDriver();
      case GatewayConfigInterfaceType.CAN_CLIENT:
        return null;
      case GatewayConfigInterfaceType.CAN_SERVER:
        return null;
      case GatewayConfigInterfaceType.DIRECT_CALL:
        return null;
      case GatewayConfigInterfaceType.TCP:
        return CreateTcpDriver();
      case GatewayConfigInterfaceType.USB:
        return null;
      case GatewayConfigInterfaceType.ROUTER:
        return null;
      case GatewayConfigInterfaceType.ROUTER_INSTANCE:
        return null;
      }

      return null;
    }

    #region Driver References

    /// <summary>
    /// Adds the reference as given; it is subscribed to DriverEvent only if it was made by
    /// CreateDriverRef.
    /// </summary>
    public void AddSubnet(CmpRouterInstance cmpRouterInstance, IBlockDriverReference dref )
    {
      cmpRouterInstance.SubnetInterfaces.Add(dref);
    }

    /// <summary>
    /// Removes subnet driver from router
    /// </summary>
    /// <param name="cmpRouterInstance"></param>
    /// <param name="dref"></param>
    /// <returns></returns>
    public bool RemoveSubnet(CmpRouterInstance cmpRouterInstance, IBlockDriverReference dref)
    {
      // Unsubscribes before removal so the dropped reference stops getting driver events even if
      // it isn't in this router.
      RemoveDriverRef(dref);

      return cmpRouterInstance.SubnetInterfaces.Remove(dref);
    }

    /// <summary>
    /// Offers the COM, UDP and shared-memory lists; on OK with a selection a subscribed reference
    /// is added as a subnet, and on cancel or no selection the router is unchanged and null is
    /// returned.
    /// </summary>
    public IBlockDriverReference AssignSubnetDriver(CmpRouterInstance cmpRouterInstance)
    {
      using (SelectDriverForm dlg = new SelectDriverForm())
      {
      dlg.DriverManager = this;
      dlg.DisplayDrivers(_comPorts, _udpDrivers, _shmDrivers);

      if (dlg.ShowDialog(_routerPage) == DialogResult.OK)
      {
        ICmpBlkDrv driver = dlg.SelectedDriver;
        if (driver != null)
        {
          IBlockDriverReference dref = CreateDriverRef(driver);
          cmpRouterInstance.SubnetInterfaces.Add(dref);

          return dref;
        }
      }
      }

      return null;
    }

    /// <summary>
    /// On OK with a selection, MainNet gets a new subscribed reference that is also returned; on
    /// cancel MainNet keeps its value and null is returned.
    /// </summary>
    public IBlockDriverReference ChangeMainNetDriver(CmpRouterInstance cmpRouterInstance)
    {
      using (SelectDriverForm dlg = new SelectDriverForm())
      {
      dlg.DriverManager = this;
      dlg.DisplayDrivers(_comPorts, _udpDrivers, _shmDrivers);

      if (dlg.ShowDialog(_routerPage) == DialogResult.OK)
      {
        ICmpBlkDrv driver = dlg.SelectedDriver;
        if (driver != null)
        {
          cmpRouterInstance.MainNet = CreateDriverRef(driver);

          return cmpRouterInstance.MainNet;
        }
      }
      }

      return null;
    }
    #endregion

    /// <summary>
    /// Dispatches on runtime type with IsAssignableFrom, so subclasses match too; the first
    /// matching branch wins, and other driver types are ignored.
    /// </summary>
    public void DeleteDriver(ICmpBlkDrv driver)
    {
      if (typeof(ComPortDrv).IsAssignableFrom(driver.GetType()))
      {
        DeleteComPort((ComPortDrv)driver);
        return;
      }
      else if (typeof(UdpDrv).IsAssignableFrom(driver.GetType()))
      {
        DeleteUdpDriver((UdpDrv)driver);
        return;
      }
      else if (typeof(TcpDrv).IsAssignableFrom(driver.GetType()))
      {
        DeleteTcpDriver((TcpDrv)driver);
        return;
      }
      else if (typeof(ShmDrv).IsAssignableFrom(driver.GetType()))
      {
        DeleteShmDriver((ShmDrv)driver);
        return;
      }
    }

    /// <summary>
    /// Unsubscribes the main-net reference before clearing it; with no main net it does nothing.
    /// </summary>
    public void RemoveMainNetDriverRef(CmpRouterInstance cmpRouterInstance)
    {
      if (cmpRouterInstance.MainNet != null)
      {
        RemoveDriverRef(cmpRouterInstance.MainNet);

        cmpRouterInstance.MainNet = null;
      }
    }

    #region Consistency checks

    /// <summary>
    /// The ASCII check runs first and sets the message. Then all four lists are searched for
    /// another object with the same name, and the reserved-name check outranks a duplicate. Success
    /// returns true with an empty message.
    /// </summary>
    public bool CheckDriverName(ICmpBlkDrv driver, out string message)
    {
      if (!Validator.CheckASCII(driver.Name, out message))
        return false;

      String name = driver.Name;

      bool foundDuplicate = false;
      foreach (ComPortDrv thatDriver in _comPorts)
        if (thatDriver.Name == name && thatDriver != driver) foundDuplicate = true;

      foreach (UdpDrv thatDriver in _udpDrivers)
        if (thatDriver.Name == name && thatDriver != driver) foundDuplicate = true;

      foreach (TcpDrv thatDriver in _tcpDrivers)
        if (thatDriver.Name == name && thatDriver != driver) foundDuplicate = true;

      foreach (ShmDrv thatDriver in _shmDrivers)
        if (thatDriver.Name == name && thatDriver != driver) foundDuplicate = true;

      // Only the EtherX default driver may carry the EtherX name; any other driver with that name
      // gets the reserved-name error.
      if (driver != DefaultDrivers.EtherXDriver && DefaultDrivers.EtherX.CompareTo(name) == 0)
      {
        message = Res.ErrorReservedName;
        return false;
      }

      message = foundDuplicate ? Res.ErrorDuplicateName : String.Empty;
      return !foundDuplicate;
    }


    /// <summary>
    /// Returns true when an error exists. The || chain stops at the first list reporting one, so
    /// the message comes from that list, and later lists aren't checked.
    /// </summary>
    public bool CheckErrors(out String errorMessage)
    {
      bool bHasErrors = CheckErrors<ComPortDrv>(_comPorts, out errorMessage)
        || CheckErrors<UdpDrv>(_udpDrivers, out errorMessage)
        || CheckErrors<TcpDrv>(_tcpDrivers, out errorMessage)
        || CheckErrors<ShmDrv>(_shmDrivers, out errorMessage);

      return bHasErrors;
    }

    /// <summary>
    /// Returns a boolean flag indicating if one of the driver instances has an error value. In that case the errorMessage string will be filled
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="errorCheckers"></param>
    /// <param name="errorMessage"></param>
    /// <returns></returns>
    public bool CheckErrors<T>(List<T> errorCheckers, out String errorMessage) where T : ICheckError
    {
      // Stops at the first checker that reports an error and keeps its message.
      foreach (T checker in errorCheckers)
      {
        ICheckError servant = checker;
        if (servant.CheckError(out errorMessage))
        {
          return true;
        }
      }

      errorMessage = String.Empty;
      return false;
    }

    /// <summary>
    /// Compares driver objects by reference; each router's main net is checked before its subnets,
    /// and the first router found is returned.
    /// </summary>
    public CmpRouterInstance FindDriverAssignedToRouter(ICmpBlkDrv driver)
    {
      foreach (CmpRouterInstance router in _routers)
      {
        if (router.MainNet!= null && router.MainNet.Driver == driver)
          return router;

        foreach (IBlockDriverReference dref in router.SubnetInterfaces)
          if (dref.Driver == driver)
            return router;
      }

      return null;
    }
    #endregion

    #region Routers handling

    /// <summary>
    /// Only removes it from the list; the gateway entry goes on the next Save, because SaveRouters
    /// deletes indices past the new count.
    /// </summary>
    public bool DeleteRouterInstance(CmpRouterInstance router)
    {
      return _routers.Remove(router);
    }

    public CmpRouterInstance CreateRouterInstance()
    {
      CmpRouterInstance sharedRouter = new CmpRouterInstance();
      // Named from count plus one; InstanceNr -1 marks it as new, like new COM ports.
      sharedRouter.Name = String.Format(Res.DefaultRouterName, _routers.Count + 1);
      sharedRouter.InstanceNr = -1;

      _routers.Add(sharedRouter);

      return sharedRouter;
    }
    #endregion

    #region Save Data to Gateway

    /// <summary>
    /// Drivers are written before routers. NumRouters is updated only after SaveRouters, which
    /// needs the old value to delete surplus entries. Example: 4 routers before and 3 now deletes
    /// index 3, then NumRouters becomes 3. Returns false without an online device; a failed
    /// connection throws.
    /// </summary>
    public bool Save()
    {
      if (_gwOnline == null)
        return false;

      bool bRetVal = false;
      try
      {
        if (!_gwOnline.IsConnected)
          _gwOnline.Connect();

        if (_gwOnline.IsConnected)
        {
          SaveComPorts();
          SaveUdpDrivers();
          SaveTcpDrivers();
          SaveShmDrivers();

          SaveRouters();

          _cmpRouter.NumRouters = _routers.Count;
          _gatewayData.UpdateRouter(_cmpRouter);
          bRetVal = true;
        }
        else
          throw new Exception("Connecting to Gateway failed !");
      }
      finally
      {
        try
        {
          if (_gwOnline != null && _gwOnline.IsConnected)
            _gwOnline.Disconnect();
        }
        catch { }
      }

      return bRetVal;
    }

    /// <summary>
    /// Each driver component key is kept present while its list has drivers and taken out when the
    /// list is empty.
    /// </summary>
    private void AdjustComponentEntries()
    {
      AdjustComponentEntries("CmpBlkDrvCom", _comPorts.Count > 0);
      AdjustComponentEntries("CmpBlkDrvUdp", _udpDrivers.Count > 0);
      AdjustComponentEntries("CmpBlkDrvTcp", _tcpDrivers.Count > 0);
      AdjustComponentEntries("CmpBlkDrvShm", _shmDrivers.Count > 0);
    }

    /// <summary>
    /// Gateway component entries are numbered from 1, so a new key goes to Count + 1. A removed key
    /// is replaced by the last entry, and the last slot is deleted. Example: [A,B,C,D] without B
    /// writes D at entry 2, deletes entry 4 and leaves [A,D,C].
    /// </summary>
    private void AdjustComponentEntries(String componentKey, bool isRequired)
    {
      if (!_components.Contains(componentKey))
      {
        if (isRequired)
        {
          int insertIndex = _components.Count + 1;
          _gatewayData.UpdateComponent(insertIndex, componentKey);
          _components.Add(componentKey);
        }
      }
      else
        if (!isRequired)
        {
          // The component was there but it is no longer required
          int compIndex = _components.IndexOf(componentKey);
          String lastValue = _components[_components.Count - 1];

          _gatewayData.UpdateComponent(compIndex + 1, lastValue);
          _gatewayData.DeleteComponent(_components.Count);
          _components[compIndex] = _components[_components.Count - 1];
          _components.RemoveAt(_components.Count - 1);
        }
     }


    /// <summary>
    /// Ports go to consecutive indices from 0 in list order. For a new port (InstanceNr -1), the
    /// legacy instance is deleted after the port is written.
    /// </summary>
    private void SaveComPorts()
    {
      int iComPort =0;
      foreach (ComPortDrv comPort in _comPorts)
      {
        _gatewayData.UpdateComPortInstance(iComPort, comPort);
        iComPort++;

        if ( comPort.InstanceNr == -1 )
          _gatewayData.DeleteLegacyComPortInstance();
      }

      // Delete ports no longer in use
      for (int i = iComPort; i < _numComPorts; i++)
        _gatewayData.DeleteComPortInstance(i);
    }

    /// <summary>
    /// The EtherX default driver isn't written and uses no index: [EtherX, u1] writes u1 at index
    /// 0, and the delete loop starts at the count of drivers written.
    /// </summary>
    private void SaveUdpDrivers()
    {
      int iDriver = 0;
      foreach (UdpDrv driver in _udpDrivers)
      {
        // Do not save the "itf" driver. It is handled as a special case by the runtime
        if (driver != DefaultDrivers.EtherXDriver)
        {
          _gatewayData.UpdateUdpDriverInstance(iDriver, driver);
          iDriver++;
        }
      }

      // Delete ports no longer in use
      for (int i = iDriver; i < _numUdpDrivers; i++)
        _gatewayData.DeleteUdpDriverInstance(i);
    }

    private void SaveTcpDrivers()
    {
      int iDriver = 0;
      foreach (TcpDrv driver in _tcpDrivers)
      {
        _gatewayData.UpdateTcpDriverInstance(iDriver, driver);
        iDriver++;
      }

      // Delete ports no longer in use
      for (int i = iDriver; i < _numTcpDrivers; i++)
        _gatewayData.DeleteTcpDriverInstance(i);
    }

    private void SaveShmDrivers()
    {
      int iDriver = 0;
      foreach (ShmDrv driver in _shmDrivers)
      {
        _gatewayData.UpdateShmDriverInstance(iDriver, driver);
        iDriver++;
      }

      // Delete ports no longer in use
      for (int i = iDriver; i < _numShmDrivers; i++)
        _gatewayData.DeleteShmDriverInstance(i);
    }

    /// <summary>
    /// Sorting with the instance-number comparer fixes the order, and each router's position in it
    /// becomes its gateway index.
    /// </summary>
    private void SaveRouters()
    {
      int iRouterIndex = 0;

      _routers.Sort(RouterInstanceNumberComparer.SINGLETON);

      foreach (CmpRouterInstance router in _routers)
      {
        int iRouterSubnet = 0;
        _gatewayData.UpdateRouterInstance(iRouterIndex, router);

        // Subnets are stored by name at consecutive positions, so the order in SubnetInterfaces is
        // the saved order.
        foreach (IBlockDriverReference dref in router.SubnetInterfaces)
        {
          _gatewayData.AddSubnetToRouter(iRouterIndex, iRouterSubnet, dref.Name);

          iRouterSubnet++;
        }

        // Removes subnet slots from the new count up to the router's stored NumSubnets. Example: 3
        // stored and 1 written removes slots 1 and 2.
        for (int i = iRouterSubnet; i < router.NumSubnets; i++)
          _gatewayData.RemoveSubnetFromRouter(iRouterIndex, i);

        _gatewayData.UpdateSubnetCounter(iRouterIndex, router.SubnetInterfaces.Count);
        iRouterIndex++;
      }

      // _cmpRouter.NumRouters still holds the count from before this save, since Save updates it
      // only after this method returns.
      for (int i = iRouterIndex; i < _cmpRouter.NumRouters; i++)
        _gatewayData.DeleteRouterInstance(i);

      // Update counter per se
      _gatewayData.UpdateRouterCounter(iRouterIndex);
    }

    #endregion

    #region Driver Events

    /// <summary>
    /// The new reference starts bound to the driver and subscribed, so later Update and Delete
    /// events for that driver reach it.
    /// </summary>
    public IBlockDriverReference CreateDriverRef(ICmpBlkDrv driver)
    {
      BlockDriverReference dref = new BlockDriverReference(driver.Name);
      dref.Driver = driver;

      DriverEvent += new DriverEventHandler(dref.DriverChanged);

      return dref;
    }

    public void RemoveDriverRef(IBlockDriverReference dref)
    {
      // A new delegate for the same target and method equals the one added in CreateDriverRef, so
      // this unsubscribes it.
      DriverEvent -= new DriverEventHandler(dref.DriverChanged);
    }

    public delegate void DriverEventHandler(object sender, DriverEventArgs args);
    public event DriverEventHandler DriverEvent;

    /// <summary>
    /// Sets the driver's manager to this controller, then raises Create so unbound references with
    /// the same name bind to it.
    /// </summary>
    private void AddDriver(ICmpBlkDrv driver)
    {
      driver.DriverManager = this;

      if (DriverEvent != null)
        DriverEvent(this, new DriverEventArgs(driver, DriverEventType.Create));
    }

    /// <summary>
    /// Raises Delete so references bound to this driver set their Driver to null.
    /// </summary>
    private void RemoveDriver(ICmpBlkDrv driver)
    {
      driver.DriverManager = this;

      if (DriverEvent != null)
        DriverEvent(this, new DriverEventArgs(driver, DriverEventType.Delete));
    }

    #endregion

    #endregion
        #region Config tree handling
        /// <summary>
        /// Only Setting nodes that have a parent, with an online device present, are handled. The
        /// node's driver is found and located in its list, the index picks the gateway config item,
        /// and node.ConfigString is passed to the driver's UpdateSetting. Exceptions are swallowed,
        /// and an item assigned before the throw is still returned.
        /// </summary>
        private ConfigItem GetConfigItemForConfigNode(ConfigNode node)
        {
            ConfigItem configItem = null;

            if (node != null && node.Parent != null)
                if (node.ConfigType == ConfigNodeType.Setting && _gwOnline != null)
                {
                    try
                    {
                        String componentName = Helper.GetComponentName(node.InterfaceType);
                        ICmpBlkDrv driver = FindConfigInterface(node.InterfaceType, node.AssociatedDriverGuid) as ICmpBlkDrv;

                        // It is impossible to remove a *driver* instance from the config tree.
                        if (driver != null)
                        {
                            switch (node.InterfaceType)
                            {
                                case GatewayConfigInterfaceType.NONE:
                                    break;
                                case GatewayConfigInterfaceType.SERIAL_PORT:
                                    for (int i = 0; i < _comPorts.Count; i++)
                                    {
                                        if (_comPorts[i] == (ComPortDrv)driver)
                                        {
                                            ConfigComponent configComponent = new ConfigComponent(_configHandler, componentName);
                                            // The driver's position i in the COM list selects the
                                            // i-th Com child in the component.
                                            configItem = configComponent["Com"][i];
                                            ConfigNodeData data = new ConfigNodeData(GatewayConfigInterfaceType.SERIAL_PORT, ConfigNodeType.Setting, GatewayConfigNodeEditorType.EditorNone, null, node.ConfigString, String.Empty, null);
                                            ((ComPortDrv)driver).UpdateSetting(data);
                                            break;
                                        }
                                    }
                                    break;
                                case GatewayConfigInterfaceType.UDP:
                                    for (int i = 0; i < _udpDrivers.Count; i++)
                                    {
                                        if (_udpDrivers[i] == (UdpDrv)driver)
                                        {
                                            // Update behavior: write config information inside the "CmpBlkDrvUdp" component
                                            ConfigComponent configComponent = new ConfigComponent(_configHandler, componentName);
                                            // UDP drivers map to the i-th itf child in the
                                            // component.
                                            configItem = configComponent["itf"][i];

                                            ConfigNodeData data = new ConfigNodeData(GatewayConfigInterfaceType.UDP, ConfigNodeType.Setting, GatewayConfigNodeEditorType.EditorNone, null, node.ConfigString, String.Empty, null);
                                            ((UdpDrv)driver).UpdateSetting(data);
                                            break;
                                        }
                                    }
                                    break;
                                case GatewayConfigInterfaceType.SHARED_MEMORY:
                                    for (int i = 0; i < _shmDrivers.Count; i++)
                                    {
                                        if (_shmDrivers[i] == (ShmDrv)driver)
                                        {
                                            // Update behavior: write config information inside the "CmpBlkDrvShm" component
                                            ConfigComponent configComponent = new ConfigComponent(_configHandler, componentName);
                                            // Shared-memory drivers are indexed directly on the
                                            // component, with no named child.
                                            configItem = configComponent[i];

                                            ConfigNodeData data = new ConfigNodeData(GatewayConfigInterfaceType.SHARED_MEMORY, ConfigNodeType.Setting, GatewayConfigNodeEditorType.EditorNone, null, node.ConfigString, String.Empty, null);
                                            ((UdpDrv)driver).UpdateSetting(data);
                                            break;
                                        }
                                    }
                                    break;
                                case GatewayConfigInterfaceType.TCP:
                                    for (int i = 0; i < _tcpDrivers.Count; i++)
                                    {
                                        if (_tcpDrivers[i] == (TcpDrv)driver)
                                        {
                                            // Update behavior: write config information inside the "CmpBlkDrvTcp" component
                                            ConfigComponent configComponent = new ConfigComponent(_configHandler, componentName);
                                            // TCP returns the whole component instead of a
                                            // per-driver child.
                                            configItem = configComponent;

                                            ConfigNodeData data = new ConfigNodeData(GatewayConfigInterfaceType.TCP, ConfigNodeType.Setting, GatewayConfigNodeEditorType.EditorNone, null, node.ConfigString, String.Empty, null);
                                            ((TcpDrv)driver).UpdateSetting(data);
                                            break;
                                        }
                                    }
                                    break;
                                case GatewayConfigInterfaceType.USB:
                                    break;
                                case GatewayConfigInterfaceType.ROUTER:
                                    break;
                                case GatewayConfigInterfaceType.ROUTER_INSTANCE:
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        ;
                    }
                }

            return configItem;
        }

    /// <summary>
    /// Connects only when a matching item was found, then deletes the child named by the node's
    /// ConfigString. Lookup errors are swallowed inside GetConfigItemForConfigNode, but a failing
    /// Delete propagates after the finally block disconnects.
    /// </summary>
    public void RemoveConfigNode(ConfigNode node)
    {
      try
      {
        ConfigItem item = GetConfigItemForConfigNode(node);
        if (item != null)
        {
          if (!_gwOnline.IsConnected)
            _gwOnline.Connect();

          item[node.ConfigString].Delete();
        }
      }
      finally
      {
        try
        {
          if (_gwOnline != null && _gwOnline.IsConnected)
            _gwOnline.Disconnect();
        }
        catch (Exception e)
        {
          System.Diagnostics.Debug.WriteLine(e.Message);
        }
      }
    }
  
    #endregion

    /// <summary>
    /// Raises Update so references bound to this driver take over its current name and report the
    /// change.
    /// </summary>
    public void NotifyUpdate(ICmpBlkDrv driver)
    {
      if (DriverEvent != null)
        DriverEvent(this, new DriverEventArgs(driver, DriverEventType.Update));
    }
  }

  /// <summary>
  /// Carries the driver that changed and whether it was created, updated or deleted.
  /// </summary>
  public class DriverEventArgs : EventArgs
  {
    private ICmpBlkDrv _driver;

    public ICmpBlkDrv Driver
    {
      get { return _driver; }
      set { _driver = value; }
    }

    private DriverEventType _eventType;

    public DriverEventType EventType
    {
      get { return _eventType; }
      set { _eventType = value; }
    }

    public DriverEventArgs(ICmpBlkDrv driver, DriverEventType eventType)
    {
      _driver = driver;
      _eventType = eventType;
    }
  }

  /// <summary>
  /// Holds a driver name and the driver bound to it. It binds by name on Create when unbound, takes
  /// over the driver's name on Update, and unbinds on Delete; events for other drivers are ignored.
  /// </summary>
  public class BlockDriverReference : AbstractViewModel, IBlockDriverReference
  {
    private ICmpBlkDrv driver;
    private String driverName;

    public BlockDriverReference( String driverName)
    {
      this.driverName = driverName;
    }

    public void DriverChanged(object sender, DriverEventArgs args)
    {
      // Binds only while unbound, so a later driver created with the same name does not take over
      // a reference that is already bound.
      if (driver == null && args.Driver.Name == driverName && args.EventType == DriverEventType.Create)
        Driver = args.Driver;
      else
      if (driver == args.Driver)
      {
        switch (args.EventType)
        {
          case DriverEventType.Update:
            // Keeps the stored name in step with the driver after a rename, which SaveRouters
            // writes as the subnet name.
            driverName = driver.Name;
            NotifyPropertyChanged("Name"); 
            break;
          case DriverEventType.Delete:
            Driver = null;
            break;
        }
      }
    }

    /// <summary>
    /// The name captured at creation or at the last Update; it can differ from the driver's name
    /// until NotifyUpdate is called.
    /// </summary>
    public string Name
    {
      get {return driverName;}
    }

    #region ICmpBlkDrvRef Members

    public ICmpBlkDrv Driver
    {
      get { return driver;}
      // Every assignment raises a Driver property change, including binding on Create and clearing
      // on Delete.
      set 
      {
        driver = value;
        NotifyPropertyChanged("Driver");
      }
    }

    #endregion

  }
}
