/*
 * Holds the fixed string keys and Guid identifiers that the repository code uses for library
 * properties, element attributes and other looked-up objects, grouped into three abstract holder
 * classes. At run time only the values matter: a property or attribute is matched by this exact
 * text, so renaming a constant while keeping its value changes nothing, but changing a value does.
 * The string keys are const, so the C# compiler copies their values into every assembly that uses
 * them, and those assemblies must be rebuilt to see a new value. The Guids are static readonly and
 * are read at run time.
 */
using System;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>
    /// Abstract and made only of constants, so it is never instantiated and serves as a named scope
    /// for the library property keys.
    /// </summary>
    public abstract class LibraryProperties
    {
        public const String ProvidesElements = "VisuElements";
        /// <summary>
        /// Several values differ from their constant names, as here with "VisuStructural"; the
        /// value, not the name, is the key that gets matched.
        /// </summary>
        public const String ProvidesVisuStructures = "VisuStructural";
        /// <summary>
        /// The value is the abbreviated "AdditionalLibsToLoad", and the AsUsed key below adds a
        /// suffix to the same stem.
        /// </summary>
        public const String AdditionalLibrariesToLoad = "AdditionalLibsToLoad";
        public const String AdditionalLibrariesToLoadAsUsed = "AdditionalLibsToLoadAsUsed";
        public const String VisuBaseLibrariesAsUsed = "VisuBaseLibrariesAsUsed";
        public const String VisuBaseLibrariesExact = "VisuBaseLibrariesExact";
        public const String UsesDevicePlaceholders = "UsesDevicePlaceholders";
        public const String PluginVersionConstraint = "PluginVersionConstraint";
        public const String VisuUpdatesProviderGuid = "VisuUpdatesProviderGuid";
        public const String VisuUpdatesNecessaryChanges = "VisuUpdatesNecessaryChanges";
        public const String LibraryUpdatesNecessaryChanges = "LibraryUpdatesNecessaryChanges";
        /// <summary>
        /// The value contains "Iec", which the constant name leaves out.
        /// </summary>
        public const String VisuDoCodeConversion = "VisuDoIecCodeConversion";
        public const String LanguageModelVersion = "LanguageModelVersion";
    }

    /// <summary>
    /// Keys for attributes on visual elements and their members, following the same rules as
    /// LibraryProperties.
    /// </summary>
    public abstract class Attributes
    {
        /// <summary>
        /// Internal, unlike the other keys, so only this assembly can refer to it.
        /// </summary>
        internal const string CHILD_ELEMENTS_LIST = "ChildElementsList";

        public const String VisualElement = "VisualElement";

        /// <summary>
        /// Has the same value as Name below, so both constants select one and the same attribute
        /// key.
        /// </summary>
        public const String ElementName = "Name";

        public const String SubElementMember = "SubElementMember";

        public const String Visible = "Visible";

        /// <summary>
        /// Holds the text "True" with a capital T rather than an attribute name, so an exact
        /// comparison against it treats "true" as different.
        /// </summary>
        public const String True = "True";

        public const String Category = "Category";
        public const String AllocateText = "AllocateText";

        /// <summary>
        /// The value is spelled "Assigndestination" with a lower-case d, unlike the constant name.
        /// </summary>
        public const String AssignDestination = "Assigndestination";

        public const String IgnoreOffline = "IgnoreOffline";

        public const String Description = "Description";

        public const String ComplexInput = "ComplexInput";
        public const String Name = "Name";
        /// <summary>
        /// The value is "ComplexInputs", not the constant's name.
        /// </summary>
        public const String AllowedComplexInputs = "ComplexInputs";
        public const String Input = "Input";
        public const String ElementType = "ElementType";
        public const String RectangleType = "RectangleType";
        public const String PolygonType = "PolygonType";
        public const String FrameType = "FrameType";
        public const String DefaultArraySize = "DefaultArraySize";
        public const String AllowedInputEvents = "AllowedInputEvents";
        public const String InputEvent = "InputEvent";
        /// <summary>
        /// The value carries a trailing 2 ("EventSink2"), and that text is the key that is used.
        /// </summary>
        public const String EventSink = "EventSink2";
        public const String Internal = "Internal";
        public const String NumberOfLmGuids = "NumberOfLmGuids";
        public const String VisuBlobInit = "VisuBlobInit";
        public const String DynamicArray = "DynamicArray";
        public const String TypeAssignSource = "TypeAssignSource";
        /// <summary>
        /// The Destination keys have the shortened value "...Dest", while the Source keys spell out
        /// their names in full.
        /// </summary>
        public const String TypeAssignDestination = "TypeAssignDest";
        public const String SizeAssignSource = "SizeAssignSource";
        public const String SizeAssignDestination = "SizeAssignDest";

        public const String AddressAssign = "AddressAssign";

        public const String StringSize = "StringSize";
        public const String SortFlag = "SortFlag";
        public const String VisualElemDelegate = "VisualElemDelegate";
        public const String VisuTypesTable = "VisuTypesTable";
        public const String VisuElementInterface = "VisuElementInterface";
        public const String VisualElementUpdatesNecessaryChanges = "VisualElementUpdatesNecessaryChanges";

        public const String DisplayTextId = "DisplayTextId";

        public const String NoLocalization = "NoLocalization";

        public const String NameTextId = "NameTextId";
        public const String DescriptionTextId = "DescriptionTextId";
        public const String VisuCategoryTable = "VisuCategoryTable";

        public const String DisplayName = "DisplayName";
        public const String DisplayNameId = "DisplayNameId";

        public const String DisplayValue = "DisplayValue";
        public const String DisplayValueId = "DisplayValueId";

        public const String VisuFbAnalyzeNumVar = "VisuFbAnalyzeNumVar";

        public const String SetValueRange = "SetValueRange";

        public const string PieType = "PieType";
        public const string UsesIEmbeddedVisualElement = "UsesIEmbeddedVisualElement";
        public const string ExplicitOnlineHelpUrl = "ExplicitOnlineHelpUrl";
    }

    /// <summary>
    /// Guid is a struct that cannot be a C# const, so these are static readonly fields, set once
    /// when the class is first used. Guid parsing ignores hex letter case and accepts the braces,
    /// so the mix of upper- and lower-case digits makes no difference to the values.
    /// </summary>
    public abstract class Guids
    {
        public static readonly Guid LibraryRepositoryCommand = new Guid("{C748310A-0784-46c2-8475-0439C495869B}");
        public static readonly Guid ManagedLibraryManager = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");
        public static readonly Guid ProjectInfoObject = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
        public static readonly Guid ApplicationObject = new Guid("{639B491F-5557-464c-AF91-1471BAC9F549}");
        public static readonly Guid PlcLogicObject = new Guid("{40b404f9-e5dc-42c6-907f-c89f4a517386}");
        public static readonly Guid TaskconfigObject = new Guid("{AE1DE277-A207-4a28-9EFB-456C06BD52F3}");
        public static readonly Guid TaskObject = new Guid("{98A2708A-9B18-4f31-82ED-A1465B24FA2D}");
        public static readonly Guid LibManObject = new Guid("{ADB5CB65-8E1D-4a00-B70A-375EA27582F3}");
        public static readonly Guid GenericVisualElem = new Guid("{F86C2928-8614-4cca-824B-E819AC4D58C4}");
        public static readonly Guid PouNamespace = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
        public static readonly Guid TypeNodeExpressionGenerator = new Guid("{09042DCE-016A-4E51-AD46-BF1D9859039B}");
        public static readonly Guid ReferenceCompileContextService = new Guid("{BECCAD01-7F6D-4718-8647-4941452E24E0}");
        public static readonly Guid BinaryArchiveReader = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");
        public static readonly Guid BinaryArchiveWriter = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
        public static readonly Guid CommandReaderUtility = new Guid("{1FE8715E-840B-44A3-A057-EA1CF1969F79}");
        public static readonly Guid TypeNodeTreeGenerator = new Guid("{6CD846E5-C780-4553-8A9C-760BA8A2787E}");
        public static readonly Guid GenericInterfaceExtensionProvider = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");

        public static readonly Guid WorkspaceObject = new Guid("{6470A90F-B7CB-43ac-9AE5-94B2338B4573}");

        public static readonly Guid FileNewCommand = new Guid("{142063FF-039A-46ff-AFD8-16C0C4AFAACD}");

        // intermediate version of binary archive reader
        public static readonly Guid NewBinaryArchiveReader = new Guid("{786C81E3-E4AF-43b8-A8E3-C458229C1E85}");

        public static readonly Guid VisualInformationService = new Guid("{7124FF99-556F-4800-8928-EDE4382006C8}");

        public static readonly Guid DeviceLibraryPlaceholderResolver = new Guid("{b303f5ce-75ff-4668-a777-7da8debb449c}");

        public static readonly Guid FlatVisualElemList = new Guid("{E9944537-8140-42d4-AEA4-CE359EE646D6}");
        public static readonly Guid ObjectManagerUtilities = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");
        public static readonly Guid StyleUtilities = new Guid("{7E7C31CB-C794-49bf-9B2C-A600D0E832E8}");
        public static readonly Guid LibManObjectFactory = new Guid("{0D8EDE18-D6B2-4ca1-B541-41D7623886A8}");
        public static readonly Guid GlobalTextListObject = new Guid("{B5430773-3042-47d6-A6D3-28650A6CE532}");
        public static readonly Guid CreateGlobalTextListCommand = new Guid("{3B079581-EC53-400c-88CB-79E702354D5B}");

        public static readonly Guid VisualMessageCategory = new Guid("{8287E7E9-1EBD-4310-B0F8-4E70247E8C0E}");
        public static readonly Guid ArrayVarInfoUpdater = new Guid("{7CC6AC06-A9C0-4224-AA73-90DF22A85D18}");
        public static readonly Guid VisualSourcePosition = new Guid("{9396B9A4-7FBE-41C6-A8AA-ACA7F0FDC04F}");

        /// <summary>
        /// These internal identifiers are visible only inside this assembly, unlike the public ones
        /// above.
        /// </summary>
        internal static readonly Guid ElementConverterRuntimeTraceToTrace = new Guid("{2C6246A6-4069-4B24-9B40-14DDE46D989A}");
        internal static readonly Guid ElementConverterTraceToRuntimeTrace = new Guid("{F656CC1F-97F5-4B3C-909A-93315CADE675}");
        internal static readonly Guid ConversionService = new Guid("{104FBF72-2F99-4edd-BEFA-67BC3C3E5915}");
        internal static readonly Guid VisuElementToolkit = new Guid("{8597150D-8C25-4F8A-8268-666BF45F7614}");
    }
}
