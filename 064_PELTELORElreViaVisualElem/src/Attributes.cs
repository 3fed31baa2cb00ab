/*
 * Holds the string keys for type-node attributes as constants, and in AttributeValues the string
 * values some of them take, grouped in abstract classes that cannot be instantiated.
 * AttributeSetConverter, DefaultValueAttributes, ImplicitAttributesAdder and RecursiveAttributes
 * key their static Hashtables by these strings. Lookups compare the stored text, not the C# field
 * name, and several of these texts differ from their field names.
 */
using System;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Enumeration of available attributes
	/// </summary>
	public abstract class Attributes
	{
		public const string VisualElement = "VisualElement";
		/// <summary>
		/// Animation passes down the tree, implies ExpressionAllowed, and is
		/// converted to Assigndestination with value Update.
		/// </summary>
		public const string Animation = "Animation";
		/// <summary>
		/// The key that AttributeSetConverter gives to Animation, with its value taken from
		/// AttributeValues.AssignDestination. It is a different string from AssignDest further
		/// down.
		/// </summary>
		public const string Assigndestination = "Assigndestination";
		public const string Input = "Input";
		/// <summary>
		/// The stored text is DirectlyAssignable, so a literal of the field name would not match.
		/// </summary>
		public const string DirectAssignPossible = "DirectlyAssignable";
		public const string Category = "Category";
		/// <summary>
		/// ElementName and ComplexInputName both hold the text Name, so a table keyed by these
		/// strings cannot tell them apart.
		/// </summary>
		public const string ElementName = "Name";
		public const string ElementType = "ElementType";
		public const string EditorType = "EditorType";
		/// <summary>
		/// One of the string keys that RecursiveAttributes treats as passing down the tree.
		/// </summary>
		public const string Storable = "Storable";
		/// <summary>
		/// Editable, EditableChilds, Visible and VisibleChilds all default to True in
		/// DefaultValueAttributes.
		/// </summary>
		public const string Editable = "Editable";
		/// <summary>
		/// The stored text is EditableChildren. VisibleChilds likewise stores VisibleChildren.
		/// </summary>
		public const string EditableChilds = "EditableChildren";
		public const string Visible = "Visible";
		public const string VisibleChilds = "VisibleChildren";
		
		public const string DynamicArray = "DynamicArray";
		public const string ProvideInsertButton = "ProvideInsertButton";

		public const string PolygonPoints = "PolygonPoints";
		public const string FrameReferences = "FrameReferences";
		public const string TableColumns = "TableColumns";

		/// <summary>
		/// ImplicitAttributesAdder adds this with value True whenever Animation is present, and
		/// RecursiveAttributes also treats it as recursive.
		/// </summary>
		public const string ExpressionAllowed = "ExpressionAllowed";
		/// <summary>
		/// FlagBase is in the recursive set of RecursiveAttributes. FlagOffset, FlagValue and
		/// FlagVariable are not.
		/// </summary>
		public const string FlagBase = "FlagBase";
		public const string FlagOffset = "FlagOffset";
		public const string FlagValue = "FlagValue";
		public const string FlagVariable = "FlagVariable";

		public const string FrameSelectedIndex = "FrameSelectedIndex";

		public const string InputEvent = "InputEvent";

		public const string ComplexEditor = "ComplexEditor";
		public const string ComplexRenderer = "ComplexRenderer";
		public const string ComplexInput = "ComplexInput";
		public const string ComplexInputName = "Name";
		public const string ComplexInputDescription = "Description";
		/// <summary>
		/// The stored text is ComplexInputs, not the field name.
		/// </summary>
		public const string AllowedComplexInputs = "ComplexInputs";

		public const string ExpandFully = "ExpandFully";
		public const string TriggerStandardInput = "TriggerStandardInput";
		/// <summary>
		/// TextIdNode and TooltipIdNode imply an empty IgnoreOffline.
		/// </summary>
		public const string TextIdNode = "TextIdNode";
		public const string TooltipIdNode = "TooltipIdNode";
		public const string IgnoreOffline = "IgnoreOffline";
		public const string ImageIdNode = "ImageIdNode";

		public const string ComplexElementInitProvider = "ComplexElementInitProvider";

		public const string VariableValueType = "VariableValueType";

		public const string SubElement = "SubElement";
		public const string DisplayValue = "DisplayValue";
		public const string DisplayValueId = "DisplayValueId";
		public const string ConfigurationType = "ConfigurationType";

		public const string ConfigurationDefault = "ConfigurationDefault";

		/// <summary>
		/// A separate key from Assigndestination. AttributeSetConverter produces only
		/// Assigndestination.
		/// </summary>
		public const string AssignDest = "AssignDest";
		public const string Apply = "Apply";
		public const string ApplySource = "ApplySource";
		public const string ApplyTarget = "ApplyTarget";

		public const string I18nText = "I18nText";
		public const string I18nId = "I18nId";
		public const string ComplexPropertyChangeListener = "ComplexPropertyChangeListener";
		public const string VisualElemDelegate = "VisualElemDelegate";
		
		public const string ParameterStringOf = "ParameterStringOf";

		public const string UseInitValue = "UseInitValue";
		/// <summary>
		/// The stored text is HideChildByName.
		/// </summary>
		public const string RecursivelyHideByName = "HideChildByName";
		public const string RequiredConfiguration = "RequiredConfiguration";

		//i18n
		public const string DisplayTextId = "DisplayTextId";
		public const string NameTextId = "NameTextId";
		public const string DescriptionTextId = "DescriptionTextId";
		public const string DescriptionUseFromParent = "DescriptionUseFromParent";
		/// <summary>
		/// The stored text ends in ByName, which the field name leaves out.
		/// </summary>
		public const string DescriptionRecursiveOverride = "DescriptionRecursiveOverrideByName";
		public const string VisuFbAnalyzeNumVar = "VisuFbAnalyzeNumVar";
		public const string DisplayName = "DisplayName";
		public const string DisplayNameId = "DisplayNameId";
		public const string NoLocalization = "NoLocalization";
		public const string CreateArrayInfo = "CreateArrayInfo";
		public const string SortFlag = "SortFlag";
		
		public const string StyleTypes = "StyleTypes";
		
		public const string SetValueRange = "SetValueRange";

		public const string CheckSupportGradientFill = "CheckSupportGradientFill";
		
		public const string UseVariableForTextOutput = "UseVariableForTextOutput";
		
		// incremental compilation
		public const string ChecksumId = "ChecksumId";
		public const string ChecksumIdChild = "ChecksumIdChild";

		// user management
		public const string UserManagement = "UserManagement";
		
		public const string DisplayFrameReferencesConfiguration = "DisplayFrameReferencesConfiguration";
		
		public const string StyleDefaultValue = "StyleDefaultValue";
		
		public const string VariableWithConversion = "VariableWithConversion";
	}

	/// <summary>
	/// Enumeration of available Values for Attributes of 'Attributes'
	/// </summary>
	public abstract class AttributeValues
	{
		/// <summary>
		/// Values for Assigndestination. Update is the value AttributeSetConverter assigns to every
		/// Animation attribute.
		/// </summary>
		public abstract class AssignDestination
		{
			public const string Init = "Init";
			public const string Update = "Update";
		}
		public abstract class EditorType
		{
			public const string Font = "Font";
			public const string Color = "Color";
			public const string Visualization = "Visualization";
			public const string Input = "Input";
			public const string DynamicTextList = "DynamicTextList";
			public const string Image = "Image";
			public const string ImageWithDefaultValue = "ImageWithDefaultValue";
			public const string MultiLineString = "MultiLineString";
			public const string Trace = "Trace";
			public const string Trace2 = "Trace2";
			public const string Time = "Time";
			public const string AttachedElementInstance = "AttachedElementInstance";
			public const string DataArray = "DataArray";
			public const string MultiSelectionDialog = "MultiSelectionDialog;";
			public const string ActiveX = "ActiveX";
			public const string GradientColor = "GradientColor";
			public const string Application = "Application";
			public const string IntValueRange = "IntValueRange";
			public const string DynamicImageList = "DynamicImageList";
			
			public const string StyleOrOwnValue = "StyleOrOwnValue";
			
		}
		/// <summary>
		/// Boolean attribute values are kept as the strings True and False, not as bool, and the
		/// tables compare them as text.
		/// </summary>
		public abstract class Boolean
		{
			public const string True = "True";
			public const string False = "False";			
		}
		public abstract class ElementType
		{
			public const string RectangleType = "RectangleType";
			public const string FrameType = "FrameType";
			public const string PieType = "PieType";
		}
	}
}
