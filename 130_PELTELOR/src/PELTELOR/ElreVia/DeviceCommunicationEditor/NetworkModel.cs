/*
 * Keeps a tree-table of gateways and the devices found behind them, and tracks one "active" device
 * node. Gateway nodes sit directly under Sentinel. Device nodes are filled in from each gateway's
 * cached device list. Rebuild, RebuildWithFilter and RebuildFromGateway clear a gateway's children
 * and re-add them through AddDeviceToModel. That method drops duplicate addresses and passes
 * placement to AddDeviceNode, which finds or creates a parent node and moves existing descendants
 * under the new node. Each structural edit is followed by a RaiseInserted, RaiseRemoved,
 * RaiseChanged or RaiseStructureChanged call so views stay in step. SetActiveDevice is where the
 * active node is normally switched. It checks the communication page's online device, can be
 * vetoed through BeforeActivePathChanged, and then raises ActivePathChanged. It may also write a
 * derived address into a single child device object.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceCommunicationEditor;


namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// Handler for the cancellable notice sent before the active device changes.
    /// RaiseBeforeActivePathChanged treats a non-null Exception left on the arguments as a veto.
    /// </summary>
    public delegate void BeforeActivePathChangedHandler(object sender, CancelEventArgsEx e);
    /// <summary>
    /// Handler for the notice sent after a non-dummy device, or a renamed same device, became
    /// active.
    /// </summary>
    public delegate void ActivePathChangedHandler(object sender, EventArgs e);


    /// <summary>
    /// Tree-table model whose root children are GatewayNetworkNode objects and whose deeper nodes
    /// are DeviceNetworkNode objects. Several lookups cast every Sentinel child to
    /// GatewayNetworkNode, so only gateway nodes may be added at root level.
    /// </summary>
    public class NetworkModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Construct the object and pass an ImageList for the tree node images
        /// </summary>

        internal NetworkModel(ImageList networkImageList, long lTargetID, long lTargetType)
        {
            // The target id and type go into every DeviceNetworkNode this model builds and into
            // the custom gateway selector. They stay -1 only if the constructor were bypassed.
            _lTargetID = lTargetID;
            _lTargetType = lTargetType;
            _networkImageList = networkImageList;

            // A single unnamed, left-aligned column draws every node through NetworkNodeRenderer,
            // using the same image list that GetNetworkImage reads from.
            UnderlyingModel.AddColumn("", HorizontalAlignment.Left,
                new NetworkNodeRenderer(_networkImageList),
                TextBoxTreeTableViewEditor.TextBox, false);

        }

        /// <summary>
        /// Discards all root nodes and creates one gateway node per gateway returned by
        /// GetGatewaysToUse, filling each from that gateway's device cache. The _activeDevice field
        /// is not touched here.
        /// </summary>
        public void Rebuild()
        {
            UnderlyingModel.ClearRootNodes();

            IGateway[] gwList = GetGatewaysToUse();
            GatewayNetworkNode gwNode = null;
            foreach (IGateway gw in gwList)
            {
                // Bitwise test on the flags: any gateway whose Flags include GatewayFlags.PLC gets
                // no node at all.
                if ((gw.Flags & GatewayFlags.PLC) == 0)
                {
                    gwNode = AddGateway(gw);
                    RebuildFromGateway(gwNode);
                }
            }
        }

        /// <summary>
        /// Chooses the gateway list. The online manager's list is the default. A registered
        /// ICustomGatewaySelector plug-in can substitute its own list, based on that default and
        /// this model's target id and type.
        /// </summary>
        private IGateway[] GetGatewaysToUse()
        {
            IGateway[] serverGatewayList = SystemInstances.OnlineMgr.GetGateways();
            IGateway[] customGatewayList = null;

            List<Guid> customGwSelectorGuids = new List<Guid>(ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICustomGatewaySelector).FullName, null));
            // A selector is consulted only when exactly one plug-in type is registered. With none,
            // or with two or more, the server list is used unchanged.
            if (customGwSelectorGuids != null && customGwSelectorGuids.Count == 1)
            {
                // The "as" cast yields null if the created instance does not implement the
                // interface. The resulting call then throws into the empty catch below.
                ICustomGatewaySelector customGwSelector = ComponentManager.Singleton.InstanceFactory.CreateInstance(customGwSelectorGuids[0], null) as ICustomGatewaySelector;
                try
                {
                    customGatewayList = customGwSelector.GetCustomGateways(serverGatewayList, _lTargetID, _lTargetType);
                    // A null result, or any exception from creating or calling the selector,
                    // leaves the server list in effect.
                    if (customGatewayList != null)
                        return customGatewayList;
                }
                catch
                { }
            }

            return serverGatewayList;
        }

        /// <summary>
        /// Refills every gateway's children from its cache, optionally filtered against stID and
        /// stType, and tries to re-find the previous active node. The match is made by name,
        /// address text and gateway guid, because the old node objects are discarded. If nothing
        /// matches on the active node's gateway, the old node object is put back as a dummy and
        /// made active again. Every SetActiveDevice call here passes true as its third argument, so
        /// the connected-device check in that method is bypassed.
        /// </summary>
        internal void RebuildWithFilter(PELTELOR.ElreVia.DeviceObject.CommSettingFilterEnum filter, DeviceNetworkNode activeNode, string stID, string stType)
        {
            string stDeviceName = string.Empty;
            string stAddress = string.Empty;

            GatewayNetworkNode activeGatewayNode = null;

            // This flag never becomes true, so none of the SetActiveDevice calls from this method
            // raise BeforeActivePathChanged.
            bool bActiveNodeIsSelected = false;

            bool bActiveDeviceFound = false;

            // The active node's identity is captured as strings before any children are cleared.
            // An active node without an address leaves both strings empty and no gateway node
            // recorded.
            if(activeNode!=null && activeNode.DeviceAddress!=null)
            {
                stDeviceName = activeNode.Name;
                stAddress = activeNode.DeviceAddress.ToString();
                activeGatewayNode = NetworkModelHelper.GetGatewayNode(activeNode);
            }

            if(filter == PELTELOR.ElreVia.DeviceObject.CommSettingFilterEnum.None)
            {
                for (int nChildIndex = 0; nChildIndex < Sentinel.ChildCount; ++nChildIndex)
                {//based on each gateway node
                    GatewayNetworkNode gwNode = Sentinel.GetChild(nChildIndex) as GatewayNetworkNode;
                    if (gwNode != null)
                    {
                        // Children are dropped and a structure change is raised before re-adding,
                        // so the view discards the old subtree first.
                        gwNode.ClearChildren();
                        base.RaiseStructureChanged(new TreeTableModelEventArgs(gwNode, 0, null));

                        foreach (ITargetDescription targetDesc in gwNode.Gateway.GetCachedDevices())
                        {
                            DeviceNetworkNode devicenode = AddDeviceToModel(gwNode, targetDesc);
                            // A cached device becomes active only if name, address text and
                            // gateway guid all equal the captured values.
                            if (devicenode != null && devicenode.Name == stDeviceName && devicenode.DeviceAddress != null
                                && devicenode.DeviceAddress.ToString() == stAddress && gwNode.Gateway.GatewayGuid == activeGatewayNode.Gateway.GatewayGuid)
                            {
                                SetActiveDevice(devicenode, bActiveNodeIsSelected, true);
                                bActiveDeviceFound = true;
                            }
                        }

                        // bActiveDeviceFound is not reset per gateway. Once the active device has
                        // been found or restored on any gateway, later gateways skip this restore
                        // step.
                        if (!bActiveDeviceFound && activeGatewayNode != null && gwNode.Gateway.GatewayGuid == activeGatewayNode.Gateway.GatewayGuid)
                        {
                            AddDeviceNode(activeGatewayNode, activeNode);
                            SetActiveDevice(activeNode, false, true);
                            // The dummy flag is set only after SetActiveDevice has run, so during
                            // that call the node's earlier IsDummy value decides whether
                            // ActivePathChanged fires.
                            activeNode.IsDummy = true;
                            bActiveDeviceFound = true;
                        }
                    }
                }
            }
            else
            {
                long lID = 0;
                try
                {
                    // With no active node there is nothing to restore. Starting the flag at true
                    // skips both the per-gateway restore and the final clearing below.
                    if (activeNode == null)
                        bActiveDeviceFound = true;
                    // stID is read as hexadecimal with its spaces removed. For example, "00 1A"
                    // becomes "001A", which gives 26. Null, empty or non-hex text throws, and the
                    // catch then falls back to an unfiltered Rebuild.
                    lID = Convert.ToInt64(stID.Replace(" ", ""), 16);
                    for (int nChildIndex = 0; nChildIndex < Sentinel.ChildCount; ++nChildIndex)
                    {//based on each gateway node
                        GatewayNetworkNode gwNode = Sentinel.GetChild(nChildIndex) as GatewayNetworkNode;
                        if (gwNode != null)
                        {
                            gwNode.ClearChildren();
                            base.RaiseStructureChanged(new TreeTableModelEventArgs(gwNode, 0, null));

                            // Both named filters apply the same test. A cached device is kept if
                            // its TypeName equals the fixed type-name string, or if its Ident.Id
                            // equals lID and its Ident.Type text equals stType. Any other non-None
                            // filter value adds no cached devices, but the restore step still
                            // runs.
                            if (filter == CommSettingFilterEnum.ExcludeDifferentPLCType)
                            {
                                foreach (ITargetDescription targetDesc in gwNode.Gateway.GetCachedDevices())
                                {
                                    // For example, with lID 26 and stType "4096", a cached device
                                    // with Id 26 and Type 4096 is shown. One with Id 26 and Type
                                    // 4097 is dropped unless it carries the fixed type name.
                                    if (targetDesc.TypeName == "89A6DC71-DA43-43e6-BD3C-DAEC43D49856" ||
                                        (targetDesc.Ident.Id == lID && targetDesc.Ident.Type.ToString() == stType))
                                    {
                                        DeviceNetworkNode devicenode = AddDeviceToModel(gwNode, targetDesc);
                                        if (devicenode != null && devicenode.Name == stDeviceName && devicenode.DeviceAddress != null
                                            && devicenode.DeviceAddress.ToString() == stAddress && gwNode.Gateway.GatewayGuid == activeGatewayNode.Gateway.GatewayGuid)
                                        {
                                            SetActiveDevice(devicenode, bActiveNodeIsSelected, true);
                                            bActiveDeviceFound = true;
                                        }
                                    }
                                }
                            }
                            else if (filter == CommSettingFilterEnum.PermitDifferentPLCType)
                            {
                                foreach (ITargetDescription targetDesc in gwNode.Gateway.GetCachedDevices())
                                {
                                    if (targetDesc.TypeName == "89A6DC71-DA43-43e6-BD3C-DAEC43D49856" ||
                                        (targetDesc.Ident.Id == lID && targetDesc.Ident.Type.ToString() == stType))
                                    {
                                        DeviceNetworkNode devicenode = AddDeviceToModel(gwNode, targetDesc);
                                        if (devicenode != null && devicenode.Name == stDeviceName && devicenode.DeviceAddress != null
                                            && devicenode.DeviceAddress.ToString() == stAddress && gwNode.Gateway.GatewayGuid == activeGatewayNode.Gateway.GatewayGuid)
                                        {
                                            SetActiveDevice(devicenode, bActiveNodeIsSelected, true);
                                            bActiveDeviceFound = true;
                                        }
                                    }
                                }
                            }

                            if (!bActiveDeviceFound && activeGatewayNode != null && gwNode.Gateway.GatewayGuid == activeGatewayNode.Gateway.GatewayGuid)
                            {
                                AddDeviceNode(activeGatewayNode, activeNode);
                                SetActiveDevice(activeNode, false, true);
                                activeNode.IsDummy = true;
                                bActiveDeviceFound = true;
                            }
                        }
                    }

                    // If no gateway yielded or restored the active node, the selection is cleared
                    // without raising the before-event.
                    if (!bActiveDeviceFound)
                        SetActiveDevice(null, false);
                }
                catch
                {
                    Rebuild();
                }                
            }
        }

        /// <summary>
        /// Clears one gateway's children, then adds each cached description. AddDeviceToModel
        /// ignores a second description with an already-present resolved address, so duplicates in
        /// the cache produce one node.
        /// </summary>
        internal void RebuildFromGateway(GatewayNetworkNode gwNode)
        {
            gwNode.ClearChildren();
            base.RaiseStructureChanged(new TreeTableModelEventArgs(gwNode, 0, null));

            foreach (ITargetDescription targetDesc in gwNode.Gateway.GetCachedDevices())
                AddDeviceToModel(gwNode, targetDesc);
        }

        /// <summary>
        /// Add a gateway to the model
        /// </summary>
        /// <param name="stName">The name of the new gateway</param>
        /// <param name="guidDriver">The guid of the driver that provides communication to the target device</param>
        /// <param name="paramsDriver">The driver specific parameters</param>
        /// <returns></returns>
        public GatewayNetworkNode AddGateway(string stName, Guid guidDriver, IGatewayParams paramsDriver)
        {
            // The gateway is first registered with the online manager and only then wrapped in a
            // root node. The internal AddGateway(IGateway) overload does the wrapping without
            // registering.
            IGateway gateway = SystemInstances.OnlineMgr.AddGateway(stName, guidDriver, paramsDriver);
            return AddGateway(gateway);
        }

        /// <summary>
        /// Change the name and the driver of this gateway
        /// </summary>
        /// <param name="gwNode"></param>
        /// <param name="stName"></param>
        /// <param name="guidDriver"></param>
        /// <param name="paramsDriver"></param>
        /// <returns></returns>
        public GatewayNetworkNode ChangeGateway(GatewayNetworkNode gwNode, string stName, Guid guidDriver, IGatewayParams paramsDriver)
        {
            // When the active device sits under this gateway, the before-event is raised first. A
            // veto returns the same node with the gateway unchanged.
            GatewayNetworkNode gwNodeActive = null;
            bool bActiveInGateway = false;
            if (this.ActiveDeviceNode != null)
            {
                gwNodeActive = NetworkModelHelper.GetGatewayNode(this.ActiveDeviceNode);
                // Reference comparison: only this exact node object counts, not another node for
                // the same gateway.
                if (ReferenceEquals(gwNodeActive, gwNode))
                {
                    if (!RaiseBeforeActivePathChanged())
                        return gwNode; //cancel
                    bActiveInGateway = true;
                }
            }

            gwNode.Gateway.Name = stName;
            gwNode.Gateway.DriverGuid = guidDriver;
            gwNode.Gateway.DriverParameters = paramsDriver;

            // The same node at the same address and gateway is re-applied, so SetActiveDevice
            // treats it as the same device. ActivePathChanged then fires only if the node name
            // differs from the non-empty name in the device object.
            if (bActiveInGateway)
                SetActiveDevice(this.ActiveDeviceNode, false);

            return gwNode;
        }

        /// <summary>
        /// Clear the device cache - re-browse the network for pruning information
        /// </summary>
        /// <param name="gwNode"></param>
        public void ClearGatewayCache(GatewayNetworkNode gwNode)
        {
            //To keep the ActiveNode, the dummy ActiveNode is recovered again, after rescanning network
            DeviceNetworkNode activeDummyNode = null;

            // Before the cache is wiped, a detached dummy copy of the active node is built from
            // its description. This lets the selection be restored even if the rebuilt cache no
            // longer lists that device.
            if (ActiveDeviceNode != null && NetworkModelHelper.GetGatewayNode(ActiveDeviceNode) == gwNode)
            {
                activeDummyNode = new DeviceNetworkNode(ActiveDeviceNode.DeviceDescription, _lTargetID, _lTargetType, null);
                activeDummyNode.IsDummy = true;
            }

            // Order matters: the cache is cleared first, so RebuildFromGateway shows only what the
            // gateway reports afterwards.
            gwNode.Gateway.ClearDeviceCache();
            this.RebuildFromGateway(gwNode);

            if (activeDummyNode != null)
            {
                // The rebuilt subtree is searched by the old address. If nothing is found, the
                // dummy copy is inserted and activated. That path does not bypass the
                // connected-device check, so it returns early while the online device is
                // connected. If the address is found, the new node is activated instead.
                DeviceNetworkNode foundActiveNode = gwNode.FindDevice(activeDummyNode.DeviceAddress);
                if (foundActiveNode == null)
                {
                    this.AddDeviceNode(gwNode, activeDummyNode);
                    this.SetActiveDevice(activeDummyNode, false, false);
                }
                else
                {
                    this.SetActiveDevice(foundActiveNode, false, true);
                    _activeDevice = foundActiveNode;
                }
            }
        }

        /// <summary>
        /// An active device under this gateway is removed first. That clears the selection and
        /// moves that device's children before the gateway is unregistered, detached from Sentinel
        /// and removed from the root list.
        /// </summary>
        public void RemoveGateway(GatewayNetworkNode gwNode)
        {
            if (this.ActiveDeviceNode != null)
            {
                GatewayNetworkNode gwNodeActive = null;
                gwNodeActive = NetworkModelHelper.GetGatewayNode(this.ActiveDeviceNode);
                if (ReferenceEquals(gwNodeActive, gwNode))
                    RemoveDevice(this.ActiveDeviceNode);
            }

            SystemInstances.OnlineMgr.RemoveGateway(gwNode.Gateway.GatewayGuid);
            gwNode.Parent = null;
            this.UnderlyingModel.RemoveRootNode(gwNode);
        }

        /// <summary>
        /// Linear scan of the root nodes that returns the first gateway whose guid matches, or
        /// null. The cast throws InvalidCastException if a root child is not a gateway node.
        /// </summary>
        public GatewayNetworkNode FindGateway(Guid guidGateway)
        {
            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                GatewayNetworkNode gwNode = (GatewayNetworkNode)Sentinel.GetChild(i);
                Guid guid = (Guid)gwNode.Gateway.GatewayGuid;
                if (guid.Equals(guidGateway))
                    return gwNode;
            }
            return null;
        }

        /// <summary>
        /// Compares names with String.Equals, which is case-sensitive and ordinal, and returns the
        /// first match or null.
        /// </summary>
        public GatewayNetworkNode FindGatewayByName(string stGateway)
        {
            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                GatewayNetworkNode gwNode = (GatewayNetworkNode)Sentinel.GetChild(i);
                if (gwNode.Name.Equals(stGateway))
                    return gwNode;
            }
            return null;
        }

        /// <summary>
        /// Both addresses come from the gateway's driver. The parent address is parsed from an
        /// empty string. The result is null when AddDeviceToModel refuses the description, for
        /// example when a non-dummy node already holds that address.
        /// </summary>
        public DeviceNetworkNode AddDevice(GatewayNetworkNode gwNode, string stAddress, string stName)
        {
            IDeviceAddress address = gwNode.Gateway.Driver.CreateDeviceAddress(stAddress);
            IDeviceAddress parentAddress = gwNode.Gateway.Driver.CreateDeviceAddress("");
            ITargetDescription desc = SystemInstances.OnlineMgr.CreateTargetDescription(address, parentAddress, stName);
            return AddDevice(gwNode, desc);
        }

        public DeviceNetworkNode AddDevice(GatewayNetworkNode gwNode, ITargetDescription devDesc)
        {
            // The cast to ITargetDescription2 throws if the description lacks that interface.
            // AddDeviceToModel also returns null unless the description implements
            // ITargetDescription3, and only a non-null node leads to a cache entry.
            DeviceNetworkNode devNode = AddDeviceToModel(gwNode, (ITargetDescription2)devDesc);
            if (devNode != null)
            {
                gwNode.Gateway.AddDeviceToCache(devDesc);
            }
            return devNode;
        }

        /// <summary>
        /// Creates the node from explicit resolver data. On success, the block driver and an
        /// "ip:port" address are copied into the description. The address is the IP text from
        /// IPAddress.ToString, a colon, and the port number. The description is then flagged
        /// LockToCache before it is cached.
        /// </summary>
        internal DeviceNetworkNode AddDeviceWithBlockDriverAddress(GatewayNetworkNode gwNode, ITargetDescription3 devDesc, NodeResolverInfo nodeResolverInfo)
        {
            DeviceNetworkNode devNode = AddDeviceToModelWithBlockDriverAddress(gwNode, devDesc, nodeResolverInfo);
            if (devNode != null)
            {
                devDesc.BlockDriver = nodeResolverInfo.BlockDriver;
                devDesc.BlockDriverAddress = nodeResolverInfo.IP.ToString() + ":" + nodeResolverInfo.Port.ToString();
                ((ITargetDescription)devDesc).LockToCache = true;
                gwNode.Gateway.AddDeviceToCache((ITargetDescription)devDesc);
            }
            return devNode;
        }

        /// <summary>
        /// Add a target description directly in the device cache of the specified gateway
        /// </summary>
        /// <param name="gwNode"></param>
        /// <param name="devDesc"></param>
        internal void AddDeviceToGatewayCache(GatewayNetworkNode gwNode, ITargetDescription devDesc)
        {
            gwNode.Gateway.AddDeviceToCache(devDesc);
        }

        /// <summary>
        /// Central insertion step shared by every rebuild and add path. It returns null if the
        /// description is not ITargetDescription3, if gwNode is null, or if a non-dummy node
        /// already holds the same resolved address. An existing dummy node at that address is
        /// updated in place. Any other description gets a new node placed by AddDeviceNode.
        /// Descriptions with a block driver are passed to AddDeviceToModelWithBlockDriverAddress.
        /// </summary>
        private DeviceNetworkNode AddDeviceToModel(GatewayNetworkNode gwNode, ITargetDescription devDesc)
        {
            DeviceNetworkNode devNode = null;

            ITargetDescription3 devDesc3 = devDesc as ITargetDescription3;
            if (devDesc3 != null && gwNode != null)
            {
                if (devDesc3.BlockDriver == BlockDriverType.None)
                {
                    devNode = gwNode.FindDevice(devDesc3.Address);
                    // Unresolved addresses skip this duplicate check, so several unresolved
                    // devices each get their own node instead of merging into one.
                    if (devNode != null && !devDesc3.Address.ToString().Equals(AddressMode.UNRESOLVED_ADDRESS))
                    {
                        if (devNode.IsDummy != true)
                            return null;
                        else
                        {
                            // The dummy node takes over the real description and name. It stays a
                            // dummy only if the description carries the fixed type-name string.
                            devNode.DeviceDescription = devDesc3;
                            devNode.Name = devDesc3.Name;
                            if (devDesc3.TypeName == "89A6DC71-DA43-43e6-BD3C-DAEC43D49856")
                                devNode.IsDummy = true;
                            else
                                devNode.IsDummy = false;

                            base.RaiseChanged(new TreeTableModelEventArgs(devNode.Parent, devNode.Parent.GetIndex(devNode), devNode));
                        }
                    }
                    else
                    {
                        devNode = new DeviceNetworkNode(devDesc3, _lTargetID, _lTargetType, null);
                        // A node whose address equals AddressMode.UNRESOLVED_ADDRESS is always
                        // marked as a dummy.
                        if (devDesc3.Address.ToString().Equals(AddressMode.UNRESOLVED_ADDRESS))
                        {
                            devNode.IsDummy = true;
                        }

                        AddDeviceNode(gwNode, devNode);
                    }

                    // After placement, a parent device node with an empty name, such as one
                    // created by AddDeviceNode, is named from the first cached description whose
                    // address text equals the parent's address. Changed is raised only if that
                    // parent is still attached.
                    if (devNode != null && devNode.Parent != null && devNode.Parent is DeviceNetworkNode)
                    {
                        DeviceNetworkNode parentNode = devNode.Parent as DeviceNetworkNode;
                        if (parentNode.Name == string.Empty && parentNode.DeviceAddress != null)
                        {
                            string stParentAddress = ((DeviceNetworkNode)devNode.Parent).DeviceAddress.ToString();

                            ITargetDescription[] arDesc = gwNode.Gateway.GetCachedDevices();
                            foreach (ITargetDescription devDesc2 in arDesc)
                            {
                                if (devDesc2.Name != null && devDesc2.Address != null && devDesc2.Address.ToString() == stParentAddress)
                                {
                                    parentNode.Name = devDesc2.Name;
                                    if (parentNode.Parent == null)
                                        break;
                                    base.RaiseChanged(new TreeTableModelEventArgs(parentNode.Parent, parentNode.Parent.GetIndex(parentNode), parentNode));
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    devNode = AddDeviceToModelWithBlockDriverAddress(gwNode, devDesc3);
                }
            }

            return devNode;
        }

        private DeviceNetworkNode AddDeviceToModelWithBlockDriverAddress(GatewayNetworkNode gwNode, ITargetDescription3 devDesc)
        {
            // Only TCP block drivers are handled, and any other type returns null. The address is
            // split at its first colon, IP before and port after. Both parts must parse. Text
            // without a colon leaves the IP empty, so IPAddress.TryParse fails and null is
            // returned.
            if (devDesc.BlockDriver == BlockDriverType.TCP)
            {
                string stIP = string.Empty;
                string stPort = string.Empty;
                IPAddress ipAddress = null;
                ushort nPort = 11740;
                if (devDesc.BlockDriverAddress.Contains(":"))
                    try
                    {
                        stIP = devDesc.BlockDriverAddress.Substring(0, devDesc.BlockDriverAddress.IndexOf(":"));
                        stPort = devDesc.BlockDriverAddress.Substring(devDesc.BlockDriverAddress.IndexOf(":") + 1);
                    }
                    catch { }
                if (System.Net.IPAddress.TryParse(stIP, out ipAddress) && UInt16.TryParse(stPort, out nPort))
                {
                    NodeResolverInfo nodeResolverInfo = new NodeResolverInfo(ipAddress, nPort, devDesc.BlockDriver, BlockDriverFlags.None, string.Empty, null, false);
                    return AddDeviceToModelWithBlockDriverAddress(gwNode, devDesc, nodeResolverInfo);
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the plain path, any existing node at this address blocks insertion, whether or
        /// not it is a dummy.
        /// </summary>
        private DeviceNetworkNode AddDeviceToModelWithBlockDriverAddress(GatewayNetworkNode gwNode, ITargetDescription3 devDesc, NodeResolverInfo nodeResolverInfo)
        {
            DeviceNetworkNode devNode = gwNode.FindDevice(devDesc.Address);
            if (devNode != null)
                return null; //otherwise: no dummy node available
            devNode = new DeviceNetworkNode(devDesc, _lTargetID, _lTargetType, nodeResolverInfo);
            AddDeviceNode(gwNode, devNode);
            return devNode;
        }

        /// <summary>
        /// The child index is read before removal so the Removed event can report it. Nothing
        /// happens unless the device has a gateway ancestor.
        /// </summary>
        public void RemoveDevice(DeviceNetworkNode device)
        {
            GatewayNetworkNode gwNode = NetworkModelHelper.GetGatewayNode(device);
            NetworkNode parent = ((NetworkNode)device.Parent);
            int nIndex = parent.GetIndex(device);

            if (gwNode != null)
            {
                // Clearing the selection goes through SetActiveDevice without the before-event. A
                // connected online device makes that call return early, leaving the reference
                // unchanged.
                if (object.ReferenceEquals(_activeDevice, device))
                    SetActiveDevice(null, false);
                parent.RemoveChild(device);
                base.RaiseRemoved(new TreeTableModelEventArgs(parent, nIndex, device));
                if (device.HasChildren)
                {
                    // The removed node's children are taken off one at a time and re-placed by
                    // AddDeviceNode. They attach to their parent address, closest ancestor or
                    // gateway instead of disappearing with it.
                    while (device.HasChildren)
                    {
                        DeviceNetworkNode subNode = (DeviceNetworkNode)device.Children[0];
                        device.RemoveChild(subNode);
                        AddDeviceNode(gwNode, subNode);
                    }
                }
                // The cache entry is removed last, after the tree no longer contains the node.
                gwNode.Gateway.RemoveDeviceFromCache(device.DeviceDescription);
            }
        }

        /// <summary>
        /// The address text is parsed by the gateway's own driver before searching. An unknown
        /// gateway guid gives null.
        /// </summary>
        public DeviceNetworkNode FindDevice(Guid guidGateway, string stAddress)
        {
            GatewayNetworkNode gwNode = FindGateway(guidGateway);
            if (gwNode != null)
                return gwNode.FindDevice(gwNode.Gateway.Driver.CreateDeviceAddress(stAddress));
            return null;
        }

        public DeviceNetworkNode FindDevice(Guid guidGateway, IDeviceAddress address)
        {
            GatewayNetworkNode gwNode = FindGateway(guidGateway);
            if (gwNode != null)
                return gwNode.FindDevice(address);
            return null;
        }

        /// <summary>
        /// Setting this property raises the before-event. A veto, or a connected online device,
        /// leaves the active node unchanged.
        /// </summary>
        public DeviceNetworkNode ActiveDeviceNode
        {
            get { return _activeDevice; }
            set { SetActiveDevice(value, true); }
        }

        /// <summary>
        /// Builds the text that FindNode parses back. A gateway gives its name. A device gives the
        /// gateway name, a colon and the node address, so gateway "GW" and address "1.2" give
        /// "GW:1.2". A device with no gateway ancestor gives null.
        /// </summary>
        public string GetNetworkPath(NetworkNode node)
        {
            if (node is GatewayNetworkNode)
                return node.Name;
            else if (node is DeviceNetworkNode)
            {
                GatewayNetworkNode gwNode = NetworkModelHelper.GetGatewayNode(node);
                if (gwNode == null)
                    return null;
                string stAddress = node.GetNodeAddress();
                return gwNode.Name + ":" + stAddress;
            }
            return null;
        }

        /// <summary>
        /// Splits on every colon. "GW" finds a gateway by name, and "GW:1.2" finds device "1.2"
        /// under gateway "GW". Three or more parts throw ArgumentException, which also happens when
        /// a gateway name itself contains a colon. A null argument throws at Split.
        /// </summary>
        public NetworkNode FindNode(string stNetworkPath)
        {
            string[] pathElems = stNetworkPath.Split(new char[] { ':' });
            switch (pathElems.Length)
            {
                case 0:
                    return null;
                case 1:
                    return FindGatewayByName(pathElems[0]);
                case 2:
                    GatewayNetworkNode gwNode = FindGatewayByName(pathElems[0]);
                    if (gwNode != null)
                        return FindDevice(gwNode.Gateway.GatewayGuid, pathElems[1]);
                    return null;
                default:
                    throw new ArgumentException("Invalid network path");
            }
        }

        /// <summary>
        /// Starts an asynchronous online-state update on every gateway node, passing the node as
        /// the async state. If a call completes synchronously, the callback is run here directly.
        /// </summary>
        public void UpdateOnlineState()
        {
            for (int nChild = 0; nChild < Sentinel.ChildCount; nChild++)
            {
                GatewayNetworkNode gwNode = (GatewayNetworkNode)Sentinel.GetChild(nChild);
                IAsyncResult iar = gwNode.BeginUpdateOnlineState(UpdateOnlineStateCallback, gwNode);
                if (iar != null && iar.CompletedSynchronously)
                {
                    UpdateOnlineStateCallback(iar);
                }
            }
        }

        /// <summary>
        /// Ignores results for nodes that NodeIsValid finds detached, such as a gateway removed
        /// meanwhile. A row repaint is raised only when EndUpdateOnlineState returns a state
        /// different from the one read just before.
        /// </summary>
        public void UpdateOnlineStateCallback(IAsyncResult asyncRes)
        {
            if (asyncRes.AsyncState is NetworkNode)
            {
                NetworkNode node = (NetworkNode)asyncRes.AsyncState;
                if (NodeIsValid(node))
                {
                    OnlineState currentState = node.OnlineState;
                    try
                    {
                        if (currentState != node.EndUpdateOnlineState(asyncRes))
                            base.RaiseChanged(new TreeTableModelEventArgs(node.Parent, node.Parent.GetIndex(node), node));
                    }
                    catch (Exception e)
                    {
                        // Exceptions from ending the update are reported through the message
                        // service with their stack trace and are not rethrown.
                        SystemInstances.Engine.MessageService.Error("Unexpected Exception:\n" + e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// An index past the end falls back to the first image. A negative index, or an empty image
        /// list, still makes the ImageList indexer throw.
        /// </summary>
        public Image GetNetworkImage(int nImageIndex)
        {
            if (nImageIndex < _networkImageList.Images.Count)
                return _networkImageList.Images[nImageIndex];
            else
                return _networkImageList.Images[0];
        }

        #region Protected

        /// <summary>
        /// Returns true when nobody is subscribed or no handler set an Exception on the shared
        /// arguments. Returns false, meaning cancel, as soon as Exception is non-null after all
        /// handlers have run.
        /// </summary>
        protected bool RaiseBeforeActivePathChanged()
        {
            CancelEventArgsEx e = new CancelEventArgsEx();
            if (BeforeActivePathChangedEvent != null)
            {
                BeforeActivePathChangedEvent(this, e);
                if (e.Exception != null)
                {
                    return false;
                }
            }
            return true;
        }

        protected void RaiseActivePathChanged()
        {
            if (ActivePathChangedEvent != null)
                ActivePathChangedEvent(this, new EventArgs());
        }

        #endregion //Protected

        #region Private

        /// <summary>
        /// Walks up from the node until it reaches a gateway node. Each step requires a parent that
        /// still lists the child, because GetIndex returns -1 once the child is removed. Finally
        /// the gateway must still be a child of Sentinel. Any break in the chain gives false.
        /// </summary>
        protected bool NodeIsValid(NetworkNode node)
        {
            NetworkNode root = node;
            while (!(root is GatewayNetworkNode))
            {
                if (root.Parent == null)
                    return false;
                if (root.Parent.GetIndex(root) < 0)
                    return false;
                root = root.Parent as NetworkNode;
            }
            if (Sentinel.GetIndex(root) < 0)
                return false;
            return true;
        }

        /// <summary>
        /// Parent is set to Sentinel before the node is added to the root list. Nothing is
        /// registered with the online manager here.
        /// </summary>
        internal GatewayNetworkNode AddGateway(IGateway gateway)
        {
            GatewayNetworkNode gwNode = new GatewayNetworkNode(gateway);
            gwNode.Parent = Sentinel;
            this.UnderlyingModel.AddRootNode(gwNode);
            return gwNode;
        }

        /// <summary>
        /// Chooses a parent for devNode, inserts it, then moves existing siblings whose addresses
        /// descend from devNode's address under it. If the description names a parent address, an
        /// existing node for that address is used. Otherwise a dummy parent node is created and
        /// placed recursively, and any exception in that step falls back to the gateway node.
        /// Without a parent address, the closest ancestor by address is used, or else the gateway.
        /// </summary>
        private void AddDeviceNode(GatewayNetworkNode gatewayNode, DeviceNetworkNode devNode)
        {
            NetworkNode parentNode;
            ITargetDescription targetDescription = devNode.DeviceDescription;
            if (targetDescription.ParentAddress != null && targetDescription.ParentAddress.Length > 0)
            {
                parentNode = gatewayNode.FindDevice(targetDescription.ParentAddress);
                try
                {
                    if (parentNode == null)
                    {
                        // PLC
                        string stName = string.Empty;

                        bool bGotIdent = false;
                        // While the communication page is reloading, neither the device query nor
                        // the cache lookup runs, so the created parent gets an empty name.
                        if (!CommunicationPage.IsReloading)
                        {
                            try
                            {
                                IOnlineDevice11 onlDev = SystemInstances.OnlineMgr.CreateOnlineDevice(gatewayNode.Name, targetDescription.ParentAddress) as IOnlineDevice11; ;
                                // Identity is read over a shared connection only for addresses
                                // that DeviceAddressHandler accepts. The same token object is
                                // passed to connect and disconnect. Any exception in this block is
                                // swallowed and leaves bGotIdent false.
                                if (onlDev != null && DeviceAddressHandler.CheckIfValidAddressForConnection(targetDescription.ParentAddress))
                                {
                                    object oReservedForIface = new object();
                                    onlDev.SharedConnect(oReservedForIface);
                                    if (onlDev.IsConnected)
                                    {
                                        string stInstallationId = "";
                                        string stTargetId = "";
                                        onlDev.GetTargetIdent(out stInstallationId, out stTargetId, out stName);

                                        // Only a non-empty name counts as a successful
                                        // identification.
                                        if (stName != null && stName != string.Empty)
                                            bGotIdent = true;
                                        onlDev.SharedDisconnect(oReservedForIface);
                                    }
                                }
                            }
                            catch { }

                            // Fallback: the first cached description whose address text equals the
                            // parent address supplies the name.
                            if (!bGotIdent && targetDescription.ParentAddress != null)
                            {//If target is available, Get device name from cache
                                ITargetDescription[] arCachedDevices = gatewayNode.Gateway.GetCachedDevices();
                                string stAddrSearch = targetDescription.ParentAddress.ToString();
                                foreach (ITargetDescription cachedTarget in arCachedDevices)
                                {
                                    if (cachedTarget.Address != null && cachedTarget.Address.ToString() == stAddrSearch)
                                    {
                                        stName = cachedTarget.Name;
                                        break;
                                    }
                                }
                            }
                        }

                        IDeviceAddress addressDevice = gatewayNode.Gateway.Driver.CreateDeviceAddress();
                        // The created parent uses the missing parent address as its own address, a
                        // fresh driver address as its parent address, and the fixed type-name
                        // string as its type. That type name keeps it a dummy when
                        // AddDeviceToModel later meets a real description for the same address.
                        ITargetDescription devcDescParent = SystemInstances.OnlineMgr.CreateTargetDescription(targetDescription.ParentAddress, addressDevice, stName, "89A6DC71-DA43-43e6-BD3C-DAEC43D49856");
                        DeviceNetworkNode newParentNode = new DeviceNetworkNode(devcDescParent, _lTargetID, _lTargetType, null);
                        {
                            newParentNode.Name = stName;
                            newParentNode.IsDummy = true;
                        }

                        // try to find the newParent without the DeviceTypeID
                        parentNode = gatewayNode.FindDevice(targetDescription.ParentAddress);
                        if (parentNode == null)
                        {
                            // The recursive call places the new parent in turn. It is cached only
                            // when its name came from the device itself.
                            AddDeviceNode(gatewayNode, newParentNode);
                            if (bGotIdent)
                                gatewayNode.Gateway.AddDeviceToCache(devcDescParent);
                            parentNode = newParentNode;
                        }
                    }
                }
                catch
                {
                    parentNode = gatewayNode;
                }
            }
            else
            {
                parentNode = gatewayNode.FindClosestAncestor(targetDescription.Address);
                if (parentNode == null)
                    parentNode = gatewayNode;
            }

            // AddChild returns the insertion index that the Inserted event needs.
            int nIndex = parentNode.AddChild(devNode);
            base.RaiseInserted(new TreeTableModelEventArgs(parentNode, nIndex, devNode));

            //also update the parent pointer of the children of the parent node
            for (int n = parentNode.ChildCount - 1; n >= 0; --n)
            {
                DeviceNetworkNode childNode = (DeviceNetworkNode)parentNode.GetChild(n);
                // The newly inserted node is excluded, provided IsAncestorOf does not treat an
                // address as its own ancestor.
                if (childNode.DeviceAddress != null && devNode.DeviceAddress != null && devNode.DeviceAddress.IsAncestorOf(childNode.DeviceAddress))
                {
                    parentNode.RemoveChild(childNode);
                    base.RaiseRemoved(new TreeTableModelEventArgs(parentNode, n, childNode));
                    int nInsertedIndex = devNode.AddChild(childNode);
                    base.RaiseInserted(new TreeTableModelEventArgs(devNode, nInsertedIndex, childNode));

                }
            }

        }

        /// <summary>
        /// Convenience overload that keeps the connected-device check active.
        /// </summary>
        internal void SetActiveDevice(DeviceNetworkNode devNode, bool bRaiseBeforeEvent)
        {
            SetActiveDevice(devNode, bRaiseBeforeEvent, false);
        }

        /// <summary>
        /// Changes the active node. It returns without any change when not called after a scan and
        /// the cached online device is connected, or when the optional before-event is vetoed.
        /// Otherwise the old node is deactivated and repainted, and the new one is activated and
        /// repainted. Passing null clears the selection without any after-event.
        /// </summary>
        internal void SetActiveDevice(DeviceNetworkNode devNode, bool bRaiseBeforeEvent, bool bIsCalledImplicitlyAfterNetworkScan)
        {
            bool bSameDevice = false;
            //Get device name from device editor
            string deviceNameInDeviceObject = string.Empty;
            CommunicationPage communicationPage = CommPageHelper.GetComPage();

            if (communicationPage != null)
            {
                // The online device is fetched from the communication page only once and then
                // reused for this model's lifetime.
                if (_onldev == null)//Not necessary to do GetOnlineDevice Every Time here
                    _onldev = communicationPage.GetOnlineDevice();
                if (communicationPage.DeviceEditorFrame != null)
                {
                    IDeviceObject deviceObject = communicationPage.DeviceEditorFrame.GetDeviceObject(false);
                    if (deviceObject != null && deviceObject.CommunicationSettings is ICommunicationSettings5)
                        deviceNameInDeviceObject = ((ICommunicationSettings5)deviceObject.CommunicationSettings).Name;
                }
            }
            if(bIsCalledImplicitlyAfterNetworkScan == false)
            {
                if (_onldev != null && _onldev.IsConnected)
                    return;
            }
            if (bRaiseBeforeEvent)
            {
                if (!RaiseBeforeActivePathChanged())
                    return; //cancel
            }


            // The same device means the same address text and the same gateway guid as the current
            // active node. Both nodes must have a gateway ancestor for this to be true.
            if (_activeDevice != null && devNode != null && devNode.DeviceAddress!=null && _activeDevice.DeviceAddress!=null && _activeDevice.DeviceAddress.ToString() == devNode.DeviceAddress.ToString())
            {
                //double check gateway
                GatewayNetworkNode oldGatewayNode = NetworkModelHelper.GetGatewayNode(_activeDevice);
                GatewayNetworkNode newGatewayNode = NetworkModelHelper.GetGatewayNode(devNode);
                if (oldGatewayNode != null && newGatewayNode != null)
                    if (oldGatewayNode.Gateway != null && newGatewayNode.Gateway != null && oldGatewayNode.Gateway.GatewayGuid == newGatewayNode.Gateway.GatewayGuid)
                        bSameDevice = true;
            }
            if (_activeDevice != null)
            {
                _activeDevice.Active = false;
                if (_activeDevice.Parent != null)
                    base.RaiseChanged(new TreeTableModelEventArgs(_activeDevice.Parent, _activeDevice.Parent.GetIndex(_activeDevice), _activeDevice));
            }

            _activeDevice = devNode;

            if (_activeDevice != null)
            {
                _activeDevice.Active = true;
                base.RaiseChanged(new TreeTableModelEventArgs(_activeDevice.Parent, _activeDevice.Parent.GetIndex(_activeDevice), _activeDevice));
                // A real, newly selected device raises ActivePathChanged and may write a child
                // device's address. Dummy nodes and re-selections stay silent, except in the
                // rename case below.
                if (!_activeDevice.IsDummy && !bSameDevice)
                {
                    RaiseActivePathChanged();
                    AutoSetActivePathForChildPlc();
                }
                else
                {
                    if (deviceNameInDeviceObject != string.Empty)
                    {
                        // For example, re-selecting the same device whose node is named "A" while
                        // the device object says "B" raises ActivePathChanged once more.
                        if (bSameDevice && _activeDevice.Name != deviceNameInDeviceObject)//Two device within same name, end-user may also change the name
                            RaiseActivePathChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when not reloading and only for a top-level device object with an address. It
        /// reads the runtime_features\set_active_path_for_child target setting. If that is
        /// non-empty, it looks for device objects that allow direct communication and whose topmost
        /// ancestor is this device. Exactly one match gets this device's gateway and the address
        /// "parent address.setting". Zero matches do nothing, and more than one reports an error.
        /// </summary>
        private void AutoSetActivePathForChildPlc()
        {
            CommunicationPage communicationPage = CommPageHelper.GetComPage();
            if (communicationPage != null)
            {
                if (_bInReload || CommunicationPage.IsReloading)
                    return;

                IDeviceObject deviceObject = communicationPage.DeviceEditorFrame.GetDeviceObject(false);
                if (deviceObject != null)
                {
                    if (deviceObject.MetaObject.ParentObjectGuid != Guid.Empty)//when device is not top parent
                        return;

                    if (deviceObject.CommunicationSettings.Address == null)
                        return;

                    ITargetSettings settings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
                    if (settings != null)
                    {
                        try
                        {
                            string stTargetSubAddr = settings.GetStringValue(@"runtime_features\set_active_path_for_child", string.Empty);
                            if (stTargetSubAddr != string.Empty)
                            {
                                int nChildPLCNodeCount = 0;
                                Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(communicationPage.DeviceEditorFrame.Editor.ProjectHandle);
                                IDeviceObject childPLCDeviceObject = null;
                                foreach (Guid guid in guids)
                                {
                                    if (guid != deviceObject.MetaObject.ObjectGuid)
                                    {
                                        IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(communicationPage.DeviceEditorFrame.Editor.ProjectHandle, guid);
                                        if (stub != null && typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
                                        {
                                            IDeviceObject device = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid).Object as IDeviceObject;
                                            if (device != null && device.AllowsDirectCommunication && stub.ParentObjectGuid != Guid.Empty)
                                            {
                                                IMetaObjectStub node = SystemInstances.ObjectMgr.GetMetaObjectStub(stub.ProjectHandle, stub.ParentObjectGuid);
                                                // Climbs the parent chain to the topmost object so
                                                // that devices nested at any depth below this device
                                                // are counted.
                                                while (node.ParentObjectGuid != Guid.Empty)
                                                {
                                                    node = SystemInstances.ObjectMgr.GetMetaObjectStub(node.ProjectHandle, node.ParentObjectGuid);
                                                }
                                                if (node.ObjectGuid == deviceObject.MetaObject.ObjectGuid)
                                                {
                                                    childPLCDeviceObject = device;
                                                    ++nChildPLCNodeCount;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (nChildPLCNodeCount == 1 && childPLCDeviceObject != null)
                                {
                                    string strError = string.Format(PELTELOR.ElreVia.DeviceCommunicationEditor.Strings.Error_FailedToSetActivePathChild_Specific, ((IObject)childPLCDeviceObject).MetaObject.Name);
                                    // The child address is a clone of the parent's address with
                                    // the setting appended after a dot. Parent "A" and setting "1"
                                    // give "A.1".
                                    IDeviceAddress addrForChildPLC = (deviceObject.CommunicationSettings.Address.Clone()) as IDeviceAddress;
                                    addrForChildPLC.SetAddress(deviceObject.CommunicationSettings.Address.ToString() + "." + stTargetSubAddr);
                                    // Nothing is written when the child already has exactly this
                                    // address and the same gateway.
                                    if (childPLCDeviceObject.CommunicationSettings.Address != null && addrForChildPLC.ToString() == childPLCDeviceObject.CommunicationSettings.Address.ToString() && childPLCDeviceObject.CommunicationSettings.Gateway == deviceObject.CommunicationSettings.Gateway)
                                    { }
                                    else
                                    {
                                        try
                                        {
                                            // _bInReload is set for the duration of the write, so
                                            // any nested call into this method returns
                                            // immediately. The finally block resets it and the
                                            // cursor even when the write fails.
                                            _bInReload = true;
                                            childPLCDeviceObject.CommunicationSettings.Gateway = deviceObject.CommunicationSettings.Gateway;
                                            // The address is assigned on the instance obtained
                                            // through GetObjectToModify, and SetObject with true
                                            // commits it.
                                            childPLCDeviceObject = SystemInstances.ObjectMgr.GetObjectToModify(((IObject)deviceObject).MetaObject.ProjectHandle, ((IObject)childPLCDeviceObject).MetaObject.ObjectGuid).Object as IDeviceObject;
                                            childPLCDeviceObject.CommunicationSettings.Address = addrForChildPLC;
                                            Cursor.Current = Cursors.WaitCursor;
                                            SystemInstances.ObjectMgr.SetObject(childPLCDeviceObject.MetaObject, true, communicationPage.DeviceEditorFrame.Editor);
                                        }
                                        catch (Exception e)
                                        {
                                            // If the modify instance is still open after a
                                            // failure, SetObject with false releases it before the
                                            // error is shown.
                                            if(childPLCDeviceObject != null && childPLCDeviceObject.MetaObject.IsToModify)//End user select change communication settings dlg,Cancel,So set old
                                                SystemInstances.ObjectMgr.SetObject(childPLCDeviceObject.MetaObject, false, communicationPage.DeviceEditorFrame.Editor);
                                            SystemInstances.Engine.MessageService.Error(strError + " " + e.Message);
                                        }
                                        finally
                                        {
                                            _bInReload = false;
                                            Cursor.Current = Cursors.Arrow;
                                        }
                                    }
                                }
                                else if (nChildPLCNodeCount > 1)
                                {
                                    // Several candidate child devices make the choice ambiguous,
                                    // so no address is written and a generic error is shown.
                                    SystemInstances.Engine.MessageService.Error(PELTELOR.ElreVia.DeviceCommunicationEditor.Strings.Error_FailedToSetActivePathChild_Generic + " " + PELTELOR.ElreVia.DeviceCommunicationEditor.Strings.Error_MultipleDevicesFound);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            SystemInstances.Engine.MessageService.Error(PELTELOR.ElreVia.DeviceCommunicationEditor.Strings.Error_FailedToSetActivePathChild_Generic + " " + e.Message);
                        }
                    }
                }
            }
        }
        
        #endregion //Private

        #region Private fields
        /// <summary>
        /// Shared by the column renderer and GetNetworkImage.
        /// </summary>
        private ImageList _networkImageList;
        /// <summary>
        /// Re-entry guard, true only while AutoSetActivePathForChildPlc is writing a child device
        /// object.
        /// </summary>
        private bool _bInReload = false;
        /// <summary>
        /// Current active node, or null. It is written only by SetActiveDevice and by
        /// ClearGatewayCache after a rescan.
        /// </summary>
        private DeviceNetworkNode _activeDevice;

        /// <summary>
        /// Cached on the first SetActiveDevice call that finds a communication page. It decides
        /// whether that method refuses changes while connected.
        /// </summary>
        private IOnlineDevice _onldev = null;
        private long _lTargetID = -1;
        private long _lTargetType = -1;

        #endregion //Private fields

        #region Events
        /// <summary>
        /// Lock-free subscription. The delegate is combined from a snapshot, and the swap is
        /// retried if another thread changed the field since the snapshot, so concurrent add or
        /// remove calls do not lose handlers.
        /// </summary>
        public event BeforeActivePathChangedHandler BeforeActivePathChanged
        {
            add
            {
                BeforeActivePathChangedHandler toUpdate, onOld;
                do
                {
                    onOld = this.BeforeActivePathChangedEvent;
                    toUpdate = (BeforeActivePathChangedHandler)Delegate.Combine(onOld, value);
                }
                while (Interlocked.CompareExchange(ref this.BeforeActivePathChangedEvent, toUpdate, onOld) != onOld) ;
            }
            remove
            {
                BeforeActivePathChangedHandler toUpdate, onOld;
                do
                {
                    onOld = this.BeforeActivePathChangedEvent;
                    toUpdate = (BeforeActivePathChangedHandler)Delegate.Remove(onOld, value);
                }
                while (Interlocked.CompareExchange(ref this.BeforeActivePathChangedEvent, toUpdate, onOld) != onOld);
            }
        }

        /// <summary>
        /// Same compare-and-swap retry pattern as BeforeActivePathChanged, applied to the
        /// after-change event.
        /// </summary>
        public event ActivePathChangedHandler ActivePathChanged
        {
            add
            {
                ActivePathChangedHandler toUpdate, onOld;
                do
                {
                    onOld = this.ActivePathChangedEvent;
                    toUpdate = (ActivePathChangedHandler)Delegate.Combine(onOld, value);
                }
                while (Interlocked.CompareExchange(ref this.ActivePathChangedEvent, toUpdate, onOld) != onOld) ;
            }
            remove
            {
                ActivePathChangedHandler toUpdate, onOld;
                do
                {
                    onOld = this.ActivePathChangedEvent;
                    toUpdate = (ActivePathChangedHandler)Delegate.Remove(onOld, value);
                }
                while (Interlocked.CompareExchange(ref this.ActivePathChangedEvent, toUpdate, onOld) != onOld);
            }
        }
        #endregion //Events

        #region Private fields for Events
        /// <summary>
        /// Backing delegate fields for both events. The Raise methods read them and do nothing
        /// while they are null.
        /// </summary>
        BeforeActivePathChangedHandler BeforeActivePathChangedEvent;
        ActivePathChangedHandler ActivePathChangedEvent;
        #endregion //Events

    }
}
