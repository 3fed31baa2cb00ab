// Part of the stand-in for the platform: a gateway client (a plug-in that knows gateway drivers), its
// connection to a gateway and its channels to devices.
using System;
using System.IO;

namespace PELTELOR.ElreVia.Core.Online.GwClient
{
    public interface IGatewayClient
    {
        /// <summary>The drivers that the client reaches gateways with.</summary>
        IGatewayDriver[] GetGatewayDrivers();

        IGatewayConnection CreateConnection(IGatewayDriver driver, IGatewayParams parameter);
    }

    public interface IGatewayConnection
    {
        IGatewayDriver Driver { get; }

        bool IsConnected { get; }

        IAsyncResult BeginConnect(AsyncCallback asyncCallback, object state);

        void EndConnect(IAsyncResult result);

        IAsyncResult BeginDisconnect(AsyncCallback asyncCallback, object state);

        void EndDisconnect(IAsyncResult result);

        /// <summary>Scans the gateway's network; deviceCallback gets each device found.</summary>
        IAsyncResult BeginEnumDevices(EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state);

        void EndEnumDevices(IAsyncResult asyncResult);

        /// <summary>A channel to the device at the address.</summary>
        IChannel CreateChannel(IDeviceAddress address);
    }

    public interface IGatewayConnection2 : IGatewayConnection
    {
        IAsyncResult BeginResolveBlockDriverAddress(BlockDriverType blkDrvType, byte byBlkDrvFlags, byte byAddrBitLength, byte[] byAddress, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state);

        void EndResolveBlockDriverAddress(IAsyncResult asyncResult);

        IAsyncResult BeginResolveAddress(byte byAddrComponentLength, byte[] byAddress, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state);

        void EndResolveAddress(IAsyncResult asyncResult);
    }

    /// <summary>A channel to a device, over which requests are sent.</summary>
    public interface IChannel
    {
        bool IsConnected { get; }

        IAsyncResult BeginConnect(AsyncCallback asyncCallback, object state);

        void EndConnect(IAsyncResult result);

        IAsyncResult BeginDisconnect(AsyncCallback asyncCallback, object state);

        void EndDisconnect(IAsyncResult result);

        /// <summary>The size of the device's communication buffer.</summary>
        int CommunicationBufferSize { get; }

        TargetByteOrder ByteOrder { get; }

        /// <summary>A stream to write a request into.</summary>
        Stream CreateRequestStream();

        IAsyncResult BeginSendRequest(AsyncCallback asyncCallback, object state, Stream request);

        /// <summary>The reply to the request.</summary>
        Stream EndSendRequest(IAsyncResult result);
    }

    public interface IChannel2 : IChannel
    {
        void GetRequestStatus(IAsyncResult result, out int nStatus, out byte byScalingFactor, out int nItemsComplete, out int nTotalItems);
    }

    public interface IChannel3 : IChannel2
    {
        IAsyncResult BeginThreadedSendRequest(AsyncCallback asyncCallback, object state, Stream request);
    }

    public interface IChannel4 : IChannel3
    {
        Stream EndSendRequestWithoutActiveWait(IAsyncResult result, int nTimeoutSeconds);
    }
}
