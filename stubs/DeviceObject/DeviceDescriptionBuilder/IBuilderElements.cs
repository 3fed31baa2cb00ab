// Part of the stand-in for the platform: the elements of the device description builder (string and
// file references, identification, device info, types, values, adapters, connectors, parameters,
// driver info), each a part of the description that the builder writes.
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
    public interface IBuilderStringRef
    {
    }

    public interface IBuilderFileRef
    {
    }

    public interface IBuilderDeviceIdentification
    {
    }

    public interface IBuilderDeviceInfo
    {
        void AddFileRef(string stKey, IBuilderFileRef fileRef);

        void AddCategory(int nCategory);
    }

    public interface IBuilderValueType
    {
        void SetDefaultValue(string stValue);

        void AddElementValue(string stElement, string stValue);

        /// <summary>The value of a structured element is itself a value.</summary>
        void AddElementValue(string stElement, IBuilderValueType value);
    }

    public interface IBuilderComponent
    {
        void SetDescription(IBuilderStringRef description);

        void SetUnit(IBuilderStringRef unit);
    }

    public interface IBuilderSetUnit
    {
        void SetUnit(IBuilderStringRef unit);
    }

    public interface IBuilderStructType : IBuilderAddComponent
    {
        IBuilderComponent AddComponent(string stIdentifier, string stType, IBuilderValueType defaultValue, IBuilderStringRef name);
    }

    public interface IBuilderBitfieldType : IBuilderAddComponent
    {
        IBuilderComponent AddComponent(string stIdentifier, string stType, IBuilderValueType defaultValue, IBuilderStringRef name);
    }

    public interface IBuilderAdapter
    {
    }

    public interface IBuilderSlotAdapter : IBuilderAdapter
    {
        /// <summary>The modules the slot offers (the first is its default module).</summary>
        void SetModuleList(IBuilderModuleList moduleList);
    }

    public interface IBuilderVarAdapter : IBuilderAdapter
    {
        void SetMax(int nMax);
    }

    public interface IBuilderParameter
    {
        void SetAttributeOnlineAccess(AccessRight access);

        void SetAttributeOfflineAccess(AccessRight access);

        void SetAttributeDownload(bool bDownload);

        void SetAttributeFunctional(bool bFunctional);

        void SetAttributeChannel(ChannelType channel);

        void AddCustomType(string stCustomType);

        /// <summary>The GSD converter's (part 069) calls on a plain parameter.</summary>
        void SetDescription(IBuilderStringRef description);

        void SetUnit(IBuilderStringRef unit);
    }

    public interface IBuilderParameter2 : IBuilderParameter
    {
        void SetAttributeDiag(DiagType diag);

        void SetDescription(IBuilderStringRef description);
    }

    public interface IBuilderParameterSection
    {
        IBuilderParameter AddParameter(int nParameterId, string stType, IBuilderStringRef name, IBuilderValueType defaultValue);

        IBuilderParameterSection AddParameterSection(IBuilderStringRef name);
    }

    public interface IBuilderConnector : IBuilderParameterSection
    {
        /// <summary>A further adapter of the connector (e.g. another fixed module list).</summary>
        void AddAdapter(IBuilderAdapter adapter);

        void SetInterfaceName(IBuilderStringRef name);

        void SetHostPath(int nHostPath);

        void SetConnectorRole(ConnectorRole role);

        void SetConnectorId(int nConnectorId);

        void SetExplicit(bool bExplicit);

        IBuilderExtendedDriverInfo SetExtendedDriverInfo(bool bNeedsBusCycle);
    }

    public interface IBuilderConnector2 : IBuilderConnector
    {
    }

    public interface IBuilderConnector4 : IBuilderConnector2
    {
        void SetHideInStatusPage(bool bHide);

        /// <summary>An editor page (by its identifier) that the device editor shows for the connector.</summary>
        void AddShowEditor(string stEditor);
    }

    public interface IBuilderExtendedDriverInfo
    {
        /// <summary>A required library without a placeholder.</summary>
        IBuilderLib AddRequiredLib(string stLibName, string stVendor, string stVersion, string stIdentifier);
    }

    public interface IBuilderExtendedDriverInfo3 : IBuilderExtendedDriverInfo
    {
        IBuilderLib AddRequiredLib(string stLibName, string stVendor, string stVersion, string stIdentifier, string stPlaceholderLib);

        /// <summary>A required library with its namespace.</summary>
        IBuilderLib AddRequiredLibEx(string stLibName, string stVendor, string stVersion, string stIdentifier, string stPlaceholderLib, string stNamespace);
    }

    public interface IBuilderLib
    {
        IBuilderFB AddFBInstance(string stInstanceName, string stFbName);
    }

    public interface IBuilderFB
    {
        void SetInitialize(string stMethodName);
    }

    public interface IBuilderDevice
    {
        IBuilderModule CreateModuleDevice(string stModuleId);

        IBuilderModuleList CreateModuleList(IBuilderModule module);

        IBuilderFixedAdapter CreateFixedAdapter(IBuilderModuleList moduleList);

        void AddFunctionalAttribute(string stName, string stValue);

        IBuilderSlotAdapter CreateSlotAdapter(int nCount, bool bAllowEmpty);

        IBuilderVarAdapter CreateVarAdapter();

        IBuilderConnector AddConnector(int nModuleType, string stInterface, IBuilderAdapter adapter);
    }

    public interface IBuilderDevice2 : IBuilderDevice
    {
        IBuilderConnector2 AddConnector2(int nModuleType, string stInterface, IBuilderAdapter adapter);
    }

    public interface IBuilderModuleDevice2 : IBuilderDevice
    {
    }
}
