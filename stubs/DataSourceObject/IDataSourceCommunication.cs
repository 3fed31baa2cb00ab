// Part of the stand-in for the platform: how a data source reaches its controller (implemented by part 005).
using System;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public interface IDataSourceCommunication
    {
        /// <summary>The address of the device the data source reads from (the visualization, part 073, reads it).</summary>
        string Address { get; set; }
    }

    public interface IPlcDataSourceCommunication2 : IDataSourceCommunication
    {
        PlcCommAddressDerivation AddressDerivationType { get; set; }
        string NetworkScanChildOf { get; set; }
        PlcCommNetworkScanSearchTypeFlags NetworkScanFlags { get; set; }
        string NetworkScanNodeName { get; set; }
        string NetworkScanTargetId { get; set; }
        int NetworkScanTargetType { get; set; }
        string NetworkScanTargetVersion { get; set; }
    }

    public interface IPlcDataSourceCommunication3 : IPlcDataSourceCommunication2
    {
    }

    public interface IDataSourceCommunicationWithCredentials2 : IDataSourceCommunicationWithCredentials
    {
        string GetPassword();
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{23D56001-84A4-4F01-9269-762F21CBA8E3}")]
    public enum LoginType
    {
        // The order of the data source editor's list (005 PossibleLoginTypes), the obsolete type after them.
        Credentials,
        AskUser,
        WithoutDeviceLogin,
        // Part 073 (HMI data source builder) logs in as the runtime user.
        Administrator,
        Runtime,
        Never = WithoutDeviceLogin,
        Anonymous = WithoutDeviceLogin,
        Always = AskUser,
        CredentialsNeeded = Credentials,
        // Part 073's spellings.
        Explicit = Credentials,
        LoginUsingCredentials = Credentials,
        LoginUsingVisualizationDialog = AskUser,
        LoginWithoutCredentials = WithoutDeviceLogin
    }

    /// <summary>How the data source finds the address of its controller (stored, hence its TypeGuid).</summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{E0955FBC-B366-4CF5-BBB2-70913B1C98E1}")]
    public enum PlcCommAddressDerivation
    {
        /// <summary>The active path of the device.</summary>
        Automatic,
        Dynamic,
        Fixed,
        NetworkScan,
        InterruptChannel,
        /// <summary>The scan information of the device (005 tells it apart from the active path).</summary>
        Auto,
        ConnectLastUsed = Automatic,
        ELREVIAAutomatic = Automatic,
        UseStaticAddreess = Fixed,
        Scan = NetworkScan,
        // Part 073's (HMI) spellings.
        Explicit = Fixed,
        Network = NetworkScan,
        Scanned = NetworkScan
    }

    /// <summary>What a network scan looks for and where.</summary>
    [Flags]
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{231CA663-BBA2-4AA8-BEF0-64BC8B6D8772}")]
    public enum PlcCommNetworkScanSearchTypeFlags : uint
    {
        None = 0,
        SearchForNodeName = 0x1,
        SearchForTargetId = 0x2,
        SearchForTargetType = 0x4,
        SearchForTargetVersion = 0x8,
        SearchAtParent = 0x10,
        SearchAtChildOfPlc = 0x20,
        AllowSearchFromPlc = 0x40,
        EnableLocationSearch = 0x80,
        UpstreamOnlyResolution = 0x100,
        /// <summary>All devices that match, or the first one found.</summary>
        SearchAll = 0x200,
        SearchFirst = 0x400,
        /// <summary>The network as such (no criterion yet).</summary>
        Network = None,
        Node = SearchForNodeName,
        TargetType = SearchForTargetType
    }
}
