/*
 * Receives the per-target callbacks of gateway operations and turns them into tree nodes.
 * DeviceCallback serves a full network scan and DeviceCallbackResolveName a scan for one name.
 * DeviceCallbackResolveBlkDrvAddr and DeviceCallbackResolveAddress each handle the resolution of a
 * single address. Each first checks that the gateway node is still the one registered in the
 * model, then applies CommSettingsFilterPassed, adds the node, sorts, and may make it the active
 * device after EnsureSafeOperation. The resolve callbacks read the shared _nodeResolverInfo set by
 * the method that started the operation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    public partial class CommunicationPage : UserControl, IEditorPage3
    {
        #region Eventhandler
        /// <summary>
        /// Handles one target reported by a full network scan. Accepted targets become device
        /// nodes. Rejected ones go to the gateway cache, which ScanNetwork clears before each scan.
        /// </summary>
        private void DeviceCallback(ITargetDescription devDesc, GatewayNetworkNode gwNode)
        {
            if (IsDisposed)
                return;

            try
            {
                // Drops results for a gateway that was removed or replaced in the meantime.
                if (_networkModel.FindGateway(gwNode.Gateway.GatewayGuid) == gwNode)
                {
					if (CommSettingsFilterPassed(devDesc))
					{
						DeviceNetworkNode devNode = _networkModel.AddDevice(gwNode, devDesc);

						// Expands the gateway row when its first device arrives.
						if (devNode.Parent.ChildCount == 1)
						{
							TreeTableViewNode parentTreeNode = _networkPathTreeTableView.GetViewNode(devNode.Parent);

							if (parentTreeNode != null)
								parentTreeNode.Expand();
						}


						if (_comEditor.DeviceEditorFrame != null)
						{
							IDeviceObject device = _comEditor.GetDeviceObject(false);
							if (device != null)
							{

                                long lDeviceID = -1;
                                long.TryParse(DeviceCommunicationHelper.GetDeviceID(device), out lDeviceID);
                                // There are three activation cases. If the device object records
                                // this gateway, address, type, ID and name must match. If it
                                // records a gateway the online manager no longer knows, or no
                                // gateway at all, the target is compared with the address and name
                                // stored by OnActivePathChanged, and no OEM safety popup may be
                                // configured.
                                if (!device.CommunicationSettings.Gateway.Equals(Guid.Empty))
								{  //we have an assigned gateway in our device object, so check them
                                    if (device.CommunicationSettings.Gateway.Equals(gwNode.Gateway.GatewayGuid))
                                    {  //the gateway in our device object is our scanning gateway
                                        if (device.CommunicationSettings.Address.Equals(devDesc.Address) &&          //same address (check further device props for >V3.5)
                                            (device.DeviceIdentification.Type == devDesc.Ident.Type) &&   //same type
                                            (lDeviceID == devDesc.Ident.Id))                                   //same id
                                        {//device object has the same address as the target we found on the network scan
                                            // With a matching name the node is activated without
                                            // asking. A different name goes through
                                            // EnsureSafeOperation, which may show prompts.
                                            if (device.CommunicationSettings is ICommunicationSettings2 && ((ICommunicationSettings2)device.CommunicationSettings).Name == devDesc.Name)
                                            {
                                                _networkModel.SetActiveDevice(devNode, true, true);
                                            }
                                            else
                                            {
                                                if (EnsureSafeOperation(devNode, true))
                                                {
                                                    _networkModel.SetActiveDevice(devNode, true, true);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {   //special case - its the same device but with a removed gateway - we want to update that anyway
                                        // Activates only if the online manager knows no gateway
                                        // with the recorded gateway's GUID. Address and name must
                                        // also equal the last active ones, type and ID must match,
                                        // and no OEM safety popup may be configured.
                                        IGateway wrongGw = SystemInstances.OnlineMgr.GetGateway(device.CommunicationSettings.Gateway);

                                        if (wrongGw == null && //only if our recorded gateway gets gets deleted later on (without an assigned gateway!)
                                            devNode.DeviceAddress.ToString() == OptionsHelper.LastActiveDeviceAddress &&          //same address
                                            devNode.Name == OptionsHelper.LastActiveDeviceName &&
                                            (device.DeviceIdentification.Type == devDesc.Ident.Type) &&   //same type
                                            (lDeviceID == devDesc.Ident.Id))                                   //same id
                                        {
                                            if (((PELTELOR.ElreVia.Core.IEngine3)SystemInstances.Engine).OEMCustomization.GetValue("OnlineConnection", "SafetyPopup") == null)
                                            {
                                                _networkModel.SetActiveDevice(devNode, true, true);
                                            }
                                        }
                                    }
								}
								else
								{
									if (devNode.DeviceAddress.ToString() == OptionsHelper.LastActiveDeviceAddress &&
                                        devNode.Name == OptionsHelper.LastActiveDeviceName &&
                                         (device.DeviceIdentification.Type == devDesc.Ident.Type) &&   //same type
                                         (lDeviceID == devDesc.Ident.Id) &&
										 devNode != null &&
                                        ((PELTELOR.ElreVia.Core.IEngine3)SystemInstances.Engine).OEMCustomization.GetValue("OnlineConnection", "SafetyPopup") == null)
									{
										_networkModel.SetActiveDevice(devNode, false, true);
									}
								}
							}
						}

						// A target drawn with the correct-target image counts as found for the
						// gateway. Its address is the one ScanComplete activates when it is the
						// only device found and nothing is active yet.
						if (devNode.ImageIndex == IMAGE_DEVICE_CORRECT_TARGET)
						{
							_comEditor.TrackGatewayDeviceFound(gwNode.Gateway.GatewayGuid);
							_deviceAddressToUse = devNode.DeviceAddress;
						}

						SortNetworkModel();
					}
					else
					{
						_networkModel.AddDeviceToGatewayCache(gwNode, devDesc);
					}
                }
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine(ex); }
        }

        /// <summary>
        /// Handles the answer to a block driver address resolve started by AddDeviceByTcpIPAddress
        /// or ScanForDeviceByIpAddress. Only ITargetDescription3 answers are processed. For each
        /// processed answer, the finally block clears _nodeResolverInfo, including after a cancel
        /// or an error.
        /// </summary>
        private void DeviceCallbackResolveBlkDrvAddr(ITargetDescription devDesc, GatewayNetworkNode gwNode)
        {
            if (IsDisposed)
                return;

            Debug.Assert(gwNode != null && _nodeResolverInfo != null, "gwNode != null && _nodeResolverInfo != null");

			if (devDesc is ITargetDescription3)
			{
				try
				{
					if (_networkModel.FindGateway(gwNode.Gateway.GatewayGuid) == gwNode)
					{
						// do check for communication settings filter
						// do prompt for invalid target

						if (!CommSettingsFilterPassed(devDesc))
						{
							NodeResolverInfo nodeResolveInfo = _nodeResolverInfo;
							// A filtered-out target needs the user's confirmation. Cancel returns,
							// and the finally block still clears the request.
							if (SystemInstances.Engine.MessageService.Prompt(string.Format(Strings.InvalidTarget, _cbFilterType.Text), PromptChoice.OKCancel, PromptResult.OK) == PromptResult.Cancel)
								return;

							// the message service changed this, so reassign
							_nodeResolverInfo = nodeResolveInfo;
						}

						// if user did enter the IP address directly, delete this node first, to keep here only
						// the resolved part.
						if (_nodeResolverInfo.AddressString != string.Empty)
						{
							DeviceNetworkNode tmpNode = _networkModel.FindDevice(gwNode.Gateway.GatewayGuid, _nodeResolverInfo.AddressString);

							if (tmpNode != null)
								_networkModel.RemoveDevice(tmpNode);
						}

						// A null result means the address already exists, so the existing node is
						// looked up for selection. Activation needs both the request's active flag
						// and EnsureSafeOperation. The first SetActiveDevice flag is false only
						// when the name is unchanged.
						DeviceNetworkNode devNode = _networkModel.AddDeviceWithBlockDriverAddress(gwNode, (ITargetDescription3)devDesc, _nodeResolverInfo);
						_comEditor.TrackGatewayDeviceFound(gwNode.Gateway.GatewayGuid);

						if (devNode != null && _nodeResolverInfo.IsActiveDevice && EnsureSafeOperation(devNode, true))
						{
							if (devNode.Name == _nodeResolverInfo.NodeName)
								_networkModel.SetActiveDevice(devNode, false, true);
							else
								_networkModel.SetActiveDevice(devNode, true, true);
						}
						else if (devNode == null)
						{
							devNode = _networkModel.FindDevice(gwNode.Gateway.GatewayGuid, devDesc.Address);
						}

						SortNetworkModel();

						SelectedNetworkNode = devNode;

					}
				}
				catch (Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);

				}
				finally
				{
					_nodeResolverInfo = null;
				}
			}
        }

        /// <summary>
        /// Handles the answer to ScanForDeviceByAddress. A node built from the answer replaces the
        /// placeholder node for the requested address. When the online manager supports it, the
        /// description is recreated with the parent device's address as the resolved address.
        /// PingFailed, set when the request started, is reset on the new node.
        /// </summary>
        private void DeviceCallbackResolveAddress(ITargetDescription devDesc, GatewayNetworkNode gwNode)
        {
            if (IsDisposed || _nodeResolverInfo == null)
                return;

            try
            {
                if (_networkModel.FindGateway(gwNode.Gateway.GatewayGuid) == gwNode)
                {
                    _comEditor.TrackGatewayDeviceFound(gwNode.Gateway.GatewayGuid);
                    IDeviceAddress resolvedAddr = gwNode.Gateway.Driver.CreateDeviceAddress();
                    resolvedAddr.SetAddress(_nodeResolverInfo.AddressString);
                    DeviceNetworkNode devNodeBefore = _networkModel.FindDevice(gwNode.Gateway.GatewayGuid, resolvedAddr);
					Debug.Assert(devNodeBefore != null, "DeviceNetworkNode for the current 'Resolve Address' is not in the model anymore!");

                    if (devNodeBefore != null)
                    {
                        DeviceNetworkNode devNode = null;
						ITargetDescription newDevDesc2 = null;
						try
						{
							string stParentsIpAddress = string.Empty;
							if (devDesc is ITargetDescription3 && SystemInstances.OnlineMgr is IOnlineManager3 && devNodeBefore.Parent != null)
							{
								IDeviceAddress newDeviceResolvedAddr2 = gwNode.Gateway.Driver.CreateDeviceAddress();
								if (devNodeBefore.Parent is DeviceNetworkNode)
								{
									stParentsIpAddress = ((DeviceNetworkNode)devNodeBefore.Parent).GetNodeAddress();
									newDeviceResolvedAddr2.SetAddress(stParentsIpAddress);
								}
								ITargetDescription3 devDesc3=devDesc as ITargetDescription3;
								newDevDesc2 = ((IOnlineManager3)SystemInstances.OnlineMgr).CreateTargetDescription2(resolvedAddr, newDeviceResolvedAddr2, (uint)devDesc.Ident.Type, (uint)devDesc.Ident.Id, (uint)devDesc.Ident.Version, devDesc3.Name, devDesc3.TypeName, devDesc3.VendorName);
							}
						}
						catch { }

						// The old node is removed before the new one is added. If the add returns
						// null, the node already present for that address is used.
						_networkModel.RemoveDevice(devNodeBefore);


                        if (_nodeResolverInfo.BlockDriver == BlockDriverType.RAW)
                        {
							if (newDevDesc2 != null)
								devNode = _networkModel.AddDevice(gwNode, newDevDesc2);
							else
	                            devNode = _networkModel.AddDevice(gwNode, devDesc);
                        }
                        else
                        {
							if (newDevDesc2 != null)
								devNode = _networkModel.AddDeviceWithBlockDriverAddress(gwNode, (ITargetDescription3)newDevDesc2, _nodeResolverInfo);
							else
								devNode = _networkModel.AddDeviceWithBlockDriverAddress(gwNode, (ITargetDescription3)devDesc, _nodeResolverInfo);
                        }

						// When the add returns null, the existing node with that address is used.
						if (devNode == null)
							devNode = _networkModel.FindDevice(gwNode.Gateway.GatewayGuid, (newDevDesc2 ?? devDesc).Address);

						devNode.PingFailed = false;
						SortNetworkModel();

                        SelectedNetworkNode = devNode;

						// Reactivates the node when the replaced one was active, with the same
						// name rule as the block driver callback.
						if (_nodeResolverInfo.IsActiveDevice)
						{
							if (EnsureSafeOperation(devNode, true))
							{
								if (devNode.Name == devNodeBefore.Name)
									_networkModel.SetActiveDevice(devNode, false, true);
								else
									_networkModel.SetActiveDevice(devNode, true, true);
							}
						}
                    }
                }
            }
            catch(Exception ex)
            {                
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                _nodeResolverInfo = null;
            }
        }

        /// <summary>
        /// Handles targets from a scan for one name, started by ScanForDeviceByName. Targets with
        /// other names are ignored. The first matching answer removes the placeholder nodes for the
        /// request's address. The request stays set after this callback; ScanComplete clears it.
        /// </summary>
        private void DeviceCallbackResolveName(ITargetDescription devDesc, GatewayNetworkNode gwNode)
        {
            if (IsDisposed || _nodeResolverInfo == null)
                return;

            try
            {
                if (_networkModel.FindGateway(gwNode.Gateway.GatewayGuid) == gwNode)
                {
                    List<DeviceNetworkNode> unresolved = FindUnresolvedNodes(gwNode.Gateway.GatewayGuid, devDesc);

					if (devDesc.Name.Equals(_nodeResolverInfo.NodeName))
                    {
                        if (_comEditor.TrackGatewayGetDevicesFound(gwNode.Gateway.GatewayGuid) == 0)
                        {
                            // nothing found yet, so remove 'unresolved'
                            foreach (DeviceNetworkNode node in unresolved)
                            {
                                _networkModel.RemoveDevice(node);
                            }
                        }
                        _comEditor.TrackGatewayDeviceFound(gwNode.Gateway.GatewayGuid);

						// do check for communication settings filter
						// do prompt for invalid target

						if (!CommSettingsFilterPassed(devDesc))
						{
							NodeResolverInfo nodeResolveInfo = _nodeResolverInfo;
							if (SystemInstances.Engine.MessageService.Prompt(string.Format(Strings.InvalidTarget, _cbFilterType.Text), PromptChoice.OKCancel, PromptResult.OK) == PromptResult.Cancel)
								return;

							// the message service changed this, so reassign
							_nodeResolverInfo = nodeResolveInfo;
						}

						DeviceNetworkNode devNode = _networkModel.AddDevice(gwNode, devDesc);
						SortNetworkModel();
						SelectedNetworkNode = devNode;

						// Activation happens once per request. The active flag is cleared after
						// the first successful activation, so later matches are only added.
						if (_nodeResolverInfo.IsActiveDevice)
						{
							if (EnsureSafeOperation(devNode, true))
							{
								_networkModel.SetActiveDevice(SelectedNetworkNode as DeviceNetworkNode, true, true);
								_nodeResolverInfo.IsActiveDevice = false;
							}
						}
					}
                    else
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Collects nodes listed under the request's address string, but only when the target name
        /// matches the request. The loop stops as soon as FindDevice returns null or a node that
        /// was already collected.
        /// </summary>
        private List<DeviceNetworkNode> FindUnresolvedNodes(Guid guid, ITargetDescription devDesc)
        {
            List<DeviceNetworkNode> unresolved = new List<DeviceNetworkNode>();

            if (_nodeResolverInfo != null)
            {
                if (devDesc.Name.Equals(_nodeResolverInfo.NodeName))
                {
                    do
                    {
                        DeviceNetworkNode node = _networkModel.FindDevice(guid, _nodeResolverInfo.AddressString);

                        if (node != null && !unresolved.Contains(node))
                            unresolved.Add(node);
                        else
                            break;
                    } while (true);
                }
            }
            return unresolved;
        }
        #endregion
    }
}
