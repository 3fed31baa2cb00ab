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
        object CreateInstance(Guid typeGuid);

        /// <summary>The loaded type of the GUID; an unknown GUID gives null if bNullIfMissing, else an ArgumentException.</summary>
        Type GetPlugInType(Guid typeGuid, VersionConstraint constraint, bool bNullIfMissing);
    }
}
