// Part of the stand-in for the platform: the libraries that a device's driver requires (DriverInfo >
// RequiredLib) with the function block instances they make (FbInstance), the family of their versions
// as far as the parts use them.
using System.Collections;

namespace PELTELOR.ElreVia.DeviceObject
{
    /// <summary>The required libraries of the driver settings (IRequiredLib3 entries).</summary>
    public interface IRequiredLibsList : IEnumerable
    {
        int Count { get; }
    }

    public interface IRequiredLib
    {
        /// <summary>The function block instances of the library (IFbInstance2 entries).</summary>
        IEnumerable FbInstances { get; }

        string LibName { get; }

        string Vendor { get; }

        string Version { get; }
    }

    public interface IRequiredLib2 : IRequiredLib { }
    public interface IRequiredLib3 : IRequiredLib2
    {
        /// <summary>The placeholder by which the library is resolved, empty for none.</summary>
        string PlaceHolderLib { get; }
    }

    public interface IFbInstance
    {
        /// <summary>The function block the instance is of.</summary>
        string FbName { get; }

        /// <summary>The instance's variable (part 157 reads its name).</summary>
        IFbInstanceVariable Instance { get; }
    }

    public interface IFbInstanceVariable
    {
        /// <summary>The name of the instance variable, as the description gives its base name.</summary>
        string Variable { get; }
    }

    public interface IFbInstance2 : IFbInstance
    {
        void SetFbName(string stFbName);
    }
}
