/*
 * Delegate signatures for removing or adding categories, and for a callback taking a target
 * description together with its gateway network node.
 */
using System;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    public delegate void RemoveCategoryItems(object sender, EventArgs arg);

    public delegate void CategoryAdded(object sender, CategoryAddedEventArgs arg);

    public delegate void DeviceCallbackHandler(PELTELOR.ElreVia.Core.Online.ITargetDescription deviceDescription, GatewayNetworkNode gatewayNode);
}
