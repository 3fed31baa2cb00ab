// The part's string resources (Resources.resx beside this file).
namespace PELTELOR.ElreVia.PLCopenXML.Properties
{
    /// <summary>
    /// Gives typed access to the part's resources: each string property looks its own name up in
    /// the compiled string table through one shared ResourceManager, while the image and icon
    /// properties read embedded files straight from the assembly. Everything is static, so one
    /// Culture setting and one manager serve all callers, and nothing is cached here beyond the
    /// manager itself; each property get repeats its lookup or load.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Created on first use by the ResourceManager property and kept for the life of the
        /// process; the null check is not locked, so two threads arriving first at the same time
        /// may each build a manager, and the field keeps whichever was stored last.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Only the first call finds null and creates the manager; later calls return the
                // stored one, so all string properties share the resource sets it has loaded.
                if (resourceMan == null)
                {
                    // The base name must equal the full name of the embedded string table without
                    // its .resources ending, that is the namespace followed by the file name; the
                    // constructor does not check it, so a mismatch shows up only at the first
                    // GetString, which then throws MissingManifestResourceException.
                    resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.PLCopenXML.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Left null, each lookup uses the calling thread's current UI culture at that moment; once
        /// set, every string property in this class uses that culture for all threads, because the
        /// property is static. A key missing in the chosen culture falls back through its parent
        /// cultures to the neutral strings, for example de-AT to de to neutral.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>The check box images of the object trees and the icon of objects of no known factory (blank placeholders).</summary>
        internal static global::System.Drawing.Image Checked { get { return global::System.Drawing.Image.FromStream(Stream("Checked.png")); } }
        /// <summary>
        /// Each get builds a new Image from a newly opened stream, so two reads give two objects
        /// that their callers own and dispose separately. The stream is left open here, which
        /// Image.FromStream needs for as long as the image is in use; if the embedded file is
        /// missing, Stream returns null and the load throws instead of returning null.
        /// </summary>
        internal static global::System.Drawing.Image Unchecked { get { return global::System.Drawing.Image.FromStream(Stream("Unchecked.png")); } }
        /// <summary>
        /// Loads the icon at its default size from the .ico stream, with the same ownership as the
        /// images: a fresh object on each get, and an exception rather than null when the file is
        /// not embedded.
        /// </summary>
        internal static global::System.Drawing.Icon UnknownObjectType { get { return new global::System.Drawing.Icon(Stream("UnknownObjectType.ico")); } }

        /// <summary>
        /// Opens an embedded file by its manifest name, which is the fixed prefix plus the given
        /// file name; for example "Checked.png" becomes
        /// "PELTELOR.ElreVia.PLCopenXML.Resources.Checked.png". The match is exact and
        /// case-sensitive, and a name with no match gives null rather than an exception, leaving
        /// the failure to the code that reads the stream.
        /// </summary>
        private static global::System.IO.Stream Stream(string stName)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("PELTELOR.ElreVia.PLCopenXML.Resources." + stName);
        }

        /// <summary>
        /// Each string property passes its own name as the key, so the property name and the key in
        /// the string table must stay equal; renaming only one side makes the getter return null,
        /// not throw. The text comes back as stored: nothing here formats it, so inserting names or
        /// values into a text happens where it is used.
        /// </summary>
        internal static string AllObjectTypes { get { return ResourceManager.GetString("AllObjectTypes", Culture); } }
        internal static string AllOfObjectType { get { return ResourceManager.GetString("AllOfObjectType", Culture); } }
        /// <summary>
        /// The properties are listed in ordinal order of their keys: upper-case letters sort before
        /// the underscore and the underscore before lower-case letters. So after "Export",
        /// ExportError_ keys come first, then ExportMessageCategory, then ExportPLCopenXMLCommand_,
        /// because 'E' (69) &lt; 'M' (77) &lt; 'P' (80).
        /// </summary>
        internal static string ExportError_EmptyEnum { get { return ResourceManager.GetString("ExportError_EmptyEnum", Culture); } }
        internal static string ExportError_SignatureMissing { get { return ResourceManager.GetString("ExportError_SignatureMissing", Culture); } }
        internal static string ExportMessageCategory { get { return ResourceManager.GetString("ExportMessageCategory", Culture); } }
        internal static string ExportPLCopenXMLCommand_Description { get { return ResourceManager.GetString("ExportPLCopenXMLCommand_Description", Culture); } }
        internal static string ExportPLCopenXMLCommand_Name { get { return ResourceManager.GetString("ExportPLCopenXMLCommand_Name", Culture); } }
        /// <summary>
        /// Export warnings follow the export command texts, since 'W' (87) sorts after 'P' (80) in
        /// ordinal order.
        /// </summary>
        internal static string ExportWarning_DtmsNotSupported { get { return ResourceManager.GetString("ExportWarning_DtmsNotSupported", Culture); } }
        internal static string ExportWarning_ImplementationLanguageNotSupported { get { return ResourceManager.GetString("ExportWarning_ImplementationLanguageNotSupported", Culture); } }
        internal static string ExportWarning_MixedVariableAttributesInGlobalVarList { get { return ResourceManager.GetString("ExportWarning_MixedVariableAttributesInGlobalVarList", Culture); } }
        internal static string ExportWarning_SFC_UnknownQualifier { get { return ResourceManager.GetString("ExportWarning_SFC_UnknownQualifier", Culture); } }
        /// <summary>
        /// The import errors run from here to ImportError_YMissing, named with the element or
        /// attribute before the last underscore and the case after it, as in
        /// ImportError_Action_NameMissing.
        /// </summary>
        internal static string ImportError_AccessModifiers_FinalMalformed { get { return ResourceManager.GetString("ImportError_AccessModifiers_FinalMalformed", Culture); } }
        internal static string ImportError_AccessModifiers_InternalMalformed { get { return ResourceManager.GetString("ImportError_AccessModifiers_InternalMalformed", Culture); } }
        internal static string ImportError_AccessModifiers_PrivateMalformed { get { return ResourceManager.GetString("ImportError_AccessModifiers_PrivateMalformed", Culture); } }
        internal static string ImportError_AccessModifiers_ProtectedMalformed { get { return ResourceManager.GetString("ImportError_AccessModifiers_ProtectedMalformed", Culture); } }
        internal static string ImportError_Action_NameMissing { get { return ResourceManager.GetString("ImportError_Action_NameMissing", Culture); } }
        internal static string ImportError_Action_QualifierMalformed { get { return ResourceManager.GetString("ImportError_Action_QualifierMalformed", Culture); } }
        internal static string ImportError_BoxInputFlagsSupported_Malformed { get { return ResourceManager.GetString("ImportError_BoxInputFlagsSupported_Malformed", Culture); } }
        internal static string ImportError_CFC_ElementNotImported { get { return ResourceManager.GetString("ImportError_CFC_ElementNotImported", Culture); } }
        internal static string ImportError_CFC_UnknownElement { get { return ResourceManager.GetString("ImportError_CFC_UnknownElement", Culture); } }
        internal static string ImportError_CallTypeMalformed { get { return ResourceManager.GetString("ImportError_CallTypeMalformed", Culture); } }
        internal static string ImportError_CompanyNameMissing { get { return ResourceManager.GetString("ImportError_CompanyNameMissing", Culture); } }
        internal static string ImportError_ConditionMalformed { get { return ResourceManager.GetString("ImportError_ConditionMalformed", Culture); } }
        internal static string ImportError_Configuration_NameMissing { get { return ResourceManager.GetString("ImportError_Configuration_NameMissing", Culture); } }
        internal static string ImportError_ConfigurationsMissing { get { return ResourceManager.GetString("ImportError_ConfigurationsMissing", Culture); } }
        internal static string ImportError_ConnectionPointIn_ConnectionUnexpected { get { return ResourceManager.GetString("ImportError_ConnectionPointIn_ConnectionUnexpected", Culture); } }
        /// <summary>
        /// The trailing 1 and 2, like the 2 of ImportError_InvalidFile2, are part of the key names
        /// and must be kept exactly as they stand for the lookup to find the texts.
        /// </summary>
        internal static string ImportError_ConnectionPointIn_ExpressionUnexpected1 { get { return ResourceManager.GetString("ImportError_ConnectionPointIn_ExpressionUnexpected1", Culture); } }
        internal static string ImportError_ConnectionPointIn_ExpressionUnexpected2 { get { return ResourceManager.GetString("ImportError_ConnectionPointIn_ExpressionUnexpected2", Culture); } }
        /// <summary>
        /// Ordinal order puts ImportError_ContentHeader first, then
        /// ImportError_ContentHeaderMissing, then ImportError_ContentHeader_NameMissing: a key that
        /// is a prefix of another sorts first, and 'M' (77) sorts before '_' (95).
        /// </summary>
        internal static string ImportError_ContentHeader { get { return ResourceManager.GetString("ImportError_ContentHeader", Culture); } }
        internal static string ImportError_ContentHeaderMissing { get { return ResourceManager.GetString("ImportError_ContentHeaderMissing", Culture); } }
        internal static string ImportError_ContentHeader_NameMissing { get { return ResourceManager.GetString("ImportError_ContentHeader_NameMissing", Culture); } }
        internal static string ImportError_CreationDateTimeMalformed { get { return ResourceManager.GetString("ImportError_CreationDateTimeMalformed", Culture); } }
        internal static string ImportError_CreationDateTimeMissing { get { return ResourceManager.GetString("ImportError_CreationDateTimeMissing", Culture); } }
        internal static string ImportError_CustomObject_FactoryTypeGuidMissing { get { return ResourceManager.GetString("ImportError_CustomObject_FactoryTypeGuidMissing", Culture); } }
        internal static string ImportError_CustomObject_InvalidFactoryTypeGuid { get { return ResourceManager.GetString("ImportError_CustomObject_InvalidFactoryTypeGuid", Culture); } }
        internal static string ImportError_CustomObject_InvalidTypeGuid { get { return ResourceManager.GetString("ImportError_CustomObject_InvalidTypeGuid", Culture); } }
        internal static string ImportError_CustomObject_NameMissing { get { return ResourceManager.GetString("ImportError_CustomObject_NameMissing", Culture); } }
        internal static string ImportError_CustomObject_TypeGuidMissing { get { return ResourceManager.GetString("ImportError_CustomObject_TypeGuidMissing", Culture); } }
        internal static string ImportError_DataType_BaseTypeMissing { get { return ResourceManager.GetString("ImportError_DataType_BaseTypeMissing", Culture); } }
        internal static string ImportError_DataType_NameMissing { get { return ResourceManager.GetString("ImportError_DataType_NameMissing", Culture); } }
        internal static string ImportError_DataTypesMissing { get { return ResourceManager.GetString("ImportError_DataTypesMissing", Culture); } }
        /// <summary>
        /// This key follows ImportError_DataTypesMissing for the same reason: at the fifth
        /// character after ImportError_, 'T' (84) sorts before '_' (95).
        /// </summary>
        internal static string ImportError_Data_HandleUnknownMissing { get { return ResourceManager.GetString("ImportError_Data_HandleUnknownMissing", Culture); } }
        internal static string ImportError_Data_NameMissing { get { return ResourceManager.GetString("ImportError_Data_NameMissing", Culture); } }
        internal static string ImportError_EnableSystemCallMalformed { get { return ResourceManager.GetString("ImportError_EnableSystemCallMalformed", Culture); } }
        internal static string ImportError_Enum_ValuesMissing { get { return ResourceManager.GetString("ImportError_Enum_ValuesMissing", Culture); } }
        internal static string ImportError_ExcludeFromBuildAttributeMalformed { get { return ResourceManager.GetString("ImportError_ExcludeFromBuildAttributeMalformed", Culture); } }
        internal static string ImportError_ExcludeFromBuildMalformed { get { return ResourceManager.GetString("ImportError_ExcludeFromBuildMalformed", Culture); } }
        internal static string ImportError_ExternalImplementationMalformed { get { return ResourceManager.GetString("ImportError_ExternalImplementationMalformed", Culture); } }
        internal static string ImportError_FileHeaderMissing { get { return ResourceManager.GetString("ImportError_FileHeaderMissing", Culture); } }
        internal static string ImportError_Guid_SFCAttributeMissing { get { return ResourceManager.GetString("ImportError_Guid_SFCAttributeMissing", Culture); } }
        internal static string ImportError_InstancesMissing { get { return ResourceManager.GetString("ImportError_InstancesMissing", Culture); } }
        internal static string ImportError_Interface_NameMissing { get { return ResourceManager.GetString("ImportError_Interface_NameMissing", Culture); } }
        internal static string ImportError_InvalidFile2 { get { return ResourceManager.GetString("ImportError_InvalidFile2", Culture); } }
        internal static string ImportError_Jump_LabelMissing { get { return ResourceManager.GetString("ImportError_Jump_LabelMissing", Culture); } }
        internal static string ImportError_Jump_TargetNameMissing { get { return ResourceManager.GetString("ImportError_Jump_TargetNameMissing", Culture); } }
        internal static string ImportError_KindOfCallMalformed { get { return ResourceManager.GetString("ImportError_KindOfCallMalformed", Culture); } }
        /// <summary>
        /// The two LD keys end in _Missing with an underscore before it, unlike most other
        /// ImportError keys, which end in Missing directly; the lookup needs the exact form.
        /// </summary>
        internal static string ImportError_LD_CoilVariable_Missing { get { return ResourceManager.GetString("ImportError_LD_CoilVariable_Missing", Culture); } }
        internal static string ImportError_LD_ContactlVariable_Missing { get { return ResourceManager.GetString("ImportError_LD_ContactlVariable_Missing", Culture); } }
        internal static string ImportError_Library_DefaultResolutionMissing { get { return ResourceManager.GetString("ImportError_Library_DefaultResolutionMissing", Culture); } }
        internal static string ImportError_Library_HideWhenReferencedAsDependencyMalformed { get { return ResourceManager.GetString("ImportError_Library_HideWhenReferencedAsDependencyMalformed", Culture); } }
        internal static string ImportError_Library_LinkAllContentMalformed { get { return ResourceManager.GetString("ImportError_Library_LinkAllContentMalformed", Culture); } }
        internal static string ImportError_Library_NameMissing { get { return ResourceManager.GetString("ImportError_Library_NameMissing", Culture); } }
        internal static string ImportError_Library_NamespaceMissing { get { return ResourceManager.GetString("ImportError_Library_NamespaceMissing", Culture); } }
        internal static string ImportError_Library_PublishSymbolsInContainerMalformed { get { return ResourceManager.GetString("ImportError_Library_PublishSymbolsInContainerMalformed", Culture); } }
        internal static string ImportError_Library_ResolverGuidMalformed { get { return ResourceManager.GetString("ImportError_Library_ResolverGuidMalformed", Culture); } }
        internal static string ImportError_Library_SystemLibraryMalformed { get { return ResourceManager.GetString("ImportError_Library_SystemLibraryMalformed", Culture); } }
        internal static string ImportError_LinkAlwaysMalformed { get { return ResourceManager.GetString("ImportError_LinkAlwaysMalformed", Culture); } }
        internal static string ImportError_LocalIdNotUnique { get { return ResourceManager.GetString("ImportError_LocalIdNotUnique", Culture); } }
        internal static string ImportError_Method_NameMissing { get { return ResourceManager.GetString("ImportError_Method_NameMissing", Culture); } }
        internal static string ImportError_ModificationDateTimeMalformed { get { return ResourceManager.GetString("ImportError_ModificationDateTimeMalformed", Culture); } }
        internal static string ImportError_Name_SimultaneousDivergenceMissing { get { return ResourceManager.GetString("ImportError_Name_SimultaneousDivergenceMissing", Culture); } }
        internal static string ImportError_ObjectCreationFailed { get { return ResourceManager.GetString("ImportError_ObjectCreationFailed", Culture); } }
        internal static string ImportError_PPXEdgeModifierMalformed { get { return ResourceManager.GetString("ImportError_PPXEdgeModifierMalformed", Culture); } }
        internal static string ImportError_PPXStorageModifierMalformed { get { return ResourceManager.GetString("ImportError_PPXStorageModifierMalformed", Culture); } }
        internal static string ImportError_PPXVarList_ConstantMalformed { get { return ResourceManager.GetString("ImportError_PPXVarList_ConstantMalformed", Culture); } }
        internal static string ImportError_PPXVarList_NonpersistentMalformed { get { return ResourceManager.GetString("ImportError_PPXVarList_NonpersistentMalformed", Culture); } }
        internal static string ImportError_PPXVarList_NonretainMalformed { get { return ResourceManager.GetString("ImportError_PPXVarList_NonretainMalformed", Culture); } }
        internal static string ImportError_PPXVarList_PersistentMalformed { get { return ResourceManager.GetString("ImportError_PPXVarList_PersistentMalformed", Culture); } }
        internal static string ImportError_PPXVarList_RetainMalformed { get { return ResourceManager.GetString("ImportError_PPXVarList_RetainMalformed", Culture); } }
        internal static string ImportError_Pointer_BaseTypeMissing { get { return ResourceManager.GetString("ImportError_Pointer_BaseTypeMissing", Culture); } }
        internal static string ImportError_Pou_NameMissing { get { return ResourceManager.GetString("ImportError_Pou_NameMissing", Culture); } }
        internal static string ImportError_Pou_PouTypeWrong { get { return ResourceManager.GetString("ImportError_Pou_PouTypeWrong", Culture); } }
        internal static string ImportError_PousMissing { get { return ResourceManager.GetString("ImportError_PousMissing", Culture); } }
        internal static string ImportError_ProductNameMissing { get { return ResourceManager.GetString("ImportError_ProductNameMissing", Culture); } }
        internal static string ImportError_ProductVersionMissing { get { return ResourceManager.GetString("ImportError_ProductVersionMissing", Culture); } }
        internal static string ImportError_Property_NameMissing { get { return ResourceManager.GetString("ImportError_Property_NameMissing", Culture); } }
        internal static string ImportError_ReadProjectStructure { get { return ResourceManager.GetString("ImportError_ReadProjectStructure", Culture); } }
        internal static string ImportError_Resource_NameMissing { get { return ResourceManager.GetString("ImportError_Resource_NameMissing", Culture); } }
        internal static string ImportError_SubrangeSigned_BaseTypeMissing { get { return ResourceManager.GetString("ImportError_SubrangeSigned_BaseTypeMissing", Culture); } }
        internal static string ImportError_SubrangeSigned_RangeMissing { get { return ResourceManager.GetString("ImportError_SubrangeSigned_RangeMissing", Culture); } }
        internal static string ImportError_Task_NameMissing { get { return ResourceManager.GetString("ImportError_Task_NameMissing", Culture); } }
        internal static string ImportError_Transition_NameMissing { get { return ResourceManager.GetString("ImportError_Transition_NameMissing", Culture); } }
        internal static string ImportError_Transition_PriorityMalformed { get { return ResourceManager.GetString("ImportError_Transition_PriorityMalformed", Culture); } }
        internal static string ImportError_TypesMissing { get { return ResourceManager.GetString("ImportError_TypesMissing", Culture); } }
        internal static string ImportError_Union_NameMissing { get { return ResourceManager.GetString("ImportError_Union_NameMissing", Culture); } }
        internal static string ImportError_UnknownFBDElement { get { return ResourceManager.GetString("ImportError_UnknownFBDElement", Culture); } }
        internal static string ImportError_UnknownPPXDataType { get { return ResourceManager.GetString("ImportError_UnknownPPXDataType", Culture); } }
        internal static string ImportError_UnknownPPXValue { get { return ResourceManager.GetString("ImportError_UnknownPPXValue", Culture); } }
        internal static string ImportError_Variable_TypeMissing { get { return ResourceManager.GetString("ImportError_Variable_TypeMissing", Culture); } }
        /// <summary>
        /// X and Y each have a Malformed and a Missing key, and Malformed sorts first because 'a'
        /// (97) comes before 'i' (105).
        /// </summary>
        internal static string ImportError_XMalformed { get { return ResourceManager.GetString("ImportError_XMalformed", Culture); } }
        internal static string ImportError_XMissing { get { return ResourceManager.GetString("ImportError_XMissing", Culture); } }
        internal static string ImportError_YMalformed { get { return ResourceManager.GetString("ImportError_YMalformed", Culture); } }
        internal static string ImportError_YMissing { get { return ResourceManager.GetString("ImportError_YMissing", Culture); } }
        /// <summary>
        /// ImportMessageCategory and the two import command texts sit between the import errors and
        /// the import warnings: after "Import", 'E' &lt; 'M' &lt; 'P' &lt; 'W' in ordinal order.
        /// </summary>
        internal static string ImportMessageCategory { get { return ResourceManager.GetString("ImportMessageCategory", Culture); } }
        internal static string ImportPLCopenXMLCommand_Description { get { return ResourceManager.GetString("ImportPLCopenXMLCommand_Description", Culture); } }
        internal static string ImportPLCopenXMLCommand_Name { get { return ResourceManager.GetString("ImportPLCopenXMLCommand_Name", Culture); } }
        /// <summary>
        /// Import warnings, most of them ending in Ignored; the language-specific ones carry CFC,
        /// FBD, LD or SFC before the case, so the same element kind has one key per language, for
        /// example ImportWarning_CFC_StepIgnored and ImportWarning_FBD_StepIgnored.
        /// </summary>
        internal static string ImportWarning_Action_DocumentationIgnored { get { return ResourceManager.GetString("ImportWarning_Action_DocumentationIgnored", Culture); } }
        internal static string ImportWarning_Body_DocumentationIgnored { get { return ResourceManager.GetString("ImportWarning_Body_DocumentationIgnored", Culture); } }
        internal static string ImportWarning_CFC_ActionBlockIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_ActionBlockIgnored", Culture); } }
        internal static string ImportWarning_CFC_ActionIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_ActionIgnored", Culture); } }
        internal static string ImportWarning_CFC_ConnectionIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_ConnectionIgnored", Culture); } }
        internal static string ImportWarning_CFC_ConnectionNotExists { get { return ResourceManager.GetString("ImportWarning_CFC_ConnectionNotExists", Culture); } }
        internal static string ImportWarning_CFC_ConnectionsIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_ConnectionsIgnored", Culture); } }
        internal static string ImportWarning_CFC_ContinuationIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_ContinuationIgnored", Culture); } }
        internal static string ImportWarning_CFC_ConvergenceIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_ConvergenceIgnored", Culture); } }
        internal static string ImportWarning_CFC_DivergenceIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_DivergenceIgnored", Culture); } }
        internal static string ImportWarning_CFC_ErrorIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_ErrorIgnored", Culture); } }
        internal static string ImportWarning_CFC_InOutVariableIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_InOutVariableIgnored", Culture); } }
        internal static string ImportWarning_CFC_JumpStepIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_JumpStepIgnored", Culture); } }
        internal static string ImportWarning_CFC_MacroStepIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_MacroStepIgnored", Culture); } }
        internal static string ImportWarning_CFC_StepIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_StepIgnored", Culture); } }
        internal static string ImportWarning_CFC_TransitionIgnored { get { return ResourceManager.GetString("ImportWarning_CFC_TransitionIgnored", Culture); } }
        internal static string ImportWarning_CFC_UnknownVendorElement { get { return ResourceManager.GetString("ImportWarning_CFC_UnknownVendorElement", Culture); } }
        /// <summary>
        /// ImportWarning_CallTypeMissing sorts after every ImportWarning_CFC_ key because 'F' (70)
        /// comes before 'a' (97) in ordinal order; a culture-aware, case-insensitive sort would put
        /// it first.
        /// </summary>
        internal static string ImportWarning_CallTypeMissing { get { return ResourceManager.GetString("ImportWarning_CallTypeMissing", Culture); } }
        internal static string ImportWarning_ContentHeader_VersionIgnored { get { return ResourceManager.GetString("ImportWarning_ContentHeader_VersionIgnored", Culture); } }
        internal static string ImportWarning_DataType_InitialValueIgnored { get { return ResourceManager.GetString("ImportWarning_DataType_InitialValueIgnored", Culture); } }
        internal static string ImportWarning_FBD_ActionBlockIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_ActionBlockIgnored", Culture); } }
        internal static string ImportWarning_FBD_ActionIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_ActionIgnored", Culture); } }
        internal static string ImportWarning_FBD_CommentIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_CommentIgnored", Culture); } }
        internal static string ImportWarning_FBD_ConvergenceIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_ConvergenceIgnored", Culture); } }
        internal static string ImportWarning_FBD_DivergenceIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_DivergenceIgnored", Culture); } }
        internal static string ImportWarning_FBD_ErrorIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_ErrorIgnored", Culture); } }
        internal static string ImportWarning_FBD_InOutVariableIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_InOutVariableIgnored", Culture); } }
        internal static string ImportWarning_FBD_JumpStepIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_JumpStepIgnored", Culture); } }
        internal static string ImportWarning_FBD_LabelIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_LabelIgnored", Culture); } }
        internal static string ImportWarning_FBD_MacroStepIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_MacroStepIgnored", Culture); } }
        internal static string ImportWarning_FBD_StepIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_StepIgnored", Culture); } }
        internal static string ImportWarning_FBD_TitleIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_TitleIgnored", Culture); } }
        internal static string ImportWarning_FBD_TransitionIgnored { get { return ResourceManager.GetString("ImportWarning_FBD_TransitionIgnored", Culture); } }
        /// <summary>
        /// The get and set accessors have parallel keys for body, documentation and interface,
        /// differing only in their GetAccessor or SetAccessor prefix.
        /// </summary>
        internal static string ImportWarning_GetAccessor_BodyIgnored { get { return ResourceManager.GetString("ImportWarning_GetAccessor_BodyIgnored", Culture); } }
        internal static string ImportWarning_GetAccessor_DocumentationIgnored { get { return ResourceManager.GetString("ImportWarning_GetAccessor_DocumentationIgnored", Culture); } }
        internal static string ImportWarning_GetAccessor_InterfaceIgnored { get { return ResourceManager.GetString("ImportWarning_GetAccessor_InterfaceIgnored", Culture); } }
        internal static string ImportWarning_Inline_ConditionIgnored { get { return ResourceManager.GetString("ImportWarning_Inline_ConditionIgnored", Culture); } }
        internal static string ImportWarning_KindOfCallMissing { get { return ResourceManager.GetString("ImportWarning_KindOfCallMissing", Culture); } }
        internal static string ImportWarning_LD_ActionIgnored { get { return ResourceManager.GetString("ImportWarning_LD_ActionIgnored", Culture); } }
        internal static string ImportWarning_LD_ConvergenceIgnored { get { return ResourceManager.GetString("ImportWarning_LD_ConvergenceIgnored", Culture); } }
        internal static string ImportWarning_LD_DivergenceIgnored { get { return ResourceManager.GetString("ImportWarning_LD_DivergenceIgnored", Culture); } }
        internal static string ImportWarning_LD_JumpStepIgnored { get { return ResourceManager.GetString("ImportWarning_LD_JumpStepIgnored", Culture); } }
        internal static string ImportWarning_LD_MacroStepIgnored { get { return ResourceManager.GetString("ImportWarning_LD_MacroStepIgnored", Culture); } }
        internal static string ImportWarning_LD_StepIgnored { get { return ResourceManager.GetString("ImportWarning_LD_StepIgnored", Culture); } }
        internal static string ImportWarning_LD_TransitionIgnored { get { return ResourceManager.GetString("ImportWarning_LD_TransitionIgnored", Culture); } }
        internal static string ImportWarning_Method_BodyIgnored { get { return ResourceManager.GetString("ImportWarning_Method_BodyIgnored", Culture); } }
        internal static string ImportWarning_Method_DocumentationIgnored { get { return ResourceManager.GetString("ImportWarning_Method_DocumentationIgnored", Culture); } }
        internal static string ImportWarning_PPXVarList_NameIgnored { get { return ResourceManager.GetString("ImportWarning_PPXVarList_NameIgnored", Culture); } }
        internal static string ImportWarning_Pou_DocumentationIgnored { get { return ResourceManager.GetString("ImportWarning_Pou_DocumentationIgnored", Culture); } }
        internal static string ImportWarning_Reference_ConditionIgnored { get { return ResourceManager.GetString("ImportWarning_Reference_ConditionIgnored", Culture); } }
        /// <summary>
        /// Most SFC warnings name an element kind ending in Ignored; DanglingElement,
        /// NoDivergenceForConvergence and UnclosedBranch do not follow that form.
        /// </summary>
        internal static string ImportWarning_SFC_BlockIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_BlockIgnored", Culture); } }
        internal static string ImportWarning_SFC_CoilIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_CoilIgnored", Culture); } }
        internal static string ImportWarning_SFC_ContactIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_ContactIgnored", Culture); } }
        internal static string ImportWarning_SFC_DanglingElement { get { return ResourceManager.GetString("ImportWarning_SFC_DanglingElement", Culture); } }
        internal static string ImportWarning_SFC_InOutVariableIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_InOutVariableIgnored", Culture); } }
        internal static string ImportWarning_SFC_JumpIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_JumpIgnored", Culture); } }
        internal static string ImportWarning_SFC_LabelIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_LabelIgnored", Culture); } }
        internal static string ImportWarning_SFC_LeftPowerRailIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_LeftPowerRailIgnored", Culture); } }
        internal static string ImportWarning_SFC_NoDivergenceForConvergence { get { return ResourceManager.GetString("ImportWarning_SFC_NoDivergenceForConvergence", Culture); } }
        internal static string ImportWarning_SFC_OutVariableIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_OutVariableIgnored", Culture); } }
        internal static string ImportWarning_SFC_ReturnIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_ReturnIgnored", Culture); } }
        internal static string ImportWarning_SFC_RightPowerRailIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_RightPowerRailIgnored", Culture); } }
        internal static string ImportWarning_SFC_UnclosedBranch { get { return ResourceManager.GetString("ImportWarning_SFC_UnclosedBranch", Culture); } }
        internal static string ImportWarning_SFC_VendorElementIgnored { get { return ResourceManager.GetString("ImportWarning_SFC_VendorElementIgnored", Culture); } }
        /// <summary>
        /// The ImportWarning_SetAccessor_ keys follow all ImportWarning_SFC_ keys, as 'F' (70)
        /// sorts before 'e' (101).
        /// </summary>
        internal static string ImportWarning_SetAccessor_BodyIgnored { get { return ResourceManager.GetString("ImportWarning_SetAccessor_BodyIgnored", Culture); } }
        internal static string ImportWarning_SetAccessor_DocumentationIgnored { get { return ResourceManager.GetString("ImportWarning_SetAccessor_DocumentationIgnored", Culture); } }
        internal static string ImportWarning_SetAccessor_InterfaceIgnored { get { return ResourceManager.GetString("ImportWarning_SetAccessor_InterfaceIgnored", Culture); } }
        internal static string ImportWarning_Transition_DocumentationIgnored { get { return ResourceManager.GetString("ImportWarning_Transition_DocumentationIgnored", Culture); } }
        /// <summary>
        /// The ImportingObjects_ pair comes after every ImportWarning_ key: at the seventh
        /// character 'W' (87) sorts before 'i' (105).
        /// </summary>
        internal static string ImportingObjects_Task { get { return ResourceManager.GetString("ImportingObjects_Task", Culture); } }
        internal static string ImportingObjects_Unit { get { return ResourceManager.GetString("ImportingObjects_Unit", Culture); } }
        /// <summary>
        /// This key and The_type_0_is_not_supported_in_CFC_ at the end are used exactly as they
        /// stand, runs of underscores included; changing the underscore count on either side breaks
        /// the lookup, which then returns null.
        /// </summary>
        internal static string LD_LD_Unknown__LD__element____0 { get { return ResourceManager.GetString("LD_LD_Unknown__LD__element____0", Culture); } }
        /// <summary>
        /// Dialog texts come in Filter and Title pairs for opening and saving; if a filter text is
        /// given to a file dialog's Filter property, it has to be in that property's pipe-separated
        /// description and pattern form, or the setter throws ArgumentException.
        /// </summary>
        internal static string OpenFileDialogFilter { get { return ResourceManager.GetString("OpenFileDialogFilter", Culture); } }
        internal static string OpenFileDialogTitle { get { return ResourceManager.GetString("OpenFileDialogTitle", Culture); } }
        internal static string ReportAdded { get { return ResourceManager.GetString("ReportAdded", Culture); } }
        internal static string ReportReplaced { get { return ResourceManager.GetString("ReportReplaced", Culture); } }
        internal static string ReportSkipped { get { return ResourceManager.GetString("ReportSkipped", Culture); } }
        /// <summary>
        /// The conflict texts come in single and All forms for Copy, Replace and Skip, plus
        /// ResolveConflict_Text; each single form sorts first because a key that is a prefix of
        /// another sorts before it, e.g. ResolveConflict_Copy before ResolveConflict_CopyAll.
        /// </summary>
        internal static string ResolveConflict_Copy { get { return ResourceManager.GetString("ResolveConflict_Copy", Culture); } }
        internal static string ResolveConflict_CopyAll { get { return ResourceManager.GetString("ResolveConflict_CopyAll", Culture); } }
        internal static string ResolveConflict_Replace { get { return ResourceManager.GetString("ResolveConflict_Replace", Culture); } }
        internal static string ResolveConflict_ReplaceAll { get { return ResourceManager.GetString("ResolveConflict_ReplaceAll", Culture); } }
        internal static string ResolveConflict_Skip { get { return ResourceManager.GetString("ResolveConflict_Skip", Culture); } }
        internal static string ResolveConflict_SkipAll { get { return ResourceManager.GetString("ResolveConflict_SkipAll", Culture); } }
        internal static string ResolveConflict_Text { get { return ResourceManager.GetString("ResolveConflict_Text", Culture); } }
        /// <summary>
        /// SaveFileDialogFilter sorts before SaveFileDialogTitle because 'F' (70) comes before 'T'
        /// (84), matching the open-dialog pair above.
        /// </summary>
        internal static string SaveFileDialogFilter { get { return ResourceManager.GetString("SaveFileDialogFilter", Culture); } }
        internal static string SaveFileDialogTitle { get { return ResourceManager.GetString("SaveFileDialogTitle", Culture); } }
        /// <summary>
        /// The last key, placed after SaveFileDialogTitle because 'T' follows 'S'; like all string
        /// properties it reads the table again on every get, so a change to Culture between two
        /// reads can give two different texts.
        /// </summary>
        internal static string The_type_0_is_not_supported_in_CFC_ { get { return ResourceManager.GetString("The_type_0_is_not_supported_in_CFC_", Culture); } }
    }
}
