namespace PELTELOR.ElreVia.RecipeManObject
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.TargetSettings;

    using PELTELOR.ElreVia.DeviceObject;
    using PELTELOR.ElreVia.LibManObject;

    /// <summary>
    ///     A RecipeManager object, representing an instance of the existing recipe management functions.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuidAttribute("{09ECC42E-586D-4A08-932F-5BDCAC20BB55}")]
    public class RecipeManObject : GenericObject2, IRecipeManObject3, ILanguageModelProvider, IHasLocalizedDisplayName, IUpdateableGuids
    {
        #region Variables
        /// <summary>
        ///     Version changes: 3.3.0.0 LanguageModelGuids initial added
        /// </summary>
        [DefaultDuplication(DuplicationMethod.DeepCopy)]
        [DefaultSerialization("LMGuids"), StorageVersionAttribute("3.3.0.0")]
        LanguageModelGuidHelper _lmGuids = new LanguageModelGuidHelper(new RecipeManLMMEntryProvider());

        /// <summary>
        ///     Version changes: 
        ///     3.3.0.0 initial added
        ///     3.4.1.0 No more storage settings requested in IcePickDialog
        /// </summary>
        [DefaultDuplication(DuplicationMethod.DeepCopy)]
        [DefaultSerialization("StorageSettings"), StorageVersionAttribute("3.3.0.0")]
        RecipeManagerStorageSettings _storageSettings;

        /// <summary>
        /// Stored choice for RecipesInPlc, true by default; the getter returns it only when the
        /// device target setting is writable and the setter has been called at least once.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("RecipesInPlc"), StorageVersionAttribute("3.4.1.0")]
        bool _bRecipesInPlc = true;

        /// <summary>
        /// Every write through the RecipesInPlc setter sets this to true, and it is never reset
        /// here; while it stays false the getter ignores _bRecipesInPlc and uses the device target
        /// setting.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("RecipesInPlcAssigned"), StorageVersionAttribute("3.4.1.0")]
        bool _bRecipesInPlcExplicitlyAssigned = false;  // This is not as such used to indicate an explicit assignment, except in the context of a Device (the usage is a bit confusing)

        /// <summary>
        ///     The id generator of this object
        /// </summary>
        IUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();

        /// <summary>
        ///     The MetaObject where this _object belongs
        /// </summary>
        IMetaObject _metaObject;

        #endregion Variables

        #region IRecipeManagerObject Members


        /// <summary>
        ///     Checks the relationships of this object to its parent and children
        /// </summary>
        /// <param name="parentObject"></param>
        /// <param name="childObjects"></param>
        /// <returns></returns>
        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            // Delegates the whole parent and child relationship check, including the meaning of
            // the returned int, to the shared Common helper.
            return Common.CheckRelationShipRecipeMan(parentObject, childObjects);
        }

        /// <summary>
        ///     Returns true if the meta-object can be renamed
        /// </summary>
        /// <returns></returns>
        public bool CanRename
        {
            get
            {
                // Constant false: the recipe manager node can never be renamed, which matches
                // CheckName accepting any name without checking it.
                return false;
            }
        }

        /// <summary>
        ///     Returns true if this _object accepts the given child type, false otherwise
        /// </summary>
        /// <param name="childObjectType"></param>
        /// <returns></returns>
        public bool AcceptsChildObject(Type childObjectType)
        {
            // Accepts a child type when it implements IRecipeDefinitionObject, including
            // subclasses and implementing types; every other child type is refused.
            return typeof(IRecipeDefinitionObject).IsAssignableFrom(childObjectType);
        }

        /// <summary>
        ///     Namespace for the RecipeManager
        /// </summary>
        public Guid Namespace
        {
            get { return Guid.Empty; }
        }

        /// <summary>
        ///     The object was renamed.
        /// </summary>
        public void HandleRenamed()
        {
        }

        /// <summary>
        ///     Returns a human readable representation for the content of the _object, maybe depending on the context
        /// </summary>
        /// <param name="nPosition"></param>
        /// <returns></returns>
        public string GetPositionText(long nPosition)
        {
            return null;
        }

        /// <summary>
        /// Must be set before GetLanguageModel, ApplicationGuid or LanguageModelHelper are used:
        /// those throw InvalidOperationException or assert when it is null, because they need its
        /// ObjectGuid, ProjectHandle and SubObjectGuids.
        /// </summary>
        public IMetaObject MetaObject
        {
            get
            {
                return _metaObject;
            }
            set
            {
                _metaObject = value;
            }
        }

        public bool CheckName(String stName)
        {
            // Every name is accepted; CanRename already returns false for this node.
            return true;
        }

        public IEmbeddedObject[] EmbeddedObjects
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the generator created together with this instance; it is never replaced
        /// afterwards.
        /// </summary>
        public IUniqueIdGenerator UniqueIdGenerator
        {
            get
            {
                return _idGen;
            }
        }

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return null;
        }

        /// <summary>
        ///     Returns global configured buffersize for recipe history
        /// </summary>
        public int RecipeBufferCount
        {
            get
            {
                // Fixed at 50 and not configurable here; it sizes every generated recipe pool,
                // ARRAY[0..49], and the BUFFERSIZE constant, so the factory can hand out at most
                // 50 recipes per definition at once.
                return 50;
            }
        }

        /// <summary>
        ///     Returns true if the given parent is accepted, false otherwise.
        /// </summary>
        /// <param name="parentObject"></param>
        /// <returns></returns>
        public bool AcceptsParentObject(IObject parentObject)
        {
            // Parent acceptance is decided entirely by Common, called with the flag set to true.
            return Common.AcceptsParentObjectRecipeMan(parentObject, true);
        }

        #endregion

        #region ILanguageModelProvider Members

        public string GetLanguageModel()
        {
            // The generated XML needs the object GUID and the project handle, so a detached object
            // fails here before any output is written.
            if (_metaObject == null)
                throw new InvalidOperationException("This object does not belong to a meta object.");

            // From compiler version 3.4.1 on, an empty model is returned when recipes are not kept
            // in the PLC; RecipesInPlc reads the parent device, so it is evaluated even for the
            // empty result.
            if (CompilerVersions.GE_34_1 && !(RecipesInPlc))
                return string.Empty;

            // Throws InvalidOperationException when no enclosing application is found, so a recipe
            // manager outside an application produces no model at all.
            Guid appGuid = this.ApplicationGuid;
            StringWriter sw = new StringWriter();
            // XML goes into an in-memory StringWriter; the root language-model element carries the
            // application and object GUIDs that the nested pou, method and global-interface
            // elements belong to.
            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.WriteStartElement("language-model");
            writer.WriteAttributeString("application-id", appGuid.ToString());
            writer.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());

            // A new helper per call picks up the current set of child recipe definitions; its
            // properties are read one at a time below, and each returns a finished string.
            LanguageModelHelper helper = new LanguageModelHelper(this);

            // Factory FB
            CreateFunctionBlock(writer, Names.RecipeFactoryFb, helper.FactoryInterface, helper.FactoryBody);

            // The factory's FB_Init reuses the init FB's InitFbInitInterface because both have the
            // same signature; every key passed to LanguageModelGuids must be one of the names
            // listed by RecipeManLMMEntryProvider.
            CreateMethod(writer, LanguageModelGuids["RecipeFactory"], LanguageModelGuids["RecipeFactoryFB_Init"], "FB_Init",
                helper.InitFbInitInterface, helper.FactoryFBInitBody);
            CreateMethod(writer, LanguageModelGuids["RecipeFactory"], LanguageModelGuids["RecipeFactoryCreateRecipe"], Names.FactoryCreate,
                helper.FactoryCreateInterface, helper.FactoryCreateBody);
            CreateMethod(writer, LanguageModelGuids["RecipeFactory"], LanguageModelGuids["RecipeFactoryFreeRecipe"], Names.FactoryFree,
                helper.FactoryFreeInterface, helper.FactoryFreeBody);

            // Init FB
            CreateFunctionBlock(writer, Names.InitFb, helper.InitFbInterface, helper.InitFbBody);
            // The init FB gets three methods: FB_Init and FB_Reinit both call Initialize, and the
            // generated text of Initialize carries all the setup logic.
            CreateMethod(writer, LanguageModelGuids["RecipeManagementInit"], LanguageModelGuids["RecipeManagementInitFB_Init"], Names.InitFbInit,
                helper.InitFbInitInterface, helper.InitFbInitBody);
            CreateMethod(writer, LanguageModelGuids["RecipeManagementInit"], LanguageModelGuids["RecipeManagementInitFB_Reinit"], Names.InitFbReinit,
                helper.InitFbReInitInterface, helper.InitFbReInitBody);
            CreateMethod(writer, LanguageModelGuids["RecipeManagementInit"], LanguageModelGuids["RecipeManagementInitInitialize"], Names.InitFbMyInit,
                helper.InitFbMyInitInterface, helper.InitFbMyInitBody);

            // The main GVL uses the object GUID as its id and gets the signature flag attribute;
            // the _3300 GVL exists only from 3.3 on and takes its id from the GUID table instead.
            CreateGVL(writer, Names.GVL, helper.GlobalVariables, true);
            if (CompilerVersions.GE_33)
            {
                CreateGVL(writer, Names.GVL_3300, helper.GlobalVariables3300, false);
            }

            writer.WriteEndElement();
            // Closing the writer flushes the pending output into the StringWriter, so
            // sw.ToString() returns the complete document.
            writer.Close();

            return sw.ToString();
        }

        #region Private LanguageModel functions
        /// <summary>
        ///     Returns the GUID of the application this instance is part of
        /// </summary>
        Guid ApplicationGuid
        {
            get
            {
                if (_metaObject == null)
                    throw new InvalidOperationException("This object does not belong to a meta object.");

                // Looks up the application that contains this object in the project; Guid.Empty
                // from Common means none was found and becomes an exception.
                Guid appGuid = Common.GetApplicationGuid(_metaObject.ProjectHandle, _metaObject.ObjectGuid);

                if (appGuid == Guid.Empty)
                {
                    throw new InvalidOperationException(
                        "RecipeManager.ApplicationGuid, Application not found");
                }
                return appGuid;
            }
        }

        void CreateMethod(XmlWriter writer, Guid gdPou, Guid gdMethod,
            string stName, string stInterface, string stBody)
        {
            writer.WriteStartElement("method");
            writer.WriteAttributeString("id", XmlConvert.ToString(gdMethod));
            writer.WriteAttributeString("pou-id", XmlConvert.ToString(gdPou));
            writer.WriteAttributeString("name", stName);
            writer.WriteElementString("interface", MessageGuidPragma + stInterface);
            writer.WriteElementString("body", MessageGuidPragma + stBody);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The pou id is looked up by the POU name itself, so stName must match an entry name such
        /// as RecipeFactory or RecipeManagementInit, or the lookup fails.
        /// </summary>
        void CreateFunctionBlock(XmlWriter writer, string stName,
            string stInterface, string stBody)
        {
            writer.WriteStartElement("pou");
            writer.WriteAttributeString("id", XmlConvert.ToString(LanguageModelGuids[stName]));
            writer.WriteAttributeString("name", stName);
            writer.WriteElementString("interface", MessageGuidPragma + stInterface);
            writer.WriteElementString("body", MessageGuidPragma + stBody);
            writer.WriteEndElement();
        }

        /// <summary>
        /// A top-level GVL takes the object's own GUID as its id and is prefixed with the signature
        /// flag attribute; any other GVL takes its id from the GUID table under its name.
        /// </summary>
        void CreateGVL(XmlWriter writer, string stName, string stInterface, bool bTopLevel)
        {
            writer.WriteStartElement("global-interface");
            if (bTopLevel)
            {
                writer.WriteAttributeString("id", XmlConvert.ToString(_metaObject.ObjectGuid));
            }
            else
            {
                writer.WriteAttributeString("id", XmlConvert.ToString(LanguageModelGuids[stName]));
            }
            writer.WriteAttributeString("name", stName);
            writer.WriteElementString("interface", (bTopLevel ? SignatureFlagTopLevel : "") + MessageGuidPragma + stInterface);
            writer.WriteEndElement();
        }

        string SignatureFlagTopLevel
        {
            get
            {
                return string.Format("{{attribute '{0}' := '{1}'}}",
                    CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, 1073741824L);
            }
        }

        string MessageGuidPragma
        {
            get
            {
                Guid gdObject = Guid.Empty;
                if (_metaObject != null)
                    gdObject = _metaObject.ObjectGuid;

                return GetMessageGuidPragma(gdObject);
            }
        }

        static string GetMessageGuidPragma(Guid gdObject)
        {
            return string.Format("{{messageguid '{0}'}}\n", gdObject);
        }

        #endregion Private LanguageModel functions

        #region LanguageModelHelper
        /// <summary>
        ///     This class does nothing but encapsulate the functionality to
        ///     build a language model from a recipe manager object
        /// </summary>
        class LanguageModelHelper
        {
            #region Constants and Variables

            /// <summary>
            ///     Constant for create own instances with buffer size
            /// </summary>
            public const string BUFFERSIZE = "BUFFERSIZE";

            /// <summary>
            ///     The recipe management object 
            /// </summary>
            RecipeManObject _obj;

            // StringBuilder for outer output...must be strings...
            StringBuilder _sbTemp = new StringBuilder();

            // StringBuilder for inner output and compiler version problems...
            StringBuilder _sbTemp2 = new StringBuilder();

            // The child file names
            string[] _stsDefinitions;
            // The child recipe definitions in the same order
            IRecipeDefinitionObject[] _rdoChildren;

            /// <summary>
            /// Resolved from the meta object's libraries; every library type name and
            /// version-marker variable in the generated text comes from here rather than from fixed
            /// strings.
            /// </summary>
            ILibraryIdentifiers _identifiers;

            #endregion Constants and Variables

            #region Constructor
            public LanguageModelHelper(RecipeManObject obj)
            {
                // The constructor reads the sub objects through MetaObject, so a helper cannot be
                // built for a detached object.
                Debug.Assert(obj != null && obj.MetaObject != null);
                _obj = obj;
                // Create an array of strings with the children file names
                List<string> child = new List<string>();
                Dictionary<string, IRecipeDefinitionObject> dict = new Dictionary<string, IRecipeDefinitionObject>();

                _identifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers(obj.MetaObject);

                // Opens each sub object for reading and keeps only the recipe definitions; other
                // child types are skipped.
                foreach (Guid gdSub in obj.MetaObject.SubObjectGuids)
                {
                    IMetaObject metaSub = SystemInstances.ObjectMgr.GetObjectToRead(obj.MetaObject.ProjectHandle, gdSub);
                    if (typeof(IRecipeDefinitionObject).IsAssignableFrom(metaSub.Object.GetType()))
                    {
                        // If two definitions share a name, the name list keeps both entries but
                        // the dictionary keeps only the later object, so both array slots refer to
                        // that one definition.
                        dict[metaSub.Name] = (IRecipeDefinitionObject)metaSub.Object;
                        child.Add(metaSub.Name);
                    }
                }
                // Sort recipe defs by name
                // This is relevant if the recipe definitions with the same name also appear in another instance. 
                // It also ensures order matching with declaration lists in device intrinsics.
                if (CompilerVersions.GE_34_1)
                {
                    // Sorting uses the default culture-aware string comparer and is done only from
                    // 3.4.1 on; older versions keep the sub-object order, so indices in defPool_i
                    // and g__RecipeDefinitions follow that order.
                    child.Sort();
                }
                _stsDefinitions = child.ToArray();

                // Create an array with the child recipe definitions in the same order
                {
                    // Rebuilds the definition objects in the same order as the names, so index i
                    // in _rdoChildren always matches _stsDefinitions[i] and the generated array
                    // index i.
                    List<IRecipeDefinitionObject> definitions = new List<IRecipeDefinitionObject>();
                    foreach (string st in child)
                    {
                        IRecipeDefinitionObject rdo = dict[st];
                        definitions.Add(rdo);
                    }
                    _rdoChildren = definitions.ToArray();
                    Debug.Assert(
                        _stsDefinitions.Length == _rdoChildren.Length);
                }
            }
            #endregion Constructor
            #region Language Model Properties

            #region GlobalVariables
            /// <summary>
            /// Declares the visu recipe command instance that is bound to g__RecipeManager__inst
            /// from the main GVL; without definitions only an empty VAR_GLOBAL block is returned,
            /// marked hidden from 3.3.2 on.
            /// </summary>
            public string GlobalVariables3300
            {
                get
                {
                    if (!HasRecipeDefinitions)
                    {
                        if (CompilerVersions.GE_33_2)
                            return "{attribute 'hide'}\r\nVAR_GLOBAL\r\nEND_VAR";
                        return "VAR_GLOBAL\r\nEND_VAR";
                    }

                    string stPragma = string.Empty;
                    // Result example: g_VisuRecipeCommands : <Visu_RecipeCommands
                    // type>(g__RecipeManager__inst); the type name comes from the library
                    // identifiers.
                    string stGlobals = string.Format("{0} : {1}({2});",
                        "g_VisuRecipeCommands", _identifiers.Visu_RecipeCommands, "g__RecipeManager__inst");
                    if (Common.CompilerVersionIncludesDataServerAwareness)
                        stPragma = "{attribute 'global_init_slot' := '150000'}";

                    // Fixed 3.3.0.0
                    if (CompilerVersions.GE_33_1)
                    {
                        string stNewLine = "\r\n";
                        _sbTemp.AppendFormat("{{attribute 'hide'}}{2}{{implicit on}}\r\n" +
                            "{0}\r\n" +
                            "VAR_GLOBAL\r\n" +
                            "    {1}\r\n" +
                            "{{implicit off}}\r\n" +
                            "END_VAR\r\n", stPragma, stGlobals, stNewLine);
                    }
                    else
                    {
                        _sbTemp.AppendFormat(@"{{implicit on}}
{0}
VAR_GLOBAL
    {1}
{{implicit off}}
END_VAR
", stPragma, stGlobals);
                    }

                    return GetReturnValue();
                }
            }

            /// <summary>
            /// Declares the factory, the manager, the per-definition arrays and the persistency
            /// helper; array bounds come from the number of definitions and the total number of
            /// recipe variables.
            /// </summary>
            public string GlobalVariables
            {
                get
                {
                    if (!HasRecipeDefinitions)
                    {
                        if (CompilerVersions.GE_33_2)
                            return "{attribute 'hide'}\r\nVAR_GLOBAL\r\nEND_VAR";
                        return "VAR_GLOBAL\r\nEND_VAR";
                    }

                    // Sum of the variables of all definitions; for two definitions with 3 and 2
                    // variables, iNum is 5.
                    int iNum = RecipeVariablesCount;
                    string stPragma = string.Empty;

                    string stPersistentHelper = _identifiers.TxtManyFilesPersistantRecipeHelper;
                    string stVisuServer = string.Empty;
                    string visuServerRecipeVarName = string.Empty;

                    if (CompilerVersions.GE_33)
                    {
                        // Before 3.3 the text-format helper is always used; from 3.3 on a binary
                        // storage type switches to the binary helper type.
                        if (_obj.StorageSettings.StorageType == RecipeManagerStorageType.Binary)
                            stPersistentHelper = _identifiers.BinaryManyFilesPersistantRecipeHelper;

                        // Interface-typed globals g_RecipeManager and g_RecipeFactory pointing at
                        // the instances exist only from 3.3 on; before that {20} and {21} expand
                        // to empty lines.
                        stVisuServer = string.Format("{0} : {1} := {2};", "g_RecipeManager", _identifiers.IRecipeManager, "g__RecipeManager__inst");
                        visuServerRecipeVarName = string.Format("{0} : {1} := {2};", "g_RecipeFactory", _identifiers.IRecipeFactory, "g__RecipeFactory__inst");
                    }

                    if (Common.CompilerVersionIncludesDataServerAwareness)
                        stPragma = "{attribute 'global_init_slot' := '150000'}";

                    // Fixed 3.3.0.0
                    if (CompilerVersions.GE_33_1)
                    {
                        string stNewLine = "\r\n";
                        // With definitions of 3 and 2 variables, iNum is 5, giving g__IRecipeDefs
                        // and g__RecipeDefinitions ARRAY[0..1], g__RecipeDefs ARRAY[0..9] (two
                        // entries per variable) and g__RecipeVariableDescriptions ARRAY[0..4];
                        // argument {4} sizes both per-definition arrays.
                        _sbTemp.AppendFormat("{{attribute 'hide'}}{22}{{implicit on}}\r\n" +
                                "{12}\r\n" +
                                "VAR_GLOBAL\r\n" +
                                "\t{0} : {1};\r\n" +
                                "\t{2} : {14};\r\n" +
                                "\t{3} : ARRAY[0..{4}] OF {15};\r\n" +
                                "\t{5} : ARRAY[0..{6}] OF {16};\r\n" +
                                "{7} : {13};\r\n" +
                                "\t{8} : {17};\t\t\t// this variable is needed because we cannot assign the ADR(g_PersistentHelper) TO a Pointer TO IPersistentHelper directly\r\n" +
                                "\t{9} : ARRAY[0..{4}] OF {18};\r\n" +
                                "    {10} : ARRAY[0..{11}] OF {19};\r\n" +
                                "    {20}\r\n" +
                                "    {21}\r\n",
                                "g__RecipeFactory__inst",
                                "RecipeFactory",
                                "g__RecipeManager__inst",
                                "g__IRecipeDefs",
                                _stsDefinitions.Length - 1,
                                "g__RecipeDefs",
                                iNum * 2 - 1,
                                "g__RecipePersistencyHelper",
                                "g__tempPersistencyHelperInterface",
                                "g__RecipeDefinitions",
                                "g__RecipeVariableDescriptions",
                                iNum - 1,
                                stPragma,
                                stPersistentHelper,
                                _identifiers.RecipeManager,
                                _identifiers.IRecipeDefinition,
                                _identifiers.RecipeDataValue,
                                _identifiers.IPersistentRecipeHelper,
                                _identifiers.RecipeDefinition,
                                _identifiers.RecipeVariableDescription,
                                stVisuServer,
                                visuServerRecipeVarName,
                                stNewLine);
                    }
                    else
                    {
                        _sbTemp.AppendFormat("{{implicit on}}\r\n" +
                                "{12}\r\n" +
                                "VAR_GLOBAL\r\n" +
                                "\t{0} : {1};\r\n" +
                                "\t{2} : {14};\r\n" +
                                "\t{3} : ARRAY[0..{4}] OF {15};\r\n" +
                                "\t{5} : ARRAY[0..{6}] OF {16};\r\n" +
                                "{7} : {13};\r\n" +
                                "\t{8} : {17};\t\t\t// this variable is needed because we cannot assign the ADR(g_PersistentHelper) TO a Pointer TO IPersistentHelper directly\r\n" +
                                "\t{9} : ARRAY[0..{4}] OF {18};\r\n" +
                                "    {10} : ARRAY[0..{11}] OF {19};\r\n" +
                                "    {20}\r\n" +
                                "    {21}\r\n",
                                "g__RecipeFactory__inst",
                                "RecipeFactory",
                                "g__RecipeManager__inst",
                                "g__IRecipeDefs",
                                _stsDefinitions.Length - 1,
                                "g__RecipeDefs",
                                iNum * 2 - 1,
                                "g__RecipePersistencyHelper",
                                "g__tempPersistencyHelperInterface",
                                "g__RecipeDefinitions",
                                "g__RecipeVariableDescriptions",
                                iNum - 1,
                                stPragma,
                                stPersistentHelper,
                                _identifiers.RecipeManager,
                                _identifiers.IRecipeDefinition,
                                _identifiers.RecipeDataValue,
                                _identifiers.IPersistentRecipeHelper,
                                _identifiers.RecipeDefinition,
                                _identifiers.RecipeVariableDescription,
                                stVisuServer,
                                visuServerRecipeVarName);
                    }

                    // try to call RecipeManagementInit via a global variable so we wont have to
                    // touch the device object program and will not get any warning messages due to unused instance
                    _sbTemp.AppendFormat(
                        "{0} : {1};\r\n",
                        "g__ImplRecipeInit",
                        "RecipeManagementInit");
                    // The VAR_GLOBAL block is closed only after the RecipeManagementInit instance
                    // line, so both version branches end the same way.
                    _sbTemp.Append("{implicit off}\r\nEND_VAR\r\n");
                    return GetReturnValue();
                }
            }
            #endregion GlobalVariables

            #region Factory
            /// <summary>
            /// Declares the factory FB with, for each definition i, a pool of definition FBs and a
            /// matching BOOL array that marks used slots; both arrays have RecipeBufferCount
            /// entries.
            /// </summary>
            public string FactoryInterface
            {
                get
                {
                    if (CompilerVersions.GE_33_2)
                        _sbTemp.Append("{attribute 'hide'}");

                    _sbTemp.Append("{implicit on}\r\n");
                    _sbTemp.AppendFormat(
                        "FUNCTION_BLOCK {0} IMPLEMENTS {1}\r\n",
                        Names.RecipeFactoryFb,
                        _identifiers.IRecipeFactory);
                    _sbTemp.Append("//The factory is created as a buffer of recipes, could be changed to dynamic memory too, if it will work\r\n");
                    _sbTemp.Append("VAR\r\n");
                    for (int i = 0; i < _stsDefinitions.Length; i++)
                    {
                        // For a definition named Machine at index 0 this gives defPool_0 :
                        // ARRAY[0..49] OF Machine plus the definition FB extension, and boolPool_0
                        // : ARRAY[0..49] OF BOOL.
                        _sbTemp.AppendFormat("{0} : ARRAY[0..{1}] OF {2};\r\n",
                                    PoolName(i), _obj.RecipeBufferCount - 1, _stsDefinitions[i] + Common.RECIPEDEF_FB_EXTENSION);
                        _sbTemp.AppendFormat("{0} : ARRAY[0..{1}] OF BOOL;\r\n",
                                    BoolArray(i), _obj.RecipeBufferCount - 1);
                    }
                    _sbTemp.Append("END_VAR\r\n");

                    // BUFFERSIZE is declared as a constant of the FB, so the loops in CreateRecipe
                    // and FreeRecipe refer to it by name instead of repeating the number.
                    _sbTemp.AppendFormat("VAR CONSTANT\r\n{0} : INT := {1};\r\nEND_VAR",
                                BUFFERSIZE, _obj.RecipeBufferCount);

                    _sbTemp.Append("{implicit off}\r\n");

                    return GetReturnValue();
                }
            }

            /// <summary>
            /// The factory needs no cyclic body; its work is done entirely by its methods.
            /// </summary>
            public string FactoryBody
            {
                get
                {
                    return string.Empty;
                }
            }
            public string FactoryFBInitBody
            {
                get
                {
                    return string.Format(@"{{IF defined(variable:{2})}}
	{0} := THIS^;
{{ELSE}}
    {1} := THIS^;
{{END_IF}}", "g_RecipeFactory", _identifiers.G_RecipeFactory, _identifiers.RecipeManager_Version_AtLeast_3_3_0_0);
                }
            }

            /// <summary>
            /// CreateRecipe takes the definition name and recipe name and returns the library's
            /// recipe interface; i is the loop index used by the body.
            /// </summary>
            public string FactoryCreateInterface
            {
                get
                {
                    return string.Format("METHOD CreateRecipe : {0}\r\n" +
                        "VAR_INPUT\r\n" +
                        "\tstDefinitionName : STRING;\r\n" +
                        "\tstRecipeName : STRING;\r\n" +
                        "END_VAR\r\n" +
                        "\r\n" +
                        "VAR\r\n" +
                        "\ti: INT;\r\n" +
                        "END_VAR\r\n",
                        _identifiers.IRecipe);
                }
            }

            public string FactoryCreateBody
            {
                get
                {
                    // For each definition, an IF on its name scans its BOOL pool for the first
                    // free slot, marks it used, returns that pool element and sets its _stName;
                    // only the first free slot is taken.
                    _sbTemp.Append("{implicit on}");
                    for (int i = 0; i < _stsDefinitions.Length; i++)
                    {
                        _sbTemp.AppendFormat("IF stDefinitionName = '{0}' THEN\r\n" +
                            "\tFOR i := 0 TO {1} - 1 DO\r\n" +
                            "\t\tIF NOT {2}[i] THEN\r\n" +
                            "\t\t\t{2}[i] := TRUE;\r\n" +
                            "\t\t\tCreateRecipe := {3}[i];\r\n" +
                            "\t\t\t{3}[i].{4} := stRecipeName;\r\n" +
                            "\t\t\tRETURN;\r\n" +
                            "\t\tEND_IF\r\n" +
                            "\tEND_FOR\r\n" +
                            "END_IF\r\n",
                                _stsDefinitions[i],
                                BUFFERSIZE,
                                BoolArray(i),
                                PoolName(i),
                                "_stName");
                    }
                    // Reached only when no IF branch returned, that is for an unknown definition
                    // name or a full pool; the optional log line is the only reaction, and with no
                    // definitions it is the whole body.
                    _sbTemp.Append(LanguageModelUtilities.GetOptionalLogOutput("RecipeManObject", "No Recipe created! -> Possible crash afterwards, maybe the maximal number of recipes has been exceeded"));
                    _sbTemp.Append("{implicit off}");
                    return GetReturnValue();
                }
            }

            public string FactoryFreeInterface
            {
                get
                {
                    return string.Format("METHOD FreeRecipe : BOOL\r\n" +
                        "VAR_INPUT\r\n" +
                        "\tstDefinitionName : STRING;\r\n" +
                        "\trec : {0};\r\n" +
                        "END_VAR\r\n" +
                        "VAR\r\n" +
                        "\ti: INT;\r\n" +
                        "END_VAR\r\n",
                        _identifiers.IRecipe);
                }
            }

            /// <summary>
            /// For the named definition, clears the used flag of the first used slot whose Name
            /// equals rec.Name, so freeing a recipe makes that slot available again to
            /// CreateRecipe.
            /// </summary>
            public string FactoryFreeBody
            {
                get
                {
                    for (int i = 0; i < _stsDefinitions.Length; i++)
                    {
                        _sbTemp.AppendFormat("IF stDefinitionName = '{0}' THEN\r\n" +
                            "\tFOR i := 0 TO {1} - 1 DO\r\n" +
                            "\t\tIF {2}[i] THEN\r\n" +
                            "\t\t\tIF {3}[i].{4} = rec.Name THEN\r\n" +
                            "\t\t\t\t{2}[i] := FALSE;\r\n" +
                            "\t\t\t\tRETURN;\r\n" +
                            "\t\t\tEND_IF\r\n" +
                            "\t\tEND_IF\r\n" +
                            "\tEND_FOR\r\n" +
                            "END_IF\r\n\r\n",
                            _stsDefinitions[i],
                            BUFFERSIZE,
                            BoolArray(i),
                            PoolName(i),
                            "Name");
                    }

                    return GetReturnValue();
                }
            }
            #endregion
            #region InitFB
            /// <summary>
            /// The init FB declares no variables of its own; its state lives in the global variable
            /// lists.
            /// </summary>
            public string InitFbInterface
            {
                get
                {
                    return string.Format("FUNCTION_BLOCK {0}\r\n", Names.InitFb);
                }
            }

            public string InitFbBody
            {
                get
                {
                    return string.Empty;
                }
            }

            public string InitFbInitInterface
            {
                get
                {
                    return "METHOD FB_Init: BOOL\r\n" +
                        "VAR_INPUT\r\n" +
                            "\tbInitRetains,bInCopyCode: BOOL;\r\n" +
                        "END_VAR\r\n";
                }
            }

            /// <summary>
            /// FB_Init forwards both retain flags unchanged to Initialize, so a retain start and a
            /// normal start reach different branches there.
            /// </summary>
            public string InitFbInitBody
            {
                get
                {
                    return Names.InitFbMyInit + "(bInitRetains,bInCopyCode);\r\n";
                }
            }

            public string InitFbMyInitInterface
            {
                get
                {
                    string stCreateRecipes = string.Empty;
                    if (CompilerVersions.GE_33_0_20)
                    {
                        stCreateRecipes = "bCreateRecipes : BOOL;\r\n";
                    }

                    return string.Format("METHOD {0} : BOOL\r\n" +
                        "VAR_INPUT\r\n" +
                        "\tbInitRetains,bInCopyCode: BOOL;\r\n" +
                        "END_VAR\r\n" +
                        "VAR\r\n" +
                        "pColl:POINTER TO {1};\r\n" +
                        "cur : {2};\r\n" +
                        "{3}END_VAR\r\n",
                        Names.InitFbMyInit,
                        _identifiers.RecipeCollection,
                        _identifiers.IRecipeSelection,
                        stCreateRecipes);
                }
            }

            /// <summary>
            /// Builds the body of Initialize: the inner setup text goes into _sbTemp2 and is then
            /// wrapped in _sbTemp with a library check, visu command registration and the data
            /// server link.
            /// </summary>
            public string InitFbMyInitBody
            {
                get
                {
                    // Two running offsets: iRecDescVars advances twice per definition through
                    // g__RecipeDefs, iRecVars once through g__RecipeVariableDescriptions.
                    int iRecDescVars = 0;	// Recipe description variable offset
                    int iRecVars = 0;		// Recipe variable offset
                    if (HasRecipeDefinitions)
                    {
                        _sbTemp2.Append("{implicit on}\r\n");
                        // Hands the manager the address of the definitions array and the number of
                        // definitions, which is the same count that sizes g__IRecipeDefs.
                        _sbTemp2.AppendFormat("{0}.Initialize(ADR({1}), {2});\r\n",
                                "g__RecipeManager__inst", "g__IRecipeDefs", _rdoChildren.Length);

                        // Compose file name and path
                        string stExtension = _obj.StorageSettings.FileExtension;
                        string stPath = _obj.StorageSettings.FilePath;
                        if (!stExtension.StartsWith("."))
                            stExtension = "." + stExtension;
                        if (CompilerVersions.GE_34_0_0
                              && stPath.Contains("\\"))
                        {
                            // Replace backslashes
                            stPath = stPath.Replace('\\', '/');
                        }

                        // File path: Terminate with directory separator if necessary
                        if (stPath.Contains("\\")
                              && !stPath.EndsWith("\\"))
                        {
                            // Appends the separator that the path already contains, so the
                            // generated _stPath can be combined directly with a file name.
                            stPath += "\\";
                        }
                        else if (stPath.Contains("/")
                              && !stPath.EndsWith("/"))
                        {
                            stPath += "/";
                        }

                        // Fix 3.3.0.0
                        if (CompilerVersions.GE_33)
                        {
                            // Emits a compile warning, localized from resources, when the library
                            // version marker and the visu element versions do not fit together in
                            // either of the two combinations tested in the condition.
                            string stMessage = string.Format("{{messageguid '{0}'}}{{warning '{1}' show_compile}}\r\n",
                            _obj.MetaObject.ObjectGuid,
                            SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Incompatible3300LibraryVersion_Error"));
                            _sbTemp2.AppendLine(string.Format(
@"
{{IF (defined(variable:{0}) AND defined(variable:VisuElems._VISUELEMFCT_VERSION_LARGEROREQUAL_3_0_2_1_) AND NOT defined(variable:VisuElems._VISUELEMBASE_VERSION_LARGEROREQUAL_3_3_0_0_)) OR
(defined(variable:VisuElems._VISUELEMBASE_VERSION_LARGEROREQUAL_3_3_0_0_) AND NOT defined(variable:{0}))}}
	{1};
{{END_IF}}",
                                _identifiers.RecipeManager_Version_AtLeast_3_3_0_0,
                                stMessage));

                            if (_obj.StorageSettings.StorageType == RecipeManagerStorageType.Binary)
                            {
                                _sbTemp2.AppendFormat(@"{{IF defined(variable:{3})}}
{0}._stExtension := '{1}';
{0}._stPath := '{2}';
{{END_IF}}", "g__RecipePersistencyHelper", stExtension, stPath, _identifiers.RecipeManager_Version_AtLeast_3_2_0_2);
                            }
                            else
                            {
                                _sbTemp2.AppendFormat(
                                    "{{IF defined(variable:{5})}}\r\n{0}._stExtension := '{1}';\r\n" +
                                            "{0}._stPath := '{2}';\r\n" +
                                            "{0}._stSeparator := '{3}';\r\n" +
                                            "{0}._stColumns := '{4}';\r\n{{END_IF}}",
                                    "g__RecipePersistencyHelper", stExtension, stPath,
                                                        _obj.StorageSettings.TokenSeparator, _obj.StorageSettings.ColumnList, _identifiers.RecipeManager_Version_AtLeast_3_2_0_2);
                            }
                            _sbTemp2.AppendFormat("{{IF defined(variable:{4})}}\r\n" +
                                "{0}.SetRecipeManager({1});\r\n{2}.SetRecipeManager({1});\r\n{3} := {1};\r\n" +
                                "{{END_IF}}", "g__RecipePersistencyHelper", "g__RecipeManager__inst", "g_VisuRecipeCommands", _identifiers.G_RecipeManagerHelp, _identifiers.RecipeManager_Version_AtLeast_3_3_0_0);
                        }
                        // END FIX

                        if (CompilerVersions.GE_35_1 && !Common.SupportsRecipeManagerByDevice(_obj.MetaObject))
                        {
                            string stMessage = string.Format("{{messageguid '{0}'}}{{error '{1}' show_compile}}\r\n",
                                        _obj.MetaObject.ObjectGuid,
                                        SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RecipeManagementNotSupported_Error"));
                            _sbTemp2.AppendLine(string.Format("{0};", stMessage));
                        }

                        // The interface variable is filled once before the loop; every definition
                        // then stores its address in _ppersistencyHelper.
                        _sbTemp2.AppendFormat("{0} := {1};\r\n", "g__tempPersistencyHelperInterface", "g__RecipePersistencyHelper");
                        for (int i = 0; i < _rdoChildren.Length; i++)
                        {
                            IRecipeDefinitionObject rdo = _rdoChildren[i];
                            int numRecVars = rdo.Variables.Count;
                            IRecipeVariableList recVars = rdo.Variables;
                            for (int j = 0; j < recVars.Count; j++)
                            {
                                IRecipeVariable recVar = recVars[j];
                                if (CompilerVersions.GE_33)
                                {
                                    // From 3.3 on, when the column list contains the character '3'
                                    // and a variable name contains the token separator, an error
                                    // is emitted at that variable's position, because the name
                                    // would clash with the separator in text storage.
                                    if (recVar.Name.Contains(_obj.StorageSettings.TokenSeparator) &&
                                        _obj.StorageSettings.ColumnList.IndexOf('3') >= 0)
                                    {
                                        SourcePositionTool srcPos = SourcePositionTool.CreateForVariable(
                                                            recVar, VariablePositionInfo.DisplayName);
                                        string stErrorMessage = string.Format("{{messageguid '{0}'}}{{error '{1}' show_compile}}\r\n",
                                            rdo.MetaObject.ObjectGuid,
                                            Strings.SeparatorInName_Error);
                                        _sbTemp2.AppendFormat("{0}{1}\r\n", srcPos.PositionPragma, stErrorMessage);
                                    }
                                    // Same check for the variable comment when the column list
                                    // contains '4'; it applies only to variables that implement
                                    // IRecipeVariable2.
                                    if (recVar is IRecipeVariable2
                                        && ((IRecipeVariable2)recVar).Comment.Contains(_obj.StorageSettings.TokenSeparator)
                                        && _obj.StorageSettings.ColumnList.IndexOf('4') >= 0)
                                    {
                                        SourcePositionTool srcPos = SourcePositionTool.CreateForVariable(
                                                            recVar, VariablePositionInfo.DisplayName);
                                        string stErrorMessage = string.Format("{{messageguid '{0}'}}{{error '{1}' show_compile}}\r\n",
                                            rdo.MetaObject.ObjectGuid,
                                            Strings.SeparatorInComment_Error);
                                        _sbTemp2.AppendFormat("{0}{1}\r\n", srcPos.PositionPragma, stErrorMessage);
                                    }
                                }
                            }
                            // Definition i is set up in g__RecipeDefinitions[i], the same index
                            // used for pools and names, so this order must match the sorted list
                            // from the constructor.
                            string stRecipeDef = string.Format("{0}[{1}]",
                                "g__RecipeDefinitions", i);

                            _sbTemp2.AppendFormat("{0}.{1} := '{2}';\r\n",
                                stRecipeDef, "_stName", rdo.MetaObject.Name);

                            string stDefs, stDescs;

                            // A definition without variables gets 0 instead of an address, so no
                            // pointer is taken into an array slot it does not own.
                            if (numRecVars > 0)
                            {
                                stDefs = string.Format("ADR({0}[{1}])",
                                    "g__RecipeDefs", iRecDescVars);
                                stDescs = string.Format("ADR({0}[{1}])",
                                    "g__RecipeVariableDescriptions", iRecVars);
                            }
                            else
                            {
                                stDefs = "0";
                                stDescs = "0";
                            }

                            if (CompilerVersions.GE_33)
                            {
                                _sbTemp2.AppendLine(string.Format(
                                @"{{IF defined(variable:{3})}}
	{0}._RecipeManager := {1};
    {0}._RecipeFactory := {2};
{{END_IF}}",
                                    stRecipeDef,
                                    "g__RecipeManager__inst", "g__RecipeFactory__inst", _identifiers.RecipeManager_Version_AtLeast_3_3_0_0));
                            }

                            // The visible descriptor points at this definition's first slot in
                            // g__RecipeDefs and its variable descriptions; data and description
                            // counts are both the variable count.
                            _sbTemp2.AppendFormat("{0}.{1}.{2} := {3};\r\n",
                                stRecipeDef, "_recDesc", "data.pData", stDefs);
                            _sbTemp2.AppendFormat("{0}.{1}.{2} := {3};\r\n",
                                stRecipeDef, "_recDesc", "data.iDataCount", numRecVars);

                            _sbTemp2.AppendFormat("{0}.{1}.{2} := {3};\r\n",
                                stRecipeDef, "_recDesc", "descData.pData", stDescs);
                            _sbTemp2.AppendFormat("{0}.{1}.{2} := {3};\r\n",
                                stRecipeDef, "_recDesc", "descData.iCount", numRecVars);

                            // After the first advance, the internal descriptor starts numRecVars
                            // slots later. Example with 3 and 2 variables: definition 0 uses slots
                            // 0 and 3, and definition 1 uses 6 and 8; descriptions start at 0 and
                            // 3.
                            iRecDescVars += numRecVars;

                            // internalRecDesc
                            if (numRecVars > 0)
                            {
                                stDefs = string.Format("ADR({0}[{1}])",
                                    "g__RecipeDefs", iRecDescVars);
                            }
                            else stDefs = "0";

                            // The internal descriptor shares the description pointer of the
                            // visible one and differs only in its data slice of g__RecipeDefs.
                            _sbTemp2.AppendFormat("{0}.{1}.{2} := {3};\r\n",
                                        stRecipeDef, "_internalRecDesc", "data.pData", stDefs);
                            _sbTemp2.AppendFormat("{0}.{1}.{2} := {3};\r\n",
                                stRecipeDef, "_internalRecDesc", "data.iDataCount", numRecVars);
                            _sbTemp2.AppendFormat("{0}.{1}.{2} := {3};\r\n",
                                stRecipeDef, "_internalRecDesc", "descData.pData", stDescs);
                            _sbTemp2.AppendFormat("{0}.{1}.{2} := {3};\r\n",
                                stRecipeDef, "_internalRecDesc", "descData.iCount", numRecVars);

                            _sbTemp2.AppendFormat("{0}.{1} := ADR({2});\r\n",
                                stRecipeDef, "_ppersistencyHelper", "g__tempPersistencyHelperInterface");

                            // The definition is registered with the manager only after its
                            // descriptors and persistency helper are set.
                            _sbTemp2.AppendFormat("{0}.AddRecipeDefinition({1});\r\n",
                                "g__RecipeManager__inst", stRecipeDef);

                            // Second advance, so the next definition starts after both slices;
                            // iRecVars advances once, matching the single description array.
                            iRecDescVars += numRecVars;
                            iRecVars += rdo.Variables.Count;

                            // autosave
                            RecipeManagerStorageSettings storageSettings =
                                (RecipeManagerStorageSettings)_obj.StorageSettings;
                            // StorageSettings always returns a RecipeManagerStorageSettings
                            // instance, so this cast holds.
                            bool bAutoSave = storageSettings.AutoSaveRecipes;

                            if (CompilerVersions.GE_33_0_20)
                            {
                                string autoSaveOptimization = string.Empty;
                                if (!bAutoSave)
                                {
                                    autoSaveOptimization = string.Format("{0}._bAutoSave := FALSE;\r\n", _identifiers.G_RecipeStore);
                                }

                                _sbTemp2.AppendLine(string.Format(
@"{{IF defined(variable:{3})}}
	    {0}
        {1}._stPath := '{2}';
    {{END_IF}}",
                                    autoSaveOptimization,
                                    _identifiers.G_RecipeStore, stPath,
                                    _identifiers.RecipeManager_Version_AtLeast_3_3_0_20));
                                if (!bAutoSave)
                                    _sbTemp2.AppendFormat("{0}._bAutoSave := FALSE;\r\n", stRecipeDef);
                            }

                            StringBuilder sbLoadRecipeName = new StringBuilder();
                            IRecipeList recList = rdo.Recipes;
                            for (int j = 0; j < recList.Count; j++)
                            {
                                IRecipe rec = recList[j];

                                string autoSave = "FALSE";
                                if (CompilerVersions.GE_33_1_10)
                                {
                                    if (bAutoSave)
                                        autoSave = "TRUE";
                                }

                                sbLoadRecipeName.AppendFormat(
@"IF NOT {0}.CreateRecipe('{1}', FALSE (*read current*), {3} (* save only in autosave mode *)) THEN
{2}
END_IF
",
                                    stRecipeDef, rec.Name, LanguageModelUtilities.GetOptionalLogOutput(rdo.MetaObject.Name,
                                        string.Format("Could not create predefined recipe <{0}>.", rec.Name)), autoSave);
                            }
                            if (recList.Count == 0)
                            {
                                // A definition without predefined recipes gets a Dummy recipe
                                // followed by LoadAll(FALSE), but only with autosave on and from
                                // 3.4.2 on; otherwise nothing is created for it.
                                if (bAutoSave && CompilerVersions.GE_34_2)
                                    sbLoadRecipeName.AppendFormat(
@"IF NOT {0}.CreateRecipe('Dummy', FALSE (*read current*), FALSE (* save only in autosave mode *)) THEN
{1}
END_IF
{0}.LoadAll(FALSE);
",
                                        stRecipeDef, LanguageModelUtilities.GetOptionalLogOutput(rdo.MetaObject.Name, "Could not create predefined recipe <Dummy>."));
                            }

                            // The definition's value initialisation function is called after the
                            // recipe creation text, even when no recipe was listed.
                            sbLoadRecipeName.AppendFormat("{0}();\r\n", RecipeDefinitionObject.LanguageModelHelper.ValueInitFunction(rdo.MetaObject.Name));

                            _sbTemp2.AppendFormat(@"IF bInitRetains THEN
", new object[0]);
                            if (CompilerVersions.GE_33_0_20)
                            {
                                _sbTemp2.Append(
@"bCreateRecipes := TRUE;
");
                            }
                            else
                            {
                                _sbTemp2.Append(sbLoadRecipeName.ToString());
                            }
                            _sbTemp2.Append(
@"ELSE
");
                            if (CompilerVersions.GE_33_0_20)
                            {
                                _sbTemp2.AppendFormat("bCreateRecipes := NOT({0}.LoadAll(TRUE));\r\n", stRecipeDef);
                            }
                            else
                            {
                                _sbTemp2.AppendFormat("{0}.LoadAll(TRUE);\r\n", stRecipeDef);
                            }
                            _sbTemp2.Append(
@"END_IF
");
                            // Shared creation block: with a retain start or a failed load, the
                            // predefined recipes are created here once.
                            if (CompilerVersions.GE_33_0_20)
                            {
                                _sbTemp2.AppendFormat(@"IF bCreateRecipes THEN
", new object[0]);
                                _sbTemp2.Append(sbLoadRecipeName.ToString());
                                _sbTemp2.Append(
@"END_IF
");
                            }
                        }

                        // Checks the invariant behind the GVL array sizes: two g__RecipeDefs slots
                        // and one description slot per variable, e.g. 10 and 5 for a total of 5
                        // variables.
                        Debug.Assert(iRecDescVars == RecipeVariablesCount * 2);
                        Debug.Assert(iRecVars == RecipeVariablesCount);

                        _sbTemp2.Append("{implicit off}\r\n");
                    }
                    else
                    {
                        // Without definitions the inner text is a lone empty statement, so the
                        // conditional block below still contains valid code.
                        _sbTemp2.Append(";");
                    }

                    string stNoErrorMessage = string.Format("{{error '{0}' show_compile}}\r\n",
                            Strings.LibNotAvailable_Error);

                    // The whole setup compiles only when the library's RecipeDefinition POU
                    // exists; otherwise a compile error about the missing library is produced.
                    _sbTemp.AppendFormat(
                        "{{IF defined(pou:{2})}}\r\n{0}\r\n" +
                        "{{ELSE}}\r\n{1}\r\n{{END_IF}}\r\n",
                        _sbTemp2.ToString(), stNoErrorMessage,
                                            _identifiers.RecipeDefinition);

                    if (CompilerVersions.GE_32_0_4)
                    {
                        _sbTemp.Append("{implicit on} {IF defined(pou:Visu__VisualManager__InitializationProgram)} {implicit off}\r\n");
                    }
                    else
                    {
                        _sbTemp.Append("{IF defined(pou:Visu_PRG)}\r\n");
                    }

                    if (CompilerVersions.GE_33)
                    {
                        _sbTemp.Append(string.Format("{{IF defined(variable:{4})}}\r\n" +
                            "	{0}.{1}({2});\r\n{{ELSE}}\r\n    {3}();\r\n{{END_IF}}\r\n",
                            "g_VisuRecipeCommands", "RegisterCommands",
                            "VisuElems.VisuElemBase.Visu_Interfaces.g_VisuCommandManager",
                            _identifiers.Visu_RecipeCommands,
                            _identifiers.RecipeManager_Version_AtLeast_3_3_0_0));
                    }
                    else
                    {
                        _sbTemp.AppendFormat("{0}();\r\n\r\n", _identifiers.Visu_RecipeCommands);
                    }

                    _sbTemp.AppendLine(@"{END_IF}");

                    // From 3.5.1 on, the dialog command registration is wrapped in its own check
                    // for the visual manager initialisation program.
                    if (CompilerVersions.GE_35_1)
                    {
                        _sbTemp.AppendLine("{IF defined(pou:Visu__VisualManager__InitializationProgram)}");
                    }

                    if (CompilerVersions.GE_34_0_0)
                    {
                        _sbTemp.Append(string.Format("{{IF defined(variable:{0})}}\r\n" +
                            "	{0}.{1}({2});\r\n{{END_IF}}\r\n",
                            "VisuDialogs.Dialog_Variables.g_VisuDialogsCommands", "RegisterCommands",
                            "VisuElems.VisuElemBase.Visu_Interfaces.g_VisuCommandManager"));
                    }
                    if (CompilerVersions.GE_35_1)
                    {
                        _sbTemp.AppendLine("{END_IF}");
                    }

                    if (Common.CompilerVersionIncludesDataServerAwareness)
                    {
                        if (CompilerVersions.GE_33)
                        {
                            _sbTemp.AppendLine(string.Format(
@"{{IF defined(variable:g_DataServer) AND defined(variable:{1}) AND NOT defined(variable:{2})}}
	                        {0} := g_DataServer;
                            {{END_IF}}",
                                _identifiers.G_RecipeManagerDataServerReference, _identifiers.RecipeManager_Version_AtLeast_3_2_0_0, _identifiers.RecipeManager_Version_AtLeast_3_3_0_0));
                        }
                        else
                        {
                            _sbTemp.AppendLine(string.Format(
@"{{IF defined(variable:g_DataServer) AND defined(variable:{1})}}
	{0} := g_DataServer;
{{END_IF}}",
                                _identifiers.G_RecipeManagerDataServerReference, _identifiers.RecipeManager_Version_AtLeast_3_2_0_0));
                        }
                    }

                    return GetReturnValue();
                }
            }


            public string InitFbReInitInterface
            {
                get
                {
                    // FB_Reinit takes no inputs, so Initialize is called with FALSE, FALSE: it
                    // takes the normal-start branch and loads the stored recipes.
                    return "METHOD FB_Reinit: BOOL\r\n";
                }
            }

            public string InitFbReInitBody
            {
                get
                {
                    return Names.InitFbMyInit + "(FALSE,FALSE);\r\n";
                }
            }


            #endregion InitFB

            #endregion Language Model Properties

            #region Private Functions
            /// <summary>
            /// Every text property that fills the builders returns through here, which clears both,
            /// so the next property starts with empty builders.
            /// </summary>
            string GetReturnValue()
            {
                string stReturn = _sbTemp.ToString();
                Clear();
                return stReturn;
            }

            void Clear()
            {
                // Removes the contents of both builders; InitFbMyInitBody needs this because it
                // only appends to _sbTemp2.
                _sbTemp.Remove(0, _sbTemp.Length);
                _sbTemp2.Remove(0, _sbTemp2.Length);
            }

            #region Private



            /// <summary>
            /// Pool names depend only on the definition index, e.g. defPool_2 and boolPool_2 for
            /// the third definition, so CreateRecipe and FreeRecipe refer to the same arrays as
            /// FactoryInterface.
            /// </summary>
            string PoolName(int iDefIndex)
            {
                return string.Format("defPool_{0}", iDefIndex);
            }

            string BoolArray(int iIndex)
            {
                return string.Format("boolPool_{0}", iIndex);
            }

            string RecipeInstance(int iRecipeDefIndex, int iRecipeNr)
            {
                return string.Format("{0}[{1}]",
                    RecipeArray(iRecipeDefIndex), iRecipeNr);
            }

            string RecipeArray(int iRecipeDefIndex)
            {
                return string.Format("g__recipeInstances_{0}",
                    iRecipeDefIndex);
            }

            /// <summary>
            /// Total variable count over all definitions, recomputed on each read; it sizes the
            /// global arrays and is checked against the offsets in Initialize.
            /// </summary>
            int RecipeVariablesCount
            {
                get
                {
                    int iRecDescVars = 0;
                    foreach (IRecipeDefinitionObject rdo in _rdoChildren)
                    {
                        iRecDescVars += rdo.Variables.Count;
                    }
                    return iRecDescVars;
                }
            }
            #endregion Private
            #endregion Private Functions

            /// <summary>
            /// Decides between the empty GVL and the full one and whether Initialize contains the
            /// setup code.
            /// </summary>
            bool HasRecipeDefinitions
            {
                get
                {
                    return _stsDefinitions.Length > 0;
                }
            }
        }
        #endregion LanguageModelHelper
        #region RecipeManLMMEntryProvider
        /// <summary>
        /// Lists the keys for which LanguageModelGuidHelper keeps GUIDs; every key read from
        /// LanguageModelGuids, including POU and GVL names used as keys, must appear here.
        /// </summary>
        class RecipeManLMMEntryProvider : ILanguageModelGuidEntryProvider
        {
            #region ILanguageModelGuidEntryProvider Members

            public string[] EntryNames
            {
                get
                {
                    return new string[] {
                        "RecipeFactory",
                        "RecipeFactoryFB_Init",
                        "RecipeFactoryCreateRecipe",
                        "RecipeFactoryFreeRecipe",
                        "RecipeManagementInit",
                        "RecipeManagementInitFB_Init",
                        "RecipeManagementInitFB_Reinit",
                        "RecipeManagementInitInitialize",
                        "GVL_RecipeManagement_3300"
                    };
                }
            }

            #endregion
        }
        #endregion RecipeManLMMEntryProvider


        /// <summary>
        ///     Implementation of the IHasLocalizedDisplayName interface
        /// </summary>
        /// <returns></returns>
        public string LocalizedDisplayName
        {
            get
            {
                return Strings.RecipeManObject_Name;
            }
        }

        #endregion ILanguageModelProvider Members

        #region IUpdateableGuids Members

        /// <summary>
        /// Replaces the GUID table with a new helper built from the same entry list; callers of
        /// GetComparisonGuid and of the generated ids see whatever GUIDs the new helper provides.
        /// </summary>
        public void UpdateGuids()
        {
            _lmGuids = new LanguageModelGuidHelper(new RecipeManLMMEntryProvider());
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Indexer access by entry name, used for all method, POU and secondary GVL ids in the
        /// generated XML.
        /// </summary>
        internal LanguageModelGuidHelper LanguageModelGuids
        {
            get { return _lmGuids; }
        }

        #endregion Internal Properties

        #region Static
        /// <summary>
        /// These names double as GUID keys: RecipeFactory, RecipeManagementInit and
        /// GVL_RecipeManagement_3300 must stay equal to the matching entries in
        /// RecipeManLMMEntryProvider.
        /// </summary>
        internal static class Names
        {
            public const string RecipeFactoryFb = "RecipeFactory";
            public const string FactoryCreate = "CreateRecipe";
            public const string FactoryFree = "FreeRecipe";

            public const string InitFb = "RecipeManagementInit";
            public const string InitFbInit = "FB_Init";
            public const string InitFbReinit = "FB_Reinit";
            public const string InitFbMyInit = "Initialize";

            public const string GVL = "GVL_RecipeManagement";
            public const string GVL_3300 = "GVL_RecipeManagement_3300";
        }
        #endregion Static

        /// <summary>
        /// Uses the GUID of the RecipeFactory POU, so it changes whenever UpdateGuids replaces the
        /// table.
        /// </summary>
        public Guid GetComparisonGuid()
        {
            return _lmGuids["RecipeFactory"];
        }


        #region IRecipeManObject3 Members

        /// <summary>
        /// Created lazily on first access and then kept in the serialized field, so every later
        /// read and the language model use the same settings instance.
        /// </summary>
        public IRecipeManagerStorageSettings StorageSettings
        {
            get
            {
                if (_storageSettings == null)
                    _storageSettings = new RecipeManagerStorageSettings(this);
                return _storageSettings;
            }
        }

        /// <summary>
        /// Resolves the effective setting from the parent device's target settings. A read-only or
        /// hidden target setting, or no earlier setter call, returns the device value; only a
        /// writable setting after an explicit set returns the stored field. Requires a parent
        /// device.
        /// </summary>
        public bool RecipesInPlc
        {
            get
            {
                IDeviceObject device = Common.GetParentDevice(this);
                Debug.Assert(device != null);
                RecipeManagerTargetsettings targetSettings = new RecipeManagerTargetsettings(device.DeviceIdentification);

                if (targetSettings.RecipesInPlcAccess == TargetSettingAccess.ReadOnly
                    || targetSettings.RecipesInPlcAccess == TargetSettingAccess.Hidden
                    || !_bRecipesInPlcExplicitlyAssigned)
                {
                    return targetSettings.RecipesInPlc;
                }
                else
                {
                    return _bRecipesInPlc;
                }
            }
            // Any write, even of the current value, marks the setting as explicitly assigned, so
            // later reads prefer the stored value whenever the target setting is writable.
            set { _bRecipesInPlc = value; _bRecipesInPlcExplicitlyAssigned = true; }
        }
        #endregion
    }
}
