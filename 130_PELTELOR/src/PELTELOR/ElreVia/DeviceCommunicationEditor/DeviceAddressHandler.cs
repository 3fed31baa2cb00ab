/*
 * Resolves device addresses through a gateway. Each public call connects the gateway if needed,
 * stores the request in _nodeInfo and the gateway in _gw, and starts an asynchronous gateway
 * operation. It then pumps the Windows Forms message loop until a completion callback clears
 * _bScanInProgress or a timeout passes. Per-device callbacks compare each reported target
 * description with _nodeInfo and store a match in _address or in the request's TargetDescription.
 * Completion callbacks end the operation, disconnect and clear the request. The request state
 * lives in instance fields, so calls on one instance must not overlap or they overwrite each
 * other's state. A static check also tests whether an address string can be used for a connection.
 */
using System;
using System.Net;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using System.Globalization;
using PELTELOR.ElreVia.Core.Online.GwClient;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
   /// <summary>
    /// Helper class to resolve selected addresses on a gateway
    /// </summary>
    [TypeGuid("{E4609750-8D7E-4eff-A0C5-98572176C1AF}")]
    public class DeviceAddressHandler : IDeviceAddressHandler2
    {
        #region Address resolution

        /// <summary>
        /// Address update handler
        /// </summary>
        /// <param name="ip">Desired IP.</param>
        /// <param name="usPort">Desired port.</param>
        /// <param name="gateway">Gateway to use.</param>
        /// <returns>Resolved IPAddress on the corresponding gateway or null if not resolvable.</returns>
        public IDeviceAddress GetDeviceAddressForIPAddress(IPAddress ip, UInt16 usPort, IGateway gateway)
        {
            // Uses the IP4 block driver with a flags value of 0.
            return GetDeviceAddressForIPAddress(ip, usPort, gateway, BlockDriverType.BlockDriverIP4, 0);
        }

        /// <summary>
        /// Address update handler for a given block driver.
        /// </summary>
        /// <param name="ip">Desired IP.</param>
        /// <param name="usPort">Desired port.</param>
        /// <param name="gateway">Gateway to use.</param>
        /// <param name="type">Block driver to resolve with.</param>
        /// <param name="flags">Block driver flags.</param>
        /// <returns>Resolved IPAddress on the corresponding gateway or null if not resolvable.</returns>
        internal IDeviceAddress GetDeviceAddressForIPAddress(IPAddress ip, UInt16 usPort, IGateway gateway, BlockDriverType type, BlockDriverFlags flags)
        {
            // Only gateways that also implement IGateway2 are used, because
            // BeginResolveBlockDriverAddress exists only there. For any other gateway, nothing is
            // connected and the current value of _address is returned unchanged.
            if (gateway != null && gateway is IGateway2)
            {
                try
                {

                    // Connect.
                    if (!gateway.IsConnected)
                    {
                        gateway.Connect();
                    }

                    // Connect can return without connecting, so the state is checked again and a
                    // failed connection becomes a GWNotConnectedException.
                    if (gateway.IsConnected)
                    {                                     
                       IPAddress localIp = ip;
                       UInt16 sPort = usPort;

                       // Clearing the result first makes a failed or timed-out resolution return
                       // null instead of the outcome of an earlier call.
                       _address = null;
                       _nodeInfo = new NodeResolverInfo( localIp, sPort, type, flags, string.Empty, null, false );

                       // DeviceCallback ignores any result whose AsyncState is not this gateway.
                       _gw = gateway;
                       // Search.
                       _bScanInProgress = true;
                       DateTime StartTime = System.DateTime.Now;
                       // The wait below gives up after 15 seconds.
                       TimeSpan MaxTime = new System.TimeSpan( 0, 0, 0, 15 );

                       // The IP and port are packed into bytes by CommunicationPage.
                       // DeviceCallback handles each reported device, ResolveBlkDrvAddrComplete
                       // ends the call, and the gateway is passed as the async state that both
                       // callbacks check.
                       _asyncResForEnumDevices = ((IGateway2)gateway).BeginResolveBlockDriverAddress( type, (byte)flags, 
                          48, CommunicationPage.GetIPAddressAndPortBytes( localIp, sPort ), new EnumDevicesCallback( DeviceCallback ), new AsyncCallback( ResolveBlkDrvAddrComplete ), gateway );

                       // If the operation completed synchronously, its callbacks have already run
                       // and there is nothing to wait for.
                       if( _asyncResForEnumDevices.CompletedSynchronously == false )
                       {
                           // DoEvents lets queued callbacks and UI messages run while waiting. The
                           // loop ends only when the completion callback clears the flag or the
                           // time is up, not at the first match.
                           while( _bScanInProgress == true )
                          {
                              Application.DoEvents();
                              if( System.DateTime.Now - StartTime > MaxTime )
                              {
                                  break;
                              }
                          }
                       }
                    }
                    else
                    {
                        throw new GWNotConnectedException( Strings.ErrorGwNotExisting );
                    }

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                    // The exception is only logged for debugging and then rethrown unchanged.
                    throw;
                }
                finally
                {
                    // Reset semaphors.
                    _bScanInProgress = false;
                    // Disconnect.
                    if (gateway != null && true == gateway.IsConnected)
                    {
                        // Runs after success, timeout or exception, so the gateway is always left
                        // disconnected.
                        gateway.Disconnect();
                    }
                }// finally
            }// gateway valid
            
            // Null unless DeviceCallback accepted a reported device.
            return _address;
        }
        
        /// <summary>
        /// Address update handler
        /// </summary>
        /// <param name="stDeviceName">Desired device name.</param>
        /// <param name="gateway">Gateway to use.</param>
        /// <returns>Resolved address on the corresponding gateway or null if not resolvable.</returns>
        public IDeviceAddress GetDeviceAddressForName( string stDeviceName, IGateway gateway )
        {
            if (gateway != null && gateway is IGateway2)
            {
                try
                {

                    // Connect.
                    if (!gateway.IsConnected)
                    {
                        gateway.Connect();
                    }
                    
                    if (gateway.IsConnected)
                    {

                        _address = null;
                        // The request carries only the name, which DeviceCallbackResolveName
                        // matches against.
                        _nodeInfo = new NodeResolverInfo( stDeviceName, null, false );
                        _gw = gateway;

                        // Search.
                        _bScanInProgress = true;

                        DateTime StartTime = System.DateTime.Now;
                        // The name search gives up after 11 seconds.
                        TimeSpan MaxTime = new System.TimeSpan( 0, 0, 0, 11 );
                        
                        // Enumerates every device on the gateway. DeviceCallbackResolveName picks
                        // the device whose name matches, and ScanComplete ends the enumeration and
                        // clears the flag.
                        _asyncResForEnumDevices = gateway.BeginEnumDevices( new EnumDevicesCallback( DeviceCallbackResolveName ) ,
                        new AsyncCallback( ScanComplete ), gateway );
                        
                        if (_asyncResForEnumDevices.CompletedSynchronously == false)
                        {
                        while( _bScanInProgress == true )
                        {
                           Application.DoEvents();                                                      
                           // Unlike the IP path, the wait stops as soon as a name match sets
                           // _address, without waiting for the enumeration to finish.
                           if( System.DateTime.Now - StartTime > MaxTime ||
                               _address != null )
                           {
                              break;
                           }
                        }
                     }                         
                    }// device connected
                    else
                    {
                        throw new GWNotConnectedException( Strings.ErrorGwNotExisting );
                    }
                }// try
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                    throw;
                }
                finally
                {
                    // Disconnects only when the scan has finished. After an early break on a match
                    // or a timeout the flag is still true, so the connection stays open for
                    // ScanComplete to end the enumeration and disconnect.
                    if ((false == _bScanInProgress) && (null != gateway) && (true == gateway.IsConnected))
                    {
                        gateway.Disconnect();
                    }
                }
            }// gateway valid            
            // The matched device address, or null when no name matched in time.
            return _address;
        }


        /// <summary>
        /// Try to send a hello message to device with the address..
        /// </summary>
        /// <param name="address">Address to connect for.</param>
        /// <param name="gateway">Gateway to use.</param>
        /// <param name="nTimeoutSeconds">Time to wait for an answer in seconds.</param>
        /// <returns>The target description of the answering device or null.</returns>
        public ITargetDescription PingDeviceAddress(IDeviceAddress address, IGateway2 gateway, int nTimeoutSeconds)
       {
         ITargetDescription targetDescription = null;
         if( nTimeoutSeconds < 1 && nTimeoutSeconds > 10 )
         {
            throw new ArgumentOutOfRangeException( "nTimeoutSeconds" );
         }
         
          if ((null != address) && (null != gateway) && (null != gateway))
         {
            try
            {
               // Address Bytes
               byte[] pAddressBytes = new byte[ 32 ];

               // The address text is hex units separated by dots, for example "1A2B.0003".
               string strAddress = address.ToString();

               int nDot = -1;
               int nData = -1;

               byte c = 0;
               

               // parse raw address bytes to uint16 sized address units
               // Special case last unit is optionaly so check first for this

               for( ; c < 15; c++ )
               {
                  // Each pass takes the text up to the next dot, or all that is left, parses it as
                  // a hex UInt16 and writes it big-endian at byte 2*c. For "1A2B.0003", pass 0
                  // writes 0x1A,0x2B and leaves "0003". Pass 1 writes 0x00,0x03 and breaks with c
                  // = 1.
                  if( strAddress.Contains( "." ) == true )
                  {
                     nDot = strAddress.IndexOf( "." );
                  }
                  else
                  {
                     nDot = strAddress.Length;           
                  }

                  // A unit that is not hex or is larger than FFFF throws here; the catch below
                  // logs and rethrows it.
                  nData = System.Convert.ToUInt16( strAddress.Substring( 0, nDot ), 16 );
                  pAddressBytes[ 2 * c ] = (byte)( nData >> 8 );
                  pAddressBytes[ 2 * c + 1 ] = (byte)nData;

                  if( nDot >= strAddress.Length )
                  {
                     break;
                  }
                  strAddress = strAddress.Substring( nDot + 1 );
               }
               // After the break, c is the index of the last unit, so adding one gives the unit
               // count: 2 for "1A2B.0003".
               c = (byte)(c + 1);
               
               // Connect if needed
               if( ( gateway as IGateway ).IsConnected == false )
               {
                  (gateway as IGateway).Connect();
               }

               if( (gateway as IGateway).IsConnected == true )
               {
                  _gw = gateway;
                  // The request holds only the address. DeviceCallbackResolveAddress sets its
                  // TargetDescription when a reported address matches.
                  NodeResolverInfo nodeInfo = new NodeResolverInfo( string.Empty, address, false );
                  _nodeInfo = nodeInfo;
                  _bScanInProgress = true;

                  DateTime StartTime = System.DateTime.Now;
                  TimeSpan MaxTime = new System.TimeSpan( 0, 0, 0, nTimeoutSeconds );

                  // The gateway receives the unit count and the packed big-endian bytes.
                  _asyncResForEnumDevices = gateway.BeginResolveAddress( c, pAddressBytes, new EnumDevicesCallback( DeviceCallbackResolveAddress ),
                                                                             new AsyncCallback( ScanComplete ), gateway );
                  
                  if( _asyncResForEnumDevices.CompletedSynchronously == false )
                  {
                     // Ends on completion, on timeout, or as soon as a matching description
                     // arrives.
                     while( _bScanInProgress == true )
                     {
                        Application.DoEvents();            
                        if( System.DateTime.Now - StartTime > MaxTime )
                        {
                           break;
                        }
                        if( nodeInfo.TargetDescription != null )
                        {
                           targetDescription = nodeInfo.TargetDescription;
                           break;
                        }
                     }
                     // Read again after the loop, so a description set by a callback during the
                     // last DoEvents is returned as well.
                     targetDescription = nodeInfo.TargetDescription;
                  }
               }
               else
               {
                  throw new GWNotConnectedException( Strings.ErrorGwNotExisting );
               }
            }
            catch( Exception ex )
            {
               System.Diagnostics.Debug.WriteLine( ex.Message );
               throw;
            }
            finally
            {
               // Disconnect if needed
               if ((_bScanInProgress == false) && (null != gateway) && ((gateway as IGateway).IsConnected == true))
               {
                  (gateway as IGateway).Disconnect();
               }
            }
         }

         return targetDescription;
      }

        #region Callback handlers


        private void DeviceCallbackResolveAddress(ITargetDescription devDesc, IAsyncResult asyncRes)
       {
           // Ignores callbacks that belong to another gateway.
           if (asyncRes.AsyncState != _gw)
               return;

           if (_nodeInfo == null || devDesc == null)
               return;
           
           // The comparison ignores case through ToUpperInvariant of each address's text, so
           // "1a2b.0003" matches "1A2B.0003".
           if (_nodeInfo.Address != null && devDesc.Address != null && _nodeInfo.Address.ToString().ToUpperInvariant() == devDesc.Address.ToString().ToUpperInvariant())
           {
               _nodeInfo.TargetDescription = devDesc;
           }
               
       }

        private void DeviceCallbackResolveName(ITargetDescription devDesc, IAsyncResult asyncRes)
        {
            if (asyncRes.AsyncState != _gw)
                return;

                        if (_nodeInfo == null || devDesc == null)
                            return;

                        // Names are compared in lower case. Clearing _nodeInfo on a match makes
                        // later callbacks return at the null check, so the first matching device
                        // is kept.
                        if (devDesc != null && devDesc.Name != null && devDesc.Name.ToLowerInvariant().Equals(_nodeInfo.NodeName.ToLowerInvariant()))
                        {
                            _address = devDesc.Address;
                            _nodeInfo = null;
                        }
        }
            
            private void ScanComplete(IAsyncResult asyncRes)
        {
            IGateway gateway = null;
            // Cleared first so that per-device callbacks arriving after completion are ignored.
            _nodeInfo = null;
            try
            {
                gateway = asyncRes.AsyncState as IGateway;
                if (gateway == null)
                    return;

                // ScanComplete completes both BeginEnumDevices and BeginResolveAddress, and both
                // are ended here with EndEnumDevices.
                gateway.EndEnumDevices(asyncRes);

                if (gateway.IsConnected)
                    gateway.Disconnect();

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }

            // Reached even after an exception, because the catch swallows it, so the waiting loop
            // is always released.
            _bScanInProgress = false;
        }

            private void DeviceCallback(ITargetDescription devDesc, IAsyncResult asyncRes)
        {
            if (asyncRes.AsyncState != _gw)
                return;

            // Results that belong to any async operation other than the current one are rejected.
            if (asyncRes != _asyncResForEnumDevices )
            {
               System.Diagnostics.Debug.Fail( "Unexpected callback" );
               return;
               }

               // With IP4, any ITargetDescription3 is accepted. With TCP_v3, a result is accepted
               // only when the ResolveBlkDrvAddressDirectly flag is set. Each accepted callback
               // overwrites _address, so the last one reported wins.
               if( devDesc != null && devDesc is ITargetDescription3 )
               {
                if( _nodeInfo.BlockDriver == BlockDriverType.BlockDriverIP4 )
                {
                   _address = ( devDesc as ITargetDescription3 ).Address;
                }
                else if (_nodeInfo.BlockDriver == BlockDriverType.BlockDriver_TCP_v3 && _nodeInfo.BlockDriverFlags == BlockDriverFlags.ResolveBlkDrvAddressDirectly)
                {
                    _address = (devDesc as ITargetDescription3).Address;
                }
               }
           }

           private void ResolveBlkDrvAddrComplete(IAsyncResult asyncRes)
           {
               IGateway2 gateway = null;
               // Clearing the request makes later device callbacks irrelevant to the finished
               // operation.
               _nodeInfo = null;
            try
            {
               gateway = asyncRes.AsyncState as IGateway2;
               if (gateway == null)
               {
                  System.Diagnostics.Debug.Fail( "Unexpected call" );
                  return;
               }

               // The async result passed to this callback is ended, so it does not matter whether
               // _asyncResForEnumDevices has been assigned yet.
               if( asyncRes != null )
               {
                  gateway.EndResolveBlockDriverAddress( asyncRes );
               }

               if( gateway.IsConnected == true )
                  gateway.Disconnect();

            }
            catch (Exception ex)
            {
               // Logs, disconnects and rethrows. The finally block still clears the flag so the
               // waiting loop can exit.
               System.Diagnostics.Debug.WriteLine( ex );
               if( gateway.IsConnected == true )
                  gateway.Disconnect();
               throw;
            }
            finally
            {
                _bScanInProgress = false;
            }
        }

        #endregion

        #endregion

        #region Member variables

        /// <summary>
        /// Set by each public call and cleared by the completion callbacks and the finally blocks.
        /// The wait loops poll it.
        /// </summary>
        private bool        _bScanInProgress = false;
        /// <summary>
        /// Result of IP or name resolution, written by the device callbacks and returned by the
        /// public methods.
        /// </summary>
        private IDeviceAddress _address = null;

           /// <summary>
           /// The current request. Callbacks do nothing while it is null.
           /// </summary>
           private NodeResolverInfo _nodeInfo = null; 

        /// <summary>
        /// Async result of the latest Begin call, which DeviceCallback compares against incoming
        /// results.
        /// </summary>
        private IAsyncResult _asyncResForEnumDevices = null;
        /// <summary>
        /// Gateway of the current request, compared with each callback's AsyncState.
        /// </summary>
        private IGateway _gw = null;
      #endregion

      #region Methods

      /// <summary>
      /// check if the address is valid for the connection with targetsystem.
      /// </summary>
      /// <param name="address">the target device address</param>
      /// <returns>true if the address ist valid, otherwise false</returns>
      internal static bool CheckIfValidAddressForConnection(IDeviceAddress address)
      {         
         if (null == address)
            return false;

         // The unresolved placeholder is recognised by its text.
         if (address.ToString() == AddressMode.UNRESOLVED_ADDRESS)
            return false;

         try
         {
            // Splits the address into its hex units for the checks below.
            string[] strs = address.ToString().Split(new char[] { '.' });

            // The upper four bits of the first address unit must be zero, otherwise the address is not valid.
            UInt16 firstUnit = 0;
            // If the first unit is not hex, the method falls through and returns false.
            if (UInt16.TryParse(
               strs[0], System.Globalization.NumberStyles.HexNumber, null, out firstUnit))
            {
               // For example, "1ABC" gives 0x1ABC & 0xF000 = 0x1000, which is invalid, while
               // "0ABC" passes.
               if ((firstUnit & 0xF000) > 0)
               {
                  return false;
               }

               // the address muss not only contain the Value FFFF, because that would be used for broadcasting.
               // therefor it is not a valid target.
               int countFFFF = 0;
               // The upper four bits are already known to be zero here, so a first unit of "0FFF"
               // counts as the broadcast value.
               if ((firstUnit & 0x0FFF) == 0x0FFF)
               {
                  countFFFF++;
               }
               // Counts the remaining units, taken as address.Length in all, that read "FFFF" in
               // any case. "0FFF.FFFF" with length 2 gives 2 and is rejected, while "0FFF.0001"
               // gives 1 and is accepted.
               for (int i = 1; i < address.Length; i++)
               {
                  if (strs[i].ToUpperInvariant() == "FFFF")
                  {
                     countFFFF++;
                  }
               }
               if (countFFFF == address.Length)
               {
                  return false;
               }
               
               return true;
            }
            
         }
         catch (Exception ex)
         {
            // Any parsing or indexing exception is logged and the address is treated as invalid.
            System.Diagnostics.Debug.WriteLine(ex.Message);
         }
         return false;
      }
   }
   #endregion
}
