// Part of the stand-in for the platform: the network-variable interfaces of the application object
// (implemented in part 123): the protocol library with its blocks and parameters, and the protocol
// settings of the device.
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.ApplicationObject
{
    public interface INetVarParameter
    {
        string Name { get; }

        /// <summary>The block whose input the parameter is.</summary>
        ISignature Signature { get; }

        string VariableName { get; }

        string Type { get; }

        string DefaultValue { get; }

        /// <summary>The value set for the list.</summary>
        string Value { get; set; }

        bool IsUniqueTaskId();
    }

    public interface INetVarLibrary
    {
        string LibraryName { get; }

        string LibraryDisplayName { get; }

        bool UpdateLanguageModel(IApplicationObject appl);

        ISignature FindTxDiagnosis();

        ISignature FindRxDiagnosis();

        ISignature FindDataItemDUT();

        ISignature FindNetVarManager();

        ISignature FindTxFB();

        ISignature FindRxFB();

        INetVarParameter[] Parameter { get; }
    }

    public interface INetVarTargetSettings
    {
        /// <summary>The names of the network variable protocols that the target supports.</summary>
        System.Collections.ArrayList GetProtocolNames();

        int ProtocolCount { get; }

        int GetPackageSize(string stProtocol);

        string GetLibraryDisplayName(string stProtocol);
    }

    public interface INetVarTargetSetting2
    {
        int GetMaxNumSender(string stProtocol);

        int GetMaxNumReceiver(string stProtocol);

        int GetMaxGVLSize(string stProtocol);

        string GetMinInterval(string stProtocol);

        string GetMaxInterval(string stProtocol);

        uint ScanDuration(string stDuration);
    }
}
