/*
 * Bridges FDT communication requests from a DTM to a CANopen online service. Connect, disconnect
 * and transaction frames arrive as XML strings and are parsed into node ID, SDO COB-IDs, object
 * index and subindex. Replies go back asynchronously through the IFdtCommunicationEvents callback
 * captured in ConnectRequest: connect and disconnect replies come from one-shot 100 ms timers, and
 * the online service's Connect and Disconnect run on the engine's primary thread. Transactions are
 * deferred by a 5 ms timer and gated by pending flags. SDO, NMT and emergency results come back
 * through AsyncCallback methods that write XML responses or error frames, and emergency reads
 * re-arm themselves while subscribed. ConnectRequest must run first, because it sets the callback
 * and creates the online service that every later call uses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Jigfdt.Fdt100;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.FdtIntegration;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.DeviceEditorCANbus.Controls;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public class CANopenFDTService : IFdtComService2
    {
        #region Private Variables
        /// <summary>
        /// Delegate types let Connect and Disconnect be handed to the engine's
        /// InvokeInPrimaryThread together with an object array holding the online service.
        /// </summary>
        private delegate void ConnectInPrimaryDelegate(CANopenOnlineService onlineService);
        private delegate void DisconnectInPrimaryDelegate(CANopenOnlineService onlineService);
        /// <summary>
        /// The CAN bus device that CANHelper resolves from the constructor argument. It feeds the
        /// network ID lookup, the online service and the search for the top-level object that is
        /// set offline.
        /// </summary>
        private IDeviceObject _CANBusDevice;
        /// <summary>
        /// The device passed to the constructor. UpdateNetworkID searches its connectors for the
        /// CANopen manager, and the library capability check uses it.
        /// </summary>
        private IDeviceObject _manager;

        /// <summary>
        /// Set by ConnectRequest. Every response, error and abort notification goes through it, so
        /// it stays null until a connect request has been handled.
        /// </summary>
        private IFdtCommunicationEvents _callback;

        /// <summary>
        /// Created on first use by the LibraryManager property.
        /// </summary>
        private IManagedLibraryManager _libraryMgr = null;

        /// <summary>
        /// Created in ConnectRequest with the network ID at that moment. Transactions, completions
        /// and disconnects all call into it, so ConnectRequest must have run before them.
        /// </summary>
        private CANopenOnlineService _onlineService = null;

        /// <summary>
        /// Each timer is one-shot. _transactionTimer also acts as a busy marker: it is non-null
        /// from TransactionRequest until the delayed processing has finished.
        /// </summary>
        private Timer _connectTimer;
        private Timer _disconnectTimer;
        private Timer _transactionTimer;

        /// <summary>
        /// The node ID and COB-IDs come from the connect frame. SDO and NMT frames can overwrite
        /// the node ID, which later emergency reads also use. Values are cast down when sent, so a
        /// node ID of 300 reaches the bus as (byte)300 = 44.
        /// </summary>
        private uint _uiNodeID = 0;
        private uint _uiTransmitID = 0;
        private uint _uiReceiveID = 0;
        /// <summary>
        /// The index and subindex hold the values from the most recent SDO frame. An Abort frame
        /// reuses them.
        /// </summary>
        private uint _uiIndex = 0;
        private byte _bySubIndex = 0;
        private uint _uiEmcyId = 0;
        /// <summary>
        /// Starts as the bus network ID. UpdateNetworkID may fold an SDO channel number into it
        /// before the online service is built.
        /// </summary>
        private uint _uiNetworkID = 0;

        /// <summary>
        /// Set while an SDO write, read or abort is outstanding. SdoServiceFinished and
        /// OnDisconnectResponse clear it.
        /// </summary>
        private bool _bSDORequestPending = false;
        /// <summary>
        /// True only while DelayedTransactionRequest is parsing and dispatching a frame. Its
        /// finally block resets it.
        /// </summary>
        private bool _bPending = false;
        /// <summary>
        /// While true, each emergency completion starts the next emergency read, which keeps a
        /// continuous read loop alive. An UnsubscribeRequest clears it.
        /// </summary>
        private bool _bEmcySubscripted = false;
        /// <summary>
        /// Prevents a second emergency read from being started while one is outstanding.
        /// </summary>
        private bool _bEmcyReadPending = false;
        /// <summary>
        /// A fresh GUID per instance, echoed in every response frame. A DisconnectRequest carrying
        /// a communicationReference replaces it.
        /// </summary>
        private Guid _guidCommunicationReference = Guid.Empty;
        /// <summary>
        /// Invoke ID of the latest connect, disconnect or transaction. Error frames are addressed
        /// with it, and the completion handlers parse it as a GUID fallback, so it must hold GUID
        /// text by the time they run.
        /// </summary>
        private string _stInvokeID = String.Empty;
        #endregion

        #region constructor
        /// <summary>
        /// Resolves the CAN bus device from the given device, derives the network ID and creates
        /// the communication reference. No bus traffic happens here.
        /// </summary>
        public CANopenFDTService(IDeviceObject device)
        {
            // The new CheckCANbusSettings instance is discarded, so only the work done in its
            // constructor has any effect.
            new CheckCANbusSettings();
            _CANBusDevice = CANHelper.GetCANBusDevice(device);
            _manager = device;
            // Depends on _CANBusDevice being resolved on the line before. If either device is
            // null, the result is 0.
            _uiNetworkID = GetCANNetworkIdFrom(device, _CANBusDevice);
            _guidCommunicationReference = Guid.NewGuid();
        }

        /// <summary>
        /// Returns the numeric network ID for the device's CAN bus. The result is 0 when either
        /// argument is null, when no matching parameter is found, or when the parameter text is not
        /// a decimal UInt32. For example, a netid value of "2" yields 2 and "abc" yields 0.
        /// </summary>
        internal static UInt32 GetCANNetworkIdFrom(IDeviceObject device, IDeviceObject CANBus)
        {
            UInt32 uiNetworkID = 0;
            if (CANBus == null || device == null)
            {
                return uiNetworkID;
            }
            // Explicit case: the first CAN connector that carries a netid host parameter decides
            // the result. The loop stops there whether or not parsing succeeds.
            if (CANBus.DeviceIdentification.Type == CANConstants.CAN_TYPE)   // in case of explicit connection
            {
                foreach (IConnector conn in CANBus.Connectors)
                {
                    // if the network id can't be parsed, zero is returned
                    if (conn.ModuleType == CANConstants.CAN_TYPE && conn.HostParameterSet.Contains(CANConstants.CAN_CANBUS_NETID))
                    {
                        String stNetID = conn.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_NETID).Value;
                        if (UInt32.TryParse(stNetID, out uiNetworkID))
                        {
                            break;
                        }
                        // TryParse already yields 0 on failure; this assignment states the failure
                        // value explicitly before leaving the loop.
                        uiNetworkID = 0;
                        break;
                    }
                }
            }
            else  // in case of implicit connection
            {
                // Implicit case: the CANopen master is found through the explicit CAN connector's
                // parent. The master's CAN-type children that carry a netid are then searched for
                // one whose child is this device or this device's parent object.
                bool foundNetworkId = false;
                // -> search our CANbus device in a CANopen Master:
                IIoProvider canopenMaster = null;
                foreach (IConnector connector in CANBus.Connectors)
                {
                    if (connector.ModuleType == CANConstants.CAN_TYPE && connector.IsExplicit)
                    {
                        // The loop stops only at a connector that is an IIoProvider with a
                        // non-null parent. Any other connector leaves canopenMaster null or resets
                        // it, and the search continues.
                        canopenMaster = connector as IIoProvider;
                        if (canopenMaster != null)
                        {
                            canopenMaster = canopenMaster.Parent;
                            if (canopenMaster != null) break;
                        }
                    }
                }
                // if found, look for a CANopen Slave above us:
                if (canopenMaster != null)
                    foreach (IIoProvider parent in canopenMaster.Children)
                    {
                        // Only CAN-type children that carry a netid parameter can supply the ID.
                        // Other children are passed over.
                        if (parent.TypeId == CANConstants.CAN_TYPE && parent.ParameterSet.Contains(CANConstants.CAN_CANBUS_NETID) )
                        {
                            // in the childrens children device object search our device:
                            foreach (IIoProvider child in parent.Children)
                            {
                                // The match is accepted for either the device object itself or its
                                // parent, so the same lookup works whether the device sits
                                // directly or one level down.
                                if (child.GetMetaObject().ObjectGuid == device.MetaObject.ParentObjectGuid ||
                                    child.GetMetaObject().ObjectGuid == device.MetaObject.ObjectGuid)
                                {
                                    // we found our device, the CANbus and CANopen Slave pair:
                                    // return the specified 'netid' (i.e. ioConfigGuid):
                                    String stNetID = parent.ParameterSet.GetParameter(CANConstants.CAN_CANBUS_NETID).Value;
                                    if (!UInt32.TryParse(stNetID, out uiNetworkID))
                                    {
                                        uiNetworkID = 0;
                                    }
                                    foundNetworkId = true;
                                    break;
                                }
                            }
                        }
                        // Leaves the outer loop as well once a match is found, even if the netid
                        // failed to parse and produced 0.
                        if (foundNetworkId)
                        {
                            break;
                        }
                    }
            }
                    
            return uiNetworkID;
        }
        #endregion

        #region IFdtComService Members
        /// <summary>
        /// The FDT Container uses this function to notify the FDT communication manager that it is ready to be informed about service confirmations. 
		/// This function is optional for the synchronous CommunicationManager!
        /// </summary>
        /// <param name="callBack">Callback interface IFdtCommunicationEvents of FDT container.</param>
        /// <param name="invokeId">Dialog ID FDT container submits to the FDT communication manager in order to identify the communication dialog.</param>
        /// <param name="fieldbusFrame">Parameter frame with connection parameters.</param>
        /// <returns>For success connection reset true.</returns>
		public bool ConnectRequest(Object callBack, string invokeId, string fieldbusFrame)
		{
            // Same as the four-argument overload, with no online device passed to the online
            // service.
            return ConnectRequest(callBack, invokeId, fieldbusFrame, null);
		}

        /// <summary>
        /// Parses the connect frame, adjusts the network ID, creates the online service and
        /// schedules the ConnectResponse. It returns true as soon as the timer is scheduled. The
        /// real Connect runs later on the primary thread, so a true result does not mean the bus is
        /// reachable.
        /// </summary>
        public bool ConnectRequest(Object callback, string invokeId, string fieldbusFrame, IOnlineDevice onlineDevice)
        {
            // The "as" cast leaves _callback null when the caller passes another type. The
            // responses are sent inside empty catch blocks, so in that case no reply is delivered.
            _callback = callback as IFdtCommunicationEvents;
            _stInvokeID = invokeId;
			System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new System.IO.StringReader(fieldbusFrame));
			// With no XmlResolver, the reader does not fetch external entities or DTDs named by
			// the frame.
			reader.XmlResolver = null;
			// The outer loop looks for a non-empty FDT element and skips the subtrees of other
			// elements. The inner loop then reads to the end of the document and takes attributes
			// only from ConnectRequest elements.
			while (reader.Read()) 
			{
				if (!reader.IsEmptyElement && reader.NodeType == System.Xml.XmlNodeType.Element) 
				{
					if (reader.Name.Equals("FDT"))
					{
						while (reader.Read())
						{
							if (reader.NodeType == System.Xml.XmlNodeType.Element) 
							{
								if (reader.Name.Equals("ConnectRequest"))
								{
									// Each attribute is parsed as a decimal UInt32. A missing
									// attribute keeps the field's previous value, while text that
									// does not parse sets it to 0. For example, nodeID="5" gives 5
									// and nodeID="0x05" gives 0.
									string stItem = reader.GetAttribute("nodeID");
                                    if (stItem != null)
                                    {
                                        UInt32.TryParse(stItem, out _uiNodeID);
                                    }
									stItem = reader.GetAttribute("sdoTransmitId");
                                    if (stItem != null)
                                    {
                                        UInt32.TryParse(stItem, out _uiTransmitID);
                                    }
									stItem = reader.GetAttribute("sdoReceiveId");
                                    if (stItem != null)
                                    {
                                        UInt32.TryParse(stItem, out _uiReceiveID);
                                    }
									stItem = reader.GetAttribute("emcyCANId");
                                    if (stItem != null)
                                    {
                                        UInt32.TryParse(stItem, out _uiEmcyId);
                                    }
								}
								else
								{
									reader.Skip();
								}
							}
						}
					}
					else
					{
						reader.Skip();
					}
				}
			}

            // Must run before the online service is constructed, because the service receives
            // _uiNetworkID by value at that point.
            UpdateNetworkID(_uiNodeID);

            _onlineService = new CANopenOnlineService(_CANBusDevice, _uiNetworkID, onlineDevice);

	        try
	        {
	            //The function have to return immediately so start a timer with default delay 100ms.
	            StringWriter fdtParameters = new StringWriter();
			    // Builds an FDT document with a single ConnectResponse element carrying this
			    // instance's communication reference.
			    XmlTextWriter writer = new XmlTextWriter(fdtParameters);
			    writer.Formatting = Formatting.Indented;
			    writer.WriteStartDocument();
				writer.WriteStartElement("FDT");
				writer.WriteAttributeString("xmlns", "x-schema:FDTCANopenCommunicationSchema.xml");
				writer.WriteAttributeString("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
				writer.WriteStartElement("ConnectResponse");
				writer.WriteAttributeString("communicationReference", _guidCommunicationReference.ToString());
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndDocument();
			    // Packs the invoke ID and the XML into one timer state string. OnConnectResponse
			    // splits it at the first '=', so the invoke ID itself must not contain '='.
			    String fdtFrame = invokeId + "=" + fdtParameters.ToString();
                // Due in 100 ms with an infinite period, so the callback fires exactly once and
                // this method can return at once.
                _connectTimer = new Timer(new TimerCallback(OnConnectResponse), fdtFrame, 100, Timeout.Infinite);
	        }
	        catch
			{
                // If building the frame or the timer throws, any timer is disposed and false is
                // returned. The online service created above stays assigned.
                if (_connectTimer != null)
                    _connectTimer.Dispose();
                return false;
			}
            return true;
        }

        /// <summary>
        /// Read SDOChannel and adapt NetworkID
        /// </summary>
        /// <param name="uiNodeID">the nodeID of the DTM for the device</param>
        void UpdateNetworkID(uint uiNodeID)
        {
            // Finds the CANopen manager's IoProvider connector on _manager; the last match wins
            // because the loop does not break. Among its remote-device and safe-remote-device
            // children, the one whose node ID parameter equals uiNodeID is chosen. If that
            // connector carries an SDO channel config length and the library supports a second SDO
            // channel, the channel in use is encoded into _uiNetworkID. In every other case the
            // network ID is left unchanged.
            IIoProvider canopenManager = null;
            foreach (IConnector conn in _manager.Connectors)
            {
                if (conn.ModuleType == CANConstants.CANOPEN_MANAGER && conn.ConnectorRole == ConnectorRole.IoProvider)
                {
                    canopenManager = conn as IIoProvider;
                }
            }
            if (canopenManager != null)
            {
                foreach (IIoProvider child in canopenManager.Children)
                {
                    if ((child.TypeId == CANConstants.REMOTE_DEVICE) ||
                        (child.TypeId == CANConstants.SAFE_REMOTE_DEVICE))
                    {
                        if (child.ParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                        {
                            String stNodeID = child.ParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value;
                            uint uiNodeIdOfChild = 0;
                            // A node ID parameter that does not parse is treated as 0. That never
                            // matches unless the requested node ID is also 0.
                            if (UInt32.TryParse(stNodeID, out uiNodeIdOfChild))
                            {
                                if (uiNodeIdOfChild == uiNodeID)
                                {
                                    IConnector conn = child as IConnector;
                                    if (conn != null)
                                    {
                                        if(conn.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH) &&
                                            OnlineServices.LibrarySupportsSecondSdoChannel(_manager, LibraryManager))
                                        {
                                            uint uiSdoChannelUsed = OnlineServices.GetSdoChannelToUse( conn );
                                            // Returns right after the first qualifying child, so
                                            // the channel is encoded at most once per call.
                                            _uiNetworkID = OnlineServices.SetSdoChannelToNetworkID(_uiNetworkID, uiSdoChannelUsed);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread. It disposes the one-shot connect timer and queues Connect onto
        /// the engine's primary thread. It then delivers the ConnectResponse, using the invoke ID
        /// taken from the state string.
        /// </summary>
        private void OnConnectResponse(Object response)
        {
            if (_connectTimer != null)
                _connectTimer.Dispose();
            // connect in PrimaryThread:
            IEngine engine = SystemInstances.Engine;
            ConnectInPrimaryDelegate connect = new ConnectInPrimaryDelegate(ConnectInPrimary);
            // The online service is passed as the delegate's single argument. It is the instance
            // current when the timer fires.
            engine.InvokeInPrimaryThread(connect, new object[] { _onlineService }, false);

			// Respond to the calling DTM:
			string messageToDTM = response as string;
			if (messageToDTM != null)
			{
				try
				{
					// For example, "abc=<FDT .../>" splits into reference "abc" and the XML text.
					// A missing '=' makes IndexOf return -1, and Substring then throws into the
					// empty catch.
					string stReferenceNumber = messageToDTM.Substring(0, messageToDTM.IndexOf("="));
					messageToDTM = messageToDTM.Substring(messageToDTM.IndexOf("=") + 1);
					_callback.OnConnectResponse(stReferenceNumber, messageToDTM);
				}
				catch {}
			}
        }

        /// <summary>
        /// Executed on the primary thread through ConnectInPrimaryDelegate.
        /// </summary>
        private void ConnectInPrimary(CANopenOnlineService onlineService)
        {
            onlineService.Connect();
        }

        /// <summary>
        /// The function is used to notify the FDT communication manager that the connection to a communication device is not needed anymore. 
		/// The communication manager will then disconnect from the device.
        /// </summary>
        /// <param name="invokeId">Dialog ID FDT container submits to the FDT communication manager in order to identify the communication dialog.</param>
        /// <param name="fieldbusFrame">Parameter frame to disconnect the communication device.</param>
		/// <returns>For success return true.</returns>
		public bool DisConnectRequest(string invokeId, string fieldbusFrame)
		{
		    // Reads the communicationReference from the disconnect frame and schedules a
		    // DisconnectResponse after 100 ms. Disconnect of the online service happens in
		    // OnDisconnectResponse. A communicationReference that is not GUID text makes new Guid
		    // throw FormatException here, before anything is scheduled.
		    _stInvokeID = invokeId;
			System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new System.IO.StringReader(fieldbusFrame));
			reader.XmlResolver = null;
			while (reader.Read()) 
			{
				if (!reader.IsEmptyElement && reader.NodeType == System.Xml.XmlNodeType.Element) 
				{
					if (reader.Name.Equals("FDT"))
					{
						while (reader.Read())
						{
							if (reader.NodeType == System.Xml.XmlNodeType.Element) 
							{
								if (reader.Name.Equals("DisconnectRequest"))
								{
									string stItem = reader.GetAttribute("communicationReference");
                                    if (stItem != null)
                                    {
                                        // Replaces the instance's reference, so the
                                        // DisconnectResponse and any later responses echo the
                                        // value the DTM sent.
                                        _guidCommunicationReference = new Guid(stItem);
                                    }
								}
								else
								{
									reader.Skip();
								}
							}
						}
					}
					else
					{
						reader.Skip();
					}
				}
			}
	
            try
            {
	            //The function have to return immediately so start a timer with default delay 100ms.
	            StringWriter fdtParameters = new StringWriter();
			    // Builds the same document shape as the connect path, with a DisconnectResponse
			    // element.
			    XmlTextWriter writer = new XmlTextWriter(fdtParameters);
			    writer.Formatting = Formatting.Indented;
			    writer.WriteStartDocument();
				writer.WriteStartElement("FDT");
				writer.WriteAttributeString("xmlns", "x-schema:FDTCANopenCommunicationSchema.xml");
				writer.WriteAttributeString("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
				writer.WriteStartElement("DisconnectResponse");
				writer.WriteAttributeString("communicationReference", _guidCommunicationReference.ToString());
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndDocument();
                String fdtFrame = invokeId + "=" + fdtParameters.ToString();
                // One-shot timer, like the connect path; the invoke ID is again joined to the XML
                // with '='.
                _disconnectTimer = new Timer(new TimerCallback(OnDisconnectResponse), fdtFrame, 100, Timeout.Infinite);
            }
			catch
			{
				// On failure the service is disconnected directly on the calling thread, not on
				// the primary thread, and false is returned.
				_onlineService.Disconnect();
                if (_disconnectTimer != null)
                    _disconnectTimer.Dispose();
				return false;
			}
            return true;
        }

        private void DisconnectInPrimary(CANopenOnlineService onlineService)
        {
            onlineService.Disconnect();
        }

        /// <summary>
        /// Disposes the timer and clears the transaction, SDO and emergency pending flags so new
        /// transactions are accepted after a reconnect. It then queues Disconnect on the primary
        /// thread and sends the DisconnectResponse.
        /// </summary>
        private void OnDisconnectResponse(Object response)
        {
            if (_disconnectTimer != null)
                _disconnectTimer.Dispose();
            _bPending = false;
            _bSDORequestPending = false;
            _bEmcyReadPending = false;
            // disconnect in PrimaryThread:
            IEngine engine = SystemInstances.Engine;
            DisconnectInPrimaryDelegate disconnect = new DisconnectInPrimaryDelegate(DisconnectInPrimary);
            engine.InvokeInPrimaryThread(disconnect, new object[] { _onlineService }, false);

			// Respond to the calling DTM:
			string messageToDTM = response as string;
			if (messageToDTM != null)
			{
				try
				{
					// Same split as the connect path: everything before the first '=' is the
					// reference number passed to the callback.
					string stReferenceNumber = messageToDTM.Substring(0, messageToDTM.IndexOf("="));
					messageToDTM = messageToDTM.Substring(messageToDTM.IndexOf("=") + 1);
					_callback.OnDisconnectResponse(stReferenceNumber, messageToDTM);
				}
				catch {}
			}
        }

        /// <summary>
        /// The function is used for processing the relevant services.
        /// This function must work in asynchrony and must not obstruct any interfaces.
        /// </summary>
        /// <param name="stInvokeId">Dialog ID FDT container submits to the FDT communication manager in order to identify the communication dialog.</param>
        /// <param name="stFieldbusFrame"> Parameter frame to be processed by the communication manager.</param>
        /// <returns>For success return true.</returns>
        public bool TransactionRequest(string stInvokeId, string stFieldbusFrame)
        {
            // Refuses a new transaction while a frame is being processed, while an SDO result is
            // outstanding, or while the previous frame is still waiting on its timer. A refused
            // request gets false and no response.
            if (_bPending || _bSDORequestPending || _transactionTimer != null)
            {
                Debug.WriteLine("ERROR: TransactionRequest denied, a request is already in progress!");
                return false;
            }
            // The timer is created disabled and only started by Change. This way _transactionTimer
            // is assigned before the callback can run and set it back to null.
            _transactionTimer = new Timer(new TimerCallback(TimedTransactionRequest), new TempTransactionRequest(stInvokeId, stFieldbusFrame ), Timeout.Infinite, Timeout.Infinite);
            _transactionTimer.Change(5, Timeout.Infinite);
            return true;
        }

        /// <summary>
        /// Timer callback. It disposes the timer, processes the stored frame, and only then clears
        /// _transactionTimer, so TransactionRequest keeps refusing until processing has finished.
        /// </summary>
        private void TimedTransactionRequest(object tempTransactionRequest)
        {
            if (_transactionTimer != null)
            {
                _transactionTimer.Dispose();
            }
            TempTransactionRequest TTransactionRequest = tempTransactionRequest as TempTransactionRequest;
            if (TTransactionRequest != null)
            {
                DelayedTransactionRequest(TTransactionRequest.InvokeID, TTransactionRequest.FieldbusFrame);
            }
            _transactionTimer = null;
        }

        /// <summary>
        /// The function is used for processing the relevant services.
        /// This function must work in asynchrony and must not obstruct any interfaces.
        /// </summary>
        /// <param name="stInvokeID">Dialog ID FDT container submits to the FDT communication manager in order to identify the communication dialog.</param>
        /// <param name="stFieldbusFrame"> Parameter frame to be processed by the communication manager.</param>
        private void DelayedTransactionRequest(string stInvokeID, string stFieldbusFrame)
        {
            // A second check at the time of processing, because the flags may have changed during
            // the 5 ms delay.
            if (_bPending || _bSDORequestPending)
            {
                Debug.WriteLine("ERROR: DelayedTransactionRequest denied, a request is already in progress!");
                return;
            }
            try
            {
                // Marks processing as active. The finally block at the end resets it even when
                // parsing throws.
                _bPending = true;
                // An SDO download without a CommunicationData byteArray writes this empty array.
                Byte[] byDownLoadData = new Byte[0];
                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new System.IO.StringReader(stFieldbusFrame));
                reader.XmlResolver = null;
                bool bSDOUploadRequest = false;
                bool bSDODownloadRequest = false;
                bool bAbort = false;
                bool bNMTRequest = false;
                bool bSubscribeRequest = false;
                bool bUnsubscribeRequest = false;
			    _stInvokeID = stInvokeID;
                // The invoke ID must be GUID text, because new Guid throws FormatException
                // otherwise.
                Guid guidInvokeID = new Guid(stInvokeID);				// dialog identifier
                // Used when an NMTRequest has no nmtType or an unrecognized one.
                CANopenNMTTypes nmtType = CANopenNMTTypes.ENTERPREOPERATIONAL;
			    while (reader.Read()) 
			    {
				    if (!reader.IsEmptyElement && reader.NodeType == System.Xml.XmlNodeType.Element) 
				    {
					    if (reader.Name.Equals("FDT"))
					    {
						    while (reader.Read())
						    {
							    if (reader.NodeType == System.Xml.XmlNodeType.Element) 
							    {
								    if (reader.Name.Equals("SDOUploadRequest"))
								    {
									    // Here the node ID attribute is named fdt:nodeId, unlike
									    // nodeID in the connect frame. When present it overwrites
									    // the stored node ID for all later services.
									    string stItem = reader.GetAttribute("fdt:nodeId");
                                        if (stItem != null)
                                        {
                                            UInt32.TryParse(stItem, out _uiNodeID);
                                        }
									    stItem = reader.GetAttribute("index");
                                        if (stItem != null)
                                        {
                                            UInt32.TryParse(stItem, out _uiIndex);
                                        }
									    stItem = reader.GetAttribute("subIndex");
                                        if (stItem != null)
                                        {
                                            // The subindex must parse as a byte. "256" or any
                                            // non-number sets it to 0.
                                            Byte.TryParse(stItem, out _bySubIndex);
                                        }
                                        bSDOUploadRequest = true;
								    }
								    else if (reader.Name.Equals("SDODownloadRequest"))
								    {
									    string stItem = reader.GetAttribute("fdt:nodeId");
                                        if (stItem != null)
                                        {
                                            UInt32.TryParse(stItem, out _uiNodeID);
                                        }
									    stItem = reader.GetAttribute("index");
                                        if (stItem != null)
                                        {
                                            UInt32.TryParse(stItem, out _uiIndex);
                                        }
									    stItem = reader.GetAttribute("subIndex");
                                        if (stItem != null)
                                        {
                                            Byte.TryParse(stItem, out _bySubIndex);
                                        }
                                        // This inner loop reads to the end of the document.
                                        // Everything after SDODownloadRequest is consumed here, so
                                        // later request elements are not seen by the outer loop.
                                        // If several CommunicationData elements appear, the last
                                        // one's byteArray is used.
                                        while (reader.Read())
										{
											if (reader.NodeType == System.Xml.XmlNodeType.Element) 
											{
												if (reader.Name.Equals("fdt:CommunicationData"))
												{
													stItem = reader.GetAttribute("byteArray");
                                                    if (stItem != null && stItem != String.Empty)
                                                    {
                                                        // ConvertHelper turns the byteArray text into the
                                                        // raw bytes to download. An empty attribute keeps
                                                        // the empty array.
                                                        byDownLoadData = ConvertHelper.FromBinHexString(stItem);
                                                    }
												}
												else
												{
													reader.Skip();
												}
											}
										}
                                        bSDODownloadRequest = true;
								    }
								    else if (reader.Name.Equals("Abort"))
								    {
									    string stGuID = reader.GetAttribute("communicationReference");
                                        if (stGuID != null && stGuID != String.Empty)
                                        {
                                            new Guid(stGuID);
                                        }
                                        // An abort targets the node, index and subindex kept from
                                        // the latest SDO frame.
                                        bAbort = true;
								    }
								    else if (reader.Name.Equals("NMTRequest"))
								    {
                                        // nmtType is matched case-sensitively against five exact
                                        // strings. Any other value keeps the default set above.
                                        bNMTRequest = true;
									    string stItem = reader.GetAttribute("nmtType");
                                        if (stItem != null)
                                        {
                                            if (stItem == "startNode")
                                                nmtType = CANopenNMTTypes.STARTNODE;
                                            if (stItem == "stopNode")
                                                nmtType = CANopenNMTTypes.STOPNODE;
                                            if (stItem == "enterPreOperational")
                                                nmtType = CANopenNMTTypes.ENTERPREOPERATIONAL;
                                            if (stItem == "resetNode")
                                                nmtType = CANopenNMTTypes.RESETNODE;
                                            if (stItem == "resetCommunication")
                                                nmtType = CANopenNMTTypes.RESETCOMMUNICATION;
                                        }
								    }
								    else if (reader.Name.Equals("SubscribeRequest"))
								    {
									    string stGuID = reader.GetAttribute("communicationReference");
                                        if (stGuID != null && stGuID != String.Empty)
                                        {
                                            new Guid(stGuID);
                                        }
                                        // Only the subscribe flag matters later; the
                                        // communicationReference text is only checked for GUID
                                        // format.
                                        bSubscribeRequest = true;
								    }
								    else if (reader.Name.Equals("UnsubscribeRequest"))
								    {
									    string stGuID = reader.GetAttribute("communicationReference");
                                        if (stGuID != null && stGuID != String.Empty)
                                        {
                                            new Guid(stGuID);
                                        }
                                        // Same handling as the subscribe branch, setting the
                                        // unsubscribe flag.
                                        bUnsubscribeRequest = true;
								    }
								    else
								    {
									    reader.Skip();
								    }
							    }
						    }
					    }
					    else
					    {
						    reader.Skip();
					    }
				    }
			    }
								
                // bResult reflects only SDO calls. stError is filled only when a SystemException
                // is caught. Together they decide which response path runs below.
                bool bResult = false;
                String stError = String.Empty;

                try
                {
                    // Each SDO branch runs only while no SDO request is outstanding, so at most
                    // one SDO service is started per frame. If CANopenSdoWrite returns false the
                    // flag is cleared again and a following upload or abort may still start.
                    if (bSDODownloadRequest && !_bSDORequestPending)
                    {
                        _bSDORequestPending = true;
                        // The node ID is cast to byte and the COB-IDs, index to UInt16. Values
                        // above those ranges are truncated, for example index 0x12345 becomes
                        // 0x2345.
                        bResult = _onlineService.CANopenSdoWrite((byte)_uiNodeID, guidInvokeID, (UInt16)_uiTransmitID, (UInt16)_uiReceiveID, (UInt16)_uiIndex, _bySubIndex, byDownLoadData, new AsyncCallback(SdoServiceFinished));
                        if (!bResult)
                        {
                            _bSDORequestPending = false;
                        }
                    }
                    if (bSDOUploadRequest && !_bSDORequestPending)
                    {
                        _bSDORequestPending = true;
                        bResult = _onlineService.CANopenSdoRead((byte)_uiNodeID, guidInvokeID, (UInt16)_uiTransmitID, (UInt16)_uiReceiveID, (UInt16)_uiIndex, _bySubIndex, new AsyncCallback(SdoServiceFinished));
                        if (!bResult)
                        {
                            _bSDORequestPending = false;
                        }
                    }
                    if (bAbort && !_bSDORequestPending)
                    {
                        _bSDORequestPending = true;
                        bResult = _onlineService.CANopenSdoAbort((byte)_uiNodeID, guidInvokeID, (UInt16)_uiTransmitID, (UInt16)_uiReceiveID, (UInt16)_uiIndex, _bySubIndex, new AsyncCallback(SdoServiceFinished));
                        if (!bResult)
                        {
                            _bSDORequestPending = false;
                        }
                    }
                    // NMT requests are sent regardless of the SDO flag and do not change bResult.
                    // Their response comes from NmtServiceFinished.
                    if (bNMTRequest)
                    {
                        _onlineService.CANopenNMTService((byte)_uiNodeID, guidInvokeID, nmtType, new AsyncCallback(NmtServiceFinished));
                    }

                    if(bSubscribeRequest)
                    {
                        // Starts an emergency read only if none is outstanding. A failed start
                        // clears the pending flag.
                        if (!_bEmcyReadPending)
                        {
                            _bEmcyReadPending = true;
                            if (!_onlineService.CANopenEmergency((byte)_uiNodeID, guidInvokeID, (UInt16)_uiEmcyId, new AsyncCallback(EmcyServiceFinished)))
                                _bEmcyReadPending = false;
                        }
                        // Marks the subscription active even if the read could not be started, so
                        // EmcyServiceFinished keeps re-arming once any read completes.
                        _bEmcySubscripted = true;
                    }
                    if (bUnsubscribeRequest)
                    {
                        _bEmcySubscripted = false;
                    }
                }
                catch (SystemException e)
                {
                    // Only SystemException is caught here. The message becomes the error tag sent
                    // to the DTM.
                    bResult = false;
                    stError = e.Message;
                }
                // This branch is taken for any frame that raised no exception, so an NMT-only
                // frame also reaches it with bResult false. Only subscribe and unsubscribe are
                // answered here; SDO and NMT replies come from their completion callbacks.
                if (bResult || stError == String.Empty)
                {
                    if (bSubscribeRequest || bUnsubscribeRequest)
                    {
                        try
                        {
                            StringWriter fdtParameters = new StringWriter();
                            XmlTextWriter writer = new XmlTextWriter(fdtParameters);
                            writer.Formatting = Formatting.Indented;
                            writer.WriteStartDocument();
                            writer.WriteStartElement("FDT");
                            writer.WriteAttributeString("xmlns", "x-schema:FDTCANopenCommunicationSchema.xml");
                            writer.WriteAttributeString("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
                            if (bSubscribeRequest)
                            {
                                writer.WriteStartElement("SubscribeResponse");
                                writer.WriteAttributeString("communicationReference", _guidCommunicationReference.ToString());
                                writer.WriteEndElement();
                            }
                            if (bUnsubscribeRequest)
                            {
                                writer.WriteStartElement("UnsubscribeResponse");
                                writer.WriteAttributeString("communicationReference", _guidCommunicationReference.ToString());
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                            // The frame is sent without the "invokeId=" prefix used by the timer
                            // paths, because the invoke ID is passed as a separate argument.
                            String fdtFrame = fdtParameters.ToString();

                            // Respond to the calling DTM:
                            _callback.OnTransactionResponse(stInvokeID, fdtFrame);
                        }
                        catch
                        {
                        }
                    }
                }
                // An error frame is sent only when an exception produced a message. A plain false
                // from an SDO call sends nothing here.
                if (!bResult && stError != String.Empty)
                {
                    RespondErrorAndSetDtmsOffline(stError);
                }
            }
            finally
            {
                // Runs on every exit, including exceptions from parsing or from new Guid, so the
                // instance does not stay stuck as busy.
                _bPending = false;
            }
        }

        /// <summary>
        /// The function is used to terminate any pending processes addressed by the communication manager.
        /// This function must work in asynchrony and must not obstruct any interfaces.
        /// </summary>
        /// <param name="fieldbusFrame">Parameter frame to be processed by the communication manager. For details see Table 4-144 Transaction request of CAN FDT communication interface.</param>
		public void Abort(string fieldbusFrame)
		{
		}
        #endregion

        /// <summary>
        /// Sends an FDT CommunicationError to the DTM addressed with the latest invoke ID. Only
        /// Strings.Error_NoConnection maps to "noConnection"; any other message maps to
        /// "notSupportedFeature", and the message text goes into the tag attribute.
        /// </summary>
        private void RespondErrorAndSetDtmsOffline(string stError)
        {
            try
            {

                StringWriter fdtParameters = new StringWriter();
                XmlTextWriter writer = new XmlTextWriter(fdtParameters);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("FDT");
                writer.WriteAttributeString("xmlns", "x-schema:FDTCANopenCommunicationSchema.xml");
                writer.WriteAttributeString("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
                writer.WriteStartElement("fdt:CommunicationError");
                if (stError == Strings.Error_NoConnection)
                {
                    writer.WriteAttributeString("communicationError", "noConnection");
                }
                else
                {
                    writer.WriteAttributeString("communicationError", "notSupportedFeature");
                }
                writer.WriteAttributeString("tag", stError);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                String fdtFrame = fdtParameters.ToString();

                // Respond to the calling DTM:
                _callback.OnTransactionResponse(_stInvokeID, fdtFrame);
            }
            catch
            {
            }
            finally
            {
                // Runs even if building or sending the error frame threw. On a no-connection
                // error, the top-level object above the CAN bus device is marked offline through
                // the FDT integration instance.
                if (stError == Strings.Error_NoConnection)
                {
                    // indicate in the UI, that the device is offline now as well:
                    IFdtIntegration2 fdtInterface = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFdtIntegration).FullName) as IFdtIntegration2;
                    if (fdtInterface != null)
                    {
                        // Guid.Empty means the parent chain could not be resolved, and then no DTM
                        // is set offline.
                        Guid dtmGuid = GetTopLevelDeviceObjectGuid(_CANBusDevice.MetaObject.ProjectHandle, _CANBusDevice.MetaObject.ObjectGuid);
                        if (dtmGuid != Guid.Empty)
                        {
                            fdtInterface.SetDtmOffline(_CANBusDevice.MetaObject.ProjectHandle, dtmGuid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Created through the instance factory from a fixed type GUID on first access. If the cast
        /// fails the field stays null and creation is attempted again on the next read.
        /// </summary>
        private IManagedLibraryManager LibraryManager
        {
            get
            {
                if (_libraryMgr == null)
                    _libraryMgr = ComponentManager.Singleton.InstanceFactory.CreateInstance(new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}"), null) as IManagedLibraryManager;
                return _libraryMgr;
            }
        }

        /// <summary>
        /// Walks up the parent chain from objectGuid and returns the first object whose
        /// ParentObjectGuid is empty. For example, device D under C under root R yields R. A
        /// missing stub or any exception yields Guid.Empty.
        /// </summary>
        private Guid GetTopLevelDeviceObjectGuid(int nProjectHandle, Guid objectGuid)
        {
            try
            {
                IMetaObjectStub objectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                if (objectStub != null)
                {
                    while (objectStub != null)
                    {
                        if (objectStub.ParentObjectGuid == Guid.Empty)
                        {
                            return objectStub.ObjectGuid;
                        }
                        objectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectStub.ParentObjectGuid);
                    }
                }
            }
            catch
            {
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Completion for NMT services. Four error results produce an error frame and return;
        /// Noerror produces an NMTResponse. A null result or any other service result sends
        /// nothing. The invoke ID falls back to the stored _stInvokeID and is replaced by the
        /// service's ReferenceNumber when the AsyncState is an IFdtService.
        /// </summary>
        public void NmtServiceFinished(IAsyncResult result)
        {
            bool bOK = false;
            // Parsed before result is inspected, so _stInvokeID must already hold GUID text here.
            Guid guidServiceInvokeId = new Guid(_stInvokeID);

            if (result != null)
            {
                IFdtService service = result.AsyncState as IFdtService;
                if (service != null)
                {
                    guidServiceInvokeId = service.ReferenceNumber;
                    if (service.ServiceResult == FdtServiceResults.ServiceNotSupported)
                    {
                        RespondErrorAndSetDtmsOffline(Strings.Error_Unkown_service);
                        return;
                    }
                    if (service.ServiceResult == FdtServiceResults.NoLicense)
                    {
                        RespondErrorAndSetDtmsOffline(Strings.Error_NoLicense);
                        return;
                    }
                    if (service.ServiceResult == FdtServiceResults.CommunicationBusy)
                    {
                        RespondErrorAndSetDtmsOffline(Strings.Error_FDT_Busy);
                        return;
                    }
                    if (service.ServiceResult == FdtServiceResults.CommunicationBlocked)
                    {
                        RespondErrorAndSetDtmsOffline(Strings.Error_FDT_Blocked);
                        return;
                    }
                    if (service.ServiceResult == FdtServiceResults.Noerror)
                    {
                        bOK = true;
                    }
                }
            }
            try
            {
                if (bOK)
                {
                    StringWriter fdtParameters = new StringWriter();
                    XmlTextWriter writer = new XmlTextWriter(fdtParameters);
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("FDT");
                    writer.WriteAttributeString("xmlns", "x-schema:FDTCANopenCommunicationSchema.xml");
                    writer.WriteAttributeString("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
                    writer.WriteStartElement("NMTResponse");
                    writer.WriteAttributeString("communicationReference", _guidCommunicationReference.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();


                    String fdtFrame = fdtParameters.ToString();
                    // The GUID is sent in upper case; Guid.ToString gives lower-case hex digits,
                    // which ToUpperInvariant converts.
                    String serviceInvokeId = guidServiceInvokeId.ToString().ToUpperInvariant();
                    // Respond to the calling DTM:
                    _callback.OnTransactionResponse(serviceInvokeId, fdtFrame);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Completion for SDO write, read and abort. Four error results produce an error frame.
        /// Noerror takes the SDO command and data from the fieldbus service and answers with a
        /// download response, an upload response with data, an SDO error frame, or OnAbort for an
        /// abort response.
        /// </summary>
        public void SdoServiceFinished(IAsyncResult result)
        {
            bool bOK = false;
            Guid guidServiceInvokeId = new Guid(_stInvokeID);
            Byte[] byData = new Byte[0];
            // Cleared first so a new SDO transaction is accepted even when an error branch below
            // returns early.
            _bSDORequestPending = false;
            // Stays SDOERROR unless a Noerror service supplies another command. A null result or a
            // missing CANopenSDOService therefore ends in the error branch.
            CANopenSDOCommands eTempSdoCommand = CANopenSDOCommands.SDOERROR;

            if (result == null)
            {
                // A null result counts as success with command SDOERROR, so it ends in the
                // noConnection error below.
                bOK = true;
            }
            else
            {
                IFdtService service = result.AsyncState as IFdtService;
                if (service != null)
                {
                    guidServiceInvokeId = service.ReferenceNumber;
                    if (service.ServiceResult == FdtServiceResults.ServiceNotSupported)
                    {
                        RespondErrorAndSetDtmsOffline(Strings.Error_Unkown_service);
                        return;
                    }
                    if (service.ServiceResult == FdtServiceResults.NoLicense)
                    {
                        RespondErrorAndSetDtmsOffline(Strings.Error_NoLicense);
                        return;
                    }
                    if (service.ServiceResult == FdtServiceResults.CommunicationBusy)
                    {
                        RespondErrorAndSetDtmsOffline(Strings.Error_FDT_Busy);
                        return;
                    }
                    if (service.ServiceResult == FdtServiceResults.CommunicationBlocked)
                    {
                        RespondErrorAndSetDtmsOffline(Strings.Error_FDT_Blocked);
                        return;
                    }
                    if (service.ServiceResult == FdtServiceResults.Noerror)
                    {
                        bOK = true;
                        CANopenSDOService sdoService = service.FieldbusService as CANopenSDOService;
                        if (sdoService != null)
                        {
                            eTempSdoCommand = sdoService.sdoCommand;
                            if (sdoService.byData != null)
                            {
                                byData = sdoService.byData;
                            }
                        }
                    }
                }
            }
            try
            {
                if (bOK)
                {
                    if (eTempSdoCommand != CANopenSDOCommands.SDOABORTRESPONSE)
                    {
                        // Respond to the calling DTM:
                        StringWriter fdtParameters = new StringWriter();
                        XmlTextWriter writer = new XmlTextWriter(fdtParameters);
                        writer.Formatting = Formatting.Indented;
                        writer.WriteStartDocument();
                        writer.WriteStartElement("FDT");
                        writer.WriteAttributeString("xmlns", "x-schema:FDTCANopenCommunicationSchema.xml");
                        writer.WriteAttributeString("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
                        if (eTempSdoCommand == CANopenSDOCommands.SDOWRITERESPONSE)
                        {
                            writer.WriteStartElement("SDODownloadResponse");
                            writer.WriteAttributeString("communicationReference", _guidCommunicationReference.ToString());
                            writer.WriteEndElement();
                        }
                        if (eTempSdoCommand == CANopenSDOCommands.SDOREADRESPONSE)
                        {
                            writer.WriteStartElement("SDOUploadResponse");
                            writer.WriteAttributeString("communicationReference", _guidCommunicationReference.ToString());
                            writer.WriteStartElement("fdt:CommunicationData");
                            writer.WriteAttributeString( "byteArray", ConvertHelper.ToBinHexString( byData ) );
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                        // The error code is assembled from byData with the last byte as the most
                        // significant. For bytes 00 00 02 06 the loop gives 0x06, 0x0602, 0x060200
                        // and then 0x06020000, which is formatted as "6020000".
                        if (eTempSdoCommand == CANopenSDOCommands.SDOERROR)
                        {
                            UInt64 ulErrorCode = 0;
                            if (result != null)
                            {
                                for (int i = byData.Length - 1; i >= 0; i--)
                                {
                                    ulErrorCode <<= 8;
                                    ulErrorCode += byData[i];
                                }
                                // The hex code is inserted into the Error_SDOError format. It maps
                                // to "notSupportedFeature" because it differs from the
                                // no-connection string.
                                RespondErrorAndSetDtmsOffline(String.Format(Strings.Error_SDOError, ulErrorCode.ToString("X")));
                            }
                            else
                            {
                                RespondErrorAndSetDtmsOffline(Strings.Error_NoConnection);
                            }
                            // Returns before the FDT document is finished, so only the error frame
                            // reaches the DTM.
                            return;
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        String fdtFrame = fdtParameters.ToString();
                        // Addressed with the service's reference number in upper case when
                        // available, otherwise with the stored invoke ID.
                        String serviceInvokeId = guidServiceInvokeId.ToString().ToUpperInvariant();
                        // Respond to the calling DTM:
                        _callback.OnTransactionResponse(serviceInvokeId, fdtFrame);
                    }
                    else
                    {
                        // Respond to the calling DTM:
                        _callback.OnAbort(_guidCommunicationReference.ToString());
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Completion for emergency reads. While subscribed, it reports error results or sends an
        /// EMCYWrite frame with the received emergency data. It then starts the next read, so the
        /// loop runs until an UnsubscribeRequest clears the flag or a CommunicationBlocked result
        /// returns early.
        /// </summary>
        public void EmcyServiceFinished(IAsyncResult result)
        {
			Guid guidServiceInvokeId = new Guid(_stInvokeID);
            // Cleared before anything else so the re-arm below, or a later SubscribeRequest, can
            // start a new read.
            _bEmcyReadPending = false;

            IFdtService service = result.AsyncState as IFdtService;
            // After an unsubscribe, the completing read is neither reported nor re-armed.
            if (service != null && _bEmcySubscripted)
            {
                guidServiceInvokeId = service.ReferenceNumber;
                // ServiceNotSupported, NoLicense and CommunicationBusy are reported but fall
                // through to the re-arm below. Only CommunicationBlocked returns and ends the read
                // loop.
                if (service.ServiceResult == FdtServiceResults.ServiceNotSupported)
                {
                    RespondErrorAndSetDtmsOffline(Strings.Error_Unkown_service);
                }
                else if (service.ServiceResult == FdtServiceResults.NoLicense)
                {
                    RespondErrorAndSetDtmsOffline(Strings.Error_NoLicense);
                }
                else if (service.ServiceResult == FdtServiceResults.CommunicationBusy)
                {
                    RespondErrorAndSetDtmsOffline(Strings.Error_FDT_Busy);
                }
                if (service.ServiceResult == FdtServiceResults.CommunicationBlocked)
                {
                    RespondErrorAndSetDtmsOffline(Strings.Error_FDT_Blocked);
                    return;
                }
                if (service.ServiceResult == FdtServiceResults.Noerror)
                {
                    CANopenEmergencyReadService emcyService = service.FieldbusService as CANopenEmergencyReadService;
                    if (emcyService != null)
                    {
                        UInt16 uiEmergencyErrorCode = emcyService.uiEmergencyErrorCode;
                        Byte byErrorRegister = emcyService.byErrorRegister;
                        Byte[] abyManufacturerSpecificErrorCode = emcyService.abyManufacturerSpecificErrorCode;
                        try
                        {
                            StringWriter fdtParameters = new StringWriter();
                            XmlTextWriter writer = new XmlTextWriter(fdtParameters);
                            writer.Formatting = Formatting.Indented;
                            writer.WriteStartDocument();
                            writer.WriteStartElement("FDT");
                            writer.WriteAttributeString("xmlns", "x-schema:FDTCANopenCommunicationSchema.xml");
                            writer.WriteAttributeString("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
                            writer.WriteStartElement("EMCYWrite");
                            writer.WriteAttributeString("communicationReference", _guidCommunicationReference.ToString());
                            // The error code and error register are written as decimal text, for
                            // example an error code of 0x8130 is written as "33072". The
                            // manufacturer-specific bytes go through ConvertHelper.ToBinHexString.
                            writer.WriteAttributeString("emergencyErrorCode", uiEmergencyErrorCode.ToString());
                            writer.WriteAttributeString("errorRegister", byErrorRegister.ToString());
                            writer.WriteAttributeString("manufacturerSpecificErrorCode", ConvertHelper.ToBinHexString(abyManufacturerSpecificErrorCode));
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                            String fdtFrame = fdtParameters.ToString();
                            String serviceInvokeId = guidServiceInvokeId.ToString().ToUpperInvariant();

                            // Respond to the calling DTM:
                            _callback.OnTransactionResponse(serviceInvokeId, fdtFrame);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            
            if (_bEmcySubscripted)
            {
                // The next read is sent with the ID of the read that just completed when one was
                // available. A failed start clears the pending flag, and the loop then stops until
                // the next SubscribeRequest.
                _bEmcyReadPending = true;
                if (!_onlineService.CANopenEmergency((byte)_uiNodeID, guidServiceInvokeId, (UInt16)_uiEmcyId, new AsyncCallback(EmcyServiceFinished)))
                    _bEmcyReadPending = false;
            }
        }

    }
}
