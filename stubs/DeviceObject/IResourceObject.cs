// Part of the stand-in for the platform: a resource object of a device (implemented by part 030): an
// application to go online with, which gives a language model.
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IResourceObject : IObject, IOnlineApplicationObject, ILanguageModelProvider
    {
        /// <summary>The id of the target settings of the resource's target.</summary>
        int TargetId { get; set; }

        /// <summary>The network path: the gateway's name and the device's address behind it.</summary>
        string GatewayName { get; }

        string DeviceAddress { get; }

        /// <summary>Whether the network path is asked for at login.</summary>
        bool PromptAtLogin { get; set; }

        void SetNetworkPath(string stGatewayName, string stDeviceAddress);
    }
}
