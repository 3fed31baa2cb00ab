/*
 * Declares the contracts that the visual element classes implement or take: memberless interfaces
 * that a class can only be recognised by through a type test or cast, interfaces with members for
 * element creators, init data, input actions, element delegates, target constraints and the editor
 * context, and enumerations of options. A numbered interface extends the one before it (init data
 * 2 through 5, trace config dialog 2 and 3), so an object of the newer contract can be passed
 * wherever the older is expected. Nothing here holds state; interfaces and enums only fix names,
 * types and values.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TraceObject;

// The interfaces and enumerations that the files of this part name but the source lacks; no other
// part names them. An interface holds what the part's classes implement; a newer version extends
// the one before it. An enumeration holds the members the part uses.
namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Has no members, like the other empty interfaces below; implementing it only lets code test
	/// for it with "is" or "as".
	/// </summary>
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

	/// <summary>
	/// Inherits CreateInputAction from IInputActionCreator, as ISTSnippetInputActionCreator does,
	/// so both can be used where any input action creator is expected.
	/// </summary>
	public interface IChangeVisuInputActionCreator : IInputActionCreator
	{
	}

	public interface IComboboxIntegerCreator
	{
	}

	public interface IComplexInputCreator
	{
		string ImplementationName { get; }
	}

	public interface IComplexInputCreatorFactory
	{
	}

	public interface IDateRangeSelectorCreator
	{
	}

	/// <summary>
	/// The font style bits as the visualization stores them.
	/// </summary>
	[System.Flags]
	internal enum FontStyleFlags : uint
	{
		/// <summary>
		/// Each member is its own bit, so one stored value combines them: 0x0003 is Italic with
		/// Bold, 0x000A is Bold with Strikethrough, and 0 is plain.
		/// </summary>
		Italic = 0x0001,
		Bold = 0x0002,
		Underlined = 0x0004,
		Strikethrough = 0x0008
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
		string AssignDirectly { get; set; }
		string AssignExpression { get; set; }
		string IndexExpression { get; set; }
		AssignType Type { get; set; }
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
		long GetPositionOffset(Control control);
		void InitializeBounds(Rectangle nodeBounds, Rectangle viewBounds);
		void SetPositionOffset(long lPositionOffset, Control control);
	}

	public interface IInputActionControlHasVariableSize
	{
	}

	public interface IInputActionCreator
	{
		/// <summary>
		/// The one member of the creator contract; the derived creator interfaces add nothing to
		/// it.
		/// </summary>
		IInputAction CreateInputAction();
	}

	public interface IInputActionCreatorFactory
	{
	}

	public interface IInputActionData
	{
	}

	/// <summary>
	/// IsAvailable decides per element and event name whether the factory applies there; the other
	/// members describe it for a list (name, description, small and large icon) and build its
	/// control and action.
	/// </summary>
	public interface IInputActionFactory
	{
		Control CreateControl();
		IInputAction CreateInputAction();
		string Description { get; }
		bool IsAvailable(IVisualElem elem, string stEvent);
		Icon LargeIcon { get; }
		string Name { get; }
		Icon SmallIcon { get; }
	}

	public interface IInputActionFactory2 : IInputActionFactory
	{
	}

	public interface IInputAssistantItem4 : PELTELOR.ElreVia.InputAssistant.IInputAssistantItem2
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
		Guid FrameElement { get; set; }
		int SelectedIndex { get; set; }
	}

	public interface INamedStyleElementFactory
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

	/// <summary>
	/// Shares Position and ShowCursor with ITraceCreator, but is given an application and a packet
	/// container instead of a trace object; both inherit CreateVisualElement.
	/// </summary>
	public interface IRuntimeTraceCreator : IVisualElemCreator
	{
		INameGuidObject Application { get; set; }
		ITraceMgrPacketContainer Packet { get; set; }
		System.Drawing.Rectangle Position { get; set; }
		bool ShowCursor { get; set; }
	}

	public interface ISTSnippetInputActionCreator : IInputActionCreator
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
		string EnumMemberName { get; }
		string EnumValue { get; }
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

	public interface ITraceCreator : IVisualElemCreator
	{
		System.Drawing.Rectangle Position { get; set; }
		bool ShowCursor { get; set; }
		INameGuidObject Trace { get; set; }
	}

	public interface ITraceObjectConverter
	{
		ITraceMgrPacket Convert(ITraceObject6 traceObject);
	}

	public interface IValidatableInputAction
	{
	}

	/// <summary>
	/// Base of ITraceCreator, IRuntimeTraceCreator and IVisualElemCreator3, so each of them can be
	/// handed to code that only calls CreateVisualElement.
	/// </summary>
	public interface IVisualElemCreator
	{
		IVisualElem CreateVisualElement(string stInstanceName);
	}

	public interface IVisualElemCreator3 : IVisualElemCreator
	{
	}

	/// <summary>
	/// Creation goes in two steps: CreateInstance picks a creator by element type name, then that
	/// creator's CreateVisualElement makes an element with the given instance name; a trace
	/// creator's settable properties fit between the two calls.
	/// </summary>
	public interface IVisualElemCreatorFactory
	{
		IVisualElemCreator CreateInstance(string stElementTypeName);
	}

	/// <summary>
	/// Hooks an element calls around its life: after creation, after building the property tree,
	/// after (de)serializing against a type node tree, and before sub-elements are collected.
	/// NeedsAfterSerialize is a separate query, so a caller can ask it before calling
	/// AfterSerialize.
	/// </summary>
	public interface IVisualElemDelegate
	{
		void AfterCreate(IVisualElemMemberProvider visualElemMemberProvider);
		Hashtable AfterCreatePropertyTree(Hashtable subelements, Guid guidOwningObject, Hashtable htObject2PropertyViewNode, IVisualElem caller);
		void AfterDeserialize(ITypeNodeTree typeNodeTree, IVisualElemMemberProvider visualElemMemberProvider);
		void AfterSerialize(ITypeNodeTree typeNodeTree, IVisualElemMemberProvider visualElemMemberProvider);
		void BeforeGetSubElements(System.Collections.Hashtable subelements, IVisualElem callingElem);
		object GetAdditionalData(object whichData, IVisualElemMemberProvider visualElemMemberProvider);
		IInputEvent[] GetInternalInputEvents(System.Collections.Hashtable subelements, IVisualElem callingElem);
		bool IsSubelementActive(IVisualElem element, IVisualElem subElement);
		bool NeedsAfterSerialize();
	}

	public interface IVisualElemDelegate2 : IVisualElemDelegate
	{
		/// <summary>
		/// Only the version 2 contract has this callback; a caller holding an IVisualElemDelegate
		/// must test for IVisualElemDelegate2 before calling it.
		/// </summary>
		void DynamicArrayChildInserted(IVisualElemMemberProvider visualElemMemberProvider, IDynamicArrayNode dynamicArrayNode, ITypeNode child);
	}

	public interface IVisualElemEditState
	{
	}

	public interface IVisualElemEditiorContext
	{
		/// <summary>
		/// ProjectHandle, AvailableHotkeysProvider and HotkeysConfiguration match by name and type
		/// the members that IVisualElemInitData5 and IVisualElemInitData4 declare.
		/// </summary>
		int ProjectHandle { get; }
		Guid ObjectGuid { get; }
		VisualStyles.IVisualizationStyle CurrentlyActiveStyle { get; }
		object AvailableHotkeysProvider { get; }
		object HotkeysConfiguration { get; }
		IVisualElemTargetConstraint[] TargetConstraints { get; }
	}

	public interface IVisualElemInitData
	{
		string Identifier { get; }
		bool InitByDefault { get; }
		Guid OwningObjectGuid { get; }
		ISignature Signature { get; }
		ISubElementType SubElementType { get; }
	}

	public interface IVisualElemInitData2 : IVisualElemInitData
	{
		/// <summary>
		/// These four repeat members of IVisualElemInitData with the same types and hide them; a
		/// class with one public member of each name satisfies both declarations. Signature stays
		/// declared on the base alone.
		/// </summary>
		string Identifier { get; }
		bool InitByDefault { get; }
		Guid OwningObjectGuid { get; }
		ISubElementType SubElementType { get; }
		string TypeName { get; }
	}

	public interface IVisualElemInitData3 : IVisualElemInitData2
	{
		/// <summary>
		/// Each further version adds members: an Id here, the hotkey objects in version 4 and the
		/// project handle in version 5.
		/// </summary>
		int Id { get; }
	}

	public interface IVisualElemInitData4 : IVisualElemInitData3
	{
		object AvailableHotkeysProvider { get; }
		object HotkeysConfiguration { get; }
	}

	public interface IVisualElemInitData5 : IVisualElemInitData4
	{
		int ProjectHandle { get; }
	}

	public interface IVisualElemList5 : IVisualElemList3
	{
	}

	public interface IVisualElemSpecialPainting
	{
	}

	public interface IVisualElemTargetConstraint
	{
		string Name { get; }

		/// <summary>
		/// Active is the only settable member, so the holder of a constraint can switch it on or
		/// off but not change its name, tag, flag or element list.
		/// </summary>
		bool Active { get; set; }

		object Tag { get; }

		VisualElemTargetContraintFlags Flag { get; }

		string ElementList { get; }
	}

	/// <summary>
	/// Whether a target constraint holds only for the elements of its element list.
	/// </summary>
	public enum VisualElemTargetContraintFlags
	{
		/// <summary>
		/// None is 0, so an unset field of this type reads as None.
		/// </summary>
		None = 0,
		FlagTargetContraint = 1
	}

	public interface IVisualElementInputInformation5 : IVisualElementInputInformation
	{
		string LocalizedName { get; }
	}

	public interface IVisualFrameInfo4 : IVisualFrameInfo3
	{
	}

	public interface IVisualFrameReference
	{
		IVisualFrameReferenceParameters Parameters { get; }
		string ReferencedVisualization { get; }
	}

	public interface IVisualFrameReferenceParameters
	{
	}

	public interface IWriteVariableInputActionCreator
	{
	}

	/// <summary>
	/// The kinds of entries of a project's object list; only the declaration is named.
	/// </summary>
	public enum ObjectListEntries
	{
		DECLARATION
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

	/// <summary>
	/// Declares no members, like the empty enums after it; its default value 0 has no name, and
	/// ToString gives "0".
	/// </summary>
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
		/// <summary>
		/// Values are implicit, DipSwitch 0 through RockerSwitch 4, so a member added before the
		/// end renumbers those after it.
		/// </summary>
		DipSwitch,
		PowerSwitch,
		PushSwitch,
		PushSwitchLed,
		RockerSwitch
	}

}
namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Where an input action may be offered. The longer names of the older factories are the same
	/// values.
	/// </summary>
	public enum InputActionCondition
	{
		/// <summary>
		/// The first four take 0 to 3; each alias is the same number, so
		/// InputActionConditionDeployment == SingletonVisualization (both 3) and a switch cannot
		/// list both. ToString of such a value may give either name.
		/// </summary>
		None,
		ObjectOnly,
		EveryVisualization,
		SingletonVisualization,
		InputActionConditionUnknown = None,
		InputActionConditionIfElementfunction = ObjectOnly,
		InputActionConditionAlways = EveryVisualization,
		InputActionConditionDeployment = SingletonVisualization
	}
}
namespace PELTELOR.ElreVia.VisualElem
{
	public interface ICommonInputAssistantCategories
	{
		PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] GetExpressionCategoriesWithContext(int projectHandle, System.Guid callingObject);
	}
}
namespace PELTELOR.ElreVia.VisualElem
{
	public interface IVisualElemDelegateNotifySubElements
	{
		void NotifySubElementMemberChanged(IVisualElem mainElem, IVisualElem subElem, long lMemberId);
	}
}
namespace PELTELOR.ElreVia.VisualElem.Trace
{
	/// <summary>
	/// The Trace namespace is nested in PELTELOR.ElreVia.VisualElem, so ITraceConfigDialog2
	/// resolves here without a using directive.
	/// </summary>
	public interface ITraceConfigDialog3 : ITraceConfigDialog2
	{
	}
}
