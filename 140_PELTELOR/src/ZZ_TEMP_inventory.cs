namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic {
public class AbstractValueT {}
public class ArrayT {}
public class BooleanT {}
public class BooleanValueT {}
public class ButtonT {}
public class CommNetworkProfileT {}
public class ComplexDatatypeT {}
public class ConditionT {}
public class ConnectionT {}
public class DatatypeRefT {}
public class DatatypeT {}
public class DeviceFunctionT {}
public class DeviceIdentityT {}
public class DeviceIdentityTVendorLogo {}
public class DeviceVariantT {}
public class DocumentInfoT {}
public class ErrorTypeCollectionT {}
public class ErrorTypeT {}
public class EventCollectionT {}
public class EventDescT {}
public class ExternalTextCollectionT {}
public class FeaturesT {}
public class Float32T {}
public class Float32ValueRangeT {}
public class Float32ValueT {}
public class IODDStandardUnitDefinitionsT {}
public class IODevice {}
public class IOLinkPhysicalLayerT {}
public class IntegerT {}
public class IntegerValueRangeT {}
public class IntegerValueT {}
public class LanguageT {}
public class MenuSetT {}
public class MenuT {}
public class OctetStringT {}
public class ProcessDataCollectionT {}
public class ProcessDataInUnionT {}
public class ProcessDataInfoT {}
public class ProcessDataItemT {}
public class ProcessDataOutUnionT {}
public class ProcessDataRecordItemInfoT {}
public class ProcessDataRefT {}
public class ProcessDataT {}
public class ProductRefT {}
public class ProfileBodyT {}
public class ProfileHeaderT {}
public class RecordItemInfoT {}
public class RecordItemT {}
public class RecordT {}
public class SimpleDatatypeT {}
public class StampT {}
public class StampTChecker {}
public class StringT {}
public class TextDefinitionT {}
public class TextRefT {}
public class TimeSpanT {}
public class TimeT {}
public class UIMenuRefSimpleT {}
public class UIMenuRefT {}
public class UIRecordItemRefT {}
public class UIVariableRefT {}
public class UIntegerT {}
public class UIntegerValueRangeT {}
public class UIntegerValueT {}
public class UnitCollectionTUnit {}
public class UserInterfaceT {}
public class VariableCollectionT {}
public class VariableT {}
public class WireT {}
public interface I_IODDLoader {}
}
namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11 {
public class AbstractValueT {}
public class AbstractVariableT {}
public class ButtonT {}
public class CollectionT {}
public class CommNetworkProfileT {}
public class ComplexDatatypeT {}
public class ConditionT {}
public class ConnectionT {}
public class DataItemT {}
public class DatatypeCollectionT {}
public class DatatypeT {}
public class EventDescTType {}
public class IOLinkCommNetworkProfileTCompatibleWith {}
public class ItemsChoiceType {}
public class ObjectT {}
public class SimpleDatatypeT {}
public class SingleValueT {}
public class WireT {}
public enum AccessRightsT {}
public enum CharacterEncodingT {}
public enum IOLinkPhysicalLayerTBitrate {}
public enum ProfileHeaderTProfileClassID {}
public enum ProfileHeaderTProfileIdentification {}
public enum ProfileHeaderTProfileName {}
public enum ProfileHeaderTProfileRevision {}
}
namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101 {
public enum AccessRightsT {}
public enum CharacterEncodingT {}
public enum EventTMode {}
public enum EventTType {}
public enum IOLinkInterfaceTBaudrate {}
public enum ProfileHeaderTProfileClassID {}
public enum ProfileHeaderTProfileIdentification {}
public enum ProfileHeaderTProfileName {}
public enum ProfileHeaderTProfileSource {}
public enum UIDataItemRefTDisplayFormat {}
}
namespace PELTELOR.ElreVia.DeviceEditorIOLink {
public class ParameterType {}
public class DriverInfoTypeRequiredCyclicTask {}
public class DriverInfoTypeRequiredExternalEventTask {}
public class FBInstanceType {}
public class FBInstanceTypeCyclicCallWhentocall {}
public class StopResetBehaviourType {}
public class StringRefType {}
public class ConnectorType {}
public class DeviceDescriptionDeviceDeviceParameterSet {}
public class DeviceIdentificationType {}
public class FileRefType {}
public class FileType {}
public class ParameterFilterFlagType {}
public class BitfielddefType {}
public class DeviceDescriptionModule {}
public class EnumdefType {}
public class RangedefType {}
public class StructdefType {}
public class I_IOLinkDevicePlugService {}
public class IAppearancePageFactory {}
public enum ItemsChoiceType {}
}
namespace PELTELOR.ElreVia.DeviceEditorIOLink.Messages {
}
namespace PELTELOR.ElreVia.DeviceEditorIOLink.Objects {
}
namespace PELTELOR.ElreVia.Core.PlugIns {
}
namespace PELTELOR.ElreVia.Core.Extensions {
}
namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor {
public class BaseViewEditor : System.Windows.Forms.UserControl {}
}
namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor {
public class ConnectionDialog {}
}
namespace PELTELOR.ElreVia.DeviceEditorIOLink.Events {
public class EventHistoryReadResult {}
public class EventHistoryReadCallback {}
}
