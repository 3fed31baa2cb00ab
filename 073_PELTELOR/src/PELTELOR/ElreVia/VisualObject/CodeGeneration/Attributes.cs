namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// These constants identify attributes used by visual editor types
    /// for code generation control.
    /// </summary>
    static class Attributes
    {
        /// <summary>
        /// Attribute value: the local instance refers to a variable of view that is not
        /// to be generated but is rather inserted by the user
        /// </summary>
        public const string Input = "Input";

        /// <summary>
        /// Attribute name: if attribut is set on a variable, if this variable is used in several places,
        /// only one variable is created and declared
        /// </summary>
        public const string MultipleUsage = "MultipleUsage";

        /// <summary>
        /// Attribute values here are compared as plain strings, so renaming a constant's value
        /// breaks existing type descriptions.
        /// </summary>
        public const string InputEvent = "InputEvent";

        /// <summary>
        /// Attribute name: this type is a static event sink. The name of the generated static declaration
        /// for this instance will be the value of this attribute: [attrname(Name);]
        /// </summary>
        public const string EventTargetMethodObsolete = "EventSink";
		/// <summary>
		/// The newer event-sink attribute name. The older "EventSink" name stays defined
		/// separately, and the two values are distinct.
		/// </summary>
		public const string EventTargetMethod = "EventSink2";

        /// <summary>
        /// Attribut name: this type is a leaf that is only used for code generation information and
        /// generates visualizable code itself (should not be declared per instance). Value: the name
        /// of the ViewModelHelper method that gets the visu element.
        /// </summary>
        public const string OwningElement = "OwningElement";


        public const string BitOffsetNode = "BitOffsetNode";


        /// <summary>
        /// Attribute value: element implements the IComplexElementInitializationProvider and its initialisation code shall be generated from the provider
        /// </summary>
        public const string ComplexElementInitProvider = "ComplexElementInitProvider";

        /// <summary>
        /// Attribute name: don't insert standard init code.
        /// </summary>
        public const string OmitAssign = "OmitAssign";

        /// <summary>
        /// Attribut value: init element from address
        /// </summary>
        public const string AddressAssign = "AddressAssign";


        /// <summary>
        /// Attribute value: only initialize if enclosing (masked!) property is present
        /// </summary>
        public const string OptionalPropertyAssign = "OptionalPropertyAssign";

        /// <summary>
        /// Attribute value: element may only be accessed through VAR_INPUT
        /// </summary>
        public const string OnlyVarAccess = "OnlyVarAccess";

        /// <summary>
        /// If present on a variable instance, the variable's declaration will use the exact type of the variable instance.
        /// Element dependent.
        /// </summary>
        public const string ExactType = "ExactType";
        /// <summary>
        /// StringAllowAnyType and AllocateText have no description here; their meaning is set by
        /// the code that reads them.
        /// </summary>
        public const string StringAllowAnyType = "StringAllowAnyType";
        public const string AllocateText = "AllocateText";
        /// <summary>
        /// Permitted values of the AllocateText attribute: allocate a String or a WString.
        /// </summary>
        public static class AllocateTextValues
        {
            public const string AllocateString = "String";
            public const string AllocateWString = "WString";
        }

        /// <summary>
        /// This variable of VisualSystem elements contains the ClientData string which is created by the online interface. 
        /// Compiler will treat the var specially (and not include it in VisualSystem's interface information)
        /// </summary>
        public const string IgnoreOffline = "IgnoreOffline";

        /// <summary>
        /// Instance is a visu client data server and the variable is visu as dialog parameter server
        /// </summary>
        public const string DataServerInstance = "DataServerInstance";

        /// <summary>
        /// insatnce is a visu client image and the variable is visu as dialog parameter server
        /// </summary>
        public const string DataServerImage = "DataServerImage";

        /// <summary>
        /// element and type controlls whether its input is actived: "false" then or "true"
        /// </summary>
        public const string Editable = "Editable";

        /// <summary>
        /// element and type controlls whether its input is actived: "false" then or "true"
        /// </summary>
        public const string EditableChilds = "EditableChildren";

        /// <summary>
        /// element and type controlls whether its input is actived: "false" then or "true"
        /// </summary>
        public const string Visible = "Visible";

        /// <summary>
        /// element and type controlls whether its input is actived: "false" then or "true"
        /// </summary>
        public const string VisibleChilds = "VisibleChildren";

        /// <summary>
        /// attribute to state that the element initializes (BLOB)init parameters
        /// </summary>
        public const string VisuBlobInit = "VisuBlobInit";

        /// <summary>
        /// When present on value host nodes, VisuBlobInit is prevented: it is always generated using alternative mechanisms
        /// </summary>
        public const string PreventBlobInitRec = "PreventBlobInitRec";

        /// <summary>
        /// contains the name of a Type that represents a parameter group. Parameter groups
        /// can have special initialisation and representation code
        /// </summary>
        public const string ParameterStringOf = "ParameterStringOf";

        /// <summary>
        /// If present on a Type, the children of the Type may refer to instances as specified by this attribute
        /// </summary>
        public const string NestedElementsList = "ChildElementsList";

        /// <summary>
        /// attribute at types to state which IPropertyEditorTypeIdetifier the materialized type represents
        /// </summary>
        public const string EditorType = "EditorType";

        /// <summary>
        /// Permitted values of the EditorType attribute.
        /// </summary>
        public static class EditorTypeValues
        {
            public const string Font = "Font";
        }

        /// <summary>
        /// Attribute value that tells which property on the src object contains the width/height
        /// </summary>
        public const string ReferencedImageScaleType = "ReferencedImageScaleType";

        /// <summary>
        /// Attribute names that control how values are OR'ed into an element's TriggerFlags.
        /// </summary>
        public static class FlagHandling
        {
            /// <summary>
            /// Attribute that contains the value to be OR'ed with the element's TriggerFlags (VisuElements.VisualisationInfo.VisuFlags)
            /// </summary>
            public const string Value = "FlagValue";

            /// <summary>
            /// Attribute that states that the pointed at variable should be ORed with a base value prior
            /// to being OR'ed with the element's TriggerFlags (VisuElements.VisualisationInfo.VisuFlags)
            /// </summary>
            public const string Base = "FlagBase";

            /// <summary>
            /// Attribute that contains the variable to be OR'ed with the element's TriggerFlags (VisuElements.VisualisationInfo.VisuFlags)
            /// </summary>
            public const string Variable = "FlagVariable";

            /// <summary>
            /// This attribute, when specified on types, makes the given partial assignment offset available in expressions inside this 
            /// and all direct siblings
            /// </summary>
            public const string Offset = "FlagOffset";
        }

        /// <summary>
        /// This attribute, controlling local variable name, is set by visu elements
        /// (by iterator query) and read by initializer generation
        /// </summary>
        public static class SizeAssignment
        {
            /// <summary>
            /// Source and destination attribute names of a size assignment; one assignment uses
            /// both.
            /// </summary>
            public const string Source = "SizeAssignSource";
            public const string Destination = "SizeAssignDest";
        }

        /// <summary>
        /// Holds only constants and is never instantiated. Unlike the sibling static classes it is
        /// abstract, so it could still be derived from.
        /// </summary>
        public abstract class TypeAssignment
        {
            public const string Source = "TypeAssignSource";
            public const string Destination = "TypeAssignDest";
            public const string UseSystemTypeClass = "TypeAssignUseSystemTypeClass";
        }

        /// <summary>
        /// Attribute names that are written onto generated visualizations rather than read from
        /// editor types.
        /// </summary>
        public static class GeneratedVisuAttributes
        {
            public const string HasInterfaceChecksum = "visuattr_hasinterfacechecksum";
            public const string EmptyInterface = "visuattr_emptyinterface";
            public const string InterfaceChecksum_Prefix = "visuattr_interfacechecksum_";
            public const string HasProfileCompatibilityAttribute = "visuattr_hasprofilecompatibility";

            public static string GetInterfaceChecksumAttribute(long lChecksum)
            {
                // Math.Abs keeps the attribute name free of a minus sign, so -42 gives
                // "visuattr_interfacechecksum_42". It throws OverflowException for long.MinValue.
                return string.Format("{0}{1}", InterfaceChecksum_Prefix, System.Math.Abs(lChecksum));
            }

            public static string GetProfileCompatibilityAttribute(long lProfileCompatibilityId)
            {
                // The id is appended with no separator, so 7 gives
                // "visuattr_hasprofilecompatibility7". The same Abs overflow applies.
                return string.Format("{0}{1}", HasProfileCompatibilityAttribute, System.Math.Abs(lProfileCompatibilityId));
            }
        }

        /// <summary>
        /// Source and destination attribute names of an assignment that needs conversion.
        /// </summary>
        public const string AssignConversionSource = "AssignConversionSource";
        public const string AssignConversionDest = "AssignConversionDest";

        /// <summary>
        /// Parameter (for visuFunctionCall element) is no actual parameter but embedded (in order to
        /// beeing editable)--> handle like declared input variable (no call parameter)
        /// </summary>
        public const string UnitConversionReadOnly = "UnitConversionReadOnly";

        /// <summary>
        /// Attribute names of the attached instance, the connection's init value and the configuration
        /// (table) type and default (as the type node attributes name them).
        /// </summary>
        public const string AttachedInstanceVariable = "AttachedInstanceVariable";
        public const string UseInitValue = "UseInitValue";
        public const string ConfigurationType = "ConfigurationType";
        public const string ConfigurationDefault = "ConfigurationDefault";

        public static class Compiler
        {
            /// <summary>
            /// Instance is executed in every compiler function init and reinit: The content of such instance is
            /// copied after networks from other windows have been initialized.
            /// </summary>
            /// <remarks>
            /// The name of the attribute refers to an implementation detail: In the ElreVia 3.2 compiler such
            /// code was placed in a different namespace.
            /// </remarks>
            public const string InitNamespace = "init_namespace";

            /// <summary>
            /// Parameter has no defined copy semantics in the language standard and must not be used 
            /// for value assignment (but only for reference assignment). If the reference assignment
            /// is not visible from the textual visu description, the parameter must not be instantiated
            /// as hard-coded linked variable.
            /// </summary>
            public const string NoCopy = "no_copy";
        }
    }

    /// <summary>
    /// Fixed names of the function block init, reinit and exit methods. They are compared as exact
    /// strings, so the values must not change.
    /// </summary>
    internal abstract class CompilerMethods
    {
        public const string Init = "FB_Init";
        public const string Reinit = "FB_Reinit";
        public const string Exit = "FB_Exit";
    }
}
