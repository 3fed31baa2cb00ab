// Part of the stand-in for the platform: the system instance that scans below a controller through
// its online connection (implemented by a plug-in), and the connectors and parameters of its reply.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceScan
{
    public interface ICustomScanService : IDisposable
    {
        /// <summary>Connects to the controller of the device; false where there is no online device.</summary>
        bool Connect(IDeviceObject rootDevice);

        void Disconnect();

        /// <summary>Sends the scan request for a module type and gives the reply.</summary>
        IServiceReader OpenScanService(ushort type);

        List<IScanConnector> ParseScanResult(IServiceReader reader);
    }

    public interface IByteData
    {
        byte[] Bytes { get; }

        /// <summary>The next byte of the value (part 028 reads its scanned slaves so).</summary>
        byte ReadByte();

        /// <summary>The next two bytes of the value, in the target's byte order.</summary>
        ushort ReadUInt16();
    }

    public interface IScanParameter
    {
        long ParameterID { get; }

        ushort Length { get; }

        ushort DataType { get; }

        IByteData Data { get; }
    }

    public interface IScanConnector
    {
        int DeviceType { get; }

        ushort NumParameters { get; }

        /// <summary>The first parameter with the id, or null.</summary>
        IScanParameter GetParameter(int parameterID);
    }
}
