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
    }

    public interface IBuilder4 : IBuilder3
    {
        IBuilderDevice CreateDevice(IBuilderDeviceIdentification identification, IBuilderDeviceInfo info);

        IBuilderModuleDevice AddModuleDevice(string stModuleId, IBuilderDeviceInfo info);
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
