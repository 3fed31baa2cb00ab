// Part of the stand-in for the platform: IApplicationObject, the project object of an application
// (its class ApplicationObject is in part 123).
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ApplicationObject
{
    public interface IApplicationObject : IObject, ILanguageModelProvider
    {
        /// <summary>The GUID of the application on the device (the object's own).</summary>
        Guid ApplicationGuid { get; }

        /// <summary>The device (PLC) whose application this is.</summary>
        Guid DeviceGuid { get; }
    }

    public interface IApplicationObject2 : IApplicationObject
    {
        /// <summary>The network variable settings of the application's target.</summary>
        INetVarTargetSettings NetVarTargetSettings { get; }

        /// <summary>Adds the library of the network variable protocol to the application; null where it has none.</summary>
        INetVarLibrary InsertLibrary(string stProtocolName);
    }
    public interface IApplicationObject3 : IApplicationObject2 { }
    public interface IApplicationObject4 : IApplicationObject3
    {
        /// <summary>The name of the application on the device.</summary>
        string ApplicationName { get; }
    }
    public interface IApplicationObject5 : IApplicationObject4 { }
}
