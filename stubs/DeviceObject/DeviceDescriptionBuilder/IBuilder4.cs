// Part of the stand-in for the platform: the device description builder's further versions (IBuilder3,
// IBuilder4: enumeration and array types, devices with module lists, module devices) and the elements they
// make (enumerations, module lists, fixed adapters, connectors with additional interfaces and editors,
// logical parameters), as the GSD converter (part 069) uses them.
namespace PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
    public interface IBuilder3 : IBuilder2
    {
        IBuilderEnumType AddEnumType(string stName, string stBaseType);

        void AddArrayType(string stName, string stBaseType, int nLower, int nUpper);

        /// <summary>Arrays of two and three dimensions (part 157).</summary>
        void AddArrayType(string stName, string stBaseType, int nLower, int nUpper, int nLower2, int nUpper2);

        void AddArrayType(string stName, string stBaseType, int nLower, int nUpper, int nLower2, int nUpper2, int nLower3, int nUpper3);

        /// <summary>The device info with the default name of the device's instances (part 157).</summary>
        IBuilderDeviceInfo CreateDeviceInfo(IBuilderStringRef name, IBuilderStringRef description, IBuilderStringRef vendor, string stOrderNumber, IBuilderFileRef image, IBuilderFileRef icon, IBuilderStringRef defaultInstanceName);
    }

    public interface IBuilder4 : IBuilder3
    {
        IBuilderDevice CreateDevice(IBuilderDeviceIdentification identification, IBuilderDeviceInfo info);

        IBuilderModuleDevice AddModuleDevice(string stModuleId, IBuilderDeviceInfo info);

        /// <summary>Whether a type of that name is described already.</summary>
        bool ContainsTypeName(string stName);
    }

    /// <summary>A module that gets a logical device (not written by the stand-in builder).</summary>
    public interface IBuilderAddLogicalDevice
    {
        IBuilderLogicalDevice AddLogicalDevice();
    }

    public interface IBuilderLogicalDevice
    {
        void SetInsertAutoIndex(int nIndex);

        void AddMatchingLogicalDevice(int nType, string stId, string stVersion);
    }

    /// <summary>A module with devices that depend on it (not written by the stand-in builder).</summary>
    public interface IBuilderDependentDevice
    {
        void AddDependentDevice(IBuilderDeviceIdentification identification);
    }

    /// <summary>Device info that carries custom XML (not written by the stand-in builder).</summary>
    public interface IBuilderAddCustomType
    {
        void AddCustomType(System.Xml.XmlNode node);
    }

    /// <summary>A type that takes components (structure, bit field).</summary>
    public interface IBuilderAddComponent
    {
        IBuilderComponent AddComponent(string stIdentifier, string stType, IBuilderValueType defaultValue, IBuilderStringRef name);
    }

    public interface IBuilderEnumType
    {
        IBuilderEnum AddEnum(string stIdentifier, IBuilderValueType value, IBuilderStringRef name);
    }

    public interface IBuilderEnum
    {
    }

    /// <summary>A module of a module list: the id of the module device that a fixed adapter holds.</summary>
    public interface IBuilderModule
    {
    }

    public interface IBuilderModuleList
    {
    }

    public interface IBuilderFixedAdapter : IBuilderAdapter
    {
    }

    public interface IBuilderModuleDevice : IBuilderDevice
    {
    }

    public interface IBuilderSetExtendedDriverInfo
    {
        IBuilderExtendedDriverInfo SetExtendedDriverInfo(bool bNeedsBusCycle);
    }

    public interface IBuilderConnector3 : IBuilderConnector2
    {
        void AddAdditionalInterface(string stInterface);

        /// <summary>An editor page (by its identifier) that the device editor shows for the connector.</summary>
        void AddShowEditor(string stEditor);
    }

    public interface IBuilderParameter4 : IBuilderParameter2
    {
        void SetLogicalParameter(bool bLogical);

        void SetMapSize(uint nBits);

        void SetMapOffset(uint nBits);
    }
}
