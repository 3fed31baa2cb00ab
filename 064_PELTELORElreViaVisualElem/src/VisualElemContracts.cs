// The interfaces and enumerations that the files of this part name but the source lacks; no other
// part names them. An interface holds what the part's classes implement; a newer version extends
// the one before it. An enumeration holds the members the part uses.
namespace PELTELOR.ElreVia.VisualElem
{
	public interface IActionFactoryAdditional
	{
	}

	public interface IAnimatedBorderedElementCreator
	{
	}

	public interface IAnimatedColoredElementCreator
	{
	}

	public interface IAnimatedElementCreator
	{
	}

	public interface IAnimatedFilledElementCreator
	{
	}

	public interface IAnimatedRectangularElementCreator
	{
	}

	public interface IAnimatedTextElementCreator
	{
	}

	public interface IAttachedElementSupportingElementCreator
	{
	}

	public interface IBooleanElementCreator
	{
	}

	public interface IButtonActionExecuterBase
	{
	}

	public interface IChangeVisuInputActionCreator
	{
	}

	public interface IComboboxIntegerCreator
	{
	}

	public interface IComplexInputCreator
	{
	}

	public interface IComplexInputCreatorFactory
	{
	}

	public interface IDateRangeSelectorCreator
	{
	}

	public interface IEnumValueInformation
	{
	}

	public interface IFilledElementCreator
	{
	}

	public interface IFrameCreator3
	{
	}

	public interface IFrameSelectionChangeInputActionCreator
	{
	}

	public interface IGlobalFrameSelectionChange
	{
	}

	public interface IGradientElementCreator
	{
	}

	public interface IImageCreator2
	{
	}

	public interface IImagePoolInputAssistantHelper
	{
	}

	public interface IInitialValueProvider
	{
	}

	public interface IInputActionControl
	{
	}

	public interface IInputActionControlHasVariableSize
	{
	}

	public interface IInputActionCreator
	{
	}

	public interface IInputActionCreatorFactory
	{
	}

	public interface IInputActionData
	{
	}

	public interface IInputActionFactory
	{
	}

	public interface IInputActionFactory2 : IInputActionFactory
	{
	}

	public interface IInputAssistantItem4 : IInputAssistantItem2
	{
	}

	public interface ILampCreator
	{
	}

	public interface ILegendDisplayerCreator
	{
	}

	public interface ILineCreator2
	{
	}

	public interface ILocalFrameSelectionChange
	{
	}

	public interface INamedStyleElementFactory
	{
	}

	public interface IOfflineDeviceTraceManager
	{
	}

	public interface IPolygonCreator2
	{
	}

	public interface IRectangularElementCreator
	{
	}

	public interface IRotarySwitchCreator
	{
	}

	public interface IRuntimeTraceCreator
	{
	}

	public interface ISTSnippetInputActionCreator
	{
	}

	public interface ISimpleElemCreator2
	{
	}

	public interface ISimpleRectangularElementCreator
	{
	}

	public interface IStyleColorSelectionControl
	{
	}

	public interface ISubElementType
	{
	}

	public interface ISwitchCreator
	{
	}

	public interface ISwitchElementCreator
	{
	}

	public interface ITableElementDataArrayUpdater
	{
	}

	public interface ITapCreator
	{
	}

	public interface ITextElementCreator
	{
	}

	public interface ITextElementCreator2 : ITextElementCreator
	{
	}

	public interface ITextfieldCreator
	{
	}

	public interface ITextfieldCreator2 : ITextfieldCreator
	{
	}

	public interface ITimeResolutionElementCreator
	{
	}

	public interface ITimeSelectorCreator
	{
	}

	public interface IToggleCreator
	{
	}

	public interface ITraceConfigDialog
	{
	}

	public interface ITraceConfigDialog2 : ITraceConfigDialog
	{
	}

	public interface ITraceCreator
	{
	}

	public interface ITraceObjectConverter
	{
	}

	public interface IValidatableInputAction
	{
	}

	public interface IVisualElemCreator
	{
	}

	public interface IVisualElemCreator3 : IVisualElemCreator
	{
	}

	public interface IVisualElemCreatorFactory
	{
	}

	public interface IVisualElemDelegate
	{
	}

	public interface IVisualElemDelegate2 : IVisualElemDelegate
	{
	}

	public interface IVisualElemEditState
	{
	}

	public interface IVisualElemEditiorContext
	{
	}

	public interface IVisualElemInitData
	{
	}

	public interface IVisualElemInitData2 : IVisualElemInitData
	{
	}

	public interface IVisualElemList5 : IVisualElemList2
	{
	}

	public interface IVisualElemSpecialPainting
	{
	}

	public interface IVisualElemTargetConstraint
	{
	}

	public interface IVisualElementInputInformation5
	{
	}

	public interface IVisualFrameInfo4 : IVisualFrameInfo
	{
	}

	public interface IVisualFrameReference
	{
	}

	public interface IVisualFrameReferenceParameters
	{
	}

	public interface IWriteVariableInputActionCreator
	{
	}

	public enum FrameSelectionType
	{

	}

	public enum GlobalAssignType
	{

	}

	public enum SpecialPaintMode
	{
		AfterEncapsulated,
		BeforeEncapsulated
	}

	public enum VisuEnumBackgroundImage
	{
		Standard
	}

	public enum VisuEnumIsotropicTypeExtended
	{

	}

	public enum VisuEnumPolygonType
	{

	}

	public enum VisuEnumResolution
	{

	}

	public enum VisuEnumRotarySwitchOrientation
	{

	}

	public enum VisuEnumShadow
	{

	}

	public enum VisuEnumSwitchBehaviour
	{

	}

	public enum VisuEnumSwitchType
	{
		DipSwitch,
		PowerSwitch,
		PushSwitch,
		PushSwitchLed,
		RockerSwitch
	}

}
