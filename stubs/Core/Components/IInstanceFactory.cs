// Part of the stand-in for the platform: the interface of the component manager's instance factory.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    public interface IInstanceFactory
    {
        event EventHandler SystemInstanceCreated;
        bool IsSystemInstanceAvailable(string stInterface);
        object GetSystemInstance(string stInterface);
        object CreateInstance(Guid typeGuid, object context);
    }
}
