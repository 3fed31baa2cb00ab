/*
 * Builds the language model for a persistent global variable list and saves or restores its values
 * through a recipe. GetLanguageModel parses the embedded declaration object's text and writes XML
 * holding the list interface, a hidden __persinit function that reinitialises members after a
 * layout change, an optional __var_persistent_write function for map_to variables and, on newer
 * compilers, a companion __GVL list; compiler-version checks pick each text variant. A
 * persistent-variable list loaded with the object waits in a field until MetaObject is set, then
 * moves to PersistentVariableManager, which MyPersistents and CleanList read. Find-and-replace and
 * refactoring go to the embedded declaration object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.IO;
using System.CodeDom.Compiler;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.RecipeManObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Refactoring;

namespace PELTELOR.ElreVia.GVLObject
{
    [StorageVersion("3.3.0.0")]
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{261bd6e6-249c-4232-bb6f-84c2fbeef430}")]
    public partial class VarPersistentObject : GenericObject2, IPersistentGVLObject2, IPersistentGVLObject, IGVLObject2, IGVLObject, IObject, IGenericObject, IArchivable, ICloneable, IComparable, ILanguageModelProvider, IFindReplace2, IFindReplace, ILanguageModelProviderWithDependencies, IGenericInterfaceExtensionProvider, ISupportRefactoring
    {
        /// <summary>
        /// Header template for a persistent global block; {0} is a string.Format slot, so any
        /// literal brace added to this text would have to be doubled.
        /// </summary>
        private static string s_stDeclString =
           "\r\n" +
               "\t\t\tVAR_GLOBAL PERSISTENT {0}\r\n" +
               "\t\t\t";

        private static string s_stImplVarsTemplate = "\r\n" +
               "\t\t\t\t{{attribute 'hide'}}\r\n" +
               "\t\t\t\t__stApplicationName : STRING(31) := '{1}';\r\n" +
               "\t\t\t\t{{attribute 'hide'}}\r\n" +
               "\t\t\t\t__dwChecksum : DWORD := __CRC({0});\r\n" +
               "\t\t\t\t{{attribute 'hide'}}\r\n" +
               "\t\t\t\t__ulLength : DWORD := __MaxOffset({0});\r\n" +
               "\t\t\t\t{{attribute 'hide'}}\r\n" +
               "\t\t\t\t__bInitNew : BOOL  := FALSE;\r\n" +
               "\t\t\t\t{{attribute 'hide'}}\r\n" +
               "\t\t\t\t__bDummyForAlignment   : ARRAY [0..2] OF BYTE;\r\n" +
           "\t\t\t";

        public static string s_stGlobalDecl = "\r\n" +
            "\t\t\t{implicit on}\r\n" +
            "\t\t\t{attribute 'qualified_only'}\r\n" +
            "\t\t\tVAR_GLOBAL CONSTANT\r\n" +
            "\t\t\t\t{attribute 'hide'}\r\n" +
            "\t\t\t\t{attribute 'noinit'}\r\n" +
            "\t\t\t\t{warning disable C0228}\r\n" +
            "\t\t\t\t__bInitNew2 : ARRAY [0..0] OF BOOL;\r\n" +
            "\t\t\tEND_VAR\r\n" +
            "\t\t\t{implicit off}\r\n" +
            "\t\t\t";

        /// <summary>
        /// The embedded declaration object that supplies declaration and implementation text;
        /// duplication copies the reference, not the object.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("Interface")]
        public PELTELOR.ElreVia.VarDeclObject.IVarDeclObject Interface
        {
            get { return this._interface; }
            // The setter casts to IEmbeddedObject to set the owner back-reference, so the value
            // must implement that interface and must not be null, otherwise the cast or the
            // OwnerObject access throws.
            set
            {
                _interface = value;
                ((IEmbeddedObject)_interface).OwnerObject = this;
            }
        }
        /// <summary>
        /// Backing field, also read directly by the find-and-replace and position methods, which
        /// check it for null before use.
        /// </summary>
        PELTELOR.ElreVia.VarDeclObject.IVarDeclObject _interface;

        /// <summary>
        /// Counter written into the "{attribute 'dummy' := 'N'}" line that GetDeclarationSnippet
        /// prepends in extended mode. CleanList increments it, which changes the declaration text
        /// that is parsed and compiled. Stored under the key "dymmattributecount" with default 0.
        /// </summary>
        [StorageVersion("3.4.4.30-3.4.4.9999;3.5.1.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("dymmattributecount")]
        [StorageDefaultValue(0)]
        private int _nDummyAttributeCount = 0;

        /// <summary>
        /// Set through MetaObject. ObjectsToUpdate, CleanList, SaveActualValues and RestoreValues
        /// dereference it without a null check, so it must be assigned before they are called.
        /// </summary>
        IMetaObject _metaObject;

        /// <summary>
        /// Created in the constructor; stays null if that creation throws, in which case the event
        /// methods below throw NotImplementedException.
        /// </summary>
        IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;

        /// <summary>
        /// Persistent variables read from storage before a meta object is known. The MetaObject
        /// setter moves them into MyPersistents and clears this field.
        /// </summary>
        PELTELOR.ElreVia.Utilities.LList<PersVariable> _persvariableTemp;

        /// <summary>
        /// Serialization hook for the stored persistent-variable list. The getter always returns
        /// null, so this object never supplies a list when saved; the setter only takes in loaded
        /// data.
        /// </summary>
        [StorageVersion("3.4.4.20")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("persvarlist")]
        [StorageDefaultValue(null)]
        private PersVariable[] ListToSerialize
        {
            get
            {
                return null;
            }
            set
            {
                // Null or empty input is ignored; otherwise a new list replaces any list still
                // waiting, so two loads before MetaObject is set keep only the second.
                if ((value != null) && (value.Length > 0))
                {
                    _persvariableTemp = new PELTELOR.ElreVia.Utilities.LList<PersVariable>();
                    _persvariableTemp.AddRange(value);
                }
            }
        }



        /// <summary>
        /// Identifier of the generated __persinit POU. A fresh GUID is made on construction, and
        /// deserialization overwrites it, so a saved object keeps the same POU id across sessions.
        /// </summary>
        [DefaultSerialization("guidinit")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        private Guid _guidInitFunction = Guid.NewGuid();

        /// <summary>
        /// Identifier of the generated __var_persistent_write POU; GetLanguageModel also uses it to
        /// remove that POU's language model when no variable carries map_to.
        /// </summary>
        [DefaultSerialization("guidcyclic")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.1.0")]
        private Guid _guidCyclicFunction = Guid.NewGuid();

        /// <summary>
        /// The setter uses "as", so an INetVarProperties that is not a NetVarProperties is stored
        /// as null.
        /// </summary>
        [DefaultSerialization("NetVarProperties")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        public INetVarProperties NetVarProperties
        {
            get { return _netVarProperties; }
            set { _netVarProperties = value as NetVarProperties; }
        }
        NetVarProperties _netVarProperties = null;

        /// <summary>
        /// Returns a new properties object with fresh task start and end slot GUIDs; it is not
        /// assigned to NetVarProperties, so the caller must set it.
        /// </summary>
        public INetVarProperties CreateNetVarProperties()
        {
            var nv = new NetVarProperties();
            nv.guidTaskStartSlot = System.Guid.NewGuid();
            nv.guidTaskEndSlot = System.Guid.NewGuid();
            return nv;
        }

        /// <summary>
        /// Alias for Interface under the name the implemented interfaces expect.
        /// </summary>
        public PELTELOR.ElreVia.VarDeclObject.IVarDeclObject VarDeclObject
        {
            get { return Interface; }
        }

        public bool CanRename
        {
            get { return true; }
        }

        /// <summary>
        /// Component id the constructor passes to ComponentManager to create the embedded
        /// declaration object.
        /// </summary>
        static readonly Guid GUID_VARDECLOBJECT = new Guid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}");

        /// <summary>
        /// Creation of the declaration object is not guarded, so a failure there aborts
        /// construction; only the generic extension provider is optional.
        /// </summary>
        public VarPersistentObject()
        {
            Interface = (PELTELOR.ElreVia.VarDeclObject.IVarDeclObject)ComponentManager.Singleton.CreateInstance(GUID_VARDECLOBJECT);

            // load object that implements functions for find && replace
            try
            {
                // Any exception from this creation is swallowed and leaves the field null.
                _baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
            }
            catch (Exception) { }

            // Reads PersistentVariableManager.Singleton at construction; the same singleton later
            // backs MyPersistents and receives the list handed over in the MetaObject setter.
            var strings = PersistentVariableManager.Singleton;
        }

        /// <summary>
        /// Value returned by Namespace and NamespaceGuid.
        /// </summary>
        static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");

        /// <summary>
        /// Component id the constructor uses to create the fallback generic extension provider.
        /// </summary>
        static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");

        /// <summary>
        /// Instance view of the static NamespaceGuid, so every instance reports the same namespace.
        /// </summary>
        public Guid Namespace
        {
            get { return NamespaceGuid; }
        }
        public static Guid NamespaceGuid
        {
            get { return GUID_POUNAMESPACE; }
        }
        /// <summary>
        /// Reads the TypeGuid attribute from this class by reflection on every call; index [0]
        /// relies on the attribute placed on the class declaration.
        /// </summary>
        public static Guid TypeGuid
        {
            get
            {
                var attribute = typeof(VarPersistentObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0];
                return ((TypeGuidAttribute)attribute).Guid;
            }
        }
        /// <summary>
        /// Returns null when there is no embedded declaration object; otherwise the text comes from
        /// that object.
        /// </summary>
        public string GetPositionText(long nPosition)
        {
            if (_interface == null)
                return null;
            return ((IEmbeddedObject)_interface).GetPositionText(nPosition);
        }
        /// <summary>
        /// The ref position and length go straight to the embedded object, which may change them;
        /// null is returned when there is none.
        /// </summary>
        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            if (_interface == null)
                return null;
            return ((IEmbeddedObject)_interface).GetContentString(ref nPosition, ref nLength, bWord);
        }
        /// <summary>
        /// Assigning a non-null meta object appends any waiting loaded variables to the list
        /// MyPersistents returns and then clears the waiting field, so a later reassignment does
        /// not append them again. If the list is loaded after the meta object was set, it waits
        /// until the next assignment.
        /// </summary>
        public IMetaObject MetaObject
        {
            get { return _metaObject; }
            set
            {
                _metaObject = value;

                //Persistent Variables von Object holen
                if ((_persvariableTemp != null) && (_metaObject != null))
                {
                    MyPersistents.AddRange(_persvariableTemp);
                    _persvariableTemp = null;
                }
            }
        }
        /// <summary>
        /// Name validity follows the shared identifier rules in Common.CheckIdentifier.
        /// </summary>
        public bool CheckName(string stName)
        {
            return Common.CheckIdentifier(stName);
        }

        public void HandleRenamed()
        {
            // nothing to do here
        }

        /// <summary>
        /// Returns the parent's guid only when the parent exists, has a non-empty guid and is an
        /// application object; in every other case it returns an empty array.
        /// </summary>
        public Guid[] ObjectsToUpdate
        {
            get
            {
                if (_metaObject.ParentObjectGuid != Guid.Empty)
                {
                    IMetaObjectStub miPou = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                    if ((miPou != null) && (miPou.ObjectGuid != Guid.Empty) && (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(miPou.ObjectType)))
                    {
                        return new Guid[] { _metaObject.ParentObjectGuid };
                    }
                }
                return new Guid[] { };
            }
        }
        public static bool CompilerVersionGreater33140
        {
            get
            {
                ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
                if (cvm == null)
                    return false;

                if (((Version)cvm.CompilerVersionToUse() == new Version(3, 3, 1, 40)) || ((Version)cvm.CompilerVersionToUse() >= new Version(3, 4, 0, 0)))
                    return true;

                return false;
            }
        }

        public static bool CompilerVersionGreater34000
        {
            get
            {
                ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
                if (cvm == null)
                    return false;

                if ((Version)cvm.CompilerVersionToUse() >= new Version(3, 4, 0, 0))
                    return true;

                return false;
            }
        }

        public static bool CompilerVersionGreater33210
        {
            get
            {
                ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
                if (cvm == null)
                    return false;

                if ((Version)cvm.CompilerVersionToUse() >= new Version(3, 3, 2, 10))
                    return true;

                return false;

            }
        }

        public static bool CompilerVersionGreater3310
        {
            get
            {
                ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
                if (cvm == null)
                    return false;

                if ((Version)cvm.CompilerVersionToUse() >= new Version(3, 3, 1, 0))
                    return true;

                return false;
            }
        }
        public static ISignature2 ParseSignature(string stName, string stInterface)
        {
            string stParse = null;
            if (CompilerVersionGreater3310)
            {
                stParse = "{allowpaths}" + stInterface;
            }
            else
            {
                stParse = stInterface;
            }

            bool bCompilerVersionGreater3510 = false;
            ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

            // Version: 3.5.2.0
            if (cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 5, 2, 0)))
                bCompilerVersionGreater3510 = true;

            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stParse, bCompilerVersionGreater3510, false, true, false);
            scanner.AllowMultipleUnderlines = true;

            IParser3 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser3;
            return parser.ParseGlobalVarlist(stName) as ISignature2;
        }

        /// <summary>
        /// Counts array dimensions through nested arrays; non-array types give 0. For
        /// ARRAY[0..1,0..2] OF ARRAY[1..4] OF INT the result is 2 + 1 + 0 = 3.
        /// </summary>
        public static int GetArrayRanges(IType type)
        {
            if (type.Class != TypeClass.Array)
                return 0;

            IArrayType arrType = type as IArrayType;
            return arrType.Dimensions.Length + GetArrayRanges(arrType.Base);
        }

        public static int GetNumberOfImplicitIndexVariables(ISignature signPersistent)
        {
            ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;

            int nMax = 0;

            // V3.3
            // Set to maximum
            if (cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 3, 0, 10)))
                nMax = 3;
            else
                nMax = 0;

            // V3.4 and later
            // Find maximum
            int nRange;
            foreach (IVariable vari in signPersistent.All)
            {
                nRange = GetArrayRanges(vari.Type);
                if (nMax < nRange)
                    nMax = nRange;
            }
            return nMax;
        }

        public static string GetInitialisationFunctionInterface(ISignature2 sign, string stName, bool bExtendedPersistent)
        {
            StringBuilder sbInit = new StringBuilder();
            sbInit.AppendLine("{implicit on}");
            ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
            bool bCompilerVersionGreater34444 = (cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 4, 4, 30)));
            bool bCompilerVersionGreater3500 = (cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 5, 0, 0)));
            bool bCompilerVersionGreater3510 = (cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 5, 1, 0)));
            bool bExtended = (bCompilerVersionGreater34444 && !bCompilerVersionGreater3500) || bCompilerVersionGreater3510;

            if (bExtended)
            {
                if (bExtendedPersistent == true)
                {
                    // Formats "{attribute '<pou flag name>' := '32'}" from the constant attribute
                    // name and the fixed value.
                    string att = string.Format("attribute '{0}' := '{1}'", CompileAttributes.ATTRIBUTE_POU_FLAG, 32u.ToString());
                    sbInit.AppendLine("{" + att + "}");
                }
            }

            sbInit.AppendLine("FUNCTION __persinit");

            sbInit.AppendLine("VAR");
            sbInit.AppendFormat("dwChecksumNew : DWORD := __CRC({0});\r\n", stName);
            sbInit.AppendFormat("ulLengthNew : UDINT := __MaxOffset({0});\r\n", stName);

            // for initialization of new added members that can contain initial valuses:
            sbInit.AppendLine("ulStartOffsetToInit : UDINT := 0;");
            // ulStartOffsetToInit is left at 0 here, which makes the body reinitialise every
            // member unless it raises the offset.
            sbInit.AppendLine("bInitRetains : BOOL := TRUE;");
            sbInit.AppendLine("bInCopyCode : BOOL := FALSE;");

            int i;
            // A null signature gives no index variables at all; otherwise the loop bound is
            // recomputed on each pass, and a count of 3 declares __Index__0 to __Index__2.
            if (sign != null)
            {
                for (i = 0; i < GetNumberOfImplicitIndexVariables(sign); i++)
                {
                    if (CompilerVersionGreater33210)
                        sbInit.AppendFormat("__Index__{0} : DINT;\r\n", i);
                    else
                        sbInit.AppendFormat("__Index__{0} : INT;\r\n", i);
                }
            }
            sbInit.AppendLine("END_VAR");
            sbInit.AppendLine("{implicit off}");

            return sbInit.ToString();
        }
        /// <summary>
        /// Builds the __persinit body. When the stored checksum matches dwChecksumNew the layout is
        /// unchanged and it returns at once. Otherwise, when the init-new flag is set, the start
        /// offset becomes the stored length so that only members at or past the old end are
        /// reinitialised; when the flag is clear it stays 0 and every member is reinitialised.
        /// Afterwards the checksum, length and application name are written back so the next start
        /// returns early. A null signature gives an empty body.
        /// </summary>
        internal static string GetInitialisationFunctionCode(ISignature2 sign, string stName, string stApplicationName, Guid guidObject)
        {
            if (sign == null)
                return string.Empty;

            StringBuilder sbInit = new StringBuilder();
            sbInit.AppendLine("{implicit on}");
            sbInit.AppendFormat("IF {0}.__dwChecksum = dwChecksumNew THEN\r\n", stName);
            sbInit.AppendLine("RETURN;");
            sbInit.AppendLine("END_IF");

            ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
            bool bCompilerVersionGreater3510 = (cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 5, 1, 0)));
            if (bCompilerVersionGreater3510)
                sbInit.AppendFormat("IF {0}__GVL.__bInitNew2[0] THEN\r\n", stName);
            else
                sbInit.AppendFormat("IF {0}.__bInitNew THEN\r\n", stName);

            sbInit.AppendFormat("ulStartOffsetToInit := {0}.__ulLength;\r\n", stName);
            sbInit.AppendLine("END_IF");
            foreach (IVariable v in sign.All)
            {
                // The local offset is divided by 8 before the comparison: with ulStartOffsetToInit
                // 40, a member whose __LOCALOFFSET is 384 gives 48 and is reinitialised, while one
                // at 256 gives 32 and keeps its stored value.
                sbInit.AppendFormat("IF DINT_TO_UDINT(__LOCALOFFSET({0}.{1})/8) >= ulStartOffsetToInit THEN\r\n", stName, v.Name);
                // writes init-function-call:
                sbInit.AppendFormat("__INIT({0}.{1});\r\n", stName, v.Name);
                sbInit.AppendLine("END_IF");
            }
            sbInit.AppendFormat("{0}.__dwCheckSum := dwCheckSumNew;\r\n", stName);
            sbInit.AppendFormat("{0}.__ulLength := ulLengthNew;\r\n", stName);
            sbInit.AppendFormat("{0}.__stApplicationName := '{1}';\r\n", stName, stApplicationName);
            // The call is wrapped in a defined(pou: ...) check because __var_persistent_write
            // exists only when some variable carries map_to; without the guard the body would not
            // compile for lists that lack one.
            if (CompilerVersionGreater34000)
            {
                sbInit.Append("{IF defined(pou: __var_persistent_write)}");
                sbInit.Append("__var_persistent_write();");
                sbInit.Append("{END_IF}");
            }
            sbInit.Append("{implicit off}");
            return sbInit.ToString();
        }
        internal static string GetWriteInstanceFunctionInterface(ISignature2 sign, string stName)
        {
            if ((sign == null)|| (!CompilerVersionGreater3310))
                return null;

            foreach (IVariable vari in sign.All)
            {
                if (vari.HasAttribute("map_to"))
                {
                    StringBuilder sbFunction = new StringBuilder();
                    sbFunction.AppendLine("{attribute 'signature_flag' := '1073741824'}");
                    sbFunction.AppendLine("{attribute 'call_after_global_init_slot' := '123'}");
                    sbFunction.AppendLine("{implicit on}");
                    sbFunction.AppendLine("FUNCTION __var_persistent_write");
                    sbFunction.AppendLine("VAR");
                    sbFunction.AppendLine("END_VAR");
                    sbFunction.AppendLine("{implicit off}");
                    return sbFunction.ToString();
                }
            }

            return null;
        }
        /// <summary>
        /// For each map_to variable, emits a conditional block that copies the persistent variable
        /// into the instance path when that path is defined and otherwise raises a compiler warning
        /// tied to this object's guid and the variable's source position. Returns an empty string
        /// under the same conditions that make the interface method return null.
        /// </summary>
        internal static string GetWriteInstanceFunctionCode(ISignature2 sign, Guid guidObject)
        {
            if ((sign == null) || (!CompilerVersionGreater3310))
                return string.Empty;

            ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
            StringBuilder sbInit = new StringBuilder();
            sbInit.AppendLine("{implicit on}");

            foreach (IVariable vari in sign.All)
            {
                if (vari.HasAttribute("map_to"))
                {
                    string stInstancePath = vari.GetAttributeValue("map_to");
                    string stCompilerText = string.Format("IF defined (variable:{0})", stInstancePath);
                    sbInit.Append("{" + stCompilerText + "}\r\n");
                    sbInit.AppendFormat("{0} := {1};\r\n", stInstancePath, vari.Name);
                    sbInit.Append("{ELSE}\r\n");
                    //Output Text Position des Warning in Code
                    sbInit.Append("{messageguid '" + guidObject.ToString() + "'}");
                    sbInit.Append("{p " + vari.SourcePosition.Position + "}\t");
                    string stWarning = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WarningInstancePath");
                    string stInstancePathWarning = string.Format(stWarning, stInstancePath);
                    if (((cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 5, 4, 0))) || (cvm != null && (Version)cvm.CompilerVersionToUse() >= new Version(3, 4, 5, 70) && (cvm != null && (Version)cvm.CompilerVersionToUse() < new Version(3, 5, 0, 0)))))
                    {
                        sbInit.Append("{warning '" + stInstancePathWarning + "'");
                        sbInit.AppendFormat(", Length := {0}", stInstancePath.Length);
                        sbInit.Append("}");
                    }
                    else
                    {
                        sbInit.Append("{warning '" + stInstancePathWarning + "'}");
                    }
                    sbInit.Append("{END_IF}\r\n");

                }
            }
            sbInit.Append("{implicit off}");
            return sbInit.ToString();
        }
        /// <summary>
        /// Chooses whether GetLanguageModel passes MyPersistents and the ExtendedPersistent result
        /// to GetInterface, or null and false. The backing field starts false and carries no
        /// storage attribute.
        /// </summary>
        internal bool DoInternalList
        {
            get
            {
                return _bDoInternalList;
            }
            set
            {
                _bDoInternalList = value;
            }
        }
        public string GetLanguageModel()
        {
            if (_metaObject == null)
            {
                throw new InvalidOperationException("This object does not belong to a meta object.");
            }

            Guid guidApp = Guid.Empty; // ID of POU that is logically above this interface
            Guid guidPlcLogic = Guid.Empty; // ID des PLC-Logikobjekts, oberhalb des Objekts
            string stPouName = string.Empty;

            IMetaObject mi = null;
            // now find the next interface object 
            if (_metaObject.ParentObjectGuid != Guid.Empty)
            {
                // The assertion is active only in debug builds; a null result would throw at
                // mi.Object below.
                mi = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                Debug.Assert(mi != null);
                if (mi.Object is IApplicationObject)
                {
                    guidApp = mi.ObjectGuid;
                    stPouName = mi.Name;
                }
                else
                {
                    Debug.Assert(false);
                }
            }
            StringWriter writer = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(writer);
            xmlWriter.WriteStartElement("language-model");
            if (guidApp != Guid.Empty)
            {
                xmlWriter.WriteAttributeString("application-id", guidApp.ToString());
            }
            if (guidPlcLogic != Guid.Empty)
            {
                xmlWriter.WriteAttributeString("plclogic-id", guidPlcLogic.ToString());
            }


            //Second Guid for SignatureName Feauture CDS-52607
            ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
            // The object-id attribute is written only from compiler 3.2.1.20.
            if ((cvm != null) && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 2, 1, 20)))
                xmlWriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());

            // A null project trips only a debug assertion; proj.Library would then throw.
            IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            Debug.Assert(proj != null);

            //Version >= 2.3.9.44, not in ELREVIA system, but app can belong to library
            if (proj.Library)
                xmlWriter.WriteAttributeString("library-id", proj.Id);

            // globales Interface liefern
            xmlWriter.WriteStartElement("global-interface");

            xmlWriter.WriteAttributeString("id", XmlConvert.ToString(_metaObject.ObjectGuid));
            xmlWriter.WriteAttributeString("name", _metaObject.Name);

            // The parsed signature feeds GetInterface, which returns the full interface text and,
            // through signAdapt, the signature the init and write generators below receive.
            // ParseSignature uses the text with the dummy attribute, so the counter from CleanList
            // shapes what is compiled.
            string stInterface = GetDeclarationSnippet();
            ISignature2 sign = ParseSignature(_metaObject.Name, stInterface);
            ISignature2 signAdapt = null;

            // Extended with Metahandling
            string stInterfaceWithInternal;
            if (DoInternalList)
                stInterfaceWithInternal = GetInterface(sign, stInterface, _metaObject.Name, stPouName, out signAdapt, MyPersistents, ExtendedPersistent());
            else
                stInterfaceWithInternal = GetInterface(sign, stInterface, _metaObject.Name, stPouName, out signAdapt, null, false);

            string stImpl = Interface.GetImplementationSnippet();

            StringBuilder sbInterface = new StringBuilder();
            sbInterface.Append(stInterfaceWithInternal);

            // check for sub-objects with an interface and append it
            foreach (Guid guidSub in _metaObject.SubObjectGuids)
            {
                // Each sub-object that provides an implicit declaration snippet has its text
                // appended after the list interface, followed by CRLF; sub-objects returning null
                // add nothing.
                IMetaObject miSub = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, guidSub);
                Debug.Assert(miSub != null);
                if (miSub.Object is IImplicitDeclarationSnippetProvider)
                {
                    IImplicitDeclarationSnippetProvider subInterface = (miSub.Object as IImplicitDeclarationSnippetProvider);
                    string stDecl = subInterface.GetImplicitDeclarationSnippet();
                    if (stDecl != null)
                    {
                        sbInterface.AppendFormat("{0}\r\n", stDecl);
                    }
                }
            }

            // The interface element is written only when there is text, and the body only when the
            // implementation snippet is not null.
            if (sbInterface.Length > 0)
            {
                xmlWriter.WriteElementString("interface", sbInterface.ToString());
            }
            if (stImpl != null)
            {
                xmlWriter.WriteElementString("body", stImpl);
            }
            xmlWriter.WriteEndElement();

            if ((cvm != null) && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 5, 1, 0)))
            {
                //V3.5.1.0 Globale variable for global initialisation if in multiple objects is the same variable
                xmlWriter.WriteStartElement("global-interface");
                // The id is one static GUID shared by every instance, while the name is specific
                // to each list.
                xmlWriter.WriteAttributeString("id", XmlConvert.ToString(GUID_GUIDGVL));
                xmlWriter.WriteAttributeString("name", _metaObject.Name + "__GVL");
                xmlWriter.WriteElementString("interface", s_stGlobalDecl);
                xmlWriter.WriteEndElement();
            }

            // write hidden initialization function
            xmlWriter.WriteStartElement("pou");
            // The stored GUID keeps this hidden POU's id the same across sessions, and the name
            // __persinit is fixed for every list.
            xmlWriter.WriteAttributeString("id", _guidInitFunction.ToString());
            xmlWriter.WriteAttributeString("name", "__persinit");
            //Storage Area ID 3
            xmlWriter.WriteAttributeString("online_change_slot", "8465");
            xmlWriter.WriteAttributeString("download_slot", "8465");
            xmlWriter.WriteElementString("interface", GetInitialisationFunctionInterface(signAdapt, _metaObject.Name, ExtendedPersistent()));
            xmlWriter.WriteElementString("body", GetInitialisationFunctionCode(signAdapt, _metaObject.Name, stPouName, _metaObject.ObjectGuid));
            xmlWriter.WriteEndElement();

            // When no variable needs the write function, any language model still registered under
            // the cyclic POU id is removed, so a list whose last map_to attribute was deleted no
            // longer contributes that POU.
            string stInterfaceWriteUsers = GetWriteInstanceFunctionInterface(signAdapt, _metaObject.Name);
            if (stInterfaceWriteUsers == null)
            {
                SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(0, _guidCyclicFunction);
            }
            else
            {
                if (stInterfaceWriteUsers != null)
                {
                    xmlWriter.WriteStartElement("pou");
                    // Id, fixed name and slot of the write POU, with its interface and the body
                    // built from the same signAdapt.
                    xmlWriter.WriteAttributeString("id", _guidCyclicFunction.ToString());
                    xmlWriter.WriteAttributeString("name", "__var_persistent_write");

                    //StorageArea -1 = Back
                    xmlWriter.WriteAttributeString("slot", "32500");
                    xmlWriter.WriteElementString("interface", stInterfaceWriteUsers);
                    xmlWriter.WriteElementString("body", GetWriteInstanceFunctionCode(signAdapt, _metaObject.ObjectGuid));
                    xmlWriter.WriteEndElement();
                }
            }

            // end of POU
            xmlWriter.WriteEndElement();

            //End of Document
            xmlWriter.Close();

            // The root language-model element was closed just above, so the writer's text is a
            // complete document.
            return writer.ToString();
        }
        public bool AcceptsChildObject(Type childObjectType)
        {
            return Common.AcceptsChildObject(childObjectType);
        }
        public bool AcceptsParentObject(IObject parentObject)
        {
            // Parent acceptance uses the factory's check, so the rules for creating and for moving
            // the object are the same.
            return VarPersistentObjectFactory.CheckAcceptsParentObject(parentObject);
        }
        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return Common.CheckRelationships(parentObject, childObjects);
        }
        /// <summary>
        /// Always a one-element array, which holds null when there is no embedded declaration
        /// object.
        /// </summary>
        public IEmbeddedObject[] EmbeddedObjects
        {
            get { return new IEmbeddedObject[] { _interface }; }
        }
        /// <summary>
        /// The generator is created per instance when the field is initialised.
        /// </summary>
        public IUniqueIdGenerator UniqueIdGenerator
        {
            get { return _idGen; }
        }
        /// <summary>
        /// Null when the embedded object does not implement IFindReplace.
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            IFindReplace sd = _interface as IFindReplace;
            if (sd == null)
                return null;
            return sd.GetSearchableTextBlocks();
        }

        #region IFindReplace2 Members
        /// <summary>
        /// Prefers a direct IFindReplace2 call on the embedded object; failing that, it calls
        /// GetSearchableTextBlocks on the embedded object's generic extension interface with an
        /// Input document holding nPosition and nLength, and rebuilds the blocks from the reply.
        /// Returns null when neither path is available.
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
        {
            SearchableTextBlock[] textBlocks = null;
            if (_interface != null && _interface is IFindReplace2)
            {
                textBlocks = (_interface as IFindReplace2).GetSearchableTextBlocks(nPosition, nLength);
            }
            else if (_interface != null && _interface is IGenericInterfaceExtensionProvider &&
                ((IGenericInterfaceExtensionProvider)_interface).IsFunctionAvailable("GetSearchableTextBlocks"))
            {
                XmlDocument xmlInput = new XmlDocument();
                xmlInput.AppendChild(xmlInput.CreateElement("Input"));
                xmlInput.DocumentElement.AppendChild(xmlInput.CreateElement("nPosition"));
                xmlInput.DocumentElement["nPosition"].InnerText = nPosition.ToString();
                xmlInput.DocumentElement.AppendChild(xmlInput.CreateElement("nLength"));
                xmlInput.DocumentElement["nLength"].InnerText = nLength.ToString();
                XmlDocument xmlOutput = ((IGenericInterfaceExtensionProvider)_interface).CallFunction("GetSearchableTextBlocks", xmlInput);

                List<SearchableTextBlock> listBlocks = new List<SearchableTextBlock>();
                XmlNode node;
                SearchableTextBlock textBlock;
                List<long> listIDs;
                long nID;
                List<int> listOffsets;
                int nOffset;
                // Only SearchableTextBlock elements count; other child nodes of the reply are
                // skipped.
                for (IEnumerator enumerator = xmlOutput.DocumentElement.ChildNodes.GetEnumerator(); enumerator.MoveNext(); )
                {
                    node = ((XmlNode)enumerator.Current);
                    if (node is XmlElement && node.Name == "SearchableTextBlock")
                    {
                        textBlock = new SearchableTextBlock();
                        // A missing Text element gives a null text, the same as CallFunction
                        // leaving Text out for a null text.
                        textBlock.Text = ((XmlElement)node)["Text"] != null ? ((XmlElement)node)["Text"].InnerText : null;
                        if (((XmlElement)node)["PositionIds"] != null)
                        {
                            listIDs = new List<long>();
                            foreach (XmlNode nodeID in ((XmlElement)node)["PositionIds"].ChildNodes)
                            {
                                // Entries that are not PositionId elements or do not parse as long
                                // are dropped, so ids "12" and "x" give [12]; a missing
                                // PositionIds element gives null, not an empty array.
                                if (nodeID is XmlElement && nodeID.Name == "PositionId" &&
                                    long.TryParse(((XmlElement)nodeID).InnerText, out nID))
                                {
                                    listIDs.Add(nID);
                                }
                            }
                            textBlock.PositionIds = listIDs.ToArray();
                        }
                        else
                        {
                            textBlock.PositionIds = null;
                        }
                        if (((XmlElement)node)["PositionOffsets"] != null)
                        {
                            listOffsets = new List<int>();
                            foreach (XmlNode nodeOffset in ((XmlElement)node)["PositionOffsets"].ChildNodes)
                            {
                                // Offsets follow the same rule as the ids: entries that do not
                                // parse are dropped, and a missing container gives null.
                                if (nodeOffset is XmlElement && nodeOffset.Name == "PositionOffset" &&
                                    int.TryParse(((XmlElement)nodeOffset).InnerText, out nOffset))
                                {
                                    listOffsets.Add(nOffset);
                                }
                            }
                            textBlock.PositionOffsets = listOffsets.ToArray();
                        }
                        else
                        {
                            textBlock.PositionOffsets = null;
                        }
                        listBlocks.Add(textBlock);
                    }
                }
                textBlocks = listBlocks.ToArray();
            }
            return textBlocks;
        }
        #endregion

        #region IFindReplace Members

        /// <summary>
        /// Does nothing when the embedded object does not implement IFindReplace.
        /// </summary>
        public void Replace(long nPosition, int nLength, string stReplacement)
        {
            IFindReplace sd = _interface as IFindReplace;
            if (sd != null)
                sd.Replace(nPosition, nLength, stReplacement);
        }
        #endregion

        #region IGenericInterfaceExtensionProvider
        /// <summary>
        /// Forwards to the provider created in the constructor; without one it throws
        /// NotImplementedException.
        /// </summary>
        public void RaiseEvent(string stEvent, XmlDocument eventData)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
            {
                _baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
            }
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// Same forwarding and NotImplementedException rule as RaiseEvent.
        /// </summary>
        public void AttachToEvent(string stEvent, GenericEventDelegate callback)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
            {
                _baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Same forwarding and NotImplementedException rule as RaiseEvent.
        /// </summary>
        public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
            {
                _baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Answers for this object only, without asking the embedded provider: only the exact,
        /// case-sensitive name "GetSearchableTextBlocks" returns true. A null name throws
        /// ArgumentNullException.
        /// </summary>
        public bool IsFunctionAvailable(string stFunction)
        {
            if (stFunction == null)
                throw new ArgumentNullException("stFunction");

            switch (stFunction)
            {
                case "GetSearchableTextBlocks":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Always returns a document with an Output root; unknown function names give an empty
        /// Output. For GetSearchableTextBlocks, nPosition and nLength are required child elements,
        /// and long.Parse and int.Parse throw on bad text. Null text, ids and offsets are left out
        /// rather than written empty, which the reader in GetSearchableTextBlocks maps back to
        /// null. A block with text "abc", ids 5 and 6 and null offsets gives one
        /// SearchableTextBlock holding a Text element and two PositionId elements.
        /// </summary>
        public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
        {
            if (stFunction == null)
                throw new ArgumentNullException("stFunction");
            if (functionData == null)
                throw new ArgumentNullException("functionData");

            XmlDocument functionResult = new XmlDocument();
            functionResult.AppendChild(functionResult.CreateElement("Output"));
            switch (stFunction)
            {
                case "GetSearchableTextBlocks":
                    {
                        long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
                        int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
                        SearchableTextBlock[] blocks = GetSearchableTextBlocks(nPosition, nLength);
                        if (blocks != null)
                        {
                            foreach (SearchableTextBlock block in blocks)
                            {
                                XmlElement xmlBlock = functionResult.CreateElement("SearchableTextBlock");
                                functionResult.DocumentElement.AppendChild(xmlBlock);
                                if (block.Text != null)
                                {
                                    XmlElement xmlBlockText = functionResult.CreateElement("Text");
                                    xmlBlock.AppendChild(xmlBlockText);
                                    xmlBlockText.InnerText = block.Text;
                                }
                                if (block.PositionIds != null)
                                {
                                    XmlElement xmlBlockPositionIds = functionResult.CreateElement("PositionIds");
                                    xmlBlock.AppendChild(xmlBlockPositionIds);
                                    foreach (long id in block.PositionIds)
                                    {
                                        XmlElement xmlBlockPositionId = functionResult.CreateElement("PositionId");
                                        xmlBlockPositionIds.AppendChild(xmlBlockPositionId);
                                        xmlBlockPositionId.InnerText = id.ToString();
                                    }
                                }
                                if (block.PositionOffsets != null)
                                {
                                    XmlElement xmlBlockPositionOffsets = functionResult.CreateElement("PositionOffsets");
                                    xmlBlock.AppendChild(xmlBlockPositionOffsets);
                                    foreach (int offset in block.PositionOffsets)
                                    {
                                        XmlElement xmlBlockPositionOffset = functionResult.CreateElement("PositionOffset");
                                        xmlBlockPositionOffsets.AppendChild(xmlBlockPositionOffset);
                                        xmlBlockPositionOffset.InnerText = offset.ToString();
                                    }
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            return functionResult;
        }

        #endregion
        /// <summary>
        /// Returns the embedded declaration text. In extended mode with extended persistence
        /// switched on it is prefixed by a dummy attribute line carrying the counter, so a count of
        /// 2 adds "{attribute 'dummy' := '2'}" and CRLF. The extended version range is the same as
        /// in GetInitialisationFunctionInterface.
        /// </summary>
        internal string GetDeclarationSnippet()
        {
            ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
            bool bCompilerVersionGreater34444 = (cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 4, 4, 30)));
            bool bCompilerVersionGreater3500 = (cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 5, 0, 0)));
            bool bCompilerVersionGreater3510 = (cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 5, 1, 0)));
            bool bExtended = (bCompilerVersionGreater34444 && !bCompilerVersionGreater3500) || bCompilerVersionGreater3510;

            if (bExtended && (ExtendedPersistent() == true))
            {
                string temp = "{attribute 'dummy' := '" + _nDummyAttributeCount.ToString() + "'}\r\n";
                return temp + Interface.GetDeclarationSnippet();
            }
            else
            {
                return Interface.GetDeclarationSnippet();
            }
        }
        bool _bDoInternalList = false;

        /// <summary>
        /// Without a meta object a new empty list is returned on every call, so anything added to
        /// it is lost; with one, the list comes from the manager, keyed by this object's guid.
        /// </summary>
        public PELTELOR.ElreVia.Utilities.LList<PersVariable> MyPersistents
        {
            get
            {
                if (_metaObject == null)
                {
                    return new PELTELOR.ElreVia.Utilities.LList<PersVariable>(0);
                }

                return PersistentVariableManager.Singleton.GetPersistentVariablesByGuid(_metaObject.ObjectGuid);
            }
        }


        /// <summary>
        /// Compacts the stored persistent list. An empty list returns at once, and getting past
        /// that check implies _metaObject is set, because MyPersistents is otherwise empty. If no
        /// entry starts with "Dummy__" and the declaration's variables match the stored names in
        /// count and order, ignoring case, the list is only cleared. Otherwise it is cleared and
        /// the dummy counter is raised, which changes the declaration text. Stored [a,b] against
        /// declared [a,b] only clears; stored [a,Dummy__1,b], or declared [b,a], clears and raises
        /// the counter.
        /// </summary>
        public void CleanList()
        {
            bool bDummyExists = false;

            //Empty global variable
            if (MyPersistents.Count == 0)
            {
                return;
            }

            //Are there already dummy variables in the list?
            foreach (PersVariable pv in MyPersistents)
            {
                if (pv.Name.StartsWith("Dummy__"))
                {
                    bDummyExists = true;
                    break;
                }
            }

            {
                bool bNewOrder = false;
                {
                    {
                        {
                            {
                                //Compare the names and their order in the current declaration with the stored list
                                if (bDummyExists == false)
                                {

                                    //Build new actualize list and check for names
                                    string stInterface = GetDeclarationSnippet();
                                    // The comparison runs only when no dummy entry exists; the
                                    // parsed list is matched position by position against
                                    // MyPersistents.
                                    ISignature2 sign = ParseSignature(_metaObject.Name, stInterface);


                                    //Variables count same
                                    if (sign.All.Length != MyPersistents.Count)
                                    {
                                        bNewOrder = true;
                                    }
                                    else
                                    {
                                        //Variable names same in right order?
                                        for (int i = 0; i < MyPersistents.Count; i++)
                                        {
                                            IVariable oVariT = sign.All[i];
                                            PersVariable pv = MyPersistents[i];
                                            if (String.Equals(oVariT.Name, pv.Name, StringComparison.OrdinalIgnoreCase) == false)
                                            {
                                                bNewOrder = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                                //dummy variable not exist and evenly
                                if ((bDummyExists == false) & (bNewOrder == false))
                                {
                                    // Clearing without raising the counter leaves the emitted
                                    // declaration text unchanged.
                                    MyPersistents.Clear();
                                    return;
                                }
                                else
                                {
                                    //Remove old list and create new dummy variable
                                    MyPersistents.Clear();

                                    //Erase missing gaps after changing project compiler version to a lower one 
                                    //than the one that set the declaration as "{attribute 'dummy' := '...'}"
                                    _nDummyAttributeCount++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands an element into its leaf names with the compile context. Elements with no
        /// sub-elements are returned as themselves, and children are expanded with a null signature
        /// name. If "s" has children "s.a" and "s.b", and "s.b" has "s.b[0]" and "s.b[1]", the
        /// result is s.a, s.b[0], s.b[1]. The active-configuration flag is read and then ignored.
        /// </summary>
        public PELTELOR.ElreVia.Utilities.LList<string> GetRecursiveSubelements(ICompileContext comcon, string stElem, string stSignatureName)
        {
            PELTELOR.ElreVia.Utilities.LList<string> stParentArray = new PELTELOR.ElreVia.Utilities.LList<string>();

            bool activeCompilerConfiguration = false;
            string[] stChildArray = comcon.SubElements(stSignatureName, stElem, out activeCompilerConfiguration);

            if ((stChildArray == null) || (stChildArray.Length == 0))
            {
                stParentArray.Add(stElem);
            }
            else
            {
                foreach (string stChild in stChildArray)
                {
                    stParentArray.AddRange(GetRecursiveSubelements(comcon, stChild, null));
                }
            }
            return stParentArray;
        }

        /// <summary>
        /// Fills the "PersVars" recipe of a "PersistentVariables" recipe definition with this
        /// list's variable names and reads their current values from the controller. Returns 0 on
        /// success, 1 when the user declines to overwrite, and -1 when the recipe objects cannot be
        /// created or the application is not logged in. In that last case the recipe definition has
        /// already been committed before -1 is returned.
        /// </summary>
        public int SaveActualValues()
        {
            bool bActiveCompilerConfiguration = false;
            int i = 0;
            int ErrorRet = -1;
            int OtherRet = 1;
            IObjectFactory facObj = null;
            IObject iObj = null;
            int liProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid giRecManGuid = Guid.Empty;
            Guid giRecDefInstGuid = Guid.Empty;
            // Lookups use the primary project's handle, so the parent application must belong to
            // that project.
            IMetaObjectStub miPLCLogic = SystemInstances.ObjectMgr.GetMetaObjectStub(liProjectHandle, _metaObject.ParentObjectGuid); //Parent

            IMetaObject miTemp = null;
            IMetaObjectStub miTempStub = null;


            // The first child whose type is a recipe manager is used, if there are several.
            foreach (Guid gChild in miPLCLogic.SubObjectGuids)
            {

                miTempStub = SystemInstances.ObjectMgr.GetMetaObjectStub(liProjectHandle, gChild);
                if (typeof(IRecipeManObject).IsAssignableFrom(miTempStub.ObjectType))
                {
                    giRecManGuid = gChild;
                    break;
                }
            }

            // With no recipe manager present, one is created under the parent with an empty name,
            // the index argument -1 and RecipesInPlc set to false, then committed.
            if (giRecManGuid == Guid.Empty)
            {
                facObj = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(RecipeManObjectFactory);
                iObj = facObj.Create();
                giRecManGuid = SystemInstances.ObjectMgr.AddObject(liProjectHandle, miPLCLogic.ObjectGuid, Guid.NewGuid(), iObj, "", -1);
                miTemp = SystemInstances.ObjectMgr.GetObjectToModify(liProjectHandle, giRecManGuid);
                IRecipeManObject3 recman = (miTemp.Object as IRecipeManObject3);
                recman.RecipesInPlc = false;
                SystemInstances.ObjectMgr.SetObject(miTemp, true, null);
            }

            // AddObject returning an empty guid ends the method with -1.
            if (giRecManGuid != Guid.Empty)
            {
                miTempStub = SystemInstances.ObjectMgr.GetMetaObjectStub(liProjectHandle, giRecManGuid);
            }
            else
            {
                return ErrorRet;
            }

            IMetaObjectStub temp = null;

            // The definition is found by exact, case-sensitive name; a definition of a different
            // name is ignored, and a new one named "PersistentVariables" is created.
            foreach (Guid gChild in miTempStub.SubObjectGuids)
            {
                temp = SystemInstances.ObjectMgr.GetMetaObjectStub(liProjectHandle, gChild);
                if (typeof(IRecipeDefinitionObject).IsAssignableFrom(temp.ObjectType) && temp.Name == "PersistentVariables")
                {
                    giRecDefInstGuid = gChild;
                    break;
                }
            }

            if (giRecDefInstGuid == Guid.Empty)
            {
                facObj = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(RecipeDefinitionObjectFactory);
                iObj = facObj.Create();
                giRecDefInstGuid = SystemInstances.ObjectMgr.AddObject(liProjectHandle, giRecManGuid, Guid.NewGuid(), iObj, "PersistentVariables", -1);


            }

            if (giRecDefInstGuid == Guid.Empty)
            {
                return ErrorRet;
            }
            // Stays true when no recipe is named "PersVars", including when there are no recipes
            // at all.
            bool bCreatenewRecipe = true;
            IRecipeDefinitionObject recDef_instance_toMod = (IRecipeDefinitionObject)SystemInstances.ObjectMgr.GetObjectToRead(liProjectHandle, giRecDefInstGuid).Object;
            foreach (IRecipe rec in recDef_instance_toMod.Recipes)
            {
                if (rec.Name == "PersVars")
                {
                    bCreatenewRecipe = false;
                    break;
                }
                bCreatenewRecipe = true;
            }

            if (bCreatenewRecipe == false)
            {
                // Only an explicit No cancels the overwrite; any other answer continues.
                PromptResult ret = SystemInstances.Engine.MessageService.Prompt("Do you want to overwrite the values for the persistent variables?", PromptChoice.YesNo, PromptResult.OK);
                if (ret.Equals(PromptResult.No))
                {
                    return OtherRet;
                }
            }

            // The outer finally calls Finish on every return path below, including the early -1
            // when offline.
            IProgressCallback pc = SystemInstances.Engine.StartLengthyOperation();
            try
            {
                pc.NextTask(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SavingPersistentValues"), 1, string.Empty);
                // The definition is taken for modification here, and the inner finally commits it
                // even if collecting variables throws.
                miTemp = SystemInstances.ObjectMgr.GetObjectToModify(liProjectHandle, giRecDefInstGuid);
                IRecipeDefinitionObject2 recDef_instance = null;
                try
                {
                    recDef_instance = miTemp.Object as IRecipeDefinitionObject2;

                    if (bCreatenewRecipe == true)
                    {
                        IRecipe rec = recDef_instance.CreateRecipe("PersVars");
                        recDef_instance.Recipes.Add(rec);
                    }
                    // The language model manager must implement ILanguageModelManager2 for this
                    // cast to work; a null context sends execution to the parse-based branch.
                    ICompileContext comcon = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(miPLCLogic.ObjectGuid);
                    if (comcon != null)
                    {
                        ISignature sign = comcon.GetSignature(_metaObject.ObjectGuid);
                        foreach (IVariable vari in sign.All)//Neue !!
                        {
                            string stVarName = vari.OrgName;
                            string stSignature = sign.OrgName;
                            // For a map_to variable the mapped instance path is recorded instead
                            // of the variable, and expanded without a signature name, as nested
                            // elements are.
                            if (vari.HasAttribute("map_to"))
                            {
                                stVarName = vari.GetAttributeValue("map_to");
                                stSignature = null;
                            }
                            PELTELOR.ElreVia.Utilities.LList<string> stVarArray = GetRecursiveSubelements(comcon, stVarName, stSignature);
                            foreach (string stVarArrayElem in stVarArray)//Varname already exist ?
                            {
                                // Every name containing "__" anywhere is skipped, which keeps
                                // hidden members such as the checksum and length out of the
                                // recipe.
                                if (stVarArrayElem.Contains("__") == false)
                                {
                                    bool bAddName = true;
                                    // Names already in the definition are kept and never removed,
                                    // so a rerun only adds new variables; the lookup is a linear
                                    // scan per name.
                                    foreach (IRecipeVariable recvar in recDef_instance.Variables)
                                    {
                                        if (recvar.VariableName == stVarArrayElem)
                                        {
                                            bAddName = false;
                                            break;
                                        }
                                        bAddName = true;
                                    }

                                    if ((bAddName == true))
                                    {
                                        IRecipeVariable recvar = recDef_instance.CreateVariable();
                                        recvar.VariableName = stVarArrayElem;
                                        recDef_instance.Variables.Add(recvar);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a compile context, variables come from parsing the declaration
                        // text, and structured types and arrays are expanded by hand.
                        string stInterface = GetDeclarationSnippet();
                        ISignature2 sign = ParseSignature(_metaObject.Name, stInterface);

                        foreach (IVariable vari in sign.All)//Neue !!//Delete//Update values
                        {
                            // Expands a structured or array variable into leaf names, level by
                            // level. Each pass copies the current parents into stChildArray and
                            // expands each parent not yet marked done: user-defined types through
                            // their global signature, other types through FindSubelements. Members
                            // that are themselves user-defined or start with ARRAY are queued; the
                            // rest are collected as leaves. The loop stops after a pass in which
                            // the last parent examined had already been expanded.
                            if ((vari.Type.Class == TypeClass.Userdef) || (vari.Type.Class == TypeClass.Array))
                            {
                                List<PersVariable> stParentArray = new List<PersVariable>();
                                List<PersVariable> stChildArray = new List<PersVariable>();
                                List<PersVariable> stUsedUserDefine = new List<PersVariable>();
                                List<PersVariable> stUsedAddedUserDefine = new List<PersVariable>();

                                PersVariable stArrayElem = new PersVariable();
                                stArrayElem.Name = vari.OrgName;
                                // The type text and the type class name are both stored as
                                // strings; the class name "Userdef" later selects the expansion
                                // path.
                                stArrayElem.Type = Convert.ToString(vari.Type);
                                stArrayElem.TypeUserdef = Convert.ToString(vari.Type.Class);

                                stParentArray.Add(stArrayElem);

                                IPreCompileContext4 pc4 = (SystemInstances.LanguageModelMgr.GetPrecompileContext(miPLCLogic.ObjectGuid)) as IPreCompileContext4;

                                bool bSearchUserDefineElements = true;

                                while (bSearchUserDefineElements == true)
                                {
                                    bool userdefineleave = false;

                                    // stChildArray is never cleared, so it collects every parent
                                    // and child so far, and the next pass sees all of them again;
                                    // entries already in stUsedAddedUserDefine are skipped.
                                    stChildArray.AddRange(stParentArray.ToArray());

                                    foreach (PersVariable stParent in stParentArray)
                                    {

                                        foreach (PersVariable strUserDefVar in stUsedAddedUserDefine)
                                        {
                                            if (stParent.Name == strUserDefVar.Name)
                                            {
                                                userdefineleave = true;
                                                break;
                                            }
                                            userdefineleave = false;
                                        }

                                        if (userdefineleave == true)
                                        {
                                            bSearchUserDefineElements = false;
                                        }
                                        else
                                        {
                                            bSearchUserDefineElements = true;

                                            if (stParent.TypeUserdef == "Userdef")
                                            {
                                                // Any missing compile context, parser or scope, or a
                                                // type name that does not resolve to exactly one
                                                // signature, skips this parent without marking it as
                                                // expanded.
                                                ICompileContext comtemp = SystemInstances.LanguageModelMgr.GetCompileContext(miPLCLogic.ObjectGuid);
                                                if (comtemp == null)
                                                {
                                                    continue;
                                                }
                                                IScope2 iScopeTemp = comtemp.CreateGlobalIScope() as IScope2;
                                                IScanner iScanTemp = SystemInstances.LanguageModelMgr.CreateScanner(stParent.Type, false, false, false, false);
                                                IParser4 iParseTemp = SystemInstances.LanguageModelMgr.CreateParser(iScanTemp) as IParser4;
                                                if ((iParseTemp == null) || (iScopeTemp == null))
                                                {
                                                    continue;
                                                }
                                                IExpression iExpreTemp = iParseTemp.ParseExpression();

                                                ISignature[] iSignTempArray = iScopeTemp.FindSignature(iExpreTemp);

                                                ISignature iSignTemp = null;
                                                if ((iSignTempArray != null) && (iSignTempArray.Length == 1))
                                                {
                                                    iSignTemp = iSignTempArray[0];
                                                }
                                                if (iSignTemp == null)
                                                {
                                                    continue;
                                                }
                                                foreach (IVariable var in iSignTemp.All)
                                                {
                                                    // Members starting with "__" are left out; the rest
                                                    // are named parent + "." + member, so a structure s
                                                    // with member x gives "s.x".
                                                    if (var.Name.StartsWith("__") == false)
                                                    {
                                                        string stVarnameUsert = stParent.Name + '.' + var.OrgName;
                                                        string stTypClassUsert = Convert.ToString(var.Type.Class);
                                                        string stTypUsert = Convert.ToString(var.Type);

                                                        PersVariable stUsert = new PersVariable();
                                                        stUsert.Name = stVarnameUsert;
                                                        stUsert.TypeUserdef = stTypClassUsert;
                                                        stUsert.Type = stTypUsert;

                                                        if ((stUsert.TypeUserdef == "Userdef") || (stUsert.Type.StartsWith("ARRAY") == true))
                                                        {
                                                            stChildArray.Add(stUsert);
                                                        }
                                                        else
                                                        {
                                                            stUsedUserDefine.Add(stUsert);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Sub-elements are looked up under the
                                                // list-qualified name, but the stored name is the
                                                // parent name joined directly to each returned name
                                                // with no separator.
                                                IIdentifierInfo[] iIDInfoArray = pc4.FindSubelements(Guid.Empty, _metaObject.Name + '.' + stParent.Name, FindSubelementsFlags.FullName, out bActiveCompilerConfiguration);
                                                foreach (IIdentifierInfo var in iIDInfoArray)
                                                {
                                                    string stVarname = stParent.Name + var.Name;
                                                    string stTypClass = Convert.ToString(var.Type.Class);
                                                    string stTyp = Convert.ToString(var.Type);

                                                    PersVariable stAdd = new PersVariable();
                                                    stAdd.Name = stVarname;
                                                    stAdd.TypeUserdef = stTypClass;
                                                    stAdd.Type = stTyp;

                                                    if ((stAdd.TypeUserdef == "Userdef") || (stAdd.Type.StartsWith("ARRAY") == true))
                                                    {
                                                        stChildArray.Add(stAdd);
                                                    }
                                                    else
                                                    {
                                                        stUsedUserDefine.Add(stAdd);
                                                    }
                                                }

                                            }
                                            stUsedAddedUserDefine.Add(stParent);
                                        }
                                    }

                                    stParentArray.Clear();
                                    stParentArray.AddRange(stChildArray.ToArray());
                                }

                                // Only leaf names reach the recipe, each added once and never when
                                // empty; the structure or array name itself is not added.
                                foreach (PersVariable stTemp in stUsedUserDefine)
                                {
                                    bool bAddname = true;
                                    foreach (IRecipeVariable recvar in recDef_instance.Variables)
                                    {
                                        if (recvar.VariableName == stTemp.Name)
                                        {
                                            bAddname = false;
                                            break;
                                        }
                                        bAddname = true;
                                    }

                                    if (bAddname == true)
                                    {
                                        if (stTemp.Name == "")
                                            continue;

                                        IRecipeVariable recvar = recDef_instance.CreateVariable();
                                        recvar.VariableName = stTemp.Name;
                                        recDef_instance.Variables.Add(recvar);
                                    }
                                }
                            }
                            else
                            {
                                // A scalar variable is added under its original name unless
                                // already present.
                                bool bAddname = true;
                                foreach (IRecipeVariable recvar in recDef_instance.Variables)
                                {
                                    if (recvar.VariableName == vari.OrgName)
                                    {
                                        bAddname = false;
                                        break;
                                    }
                                    bAddname = true;
                                }

                                if (bAddname == true)
                                {
                                    IRecipeVariable recvar = recDef_instance.CreateVariable();
                                    recvar.VariableName = vari.OrgName;
                                    recDef_instance.Variables.Add(recvar);
                                }
                            }
                        }
                    }

                }
                finally
                {
                    // Committing in finally keeps the object that was taken for modification from
                    // being left open after a failure.
                    SystemInstances.ObjectMgr.SetObject(miTemp, true, null);
                }

                IOnlineApplication oOnlineApp = SystemInstances.OnlineMgr.GetApplication(miPLCLogic.ObjectGuid);

                // Reading values needs a logged-in application; offline, -1 is returned after the
                // definition has been committed.
                if ((oOnlineApp == null) || (oOnlineApp.IsLoggedIn == false))
                {
                    return ErrorRet;
                }


                if (recDef_instance != null)
                {
                    // The recipe is read with the given argument 3000, and the online access is
                    // disposed in finally even if reading throws.
                    IRecipeDefinitionOnlineAccess roa = recDef_instance.CreateOnlineAccess();
                    try
                    {
                        if (roa != null)
                        {
                            roa.ReadToRecipe("PersVars", 3000, null);
                        }
                    }
                    finally
                    {
                        if (roa != null)
                        {
                            roa.Dispose();
                        }
                    }
                }

                // The whole primary project is saved, and i is returned, which no code here
                // changes from 0.
                IProject prj = SystemInstances.Engine.Projects.PrimaryProject;
                //Save PLC project
                prj.Save();

                return i;
            }
            finally
            {
                pc.Finish();
            }
        }

        /// <summary>
        /// Writes the stored "PersVars" recipe back to the logged-in controller. Unlike
        /// SaveActualValues it creates nothing: it returns false when offline or when the recipe
        /// manager, the "PersistentVariables" definition or the recipe is missing, and true
        /// otherwise, even when CreateOnlineAccess returns null.
        /// </summary>
        public bool RestoreValues()
        {

            int liProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            IMetaObjectStub miPLCLogic = SystemInstances.ObjectMgr.GetMetaObjectStub(liProjectHandle, _metaObject.ParentObjectGuid); //Parent
            Guid giRecManGuid = Guid.Empty;
            Guid giRecDefInstGuid = Guid.Empty;

            IMetaObject miTemp = null;
            IRecipeDefinitionObject2 recDef_instance = null;

            // The login check comes before any recipe lookup, so an offline application returns
            // false without reading the project tree.
            IOnlineApplication oOnlineApp = SystemInstances.OnlineMgr.GetApplication(miPLCLogic.ObjectGuid);

            if ((oOnlineApp == null) || (oOnlineApp.IsLoggedIn == false))
            {
                return false;
            }
            IMetaObjectStub temp = null;

            foreach (Guid gChild in miPLCLogic.SubObjectGuids)
            {
                temp = SystemInstances.ObjectMgr.GetMetaObjectStub(liProjectHandle, gChild);
                if (typeof(IRecipeManObject).IsAssignableFrom(temp.ObjectType))
                {
                    giRecManGuid = gChild;
                    break;
                }
            }

            if (giRecManGuid == Guid.Empty)
            {
                return false;
            }

            IMetaObjectStub miTempStub = SystemInstances.ObjectMgr.GetMetaObjectStub(liProjectHandle, giRecManGuid);

            foreach (Guid gChild in miTempStub.SubObjectGuids)
            {
                temp = SystemInstances.ObjectMgr.GetMetaObjectStub(liProjectHandle, gChild);
                if (typeof(IRecipeDefinitionObject).IsAssignableFrom(temp.ObjectType) && temp.Name == "PersistentVariables")
                {
                    giRecDefInstGuid = gChild;
                    break;
                }
            }

            if (giRecDefInstGuid == Guid.Empty)
            {
                return false;
            }

            miTemp = SystemInstances.ObjectMgr.GetObjectToRead(liProjectHandle, giRecDefInstGuid);
            recDef_instance = miTemp.Object as IRecipeDefinitionObject2;

            // Here true means the recipe was found, the opposite of the flag with the same name in
            // SaveActualValues.
            bool bCreatenewRecipe = false;
            foreach (IRecipe rec in recDef_instance.Recipes)
            {
                if (rec.Name == "PersVars")
                {
                    bCreatenewRecipe = true;
                    break;
                }
                bCreatenewRecipe = false;
            }

            if (bCreatenewRecipe == false)
            {
                return false;
            }

            if (recDef_instance != null)
            {
                IRecipeDefinitionOnlineAccess roa = recDef_instance.CreateOnlineAccess();
                try
                {
                    if (roa != null)
                    {
                        // The recipe is written with the given arguments 300 and true, and the
                        // online access is disposed in finally.
                        roa.WriteRecipe("PersVars", 300, true);
                    }
                }
                finally
                {
                    if (roa != null)
                    {
                        roa.Dispose();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Counts stored entries whose names start with "Dummy__" and reports them in an
        /// information message, so three such entries report "Actually 3 gap(s) found". An empty
        /// list shows no message.
        /// </summary>
        public void ShowDummyGaps()
        {
            bool bDummyExists = false;
            int count = 0;
            if (MyPersistents.Count == 0)
            {
                return;
            }

            foreach (PersVariable pv in MyPersistents)
            {
                if (pv.Name.StartsWith("Dummy__"))
                {
                    bDummyExists = true;
                    count += 1;
                }
            }

            if (bDummyExists == true)
            {
                SystemInstances.Engine.MessageService.Information("Actually " + Convert.ToString(count) + " gap(s) found. To save storage space run 'Clean dummy gaps' command.");
            }
            else
            {
                SystemInstances.Engine.MessageService.Information("Actually no dummy variables found.");
            }
        }

        /// <summary>
        /// Walks up the parent chain to the first device object and reads the target setting
        /// "gvl_editor\extended_persistent_variables" for that device. The default for the setting
        /// is true only from compiler 3.5.1.0. Without a meta object, with no device above, or when
        /// the device or its target settings cannot be read, the result is false. For a list under
        /// an application under a device, the walk checks the application and then stops at the
        /// device.
        /// </summary>
        public bool ExtendedPersistent()
        {
            ICompilerVersionManager cvm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
            bool bCompilerVersionGreater3510 = (cvm != null && ((Version)cvm.CompilerVersionToUse() >= new Version(3, 5, 1, 0)));
            Guid gDevice = Guid.Empty;

            if (_metaObject == null)// import objects from old version
                return false;

            Guid gNext = _metaObject.ParentObjectGuid;

            //Search for device above in the architecture
            IMetaObjectStub msStub;
            while (gNext != Guid.Empty)
            {
                msStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, gNext);
                if (typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).IsAssignableFrom(msStub.ObjectType))
                {
                    gDevice = msStub.ObjectGuid;
                    break;
                }
                else
                {
                    gNext = msStub.ParentObjectGuid;
                }
            }
            if (gDevice == Guid.Empty)// nat part of a device
            {
                return false;
            }

            //Read out write status
            IMetaObject mi = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, gDevice);

            PELTELOR.ElreVia.DeviceObject.IDeviceObject devObject = mi.Object as PELTELOR.ElreVia.DeviceObject.IDeviceObject;

            if (devObject == null)
                return false; // Alias Lib with selected Application

            PELTELOR.ElreVia.Core.TargetSettings.ITargetSettings target = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devObject.DeviceIdentification);
            if (target == null)
                return false; // Alias Lib with selected Application

            return target.GetBoolValue("gvl_editor\\extended_persistent_variables", bCompilerVersionGreater3510);
        }

        /// <summary>
        /// Refactoring support is decided only by the embedded declaration object.
        /// </summary>
        public bool Supports(System.Type operation)
        {
            return RefactoringHelper.CheckRefactoringSupportForEmbeddedObjects(operation, new IEmbeddedObject[] { Interface });
        }

        /// <summary>
        /// Refactoring is applied only to the embedded declaration object; the result comes from
        /// the helper.
        /// </summary>
        public bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent, ICrossRefCollection crossReferences)
        {
            return RefactoringHelper.PerformRefactoringForEmbeddedObjects(refactoringEvent, crossReferences, new IEmbeddedObject[] { Interface });
        }

        #region "IPersistentGVLObject Members"

        /// <summary>
        /// AUTH
        /// GUID of the VarPersistentObject
        /// </summary>
        public static Guid GUID_AUTHENTIFICATION
            = new Guid("{d433c4d1-208a-4b7a-b4ba-e3c77e67e46b}");

        /// <summary>
        /// One id generator per instance, exposed through UniqueIdGenerator.
        /// </summary>
        private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();

        /// <summary>
        /// Static, so every list's companion __GVL interface in GetLanguageModel carries this same
        /// id.
        /// </summary>
        static readonly Guid GUID_GUIDGVL = new Guid("{32296483-2FDA-4B85-BF20-32B829E00490}");

        #endregion

        /// <summary>
        /// Factory ids SaveActualValues uses to create a recipe manager or a recipe definition when
        /// none exists.
        /// </summary>
        private static readonly Guid RecipeManObjectFactory = new Guid("{E0FF89FC-3462-44FD-9A21-620B3680F5E6}");
        private static readonly Guid RecipeDefinitionObjectFactory = new Guid("{9A012DC5-D96A-468E-B79B-735DAE2DBD47}");
    }
}
