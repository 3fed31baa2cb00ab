/*
 * Keeps a user's selection of top-level programs and data types, each with per-variable access,
 * and at compile time merges it with the symbol attributes of the compiled application. The result
 * is a generated language model: a __Symbols GVL that declares a namespace tree of access nodes
 * plus a __Symbols_InitCode program that initializes the __varAccess instance, with an optional
 * XML symbol file written next to the project. GetLanguageModel is the entry point. It first
 * inserts the IecVarAccess library, which sets _libVersion and so decides which constructs are
 * generated. It then either builds the full model through AddLanguageModel or, inside the
 * application, emits only a change-detector GVL that carries a CRC of the selection.
 * BeforeSerialize and AfterDeserialize move library ids between the selection lists and a table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Serializer;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.TargetSettings;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;

using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Compression.Checksums;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    /// <summary>
    /// Implementation of the interface for object SymbolConfigObject
    /// </summary>
    /// <exclude/>
    // guid      = "21D4FE94-4123-4e23-9091-EAD220AFBD1F"
    [TypeGuid("{21D4FE94-4123-4e23-9091-EAD220AFBD1F}")]
	[StorageVersion("3.3.0.0")]
	public partial class SymbolConfigObject : GenericObject2, ILanguageModelProvider, IOnlineApplicationObject5, IHasLocalizedDisplayName, ISymbolConfigObject5, ISymbolConfigObject2, IMemorySettingsProvider
    {
        #region nested types

        /// <summary>
        /// Decides whether GetAvailableSignatures lists a signature; IsValidTopLevelSignature and
        /// IsValidDatatypeSignature are the filters passed in.
        /// </summary>
        private delegate bool SignatureFilterCallback(ISignature sign);
        /// <summary>
        /// Decides whether GetAvailableSignatures lists a variable and returns the access it
        /// derived through sa.
        /// </summary>
        private delegate bool VariableFilterCallback(ICompileContext context, ISignature sign, IVariable var, out SymbolAccess sa);

        #endregion

        #region constants

        /// <summary>
        /// Name of the global interface written by WriteChangeDetectorPou; GetChangeDetectPouGuid
        /// also looks this name up in the precompile context to reuse the compiled signature's
        /// object guid.
        /// </summary>
        private const string CHANGEDETECTION_POU_NAME = "__SymbolConfigChangeDetection";


        /// <summary>
        /// Name of the global interface that CreateGVL emits with all symbol declarations and the
        /// __varAccess instance.
        /// </summary>
        internal const string SYMBOLCONFIG_GVL = "__Symbols";

        private		const string	SYMBOLCONFIG_INITCODE	= "__Symbols_InitCode";
		/// <summary>
		/// Both spellings are accepted; GetSymbolAccess reads the lowercase attribute first and
		/// falls back to the capitalized one only when the first yields null.
		/// </summary>
		private static readonly string ATTRIBUTE_SYMBOL		= "symbol";
		private static readonly string ATTRIBUTE_SYMBOL2	= "Symbol";
	    /// <summary>
	    /// A signature or variable with this attribute is placed in a namespace tree of its own (a
	    /// "modified namespace") instead of under the application and library namespaces.
	    /// </summary>
	    private static readonly string ATTRIBUTE_NAMESPACE  ="namespace";
		/// <summary>
		/// GetSymbolAccess compares these values case-insensitively, while the struct check in
		/// IsVariableWithSymbolicAccessByAttributes compares them with ==, so there only the exact
		/// lowercase text matches.
		/// </summary>
		private static readonly string ATTRIBUTEVALUE_NONE		= "none";
		private static readonly string ATTRIBUTEVALUE_READ		= "read";
		private static readonly string ATTRIBUTEVALUE_WRITE		= "write";
		private static readonly string ATTRIBUTEVALUE_READWRITE	= "readwrite";

        /// <summary>
        /// Prefix for generated names: SimpleName, the __varAccess instance in the GVL, and the
        /// prefix passed to root.AddDeclarations.
        /// </summary>
        public static readonly string NAME_PREFIX = "__";
        

        /// <summary>
        /// Component guid passed to ComponentManager.CreateInstance in TryToInsertLibrary to obtain
        /// the managed library manager.
        /// </summary>
        private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        /// <summary>
        /// Display name that TryToInsertIecVaraccessLibrary asks to load; FindCorrelatingLibIf
        /// parses it into name, version and namespace to find a referenced library with the same
        /// name and namespace.
        /// </summary>
        internal static readonly string IECVARACCES_DEFAULT_LIB_NAME = "IecVarAccess, 3.3.1.20 (System)";
        /// <summary>
        /// Placeholder name handed to ILibraryLoader6.LoadPlaceholderLibrary together with the full
        /// display name above.
        /// </summary>
        internal static readonly string IECVARACCES_PLACEHOLDER_LIB_NAME = "IecVarAccess";
        private static readonly Version s_version3201 = new Version("3.2.0.1");
		private static readonly Version s_version3220 = new Version ("3.2.2.0");
		private static readonly Version s_version33120 = new Version("3.3.1.20");
		private static readonly Version s_version33220 = new Version ("3.3.2.20");
		private static readonly Version s_version3400 = new Version("3.4.0.0");
		private static readonly Version s_version34130 = new Version("3.4.1.30");
        private static readonly Version s_version35350 = new Version("3.5.3.50");

        #endregion

        #region fields
        /// <summary>
        /// Static and created on first read of MessageCategory, so all instances share one category
        /// object.
        /// </summary>
        private static IMessageCategory _messageCategory;

		/// <summary>
		/// Starts false: the first time TryToInsertLibrary finds the library already referenced, it
		/// only sets this to true and returns. Later calls ask the user whether to update, and
		/// answering No sets it back to false. LibraryUpdate sets it to true explicitly.
		/// </summary>
		private bool _bLibraryUpdate;
		/// <summary>
		/// Set by TryToInsertIecVaraccessLibrary. AddLanguageModel reads it to skip a second
		/// insertion right after GetLanguageModel's insertion, then clears it so that the next
		/// direct call inserts again.
		/// </summary>
		private bool _bLibInserted;


        #endregion

        #region members

        /// <summary>
		/// Ctor
		/// </summary>
		public SymbolConfigObject()
		{
			SymbolConfigWatcher.Create();
		}

		#endregion

        #region public properties

        /// <summary>
        /// When true, AddLanguageModel writes the XML symbol file and copies it to the alternate
        /// directories; GenerateXML forces it to true for its own run and restores it afterwards.
        /// </summary>
        public bool ExportSymbols
		{
			get { return this._bExportSymbols; }
			set { this._bExportSymbols = value; }
		}

		/// <summary>
		/// Filled only between BeforeSerialize and AfterDeserialize, to carry the library ids of
		/// the stored signatures through the archive; it is deep-copied on duplication.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("LibraryIds")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private SymbolLibraryIdTable _LibraryIds = null;

		/// <summary>
		/// Runs before the object is written, so the archive gets a table built from both selection
		/// lists, top-level signatures first and then types.
		/// </summary>
		public override void BeforeSerialize()
		{
			base.BeforeSerialize();

			_LibraryIds = SymbolLibraryIdTable.CreateAndAssignSymbolSignatures(this.CombineAllStoredSignatures());
		}

		/// <summary>
		/// The is-check also rejects null, so an archive without the table leaves the signatures
		/// untouched; afterwards the table is dropped.
		/// </summary>
		public override void AfterDeserialize()
		{
			if(this._LibraryIds is SymbolLibraryIdTable)
			{
				this._LibraryIds.AssignLibraryIds(this.CombineAllStoredSignatures());
				this._LibraryIds = null;
			}
		}

		/// <summary>
		/// The base clone is bracketed by the same before-write and after-read steps as
		/// serialization, so the copy's signatures get their library ids assigned from the table
		/// that was copied along.
		/// </summary>
		public override object Clone()
		{
			this.BeforeSerialize();

			SymbolConfigObject clone = (SymbolConfigObject)base.Clone();

			clone.AfterDeserialize();

			return clone;
		}
		
		public override object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter) 
		{
			if (stValueName == null || info == null)
			{
				return base.GetSerializableValue (stValueName, info, reporter);
			}

			if (this.IsCompatibilitySerialization(stValueName, info))
			{
				List<ISymbolConfigSignature> serSigns = new List<ISymbolConfigSignature>();				
				if (stValueName == "SelectionSigns")
				{
                    serSigns.AddRange(this._selectionSignatures);
				}
				else
				{
					serSigns.AddRange(this._selectionTypeSignatures);
				}

				return serSigns;
			}

			return base.GetSerializableValue (stValueName, info, reporter);
		}

        /// <summary>
        /// The same two members switch to legacy collection mode either when the caller forces
        /// legacy or when the target version is below 3.5.1.0.
        /// </summary>
        public override GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName, IArchiveVersionInfo info, bool forceLegacy, IArchiveReporter reporter)
		{
			if (this.IsCompatibilitySerializationMember(valueName))
			{
				if (forceLegacy || this.IsCompatibilitySerializationVersion(info))
				{
					return GenericCollectionSerializationMode.LegacySerialization;
				}
			}

			return base.GetGenericCollectionSerializationMode (valueName, info, forceLegacy, reporter);
		}

		private bool IsCompatibilitySerialization(string valueName, IArchiveVersionInfo info)
		{
			return this.IsCompatibilitySerializationMember(valueName) && this.IsCompatibilitySerializationVersion(info);
		}

		private bool IsCompatibilitySerializationMember(string valueName)
		{
			return valueName == "SelectionSigns" || valueName == "SelectionTypeSigns";
		}

		private bool IsCompatibilitySerializationVersion(IArchiveVersionInfo info)
		{
			return info != null && (Version)info.GetTargetVersion(this) < new Version(3, 5, 1, 0);
		}

		/// <summary>
		/// Top-level selections come first, then type selections; the foreach casts each entry to
		/// SymbolSignature, so any other ISymbolConfigSignature implementation in the lists throws
		/// InvalidCastException.
		/// </summary>
		private IEnumerable<SymbolSignature> CombineAllStoredSignatures()
		{
			LList<SymbolSignature> result = new LList<SymbolSignature>();
			foreach (SymbolSignature sign in this._selectionSignatures)
			{
				result.Add(sign);
			}
			foreach(SymbolSignature sign in this._selectionTypeSignatures)
			{
				result.Add(sign);
			}

			return result;
		}

        #endregion

        #region internal methods

		/// <summary>
		/// Returns the first referenced library whose parsed name and namespace equal those of
		/// stLibtoLoad; bExactMatch reports whether the version also matches. The result is null
		/// when stLibtoLoad cannot be parsed or no referenced library matches, and referenced names
		/// that fail to parse are skipped.
		/// </summary>
		internal static string FindCorrelatingLibIf (
			ILibraryLoader3 loader, string stLibtoLoad, string[] stsCurrentLibs, out bool bExactMatch)
		{
			Debug.Assert(loader != null);	
			Debug.Assert(stLibtoLoad != null);
			Debug.Assert(stsCurrentLibs != null);

			bExactMatch = false;
			string Name1;
			string Version1;
			string Namespace1;
			if (!loader.ParseDisplayName (stLibtoLoad, out Name1, out Version1, out Namespace1))
			{
				return null;
			}

			foreach (string stCurrentLib in stsCurrentLibs)
			{
				string Name2;
				string Version2;
				string Namespace2;
				if (loader.ParseDisplayName (stCurrentLib, out Name2, out Version2, out Namespace2) &&
					Namespace2 == Namespace1 && 
					Name2 == Name1)
				{
					bExactMatch = Version2 == Version1;
					return stCurrentLib;
				}
			}

			return null;
		}

		/// <summary>
		/// The doubled braces in the format are literal braces, so the text x is appended as the
		/// line {error 'x' show_compile}.
		/// </summary>
		void AppendError (LStringBuilder sb, string stErrorText)
		{
			sb.AppendLine (
				string.Format ("{{error '{0}' show_compile}}", stErrorText));
		}

        #endregion

        
        #region private methods

        /// <summary>
        /// Starts with the parent's name and walks upward from the grandparent, prefixing each
        /// ancestor's name and a dot until an ancestor holds an IPlcLogicObject, whose own name is
        /// left out. The walk also stops at the root. Example: PlcLogic &gt; App &gt; Sub &gt; this
        /// yields "App.Sub".
        /// </summary>
        public string GetAppName()
        {
            IMetaObjectStub stubSelf = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
            string appName = stubSelf.Name;
            IMetaObjectStub stubLaster = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, stubSelf.ParentObjectGuid);
            IMetaObject laster = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, stubLaster.ObjectGuid);
            IPlcLogicObject plcLogic = laster.Object as IPlcLogicObject;
            while (plcLogic == null)
            {
                if (stubLaster.ParentObjectGuid == Guid.Empty)
                {
                    break;
                }
                appName = appName.Insert(0, stubLaster.Name + ".");
                stubLaster = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, stubLaster.ParentObjectGuid);
                laster = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, stubLaster.ObjectGuid);
                plcLogic = laster.Object as IPlcLogicObject;
            }

            return appName;
        }

        /// <summary>
        /// Starts at the parent object and climbs until an object implements IPlcLogicObject; it
        /// returns null when the root is reached without one.
        /// </summary>
        private IPlcLogicObject GetPlcLogicObject()
        {
            IPlcLogicObject plcLogic = null;
            IMetaObjectStub stubSelf = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
            IMetaObject laster = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, stubSelf.ObjectGuid);
            plcLogic = laster.Object as IPlcLogicObject;
            while (plcLogic == null)
            {
                if (stubSelf.ParentObjectGuid == Guid.Empty)
                {
                    break;
                }
                stubSelf = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, stubSelf.ParentObjectGuid);
                laster = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, stubSelf.ObjectGuid);
                plcLogic = laster.Object as IPlcLogicObject;
            }

            return plcLogic;
        }

        /// <summary>
        /// Builds "&lt;project dir&gt;\&lt;project name&gt;.&lt;device name&gt;.&lt;app
        /// path&gt;.xml", adding a backslash only when the directory lacks one; for example,
        /// C:\P\Demo.project, device Dev and application App give C:\P\Demo.Dev.App.xml. It returns
        /// null without a PLC logic ancestor.
        /// </summary>
        public string GetXMLFilename()
        {
            IPlcLogicObject plcLogic;
            plcLogic = plcLogic = GetPlcLogicObject();
            if (plcLogic == null)
            {
                return null;
            }

            string appName = GetAppName();
            string IecName = plcLogic.DeviceName;
            string projPath = SystemInstances.Engine.Projects.PrimaryProject.Path;
            string projDir = Path.GetDirectoryName(projPath);
            string projName = Path.GetFileNameWithoutExtension(projPath);
            string newFilepath;
            if (projDir.EndsWith("\\"))
            {
                newFilepath = projDir + projName + "." + IecName + "." + appName + ".xml";
            }
            else
            {
                newFilepath = projDir + "\\" + projName + "." + IecName + "." + appName + ".xml";
            }
            return newFilepath;           
        }

        /// <summary>
        /// Copies the XML file from the project directory, named as in GetXMLFilename. With a
        /// non-empty stDirectory it copies once into that directory. Otherwise it copies into each
        /// alternate directory, and after the loop stDestPath holds the last alternate target,
        /// which the final steps delete and copy once more. It returns false when there is no PLC
        /// logic ancestor or no target.
        /// </summary>
        private bool CopyXMLExport(string stDirectory)
        {
            IMetaObjectStub stubSelf = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
            IPlcLogicObject plcLogic;
            plcLogic = plcLogic = GetPlcLogicObject();
            if (plcLogic == null)
            {
                return false;
            }
            string appName = GetAppName();
            string IecName = plcLogic.DeviceName;

            string projPath = SystemInstances.Engine.Projects.PrimaryProject.Path;
            string projDir = Path.GetDirectoryName(projPath);
            string projName = Path.GetFileNameWithoutExtension (projPath);
            string newFilepath;
            if (projDir.EndsWith("\\"))
            {
                newFilepath = projDir + projName + "." + IecName + "." + appName + ".xml";
            }
            else
            {
                newFilepath = projDir + "\\" + projName + "." + IecName + "." + appName + ".xml";
            }
            string stDestPath = "";
            if (stDirectory != null && stDirectory != "")
            {
                if (stDirectory.EndsWith("\\"))
                {
                    stDestPath = stDirectory + projName + "." + IecName + "." + appName + ".xml";
                }
                else
                {
                    stDestPath = stDirectory + "\\" + projName + "." + IecName + "." + appName + ".xml";
                }
            }
            else if (this._alternateXMLPaths.Count > 0)
            {
                for (int i = 0; i < this._alternateXMLPaths.Count; ++i)
                {
                    string stPath = (string)this._alternateXMLPaths[i];
                    if (stPath.EndsWith("\\"))
                    {
                        stDestPath = stPath + projName + "." + IecName + "." + appName + ".xml";
                    }
                    else
                    {
                        stDestPath = stPath + "\\" + projName + "." + IecName + "." + appName + ".xml";
                    }
                    if (stDestPath != "")
                    {
                        // File.Copy without the overwrite flag throws when the target exists, so
                        // the old file is deleted first; File.Delete does not throw for a missing
                        // file.
                        File.Delete(stDestPath);
                        if (newFilepath == "")
                        {
                            return false;
                        }
                        File.Copy (newFilepath, stDestPath);
                    }
                }
            }
            if (stDestPath == "")
            {
                return false;
            }
            File.Delete(stDestPath);
            if (newFilepath == "")
            {
                return false;
            }
            File.Copy (newFilepath, stDestPath);
            return true;
        }

        #endregion

        #region ISymbolConfigObject Members

		/// <summary>
		/// Scans all registered message categories for the one whose TypeGuid attribute equals the
		/// given guid; att[0] throws IndexOutOfRangeException for a category type without that
		/// attribute, and the result is null when none matches.
		/// </summary>
		public static IMessageCategory CompilerMessageCategory
		{
			get
			{
				IMessageCategory [] cats = SystemInstances.MessageStorage.Categories;
				foreach (IMessageCategory cat in cats)
				{
					Type catype = cat.GetType();
					TypeGuidAttribute[] att = (TypeGuidAttribute[])catype.GetCustomAttributes(typeof(TypeGuidAttribute), false);
					TypeGuidAttribute guidAtt = att[0];
					if (guidAtt.Guid == new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}"))
					{
						return cat;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Returns the message category to be used by the symbol configuration.
		/// </summary>
		public static IMessageCategory MessageCategory
		{
			get
			{
				if (SymbolConfigObject._messageCategory == null)
				{
					SymbolConfigObject._messageCategory = new SymbolconfigurationCategory();
				}
				return SymbolConfigObject._messageCategory;
			}
		}

		public string GetLanguageModel()
		{
			this.TryToInsertIecVaraccessLibrary(this._metaObject.ProjectHandle, this._metaObject.ParentObjectGuid);

			if(this.GenerateAsSeparateApplication)
			{
				bool bObjectModified;
				return this.AddLanguageModel(out bObjectModified);
			}

            // Older compilers get null, so no model is contributed for a symbol configuration
            // inside the application.
            if (CompilerVersions.GE_V33_1_1_HF1)
            {
                return GenerateChangeDetectorPouLanguageModel();
            }
			return null;
		}
        
        /// <summary>
        /// Feeds the CRC one UTF-16 line per signature ("Name|LibraryId") and one per variable
        /// ("Name|Access|MaximalAccess|Type", with the enums as integers), so renaming, retyping or
        /// changing access of any selected variable changes the checksum; the order of the lists
        /// also affects it.
        /// </summary>
        private void CalculateSignaturesChecksum(IList<ISymbolConfigSignature> signs, Crc32 crcToUpdate)
        {
            Debug.Assert (signs != null);
            Debug.Assert (crcToUpdate != null);
            foreach (ISymbolConfigSignature sign in signs)
            {
                string stLine;
                stLine = sign.Name + "|" + sign.LibraryId;
                crcToUpdate.Update(Encoding.Unicode.GetBytes(stLine));
                foreach (ISymbolConfigVariable var in sign.Variables)
                {
                    stLine = var.Name + "|" + (int)var.Access + "|" + (int)var.MaximalAccess + "|" + var.Type;
                    crcToUpdate.Update(Encoding.Unicode.GetBytes(stLine));
                }
            }
        }
        /// <summary>
        /// Reading returns the running CRC that AddLanguageModel accumulates over the exported
        /// variables; assigning 0 resets it and any other assigned value is ignored.
        /// </summary>
        private uint Crc32Symbols
        {
            get
            {
                Debug.Print("App = {0}, Crc32Symbols = {1}", this.ApplicationName, this._crc32Symbols.Value.ToString());
                return (uint)_crc32Symbols.Value;
            }

            set
            {
                if (value==0)
                {
                    this._crc32Symbols.Reset();
                }
            }
        }

        /// <summary>
        /// Builds a fresh checksum over the top-level selection followed by the type selection; it
        /// does not touch _crc32Symbols.
        /// </summary>
        private uint CalculateSymbolconfigCrc()
        {
            Crc32 crcSymbols = new Crc32();

            CalculateSignaturesChecksum(_selectionSignatures,crcSymbols);
            CalculateSignaturesChecksum(_selectionTypeSignatures,crcSymbols);
            return (uint)crcSymbols.Value;
        }

        private void WriteChangeDetectorPou(XmlWriter xmlwriter, Guid gdApp)
        {
            uint crc=CalculateSymbolconfigCrc();

            ICompilerVersionManager compVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance (typeof (ICompilerVersionManager).FullName) as ICompilerVersionManager;
            string declaration=null;
            if ( ( (Version)compVersionMgr.CompilerVersionToUse() ) >= new Version (3, 5, 0, 0))
            {
                declaration=string.Format("{{attribute '{0}'}}__AR534GSDT : DWORD := {0};",crc);
            }
            else
            {
                declaration=string.Format("__AR534GSDT : DWORD := {0};",crc);
            }

            xmlwriter.WriteStartElement("global-interface");
            // The id comes from GetChangeDetectPouGuid, so an already compiled change-detector
            // signature keeps its object guid.
            xmlwriter.WriteAttributeString("id", XmlConvert.ToString(GetChangeDetectPouGuid(gdApp)));
            xmlwriter.WriteAttributeString("name",CHANGEDETECTION_POU_NAME);

            // The interface adds the signature-flag attribute, implicit mode, this object's guid
            // as message guid and qualified_only, and then wraps the declaration in VAR_GLOBAL ...
            // END_VAR.
            xmlwriter.WriteElementString("interface", string.Format("\r\n\t\t\t\t\t\t\t\t{{attribute '{0}' := '{1}'}}\r\n\t\t\t\t\t\t\t\t{{implicit on}}\r\n\t\t\t\t\t\t\t\t{{messageguid '{2}'}}\r\n\t\t\t\t\t\t\t\t{{attribute 'qualified_only'}}\r\n\t\t\t\t\t\t\t\tVAR_GLOBAL {3}\r\n\t\t\t\t\t\t\t\tEND_VAR",
                CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, 1073741824L, _metaObject.ObjectGuid, declaration));
        }

        /// <summary>
        /// Prefers the object guid of a signature with the change-detector name in the
        /// application's precompile context, and falls back to the persisted _guidChangeDetectPou.
        /// </summary>
        private Guid GetChangeDetectPouGuid(Guid gdApp)
        {
            IPreCompileContext precomcon = SystemInstances.LanguageModelMgr.GetPrecompileContext(gdApp);
            if (precomcon != null)
            {
                ISignature sign = precomcon.GetSignature(CHANGEDETECTION_POU_NAME);
                if (sign != null)
                {
                    return sign.ObjectGuid;
                }
            }
            return this._guidChangeDetectPou;
        }

        /// <summary>
        /// Returns null unless the parent is an application object. Otherwise it writes a
        /// language-model element with this object's id, the PLC logic id and the parent
        /// application id, containing only the change-detector GVL.
        /// </summary>
        private string GenerateChangeDetectorPouLanguageModel()
        {
            IMetaObjectStub appStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
            if (!typeof(IApplicationObject).IsAssignableFrom(appStub.ObjectType))
            {
                return null;
            }

            StringWriter stringWriter = null;
            XmlWriter xmlWriter = null;
            try
            {
                stringWriter = new StringWriter ();
                xmlWriter = new XmlTextWriter (stringWriter);
            
                xmlWriter.WriteStartElement ("language-model");
                xmlWriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
                xmlWriter.WriteAttributeString("plclogic-id", XmlConvert.ToString(GetPlcLogicObject().MetaObject.ObjectGuid));
                xmlWriter.WriteAttributeString("application-id", XmlConvert.ToString(_metaObject.ParentObjectGuid));
                WriteChangeDetectorPou(xmlWriter, _metaObject.ParentObjectGuid);
                
                xmlWriter.WriteEndElement ();
                xmlWriter.WriteEndElement ();
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Close ();
                }
                if (stringWriter != null)
                {
                    stringWriter.Close ();
                }
            }

            // The XML writer is closed in the finally block; closing it pushes the written text
            // into the StringWriter, whose ToString then returns it.
            return stringWriter == null ?
                null : stringWriter.ToString();
        }
        
		/// <summary>
		/// Builds the full symbol language model. It ensures the library, walks every visible
		/// program of the compiled application, and keeps each variable whose combined attribute
		/// and editor access is not None. From those variables it builds a namespace tree and type
		/// nodes, then renders the GVL and init program. bObjectModified turns true when a selected
		/// variable's stored type text differs from the compiled type; the stored entry is then
		/// replaced. The result is null when the parent is no application, there is no compile
		/// context or PLC logic ancestor, or type node creation fails.
		/// </summary>
		public string AddLanguageModel(out bool bObjectModified)
		{
			IMetaObjectStub appStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
			Guid plcLogicObjGuid = Guid.Empty;
			bObjectModified = false;
			if (!typeof(IApplicationObject).IsAssignableFrom(appStub.ObjectType))
			{
				return null;
			}

			if (!this._bLibInserted || this._libVersion == s_version3201 || this._libVersion == s_version3220)
			{
				this.TryToInsertIecVaraccessLibrary(_metaObject.ProjectHandle, appStub.ObjectGuid);
			}
			this._bLibInserted = false;
			
			ICompileContext comcon = SystemInstances.LanguageModelMgr.GetCompileContext(appStub.ObjectGuid);
			if (comcon == null)
			{
				return null;
			}
			// The global scope resolves base signatures in GetAllVariables and the types that the
			// type nodes need.
			IScope gscope = comcon.CreateGlobalIScope();

			IPlcLogicObject plcLogic = GetPlcLogicObject();
			if (plcLogic == null)
			{
				return null;
			}
			plcLogicObjGuid = plcLogic.MetaObject.ObjectGuid;
			
			string appName = appStub.Name;
			string IecName = plcLogic.DeviceName;

			StringWriter stringWriter = new StringWriter ();
			XmlWriter xmlWriter = new XmlTextWriter (stringWriter);

			xmlWriter.WriteStartElement ("language-model");
			xmlWriter.WriteAttributeString("plclogic-id", XmlConvert.ToString(plcLogicObjGuid));

			
			// As a separate application the model's application-id is this object's own guid. A
			// nested application element names the application, the device, the parent application
			// and this object as the memory settings provider. Otherwise the symbols compile into
			// the parent application.
			if (this.GenerateAsSeparateApplication)
			{
				// inform LMM about application

				Guid gdIecAppObj = appStub.ObjectGuid;

				xmlWriter.WriteAttributeString ("application-id", XmlConvert.ToString(_metaObject.ObjectGuid));
				xmlWriter.WriteStartElement ("application");

				// Dots are removed from ApplicationName; for example, parent "App" and this object
				// named "Sym" give "App.__Sym", written as "App__Sym".
				xmlWriter.WriteAttributeString ("application", this.ApplicationName.Replace("." , ""));
				
				xmlWriter.WriteAttributeString ("plclogic", IecName);
				xmlWriter.WriteAttributeString ("parent-application-id" ,  XmlConvert.ToString(gdIecAppObj));
				xmlWriter.WriteAttributeString("memory-settings-provider-id", XmlConvert.ToString(_metaObject.ObjectGuid));
				
				xmlWriter.WriteEndElement(); // end application
			}
			else
			{
				xmlWriter.WriteAttributeString ("application-id", XmlConvert.ToString(_metaObject.ParentObjectGuid));
			}



			#region generate a namespace tree from symbolconfig

			// type_nodes keeps one node per type name, compared case-insensitively. statVarTypes
			// holds the first node created for each name, and varTypes holds further nodes for
			// names already present.
			LDictionary<string, SymbolTypeNode> type_nodes =
				new LDictionary<string, SymbolTypeNode>(StringComparer.OrdinalIgnoreCase);
			LList<SymbolTypeNode> varTypes = new LList<SymbolTypeNode>();
			LList<SymbolTypeNode> statVarTypes = new LList<SymbolTypeNode>();
			int iSymbolsCount = 0;
			NamespacePathEntry root;
			// The root collects the whole tree. Its children are application nodes, or the first
			// parts of modified namespaces, in a case-insensitive dictionary.
			root = new RootEntry(_libVersion);

			root.Name = "ROOT__NODE";
			root.Content = new LDictionary<string, SymbolPathEntry>(StringComparer.OrdinalIgnoreCase);
            // Lookup tables over the stored selections; the first answers which top-level
            // variables the editor selected, the second which data type members.
            SymbolConfigSignatureTable selectedDatatypeSignatures = new SymbolConfigSignatureTable (this._selectionSignatures);
            SymbolConfigSignatureTable selectedTypeSignatures = new SymbolConfigSignatureTable (this._selectionTypeSignatures);

			// Maps a dotted library namespace path to its tree node so that each library namespace
			// level is created once across all signatures.
			LDictionary<string, SymbolPathEntry> currentNamespaces = new LDictionary<string,SymbolPathEntry>();
			bool globalNamespaceExists = false;
			LStringBuilder lstead = new LStringBuilder();
			ISignature [] sigs = comcon.AllSignatures;
			
			INamespaceDerivation namespaceDerivation = null;

			// Resets the running CRC so that it covers only the signatures and variables of this
			// generation.
			this.Crc32Symbols = 0;   // for debug purposes
			foreach (ISignature sign in sigs)
			{
                ISignature2 sign2 = sign as ISignature2;
				uint iCRC32 = 0;
                // Only programs and program instances that are not hidden contribute symbols.
                if (!this.IsValidTopLevelSignature(sign2))
				{
					continue;
				}
                LList<IVariable> vars = new LList<IVariable>();
                // Base signature variables are gathered first, then the signature's own.
                this.GetAllVariables(vars, sign2, gscope);

                LDictionary<string, SymbolPathEntry> namedVarAccesses =
                    new LDictionary<string, SymbolPathEntry>(StringComparer.OrdinalIgnoreCase);
				LDictionary<string, SymbolPathEntry> datatypeAccesses =
                    new LDictionary<string, SymbolPathEntry>(StringComparer.OrdinalIgnoreCase);
                foreach (IVariable2 var in vars)
                {
                    SymbolAccess sa;
                    // Once a type mismatch has set bObjectModified, it stays true for the rest of
                    // the run, so GetChangedSignature is called for every later variable; it
                    // returns false where the stored and compiled types agree.
                    if (!IsVariableWithSymbolicAccess(comcon, sign2, var, selectedDatatypeSignatures, out sa, ref bObjectModified))
                    {
                        continue;
                    }
                    if (bObjectModified)
                    {
                        GetChangedSignature(sign2, var, selectedDatatypeSignatures, this._selectionSignatures);
                    }
					// The signature's CRC attribute is parsed and folded in at its first exported
					// variable; uint.Parse throws for a missing or non-numeric value, and a parsed
					// 0 leaves iCRC32 at 0 so the next variable parses it again.
					if (iCRC32 == 0)
					{
						string stSignCRC =sign2.GetAttributeValue(PELTELOR.ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTE_SIGNATURE_CRC);
						iCRC32 = uint.Parse(stSignCRC);
						this._crc32Symbols.Update((int)iCRC32);
					}
                    VariablePathEntry varAccess = new VariablePathEntry(_libVersion);
                    varAccess.Name = var.OrgName;
                    varAccess.Content = var;
                    varAccess.ModifiedNamespace = GetModifiedNamespace(var);
                    SymbolPathEntry access = varAccess;
                    access.Access = sa;
					string stLine;
					// Each exported variable also adds "Name|Access" to the CRC, so access changes
					// alter the value written to SymbolconfigCrc.
					stLine = varAccess.Name + "|" + (int)varAccess.Access;
					this._crc32Symbols.Update(Encoding.Unicode.GetBytes(stLine));
                    // A variable located in the input image must not get write access; such a
                    // variable is reported as an error and left out.
                    IDirectVariable addr = var.Address as IDirectVariable;
                    if (addr != null)
                    {
                        if (addr.Location == DirectVariableLocation.InputImage)
                        {
                            if (sa == SymbolAccess.ReadWrite || sa == SymbolAccess.WriteAccessOnly)
                            {
                                string msg = String.Format(
									Strings.GetString("SymbolConfig.Error.AccessRight"), var.OrgName.ToString());
                                // Errors collected here replace the whole init body later, so any
                                // such error keeps the application from compiling with the init
                                // code.
                                this.AppendError (lstead, msg);
                                continue;
                            }
                        }
                    }
                    string stName;
					try
					{
						// The library version is set statically before naming, so the name depends
						// on the version found by the last library insertion.
						SymbolTypeNode.SetLibVersion (this._libVersion);
						stName = SymbolTypeNode.GetVariableName(var.CompiledType, var,gscope);
						
                        // Dictionary.Add throws for a second variable with the same name in this
                        // signature (case-insensitive, for example one from the base signature),
                        // and the catch below reports it like any other naming error.
                        namedVarAccesses.Add(access.Name, access);
					}
					catch (Exception ex)
                    {
                        string msg = String.Format("{0}.{1}: {2}", ((IExprement)sign2.NameExpression).ToString(), var.OrgName.ToString(), ex.Message.ToString());

						IMessageCategory messageCategory = CompilerMessageCategory;
						if (messageCategory == null)
						{
							messageCategory = MessageCategory;
						}

						Severity severity = Severity.Error;
						string stNoValidAttributes = string.Format (
							 Strings.GetString("SymbolConfig.Error.NoPopertyAttributes"));
						// Only the resource text that IsPropertyVariable throws for a property
						// without a valid monitoring attribute is downgraded to a warning; other
						// exceptions stay errors, and in both cases only this variable is skipped.
						if (ex.Message == stNoValidAttributes)
						{
							severity = Severity.Warning;
						}
						IMessage message = new SymbolconfigurationMessage(msg, Guid.Empty, severity);
						SystemInstances.MessageStorage.AddMessage( messageCategory, message);

						continue;   // only a variable error
					}
				
					// A null name means the variable needs no type node of its own.
					if (stName != null)
                    {
                       // A node is built for a type name not seen yet, and also for every property
                       // variable whose type is not a struct, so each such property gets its own
                       // node even when the type name repeats.
                       if(!type_nodes.ContainsKey(stName) ||
						  (var.HasAttribute(PELTELOR.ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTE_PROPERTY)
                           && var.CompiledType.Class != TypeClass.Struct))
                        {
                            SymbolTypeNode type =
                                new SymbolTypeNode(_libVersion, gscope);
                            type.Type = var.CompiledType;
							type.Variable = var;
							type.FatherName = sign2.OrgName.ToString();
							bool bTopLevel = true;
							
							// A signature with a namespace attribute builds its type nodes as not
							// top-level.
							if (this.GetModifiedNamespace(sign2) != null)
							{
								bTopLevel = false;
							}
							try
							{
								// If building the type nodes fails, an error naming the namespace
								// attribute and the type is reported, and the whole model is
								// abandoned by returning null.
								type.AddTypeNodes(comcon, gscope, selectedTypeSignatures, this._selectionTypeSignatures, type_nodes, 
									statVarTypes, datatypeAccesses, bTopLevel, ref bObjectModified);
							}
							catch
							{
                                string stMeldung = string.Format(Strings.GetString("SymbolConfig.Error.VarStatWithNamespaceNotSupported"), this.GetModifiedNamespace(sign2), type.Type.ToString());
								IMessageCategory messageCategory = CompilerMessageCategory;
								if (messageCategory == null)
								{
									messageCategory = MessageCategory;
								}
								IMessage message = new SymbolconfigurationMessage(stMeldung, Guid.Empty, Severity.Error);
								SystemInstances.MessageStorage.AddMessage( messageCategory, message);
								return null;
							}
							
							// The first node for a name is registered and goes to statVarTypes;
							// later nodes for the same name go to varTypes, whose declarations are
							// added with the flag false.
							if (!type_nodes.ContainsKey(stName))
                            {
								type_nodes.Add(stName, type);
								statVarTypes.Add(type);
                            }
                            else
                            {
								varTypes.Add(type);
                            }
					
							// subsymbols of a variable
							if (this._libVersion >= s_version35350)
							{
								if (var.Type.Class == TypeClass.TypeReference)
								{
									stName = SymbolTypeNode.GetVariableName(var.CompiledType.BaseType, var,gscope);
									if (!type_nodes.ContainsKey(stName) ||
										var.HasAttribute(PELTELOR.ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTE_PROPERTY))
									{
										type = new SymbolTypeNode(_libVersion, gscope);
										type.Type = var.CompiledType.BaseType;
										type.Variable = var;
										type.AddTypeNodes(comcon, gscope, selectedTypeSignatures, 
											this._selectionTypeSignatures, type_nodes, 
											statVarTypes, datatypeAccesses, varTypes, true, ref bObjectModified);
										if (!type_nodes.ContainsKey(stName))
										{
											type_nodes.Add(stName, type);
											statVarTypes.Add(type);
										}
										else
										{
											varTypes.Add(type);
										}
									}
								}
							}
						}
                    }
                }
				//创建namespace前检查一个sign里是否有需要generate的内容
				if (namedVarAccesses.Count > 0 || datatypeAccesses.Count > 0)
				{
					// Counts exported variables plus data type entries; a total of zero across all
					// signatures produces the "no nodes" warning at the end.
					iSymbolsCount += namedVarAccesses.Count;
					iSymbolsCount += datatypeAccesses.Count;
					string stName = String.Empty;
					string stNamespace = String.Empty;
					SymbolPathEntry fatherEntry;
					SymbolPathEntry insertEntry;
					SymbolPathEntry namespaceRoot;
					// The out values cross over: stPOUName receives the signature name,
					// stNamespace the dotted library namespace, and the local stName the
					// application-qualified namespace from the last parameter.
					string[] stsNamespaces = GetNamespace(sign2, ref namespaceDerivation,
						out bool bProjectNamespace, out string stPOUName, out stNamespace, out stName);

					#region generate the namespace path
					string modifiedName = null;
					string globalNamespace;
					// Splits the namespace attribute into parts; globalNamespace holds the raw
					// attribute value and is null without the attribute, while an empty value
					// gives one empty part and the name EMPTY__NODE.
					string[] stsModifiedNamespaces = GetModifiedNamespace(sign2, out modifiedName, out globalNamespace);
					if (globalNamespace != null)
					{
						globalNamespaceExists = true;

						// For a program the POU name becomes the last level: the attribute 'A.B'
						// on PLC_PRG gives A, B, PLC_PRG, and an empty attribute gives just
						// PLC_PRG with PLC_PRG also as modified name. Program instances keep the
						// attribute's parts unchanged.
						if (sign2.POUType == Operator.Program)
						{
							if (stsModifiedNamespaces[0] == "")
							{
								stsModifiedNamespaces[0] = stPOUName;
								modifiedName = stPOUName;
							}
							else
							{
								int iNewLength = stsModifiedNamespaces.Length+1;
								string[] newStsModifiedNamespaces = new string[iNewLength];
								int i=0;
								foreach (string stModifiedNamespace in stsModifiedNamespaces)
								{
									newStsModifiedNamespaces[i] = stModifiedNamespace;
									i++;
								}

								newStsModifiedNamespaces[iNewLength-1] = stPOUName;
								stsModifiedNamespaces = newStsModifiedNamespaces;
							}
						}
						// AddNamespaceNodes creates or reuses the chain under the root; the
						// deepest node, a SignaturePathEntry when newly created, receives the
						// variables.
						fatherEntry = AddNamespaceNodes(stsModifiedNamespaces, root);
						insertEntry = fatherEntry;

						insertEntry.Namespace = stNamespace;
						insertEntry.ModifiedName = modifiedName;
						// The namespace gains the POU name: an empty library namespace gives
						// "PLC_PRG", a library namespace "Lib" gives "Lib.PLC_PRG".
						if (stNamespace != "")
						{
							stNamespace = stNamespace+ '.'+stPOUName;
						}
						else
						{
							stNamespace = stPOUName;
						}
					}
					else
					{
						// Without a namespace attribute, the signature entry hangs below the
						// application path nodes and, for library signatures, below the library
						// namespace chain; an entry of the same name already there is replaced.
						fatherEntry = AddApplicationNodes(root);
						insertEntry = new SignaturePathEntry(_libVersion);
						insertEntry.Name = stPOUName;
						insertEntry.Namespace = string.Empty;
						insertEntry.Content = new LDictionary<string, SymbolPathEntry>(StringComparer.OrdinalIgnoreCase);
						if (!bProjectNamespace)
						{
							// The dotted library namespace is looked up first; only when missing
							// does InsertNamespaceEntries create the missing levels and return the
							// deepest one.
							if (!currentNamespaces.TryGetValue(stNamespace, out namespaceRoot))
							{
								InsertNamespaceEntries(stsNamespaces, fatherEntry, currentNamespaces, out fatherEntry);
							}
							else
							{
								fatherEntry = namespaceRoot;
							}
							Debug.Assert (fatherEntry != null);
						}
						insertEntry.Father = fatherEntry;
						((LDictionary<string, SymbolPathEntry>)fatherEntry.Content)[insertEntry.Name] = insertEntry;
					}
					#endregion
					// ModifiedNamespace stays null for signatures without the attribute;
					// GlobalNamespace gets the application-qualified namespace from GetNamespace.
					insertEntry.ModifiedNamespace = globalNamespace;
					insertEntry.GlobalNamespace = stName;

                    // fill in the independent POUs
                    LDictionary<string, SymbolPathEntry> insertNamespaces = (LDictionary<string, SymbolPathEntry>)insertEntry.Content;
                    // Variables hang below the signature entry. In a modified namespace a name
                    // already present, for example from another program given the same namespace,
                    // is reported as an error, and the later variable still overwrites the entry.
                    foreach (SymbolPathEntry varAccess in namedVarAccesses.Values)
                    {
                       varAccess.Father = insertEntry;
						
						if (globalNamespace != null) // modified namespace
						{
							varAccess.Namespace = stNamespace;

							SymbolPathEntry checkEntry;
							if (insertNamespaces.TryGetValue(varAccess.Name, out checkEntry))
							{
								string stMsg = string.Format(Strings.GetString("SymbolConfig.Error.VariableWithSameNamespace"),
									stNamespace + '.' + insertEntry.Name+ '.' + varAccess.Name);
								IMessageCategory messageCategory = CompilerMessageCategory;
								if (messageCategory == null)
								{
									messageCategory = MessageCategory;
								}
								IMessage message = new SymbolconfigurationMessage(stMsg, Guid.Empty, Severity.Error);
								SystemInstances.MessageStorage.AddMessage( messageCategory, message);
							}
						}
						insertNamespaces[varAccess.Name] = varAccess;
                    }
                    // Data type entries hang on fatherEntry, the namespace level above the
                    // signature entry; in a modified namespace fatherEntry and insertEntry are the
                    // same node.
                    foreach (SymbolPathEntry type in datatypeAccesses.Values)
                    {
                        type.Father = fatherEntry;
                        ((LDictionary<string, SymbolPathEntry>)fatherEntry.Content)[type.Name] = type;
                    }
                }
            }
			
			// When no signature used a namespace attribute, the root is replaced by its first
			// child in enumeration order, normally the top application node, and detached from its
			// parent; a root without children stays as it is.
			if (!globalNamespaceExists)
			{
				LDictionary<string, SymbolPathEntry> containntsOfRoot = (LDictionary<string, SymbolPathEntry>)root.Content;
				foreach (SymbolPathEntry tmp in containntsOfRoot.Values)
				{
					root = (NamespacePathEntry)tmp;
					root.Father = null;
					break;
				}
			}
            string checkReferencesError = string.Empty;
            if (CompilerVersions.GE_V33_1_2)
            {
                SymbolConfigConsistencyChecker checker = new SymbolConfigConsistencyChecker(this, sigs);
                ICollection<SymbolConfigConsistencyProblem> problems = checker.Check ();
                checkReferencesError = this.BuildProblemsLanguageModelErrors(problems);
            }
			#endregion

			#region declaration block generation
			// Declaration order inside VAR_GLOBAL: namespace node declarations, their arrays, the
			// type node declarations, and finally the __varAccess instance.
			LStringBuilder varDecl = new LStringBuilder();
			varDecl.AppendFormat("{{implicit on}}\n");
			varDecl.AppendFormat("VAR_GLOBAL\n");
			LStringBuilder preArray = new LStringBuilder();
			LStringBuilder preDecl = new LStringBuilder();
			LStringBuilder preVarDecl = new LStringBuilder();
			LStringBuilder postDecl = new LStringBuilder();
			postDecl.AppendFormat("{{implicit on}}\n");
			// The init code compiles only when the library defines its version marker; the ELSE
			// branch appended later turns a too old library into a compile error.
			postDecl.AppendLine("{IF defined(variable:IecVarAccessLibrary.GVL_LibraryDefines.IECVARACCESS_VERSION_GE_3_1_3_0)}");
			
			// First nodes are declared with the flag true and the nodes for repeated names with
			// false; both add their init code in the same order.
			foreach (SymbolTypeNode node in statVarTypes)
			{
				node.AddDeclarations(comcon, preVarDecl, gscope, selectedTypeSignatures, true);
				node.AddInitcode(comcon, postDecl, gscope, selectedTypeSignatures);
			}
			foreach (SymbolTypeNode node in varTypes)
			{
				node.AddDeclarations(comcon, preVarDecl, gscope, selectedTypeSignatures, false);
				node.AddInitcode(comcon, postDecl, gscope, selectedTypeSignatures);
			}
			root.AddDeclarations(preDecl, preArray, NAME_PREFIX);
            varDecl.Append(preDecl);
			varDecl.Append(preArray);
			varDecl.Append(preVarDecl);
			
			varDecl.Append("\t");
			varDecl.Append(NAME_PREFIX);
			varDecl.Append("varAccess : IecVarAccess;\n");

			varDecl.AppendFormat("END_VAR\n");
			varDecl.AppendFormat("{{implicit off}}\n");
			#endregion
			CreateGVL(xmlWriter, SYMBOLCONFIG_GVL, varDecl.ToString());
			
			xmlWriter.WriteStartElement ("pou");
			xmlWriter.WriteAttributeString("id", XmlConvert.ToString(this._guidPOU));
			xmlWriter.WriteAttributeString("name", SYMBOLCONFIG_INITCODE);

			string messageGuidPragma = string.Format ("{{messageguid '{0}'}}\r\n", this._metaObject.ObjectGuid);

			if (lstead.Length > 0)
			{
				xmlWriter.WriteElementString("interface", string.Format("{{attribute '{0}' := '{1}'}}\r\n{{implicit on}}\r\nPROGRAM {2}\r\nVAR\nEND_VAR\r\n{{implicit off}}\r\n",
					CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, 1073741824L, SYMBOLCONFIG_INITCODE));

				xmlWriter.WriteElementString("body",messageGuidPragma 
						+ lstead.ToString() 
						+ checkReferencesError);
			}
			else
			{
				if (globalNamespaceExists && this._libVersion < s_version33220)
				{
					string stMsg = string.Format(Strings.GetString("SymbolConfig.Error.ModifiedNamespacesNotSupported"));
					AppendError (postDecl, stMsg);
				}
				root.AddInitcode(postDecl, gscope);

				// Writes the XML file into the project directory with the project, device and
				// application names, then copies it to the alternate directories because
				// CopyXMLExport gets null.
				if (this._bExportSymbols)
				{
					string projPath = SystemInstances.Engine.Projects.PrimaryProject.Path;
					string projDir = Path.GetDirectoryName(projPath);
					string projName = Path.GetFileNameWithoutExtension(projPath);
					SymbolExport export = new SymbolExport(projDir, projName, IecName, this.GetAppName(), this, this._libVersion);
					export.AddTypes(comcon, statVarTypes, gscope, selectedTypeSignatures);
					root.Export(export, gscope);
					export.Close();
					export = null;
					CopyXMLExport(null);
				}
				// Without a root name interface, the access instance is initialized with 0, 0;
				// otherwise it gets that interface's address and 1.
				if (root.VariableNameInterface == null)
				{
					postDecl.AppendFormat("\t{0}varAccess.Initialize(0, 0);\n", NAME_PREFIX);
				}
				else
				{
					postDecl.AppendFormat("\t{0}varAccess.Initialize(ADR({1}), 1);\n", NAME_PREFIX, root.VariableNameInterface);
				}
				if (this._libVersion >= s_version34130)
				{
					postDecl.AppendFormat("\t{0}varAccess.SymbolconfigCrc := {1};\n", NAME_PREFIX, Crc32Symbols);
				}
				postDecl.AppendLine("{ELSE}\t\t// defined(variable:IECVARACCESS_VERSION_GE_3_1_3_0)}");
				string message = string.Format(Strings.GetString("SymbolConfig.CompileError.LibVersionAtLeast_Param"), "3.1.3.0");
				postDecl.AppendLine(string.Format("\t{{error '{0}' show_compile}}", message));
				postDecl.AppendLine("{END_IF}\t\t// defined(variable:IECVARACCESS_VERSION_GE_3_1_3_0)}");
				postDecl.AppendFormat("{{implicit off}}\n");
				postDecl.AppendLine(checkReferencesError);
				// Unlike the error branch, this interface carries the call_after_global_init_slot
				// and call_after_online_change_slot attributes.
				xmlWriter.WriteElementString("interface", string.Format("{{attribute '{0}' := '{1}'}}{{attribute 'call_after_global_init_slot':='500'}}{{attribute 'call_after_online_change_slot':='1'}}\r\n{{implicit on}}\r\nPROGRAM {2}\nVAR\nEND_VAR\r\n{{implicit off}}\r\n",
					CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, 1073741824L, SYMBOLCONFIG_INITCODE));
				xmlWriter.WriteElementString("body",messageGuidPragma + postDecl.ToString());
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.Close();

            // Clearing the category also removes messages that this run added to it, where
            // CompilerMessageCategory was null, before the warning about zero symbols is added.
            SystemInstances.MessageStorage.ClearMessages(SymbolConfigObject.MessageCategory);
			if (iSymbolsCount == 0)
			{
				string stMeldung;
				stMeldung = string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), 
					"SymbolConfig.Exported.Nodes.None"));
				IMessage message = new SymbolconfigurationMessage(stMeldung, Guid.Empty, Severity.Warning);
				SystemInstances.MessageStorage.AddMessage(SymbolConfigObject.MessageCategory, message);
			}

			// When only the XML file is transferred, the model is still built and exported, but no
			// language model text is returned.
			if (this.TransferXMLOnly)
			{
				return null;
			}

			return stringWriter.ToString();
			
		}

		/// <summary>
		/// Splits GetAppName at dots and walks or creates one application namespace node per part
		/// under the given root, returning the deepest node; for example, "App.Sub" gives root &gt;
		/// App &gt; Sub.
		/// </summary>
		private SymbolPathEntry AddApplicationNodes(SymbolPathEntry toplevelrootentry)
		{
			string stAppName = this.GetAppName();
			string[] appNamespaces = stAppName.Split('.');
			SymbolPathEntry fatherEntry = toplevelrootentry;
			SymbolPathEntry nsEntry = null;
			for(int i=0; i<appNamespaces.Length; ++i)
			{
				LDictionary<string, SymbolPathEntry> entryDict = (LDictionary<string, SymbolPathEntry>)fatherEntry.Content;
				if(!entryDict.TryGetValue(appNamespaces[i], out nsEntry))
				{
					nsEntry = new NamespacePathEntry(_libVersion, true);
					nsEntry.Name = appNamespaces[i];
					nsEntry.Content = new LDictionary<string, SymbolPathEntry>(StringComparer.OrdinalIgnoreCase);
					nsEntry.Father = fatherEntry;
					entryDict[nsEntry.Name] = nsEntry;
					fatherEntry = nsEntry;
				}
				else
				{
					fatherEntry = nsEntry;
				}
			}
			
			return nsEntry;
		}

		/// <summary>
		/// Walks or creates one node per part; a new node is a NamespacePathEntry except at the
		/// last part, where it is a SignaturePathEntry. Existing nodes are reused whatever their
		/// kind, and an empty array returns null.
		/// </summary>
		private SymbolPathEntry AddNamespaceNodes(string[] stsNamespaces, SymbolPathEntry toplevelrootentry)
		{
			SymbolPathEntry fatherEntry = toplevelrootentry;
			SymbolPathEntry nsEntry = null;
			LDictionary<string, SymbolPathEntry> entryDict;
			int i = 0;
			foreach (string stNamespace in stsNamespaces)
			{
				i++;
				entryDict = (LDictionary<string, SymbolPathEntry>)fatherEntry.Content;
				if(!entryDict.TryGetValue(stNamespace, out nsEntry))
				{
					if (i < stsNamespaces.Length)
					{
                        nsEntry = new NamespacePathEntry(_libVersion,false);
					}
					else
					{
						nsEntry = new SignaturePathEntry(_libVersion);
					}
					nsEntry.Name = stNamespace;
					nsEntry.Content = new LDictionary<string, SymbolPathEntry>(StringComparer.OrdinalIgnoreCase);
					nsEntry.Father = fatherEntry;
					((LDictionary<string, SymbolPathEntry>)fatherEntry.Content)[nsEntry.Name] = nsEntry;
					fatherEntry = nsEntry;
				}
				else
				{
					fatherEntry = nsEntry;
				}
			}
			return nsEntry;
		}

        /// <summary>
        /// Each problem becomes one line of the form {p position}{error 'message' show_compile},
        /// with warning in place of error for non-error problems.
        /// </summary>
        private string BuildProblemsLanguageModelErrors(ICollection<SymbolConfigConsistencyProblem> problems)
        {
            LStringBuilder sb = new LStringBuilder ();
            foreach (SymbolConfigConsistencyProblem problem in problems)
            {
                sb.AppendLine (
                    string.Format("{{p {0}}}{{{1} '{2}' show_compile}}",
                        problem.Position, problem.Error ? "error" : "warning", problem.Message));
            }
            return sb.ToString ();
        }
        
		/// <summary>
		/// For each prefix length it builds the dotted key, for example Lib and then Lib.Sub. A
		/// missing level is created under the previous level, or under root for the first level,
		/// and registered in the parent and in the map. namespaceNode ends as the deepest level,
		/// and Add throws when the parent already has a child with that name.
		/// </summary>
		private void InsertNamespaceEntries(
			string[] stsNamespace, SymbolPathEntry root, 
			IDictionary<string, SymbolPathEntry> currentNamespaces,
			out SymbolPathEntry namespaceNode)
		{
			namespaceNode = null;
			for (int i = 0; i < stsNamespace.Length; i++)
			{
				string stNamespaceEntryAccess = this.GenerateNamespaceAccessPath(stsNamespace, i + 1);
				if (!currentNamespaces.TryGetValue(stNamespaceEntryAccess, out namespaceNode))
				{
					// search father node up to now
					SymbolPathEntry fatherEntry;
					if (i == 0)
					{
						fatherEntry = root;
					}
					else
					{
						fatherEntry = currentNamespaces[this.GenerateNamespaceAccessPath(stsNamespace, i)];
					}

					IDictionary<string, SymbolPathEntry> fatherNamespaces = (LDictionary<string, SymbolPathEntry>)fatherEntry.Content;
					namespaceNode = new NamespacePathEntry(_libVersion);
					namespaceNode.Name = stsNamespace[i];
					namespaceNode.Content = new LDictionary<string, SymbolPathEntry>(StringComparer.OrdinalIgnoreCase);
					namespaceNode.Father = fatherEntry;
					fatherNamespaces.Add(namespaceNode.Name, namespaceNode);
					currentNamespaces.Add(stNamespaceEntryAccess, namespaceNode);
				}
			}
		}

		private string GenerateNamespaceAccessPath(string[] stsNamespace)
		{
            return this.GenerateNamespaceAccessPath(stsNamespace, stsNamespace.Length);
		}

		/// <summary>
		/// Joins at most iUptoLength leading parts with dots: ["A","B","C"] with 2 gives "A.B", and
		/// an empty array gives "".
		/// </summary>
		private string GenerateNamespaceAccessPath(string[] stsNamespace, int iUptoLength)
		{
			Debug.Assert (stsNamespace != null);
			LStringBuilder str = new LStringBuilder();
			int iLength=Math.Min(stsNamespace.Length,iUptoLength);
			for (int i = 0; i < iLength; i++)
			{
				Debug.Assert (stsNamespace[i] != null);
				str.Append(stsNamespace[i]);
				if (i < iLength - 1)
				{
					str.Append('.');
				}
			}
			return str.ToString();
		}

		/// <summary>
		/// The variable's own symbol attribute wins, then the signature's. With neither and
		/// bAllowVoid false, structs, function blocks and unions give ReadWrite and every other POU
		/// gives None. With bAllowVoid true, external-access variables give None and the rest stay
		/// Indeterminate.
		/// </summary>
		public static SymbolAccess GetVariableSymbolAccess(ISignature signature, IVariable variable, bool bAllowVoid)
		{
			SymbolAccess sa = SymbolConfigObject.GetSymbolAccess(variable);
			if (sa != SymbolAccess.Indeterminate)
			{
				return sa;
			}
			//signature
			sa = SymbolConfigObject.GetSymbolAccess(signature);
			if (sa == SymbolAccess.Indeterminate)
			{
				if (bAllowVoid == false)
				{
					switch (signature.POUType)
					{
						case Operator.Struct :
						case Operator.FunctionBlock :
						case Operator.Union :
							return SymbolAccess.ReadWrite;
					}
					return SymbolAccess.None;
				}
				if (variable.HasFlag(VarFlag.ExternalAccess))
				{
					return SymbolAccess.None;
				}
			}
			return sa;
		}

		/// <summary>
		/// Any value other than the four known ones, including a missing value, means ReadWrite;
		/// for example 'READ' gives ReadAccessOnly because of the case-insensitive compare. Without
		/// either attribute, the result is Indeterminate.
		/// </summary>
		public static SymbolAccess GetSymbolAccess(ISignature signature)
		{
			if (signature.HasAttribute(SymbolConfigObject.ATTRIBUTE_SYMBOL) || signature.HasAttribute(SymbolConfigObject.ATTRIBUTE_SYMBOL2))
			{
				string stValue = signature.GetAttributeValue(SymbolConfigObject.ATTRIBUTE_SYMBOL);
				if (stValue == null)
				{
					stValue = signature.GetAttributeValue(SymbolConfigObject.ATTRIBUTE_SYMBOL2);
				}
				if (string.Compare(SymbolConfigObject.ATTRIBUTEVALUE_NONE, stValue, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return SymbolAccess.None;
				}
				if (string.Compare(SymbolConfigObject.ATTRIBUTEVALUE_READ, stValue, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return SymbolAccess.ReadAccessOnly;
				}
				if (string.Compare(SymbolConfigObject.ATTRIBUTEVALUE_WRITE, stValue, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return SymbolAccess.WriteAccessOnly;
				}
				if (string.Compare(SymbolConfigObject.ATTRIBUTEVALUE_READWRITE, stValue, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return SymbolAccess.ReadWrite;
				}
				return SymbolAccess.ReadWrite;
			}
			return SymbolAccess.Indeterminate;
		}

		/// <summary>
		/// Same mapping as the signature overload, applied to the variable's own attributes.
		/// </summary>
		public static SymbolAccess GetSymbolAccess(IVariable variable)
		{
			if (variable.HasAttribute(SymbolConfigObject.ATTRIBUTE_SYMBOL) || variable.HasAttribute(SymbolConfigObject.ATTRIBUTE_SYMBOL2))
			{
				string stValue = variable.GetAttributeValue(SymbolConfigObject.ATTRIBUTE_SYMBOL);
				if (stValue == null)
				{
					stValue = variable.GetAttributeValue(SymbolConfigObject.ATTRIBUTE_SYMBOL2);
				}
				if (string.Compare(SymbolConfigObject.ATTRIBUTEVALUE_NONE, stValue, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return SymbolAccess.None;
				}
				if (string.Compare(SymbolConfigObject.ATTRIBUTEVALUE_READ, stValue, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return SymbolAccess.ReadAccessOnly;
				}
				if (string.Compare(SymbolConfigObject.ATTRIBUTEVALUE_WRITE, stValue, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return SymbolAccess.WriteAccessOnly;
				}
				if (string.Compare(SymbolConfigObject.ATTRIBUTEVALUE_READWRITE, stValue, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return SymbolAccess.ReadWrite;
				}
				return SymbolAccess.ReadWrite;
			}
			return SymbolAccess.Indeterminate;
		}
    
		/// <summary>
		/// Arms the update prompt: the next TryToInsertLibrary that finds the library already
		/// referenced asks whether to update.
		/// </summary>
		public void LibraryUpdate()
		{
			this._bLibraryUpdate = true;
		}

		/// <summary>
		/// In XML-only transfer mode no library is inserted, but the object is still marked as
		/// inserted, so AddLanguageModel does not try again right away.
		/// </summary>
		public void TryToInsertIecVaraccessLibrary(int nProjectHandle, Guid objectGuid)
		{
			if (!this.TransferXMLOnly)
			{
				this.TryToInsertLibrary(nProjectHandle, objectGuid, IECVARACCES_DEFAULT_LIB_NAME);
			}
			this._bLibInserted = true;
		}

		/// <summary>
		/// Returns the first sub-object of the application whose type implements ILibManObject, or
		/// Guid.Empty when there is none.
		/// </summary>
		private static Guid GetApplicationLibMan (int nProjectHandle, Guid applicationObjectGuid)
		{
			IMetaObjectStub appStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, applicationObjectGuid);
			Debug.Assert (appStub != null);
			Guid[] guids = appStub.SubObjectGuids;
			Debug.Assert (guids != null);
			foreach (Guid gd in guids)
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gd);
				Debug.Assert (stub != null);
				if (typeof (ILibManObject).IsAssignableFrom(stub.ObjectType))
				{
					return gd;
				}
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Matches the placeholder name case-insensitively; an item that is not an
		/// IPlaceholderLibManItem2 matches regardless of resolver, and a newer item must also have
		/// the given resolver guid.
		/// </summary>
		private static IPlaceholderLibManItem FindPlaceholderLibraryInLibMan (
			int nProjectHandle, Guid lmoGuid, string stPlaceholderName, Guid resolverGuid)
		{
			// FindPlaceholder
			IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, lmoGuid);
			Debug.Assert (metaObject != null);
			ILibManObject lmo = metaObject.Object as ILibManObject;
			Debug.Assert (lmo != null);
			ILibManItem[] items = lmo.GetAllLibraries (false);
			Debug.Assert (items != null);
			foreach (ILibManItem item in items)
			{
				if (item is IPlaceholderLibManItem)
				{
					IPlaceholderLibManItem placeholder = (IPlaceholderLibManItem)item;
					if (String.Compare (placeholder.PlaceholderName, stPlaceholderName, StringComparison.OrdinalIgnoreCase) == 0)
					{						
						if (!(placeholder is IPlaceholderLibManItem2) ||
							((IPlaceholderLibManItem2)placeholder).ResolverGuid == resolverGuid)
						{
							return placeholder;
						}
					}
				}
			}
			return null;
		}

		// Füge die Bibliothek in die LibMan des Applikationsobjekts hinzu. 
		public void TryToInsertLibrary(int nProjectHandle, Guid objectGuid, string stLibrary)
		{
            ILibraryLoader loader;
            IManagedLibraryRepository repository = null;
			try
			{
				loader = (ILibraryLoader) ComponentManager.Singleton.InstanceFactory.GetSystemInstance (typeof (ILibraryLoader).FullName);
				Debug.Assert (loader != null);
				IManagedLibrary managedLibrary = null;
				IManagedLibraryManager libMgr = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance (GUID_MANAGEDLIBRARYMANAGER);
				bool bLoaded = false;

				if (loader is ILibraryLoader3)
				{
					bool bExactMatch = false;
					ILibraryLoader3 loader3 = (ILibraryLoader3)loader;
					string[] stsCurrentLibs = loader3.GetReferencedLibraries (nProjectHandle, objectGuid, null, null);
					string stOldLib = FindCorrelatingLibIf (loader3, stLibrary, stsCurrentLibs, out bExactMatch);
					if (bExactMatch || stOldLib != null)
					{
						if (stOldLib != null)
						{
							managedLibrary = libMgr.FindLibrary (stOldLib, out repository);
						}
						else
						{
							managedLibrary = libMgr.FindLibrary (stLibrary, out repository);
						}
						// The found library's version is what AddLanguageModel and the type nodes
						// use for the rest of the generation.
						this._libVersion = managedLibrary.Version;
						bLoaded = true;

						// The first call after construction does nothing more than arm the prompt
						// for later calls.
						if (!this._bLibraryUpdate)
						{
							this._bLibraryUpdate = true;
							return;
						}
						PromptResult result;
						string stQuestion;
						stQuestion = string.Format(Strings.GetString("SymbolConfig.Object.UpdateLibrary"), this._libVersion.ToString());
						if (SystemInstances.Engine.MessageService is IMessageService3)
						{
							result = ((IMessageService3)SystemInstances.Engine.MessageService).Prompt(stQuestion, PromptChoice.YesNo, PromptResult.Yes, "SymbolConfig.Object.UpdateLibrary", new object [] {this._libVersion});
						}
						else
						{
							result = SystemInstances.Engine.MessageService.Prompt(stQuestion, PromptChoice.YesNo, PromptResult.Yes);
						}
						// Answering No keeps the referenced library and disarms the prompt again.
						if (result == PromptResult.No)
						{
							this._bLibraryUpdate = false;
							return;
						}
						if (stOldLib != null)
						{
							loader3.UnloadSystemLibrary(stOldLib , nProjectHandle, objectGuid);
						}
						else
						{
							loader3.UnloadSystemLibrary(stLibrary , nProjectHandle, objectGuid);
						}
					}
				}

				// After the first step bLoaded is already true, so the repository fallback runs
				// only when no matching library was referenced and the placeholder load returned
				// no token.
				if (loader is ILibraryLoader6)
				{
					ILibraryLoader6 loader6 = (ILibraryLoader6)loader;
					string placeholderToken = loader6.LoadPlaceholderLibrary(
						SymbolConfigObject.IECVARACCES_PLACEHOLDER_LIB_NAME, // "IecVarAccess"
						stLibrary , nProjectHandle, objectGuid, Guid.Empty, true);
					if (placeholderToken != null)
					{
						string stName;
						string stVersion;
						string stNamespace;
						loader6.ParseDisplayName(placeholderToken ,out stName, out stVersion, out stNamespace);
						// The version part of the token parsed by ParseDisplayName must be a valid
						// Version string; otherwise the constructor throws and the catch below
						// swallows it.
						this._libVersion = new Version (stVersion);
						bLoaded = true;

					}
				}
				if (!bLoaded)
				{
					// Picks the highest version among System libraries titled IecVarAccess; with
					// equal versions the first one found stays.
					Version fHighestVersion = null;
					string stHighestTitle = null;
					foreach (IManagedLibrary libIf in libMgr.GetAllLibraries(false))
					{
						if(libIf.Company == "System")
						{
							if (libIf.Title == "IecVarAccess")
							{
								if (fHighestVersion == null || libIf.Version > fHighestVersion)
								{
									fHighestVersion = libIf.Version;
									stHighestTitle = libIf.DisplayName;
								}
							}
						}
					}
					if (fHighestVersion == null)
					{
						loader.LoadLibrary(stLibrary, nProjectHandle, objectGuid, true);
					}
					else
					{
						loader.LoadLibrary(stHighestTitle, nProjectHandle, objectGuid, true);
						stLibrary = stHighestTitle;
					}

					managedLibrary = libMgr.FindLibrary(stLibrary, out repository);

					if (managedLibrary != null)
					{
						this._libVersion = managedLibrary.Version;
						bLoaded = true;
					}
				}
			}
			catch
			{
			}
		}
		
		private string GetModifiedNamespace(IVariable2 variable)
		{
			if (variable.HasAttribute(ATTRIBUTE_NAMESPACE))
			{
				return variable.GetAttributeValue(ATTRIBUTE_NAMESPACE);
			}
			return null;
		}

		private string GetModifiedNamespace(ISignature signature)
		{
			if (signature.HasAttribute(ATTRIBUTE_NAMESPACE))
			{
				return signature.GetAttributeValue(ATTRIBUTE_NAMESPACE);
			}
			return null;
		}

		/// <summary>
		/// The attribute 'A.B' gives ["A","B"] and a null name; an empty attribute gives [""] and
		/// the name EMPTY__NODE; without the attribute both the array and sModifiedNamespace are
		/// null.
		/// </summary>
		private string[] GetModifiedNamespace(ISignature signature, out string stName, out string sModifiedNamespace)
		{
			stName = null;
			if (signature.HasAttribute(ATTRIBUTE_NAMESPACE))
			{
				sModifiedNamespace = signature.GetAttributeValue(ATTRIBUTE_NAMESPACE);
				if (sModifiedNamespace == "")
				{
					stName = "EMPTY__NODE";
				}
				return sModifiedNamespace.Split('.');
			}
			sModifiedNamespace = null;
			return null;
		}

		/// <summary>
		/// Get the namespace without the appName or LibName
		/// </summary>
		/// <returns>namespace For the application is a empty array!!!!</returns>
		private string[] GetNamespace(
			ISignature signature, ref INamespaceDerivation namespaceDerivation, 
			out bool bProjectNamespace, out string stName, out string stNamespace,
			out string stGlobalNamespace)
		{
			stName = signature.Name;
			stGlobalNamespace = null;
			stNamespace = null;
			string[] stsNamespace;
			// Signatures without a library path belong to the project and get an empty namespace.
			if (string.IsNullOrEmpty (signature.LibraryPath))
			{
				bProjectNamespace = true;
				stsNamespace = new string [] {};
			}
			else
			{
				if (namespaceDerivation == null)
				{
					namespaceDerivation = this.CreateNamespaceDerivation();
				}
				stsNamespace = namespaceDerivation.GetNamespace (signature.LibraryPath);
				// A library whose derived namespace is empty also counts as project namespace; a
				// null result does not, and then GenerateNamespaceAccessPath's assertion expects a
				// non-null array.
				bProjectNamespace = stsNamespace != null ? stsNamespace.Length == 0 : false;
			}

			stNamespace = this.GenerateNamespaceAccessPath(stsNamespace);
			
			// With the single-part application name "App", a project signature gives "App" and
			// library namespace "Lib" gives "App.Lib". Each further part is inserted in front, so
			// "App.Sub" with "Lib" gives "Sub.App.Lib", and a project signature ends with the last
			// part, "Sub".
			string appName = this.GetAppName();
			string [] NamespaceofApp = appName.Split('.');
			stGlobalNamespace = stNamespace;
			foreach(string spac in NamespaceofApp)
			{
				if (stNamespace == "")
				{
					stGlobalNamespace = spac;
				}
				else
				{
					stGlobalNamespace = stGlobalNamespace.Insert(0, spac+".");
				}
			}
			return stsNamespace;
		}

		/// <summary>
		/// Example: namespace ["Lib","Sub"] and signature POU give "Lib_Sub_POU", since every dot
		/// is replaced by an underscore.
		/// </summary>
		private string GetName(ISignature signature, string[] stsNamespace)
		{
			string stName = this.GenerateNamespaceAccessPath(stsNamespace)
				+ "." + signature.Name;
			stName = stName.Replace('.', '_');
			return stName;
		}
		
		private void CreateGVL(XmlWriter writer, string stName, string stInterface)
		{
			writer.WriteStartElement("global-interface");
			writer.WriteAttributeString("id", XmlConvert.ToString(this._guidGVL));
			writer.WriteAttributeString("name", stName);


			string stPrebuildMessage = string.Format("{{attribute '{0}' := '{1}'}}", CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, 1073741824L);
			
			stPrebuildMessage += this.MessageGuidPragma;

			stInterface = stPrebuildMessage + stInterface;
			writer.WriteElementString("interface", stInterface);

			writer.WriteEndElement();
		}
		
		private string MessageGuidPragma
		{
			get { return GetMessageGuidPragma (this._guidGVL); }
		}

		/// <summary>
		/// For example, a guid g gives the line {messageguid 'g'} followed by a newline.
		/// </summary>
		private static string GetMessageGuidPragma(Guid gdObject)
		{
			return string.Format("{{messageguid '{0}'}}\n", gdObject);
		}

		/// <summary>
		/// Acts only in separate-application mode. It logs in, creating the application on the
		/// device under the parent's application name if the first login fails. It then creates a
		/// boot project, or it puts the model, generates code when outdated and downloads when the
		/// device's code or data id differs. Logout always runs once logged in.
		/// </summary>
		public void UpdateOnTarget(bool bBootProject)
		{
            if (!this.GenerateAsSeparateApplication)
            {
            	return;
            }
			string stName = GetParentName (this.ApplicationGuid);
			
			
			// online application
			IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication (this.ApplicationGuid);
			if (app == null)
			{
				return;
			}
			if (!app.Login (true))
			{
				((IOnlineApplication15)app).CreateAppOnDevice (stName);
				if (!app.Login (true))
				{
					return;
				}
			}
			
			try
			{
				if (bBootProject)
				{
					if (app is IOnlineApplication3)
					{
						((IOnlineApplication3)app).CreateBootProject ();
					}
				}
				else
				{
					// The compiled ids stay empty when there is no reference context, so any
					// non-empty id on the device triggers a download.
					Guid gdonlineCode = Guid.Empty;
					Guid gdonlineData = Guid.Empty;
					SystemInstances.LanguageModelMgr.PutLanguageModel(this, true);
					bool bObjectModified;
					bool bCompiled = SystemInstances.LanguageModelMgr.IsUpToDate(this.ApplicationGuid, out bObjectModified);
					if (!bCompiled)
					{
						if (!SystemInstances.LanguageModelMgr.GenerateCode (this.ApplicationGuid, false, false))
						{
							return;
						}
					}
					ICompileContext comcon = ((ILanguageModelManager2)SystemInstances.LanguageModelMgr).GetReferenceContextIfAvailable (this.ApplicationGuid);
					if (comcon != null)
					{
						SystemInstances.LanguageModelMgr.GetCompiledIds (this.ApplicationGuid, ref gdonlineCode, ref gdonlineData);
					}
				
					if (app.CodeId != gdonlineCode || app.DataId != gdonlineData)
					{
						app.Download(false);
					}
				}
			}
			finally
			{
				app.Logout();
			}
		}

		/// <summary>
		/// Reads ParentApplicationGuid of the online application object behind the given guid; an
		/// empty guid, no primary project, a non-online object or any exception all give
		/// Guid.Empty.
		/// </summary>
		private static Guid GetParentObjectGuid(Guid appObjectGuid)
		{
			try
			{
				// this is done during application compile
				if (appObjectGuid != Guid.Empty)
				{
					IProject project = SystemInstances.Engine.Projects.PrimaryProject;
					if (project != null)
					{
						IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, appObjectGuid);
						Debug.Assert (metaObject != null);
						IOnlineApplicationObject exportable = metaObject.Object as IOnlineApplicationObject;
						if (exportable == null)
						{
							return Guid.Empty;
						}
						return exportable.ParentApplicationGuid;
					}
				}
				return Guid.Empty;
			}
			catch
			{
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Returns the application name of that parent application object, or null when there is
		/// none, it is no IOnlineApplicationObject2, or reading fails.
		/// </summary>
		private static string GetParentName(Guid appObjectGuid)
		{
			Guid guid = GetParentObjectGuid(appObjectGuid);
			if (guid == Guid.Empty)
			{
				return null;
			}
			
			try
			{
				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				if (project != null)
				{
					IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, guid);
					IOnlineApplicationObject2 exportable = metaObject.Object as IOnlineApplicationObject2;
					if (exportable == null)
					{
						return null;
					}
					return exportable.ApplicationName;
				}
			}
			catch
			{
				return null;
			}
			return null;
		}

		/// <summary>
		/// Must be set before any method that navigates the project tree, since they all start from
		/// _metaObject.
		/// </summary>
		public IMetaObject MetaObject
		{
			get { return this._metaObject; }
			set { this._metaObject = value; }
		}
		
		public Guid Namespace
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// Any name with a non-whitespace character is accepted; null throws ArgumentNullException.
		/// </summary>
		public bool CheckName(string stName)
		{
			if (stName == null)
			{
				throw new ArgumentNullException ("stName");
			}
			return stName.Trim().Length > 0;
		}

		public bool CanRename
		{
			get { return false; }
		}

		/// <summary>
		/// Accepts only an application object as parent, and only one that has no
		/// SymbolConfigObject among its sub-objects yet, so each application holds at most one.
		/// </summary>
		public bool AcceptsParentObject(IObject parentObject)
		{
			if (parentObject == null || !typeof(IApplicationObject).IsAssignableFrom (parentObject.GetType()))
			{
				return false;
			}
			
			Guid[] subObjectGuids = parentObject.MetaObject.SubObjectGuids;
			foreach (Guid gdSubObj in subObjectGuids)
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub (parentObject.MetaObject.ProjectHandle, gdSubObj);
				if (typeof (SymbolConfigObject).IsAssignableFrom (stub.ObjectType))
				{
					return false;
				}
			}
			return true;
		}

		public void HandleRenamed()
		{
		}

		public string GetErrorMessage(long nPosition)
		{
			string stPos = this.GetPositionText(nPosition);
			return GetErrorPragma(this.MetaObject.Name + ": " + stPos);
		}

		protected static string GetErrorPragma (string stError)
		{
			if (stError == null)
			{
				throw new ArgumentNullException ("stError");
			}
			LStringBuilder result = new LStringBuilder (stError.Length);
			foreach (char ch in stError)
			{
				if (ch == '\'')
				{
					result.Append ("$'");
				}
				else
				{
					result.Append (ch);
				}
			}
			return "{error '" + result.ToString() + "'}";
		}

		public string GetPositionText(long nPosition)
		{
			return LocalizedDisplayName;
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			return "Trace";
		}

		public IEmbeddedObject[] EmbeddedObjects
		{
			get
			{
				return null;
			}
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the number of child objects minus one, so no children gives -1 and one child
		/// gives 0.
		/// </summary>
		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			return (childObjects.Length) - 1;
		}

		public bool AcceptsChildObject(Type childObjectType)
		{
			return false;
		}

		/// <summary>
		/// The object's own guid serves as application guid, which UpdateOnTarget uses to find the
		/// online application.
		/// </summary>
		public Guid ApplicationGuid
		{
			get { return this._metaObject.ObjectGuid; }
		}


		/// <summary>
		/// Walks up from the parent via GetObjectToRead until an object is an IDeviceObject,
		/// returning its guid; Guid.Empty when the walk reaches an object whose Object is null.
		/// </summary>
		public Guid DeviceGuid
		{
			get
			{
				for (IMetaObject metaobject = SystemInstances.ObjectMgr.GetObjectToRead (
					this._metaObject.ProjectHandle, this._metaObject.ParentObjectGuid); metaobject.Object != null; metaobject = SystemInstances.ObjectMgr.GetObjectToRead (metaobject.ProjectHandle, metaobject.ParentObjectGuid))
				{
					if (metaobject.Object is IDeviceObject)
					{
						return metaobject.ObjectGuid;
					}
				}
				return Guid.Empty;
			}
		}
		/// <summary>
		/// Gets the device object that contains this symbol configuration object.
		/// </summary>
		/// <returns>Device object or null if no device object found.</returns>
		protected IDeviceObject FindDeviceObject()
		{
			int nProjectHandle = this._metaObject.ProjectHandle;
			Guid gdParent = this._metaObject.ParentObjectGuid;
			// The walk ends at the root (an empty parent guid) or at an unreadable object, both
			// giving null.
			while (gdParent != Guid.Empty)
			{
				IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead (nProjectHandle, gdParent);
				if (metaObject == null)
				{
					return null;
				}
				if (metaObject.Object is IDeviceObject)
				{
					return metaObject.Object as IDeviceObject;
				}
				gdParent = metaObject.ParentObjectGuid;
			}
			return null;
		}
	
		/// <summary>
		/// Returns the guid of the IEC application
		/// </summary>
		public Guid ParentApplicationGuid
		{
			get
			{
				return this._metaObject.ParentObjectGuid;
			}
		}

		public string Name
		{
			get { return this.ApplicationName; }
		}

		/// <summary>
		/// Example: an object named Sym gives "__Sym".
		/// </summary>
		public string SimpleName
		{
			get { return NAME_PREFIX+this._metaObject.Name; }
		}

		/// <summary>
		/// Example with this object named Sym: under application App as separate application gives
		/// "App.__Sym", inside the application gives "App", and without an application parent or
		/// with a non-application parent gives "__Sym".
		/// </summary>
		public string ApplicationName
		{
			get 
			{
                string stNamePrefix = this.SimpleName;
				if (this.ParentApplicationGuid != Guid.Empty)
				{
					IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(this._metaObject.ProjectHandle,  this._metaObject.ParentObjectGuid);
					if (metaObject == null || !(metaObject.Object is IApplicationObject))
					{
						return stNamePrefix;
					}
					IOnlineApplicationObject2 exportableApp = metaObject.Object as IOnlineApplicationObject2;
					if (exportableApp == null)
					{
						return stNamePrefix;
					}
                    if (this.GenerateAsSeparateApplication)
                    {
                        return exportableApp.ApplicationName + '.' + stNamePrefix;
                    }
                    return exportableApp.ApplicationName;
				}
                return stNamePrefix;
			}
		}

		public string LocalizedDisplayName
		{
			get { return Strings.GetString("SymbolConfig.Object.Name"); }
		}

		/// <summary>
		/// Only creates the signature; it is not added to either selection list.
		/// </summary>
		public ISymbolConfigSignature CreateSignature(string stName, String stLibraryId, Guid gdSignature)
		{
			return new SymbolSignature(stName, stLibraryId, gdSignature);
		}

		/// <summary>
		/// Returns the live list, so changes made by callers change the stored selection directly.
		/// </summary>
		public IList<ISymbolConfigSignature> SelectedSignatures
		{
			get
			{
				return this._selectionSignatures;
			}
		}

		/// <summary>
		/// The copy is a new list holding the same signature objects, so editing a signature
		/// changes the stored one too.
		/// </summary>
		public void CloneSelectedSignatures(out IList<ISymbolConfigSignature> selectionSignaturesClone)
		{
			selectionSignaturesClone = new LList<ISymbolConfigSignature>();
			foreach (ISymbolConfigSignature signature in this._selectionSignatures)
			{
				selectionSignaturesClone.Add(signature);
			}
		}
		
		/// <summary>
		/// Clears first and then copies, so passing SelectedSignatures itself leaves the selection
		/// empty.
		/// </summary>
		public void WriteSelectedSignatures (IList <ISymbolConfigSignature> selectionSignatures)
		{
			this._selectionSignatures.Clear();
			foreach (ISymbolConfigSignature signature in selectionSignatures)
			{
				this._selectionSignatures.Add(signature);
			}
		}

	    // Selection types
		public IList<ISymbolConfigSignature> SelectedTypes
		{
			get
			{
				return this._selectionTypeSignatures;
			}
		}

		/// <summary>
		/// Same as CloneSelectedSignatures, for the type selection.
		/// </summary>
		public void CloneSelectedTypeSignatures(out IList<ISymbolConfigSignature> selectionTypeSignaturesClone)
		{
			selectionTypeSignaturesClone = new LList<ISymbolConfigSignature>();
			foreach (ISymbolConfigSignature signature in this._selectionTypeSignatures)
			{
				selectionTypeSignaturesClone.Add(signature);
			}
		}

		/// <summary>
		/// Same replacement rule as WriteSelectedSignatures; passing SelectedTypes itself empties
		/// it.
		/// </summary>
		public void WriteSelectedTypeSignatures(IList<ISymbolConfigSignature> selectionTypeSignatures)
		{
			this._selectionTypeSignatures.Clear();
			foreach (ISymbolConfigSignature signature in selectionTypeSignatures)
			{
				this._selectionTypeSignatures.Add(signature);
			}
		}
	    
		/// <summary>
		/// Always reports a change.
		/// </summary>
		public bool SignatureChanged()
		{
			return true;
		}

		/// <summary>
		/// Always throws NotSupportedException.
		/// </summary>
		public void DeriveEffectiveState(out ISymbolConfigSignature[] toplevelSigns, out ISymbolConfigSignature[] datatypeSigns)
		{
			throw new NotSupportedException();
		}

        /// <summary>
        /// Lists the visible programs with the variables that attributes allow, using the
        /// attribute-only variable filter without an editor table.
        /// </summary>
        public ISymbolConfigSignature[] GetAvailableTopLevelSignatures(bool bCompile)
        {
            return this.GetAvailableSignatures(bCompile, 
                new SignatureFilterCallback(this.IsValidTopLevelSignature), 
                new VariableFilterCallback(IsVariableWithSymbolicAccessByAttributes));

        }

		/// <summary>
		/// Chooses the variable kind handed to CreateVariable: Function for function-local
		/// variables, Method for static ones, Action for all others.
		/// </summary>
		private Operator DeriveVariableType(IVariable var)
		{
			if (var.HasFlag(VarFlag.FunctionLocal))
			{
				return Operator.Function;
			}
			if (var.HasFlag(VarFlag.StaticVar))
			{
				return Operator.Method;
			}
			return Operator.Action;
		}

        /// <summary>
        /// Lists visible structs and built-in unions with the variables that attributes allow.
        /// </summary>
        public ISymbolConfigSignature[] GetAvailableDatatypeSignatures(bool bCompile)
        {
            return this.GetAvailableSignatures(bCompile, 
                new SignatureFilterCallback(this.IsValidDatatypeSignature), 
                new VariableFilterCallback(IsVariableWithSymbolicAccessByAttributes));
        }
        /// <summary>
        /// An empty or null library id gives an empty array; otherwise the namespace is derived
        /// relative to the parent application.
        /// </summary>
        public string[] CalculateNamespace(string stLibraryId)
        {
            if (string.IsNullOrEmpty(stLibraryId))
            {
                return new String[0];
            }
            NamespaceBuilder nsBuilder = new NamespaceBuilder(this._metaObject.ParentObjectGuid);
            return nsBuilder.GetNamespaceFromLibraryIdAsArray(stLibraryId, true);
        }

		/// <summary>
		/// Should I generate a new application for the symbol configuration?
		/// This is an on the fly flag neither saved nor recursived copied
		/// </summary>
		public bool GenerateAsSeparateApplication
		{
			// Without a device or its target settings, true; in XML-only transfer mode, always
			// false; otherwise the target setting decides, defaulting to true.
			get
			{
				IDeviceObject device = this.FindDeviceObject();
				if (device == null)
				{
					return true;
				}

				IDeviceIdentification devId = device.DeviceIdentification;

				ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);
				if (ts == null)
				{
					return true;
				}
				if (this.TransferXMLOnly)
				{
					return false;
				}
				return ts.GetBoolValue("symbolconfiguration\\generate_as_separate_application", true);
			}
		}

		/// <summary>
		/// Should the target transfer the XML file only, to its filesystem so the runtime may generate the code into the PLC?
		/// This is an on the fly flag neither saved nor recursived copied
		/// </summary>
		public bool TransferXMLOnly
		{
			// False without a device or target settings; otherwise the target setting, defaulting
			// to false.
			get
			{
				IDeviceObject device = this.FindDeviceObject();
				if (device == null)
				{
					return false;
				}

				IDeviceIdentification devId = device.DeviceIdentification;

				ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);
				if (ts == null)
				{
					return false;
				}
				return ts.GetBoolValue("symbolconfiguration\\transfer_xml_only", false);
			}
		}

        /// <summary>
        /// Should the target transfer the XML file to its filesystem so the runtime may generate the code into the PLC?
        /// This is an on the fly flag neither saved nor recursived copied
        /// </summary>
        public bool GenerateAddressInfo
        {
            // True when the target setting asks for address info, otherwise it follows
            // TransferXMLOnly; false without a device or target settings.
            get
            {
                IDeviceObject device = this.FindDeviceObject();
                if (device == null)
                {
                    return false;
                }

                IDeviceIdentification devId = device.DeviceIdentification;

                ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);
                if (ts == null)
                {
                    return false;
                }
                bool result = ts.GetBoolValue("symbolconfiguration\\generate_address_info", false);
                if (!result)
                {
                    return this.TransferXMLOnly;
                }
                return result;
            }
        }

		/// <summary>
		/// Compiles the parent application when it is not up to date, asking the compile context
		/// when it implements ICompileContext10 and the language model manager otherwise.
		/// </summary>
		private void AssureApplicationCompiled()
		{
			// trigger compile
			bool bObjectModified;
			ICompileContext10 comcon = SystemInstances.LanguageModelMgr.GetCompileContext (
				this._metaObject.ParentObjectGuid) as ICompileContext10;
			if (comcon == null)
			{
				if (!SystemInstances.LanguageModelMgr.IsUpToDate (
					this._metaObject.ParentObjectGuid, out bObjectModified))
				{
					SystemInstances.LanguageModelMgr.Compile (this._metaObject.ParentObjectGuid);
				}
			}
			else
			{
				if (!comcon.IsUpToDate(out bObjectModified))
				{
					SystemInstances.LanguageModelMgr.Compile (this._metaObject.ParentObjectGuid);
				}
			}
		}

        #region AvailableSignatures

        /// <summary>
        /// The signatures of the application's compile context that the filter accepts, each with the
        /// variables that the variable filter accepts (the access that the attributes give, Indeterminate
        /// where they give none). With bCompile the application is compiled first where it is not up to date.
        /// </summary>
        private ISymbolConfigSignature[] GetAvailableSignatures(bool bCompile, SignatureFilterCallback signatureFilter, VariableFilterCallback variableFilter)
        {
            if (bCompile)
            {
                this.AssureApplicationCompiled();
            }
            ICompileContext comcon = SystemInstances.LanguageModelMgr.GetCompileContext(this._metaObject.ParentObjectGuid);
            if (comcon == null)
            {
                return new ISymbolConfigSignature[0];
            }
            IScope gscope = comcon.CreateGlobalIScope();
            LList<ISymbolConfigSignature> signatures = new LList<ISymbolConfigSignature>();
            foreach (ISignature sign in comcon.AllSignatures)
            {
                if (!signatureFilter(sign))
                {
                    continue;
                }
                // The application's own signatures have no library (their library path is empty).
                ISymbolConfigSignature symbolSignature = this.CreateSignature(sign.OrgName,
                    string.IsNullOrEmpty(sign.LibraryPath) ? null : sign.LibraryPath, sign.ObjectGuid);
                LList<IVariable> vars = new LList<IVariable>();
                this.GetAllVariables(vars, sign, gscope);
                foreach (IVariable var in vars)
                {
                    SymbolAccess sa;
                    if (!variableFilter(comcon, sign, var, out sa))
                    {
                        continue;
                    }
                    // The maximal access stored for the editor is the attribute access when
                    // attributes give one, otherwise ReadWrite.
                    bool bByAttribute = sa != SymbolAccess.Indeterminate && sa != SymbolAccess.Void;
                    SymbolVariable symbolVariable = (SymbolVariable)symbolSignature.CreateVariable(var.OrgName, var.Type.ToString(), sa,
                        bByAttribute ? sa : SymbolAccess.ReadWrite, this.DeriveVariableType(var));
                    symbolVariable.Comment = var.Comment;
                    symbolVariable.ExportedViaAttribute = bByAttribute;
                    symbolVariable.AttributeAccess = sa;
                    // The type that the variable's type finally names (an alias's structure), by which the editor finds its members.
                    IUserdefType userdefType = var.CompiledType as IUserdefType;
                    ISignature typeSign = userdefType != null ? gscope[userdefType.SignatureId] : null;
                    if (typeSign != null)
                        symbolVariable.FullQualifiedBaseType = string.Join(".", new List<string>(this.CalculateNamespace(typeSign.LibraryPath)) { typeSign.OrgName }.ToArray());
                    symbolSignature.Variables.Add(symbolVariable);
                }
                signatures.Add(symbolSignature);
            }
            return signatures.ToArray();
        }

        /// <summary>
        /// Variant without an editor table, so no type comparison is made and the modified flag is
        /// discarded.
        /// </summary>
        private static bool IsVariableWithSymbolicAccessByAttributes(ICompileContext comcon, ISignature signature, IVariable variable, out SymbolAccess sa)
        {
            bool bObjectModified = false;
            return IsVariableWithSymbolicAccessByAttributes(comcon, signature, variable, null, out sa, ref bObjectModified);
        }
        /// <summary>
        /// Starts from GetVariableSymbolAccess with bAllowVoid, so Indeterminate passes. A
        /// struct-typed variable whose struct carries exactly 'read', 'write' or 'readwrite' is
        /// accepted at once with that access, skipping the checks below, and an unresolvable struct
        /// is rejected. Then None, names containing "__", unimplemented properties, hidden, retain
        /// and property-transition variables are rejected unless marked as SFC variables.
        /// </summary>
        private static bool IsVariableWithSymbolicAccessByAttributes(ICompileContext comcon, ISignature signature, IVariable variable, SymbolConfigSignatureTable allSigns, out SymbolAccess sa, ref bool bObjectModified)
        {
            sa = SymbolConfigObject.GetVariableSymbolAccess(
                signature, variable, true);

            if (variable.CompiledType.Class == TypeClass.Struct)
            {
                IScope gscope = comcon.CreateGlobalIScope();
                ISignature sg = gscope[((IUserdefType)(IUserdefType2)variable.CompiledType).SignatureId];
                if (sg == null)
                {
                    return false;
                }
                string stValue = sg.GetAttributeValue(SymbolConfigObject.ATTRIBUTE_SYMBOL);
                if(stValue == SymbolConfigObject.ATTRIBUTEVALUE_READ)
                {
                    sa = SymbolAccess.ReadAccessOnly;
                    return true;
                }
                else
                {
                    IUserdefType2 userdefType = (IUserdefType2)variable.CompiledType;
                    if (userdefType != null)
                    {
                        ISignature sgUsr = comcon.GetSignatureById(userdefType.SignatureId);
                        if (sgUsr != null)
                        {
                            stValue = sgUsr.GetAttributeValue(SymbolConfigObject.ATTRIBUTE_SYMBOL);
                            if (stValue == SymbolConfigObject.ATTRIBUTEVALUE_WRITE)
                            {
                                sa = SymbolAccess.WriteAccessOnly;
                                return true;
                            }
                            else if (stValue == SymbolConfigObject.ATTRIBUTEVALUE_READWRITE)
                            {
                                sa = SymbolAccess.ReadWrite;
                                return true;
                            }
                        }
                    }
                }
            }

            if (sa == SymbolAccess.None)
            {
                return false;
            }
            if (!variable.HasAttribute("sfc-variable"))
            {
                if (variable.OrgName.Contains("__"))
                {
                    return false;
                }
                
				if (variable.GetFlag (VarFlag.NotImplementedProp))
				{
					return false;
				}
				
                if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE))
                {
                    return false;
                }
                if (variable.HasFlag( VarFlag.Retain))
                {
                    return false;
                }
                if(variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY)
                    && variable.HasAttribute(CompileAttributes.ATTRIBUTE_TRANSITION))
                {
                    return false;
                }
            }



            if(allSigns != null)
            {
                // With a table, a selected variable whose stored type text differs from the
                // compiled type marks the object as modified; acceptance is unaffected.
                ISymbolConfigVariable symVar = allSigns.FindSymbolVariable(signature, variable);
                if (symVar != null && variable.Type.ToString() != symVar.Type)
                {
                    bObjectModified = true;
                }
            }

			return true;
		}
        /// <summary>
        /// Both the attribute check and the editor lookup must pass for the smaller access to be
        /// taken. When only attributes pass, their access is used, which may be Indeterminate and
        /// then excludes the variable; editor selection alone gives None. An accepted input-image
        /// variable is lowered from write or read-write to read-only.
        /// </summary>
        private static bool IsVariableWithSymbolicAccess(ICompileContext comcon, ISignature signature, IVariable variable, SymbolConfigSignatureTable allSigns, out SymbolAccess sa, ref bool bObjectModified)
        {
			if (allSigns == null)
			{
				throw new ArgumentNullException ("allSigns");
			}
			SymbolAccess saAttribute;
			SymbolAccess saEditor;

            bool bIsSymAccAttribute = IsVariableWithSymbolicAccessByAttributes(comcon, signature, variable, allSigns, out saAttribute, ref bObjectModified);
            bool bIsSymAccEditor = IsVariableWithSymbolicAccessByEditor(signature, variable, allSigns, out saEditor, ref bObjectModified);

			if (bIsSymAccAttribute && bIsSymAccEditor != false)
			{
				sa = DeriveMinimalSymbolicAccess (saAttribute, saEditor);
			}
			else
			{
				if (bIsSymAccAttribute)
				{
					sa = saAttribute;
				}
				else
				{
					sa = SymbolAccess.None;
				}
			}

			bool bResult = sa != SymbolAccess.None && sa != SymbolAccess.Indeterminate;
			if (bResult)
			{
				IDirectVariable address = variable.Address as IDirectVariable;
				if (address != null)
				{
					if (address.Location == DirectVariableLocation.InputImage)
					{
						if (sa == SymbolAccess.ReadWrite || sa == SymbolAccess.WriteAccessOnly)
						{
							sa = SymbolAccess.ReadAccessOnly;
						}
					}
				}
			}
			return bResult;
		}

		/// <summary>
		/// Variant for data type members that discards the modified flag.
		/// </summary>
		internal static bool IsDataTypeVariableWithSymbolicAccess(
			ICompileContext comcon, ISignature signature, IVariable variable, SymbolConfigSignatureTable allTypeSigns, out SymbolAccess sa)
		{
            bool bObjectModified = false;
            return IsDataTypeVariableWithSymbolicAccess(comcon, signature, variable, allTypeSigns, out sa, ref bObjectModified);
        }
        /// <summary>
        /// Members of a type absent from the type selection get the attribute access, with Void
        /// read as ReadWrite. A selected type with an unselected member gives None, and otherwise
        /// the smaller of attribute and editor access applies. Null arguments throw.
        /// </summary>
        internal static bool IsDataTypeVariableWithSymbolicAccess(ICompileContext comcon, ISignature signature, IVariable variable, SymbolConfigSignatureTable allTypeSigns, out SymbolAccess sa, ref bool bObjectModified)
        {
			if (signature == null)
			{
				throw new ArgumentNullException("signature");
			}
			if (variable == null)
			{
				throw new ArgumentNullException("variable");
			}
			if (allTypeSigns == null)
			{
				throw new ArgumentNullException("allSigns");
			}

            SymbolAccess saAttribute;
            
            bool bIsSymAccAttribute = IsVariableWithSymbolicAccessByAttributes(comcon, signature, variable, allTypeSigns, out saAttribute, ref bObjectModified);

            if (bIsSymAccAttribute)
            {
                System.Diagnostics.Debug.Assert(
                    saAttribute == SymbolAccess.ReadAccessOnly ||
                    saAttribute == SymbolAccess.ReadWrite ||
                    saAttribute == SymbolAccess.WriteAccessOnly ||
                    saAttribute == SymbolAccess.Void);

                ISymbolConfigSignature stSignature = allTypeSigns.FindSymbolSignature (signature);
                if (stSignature == null)
                {
                    sa = saAttribute == SymbolAccess.Void ? SymbolAccess.ReadWrite : saAttribute;
                    return true;
                }
                ISymbolConfigVariable stVariable = allTypeSigns.FindSymbolVariable(stSignature, variable);
                if (stVariable == null)
                {
                    sa = SymbolAccess.None;
                }
                else
                {
                    sa = DeriveMinimalSymbolicAccess (saAttribute, stVariable.Access);
                }
            }
            else
            {
                sa = SymbolAccess.None;
            }

			return sa != SymbolAccess.None && sa != SymbolAccess.Indeterminate;
        }



        /// <summary>
        /// Looks up the editor's entry for the signature and variable; without either, the access
        /// is Indeterminate and false is returned, and a type text mismatch sets the modified flag.
        /// </summary>
        private static bool IsVariableWithSymbolicAccessByEditor(ISignature signature, IVariable variable, SymbolConfigSignatureTable allSigns, out SymbolAccess saEditor, ref bool bObjectModified)
        {
			Debug.Assert (allSigns != null);
			ISymbolConfigSignature sgn = allSigns.FindSymbolSignature (signature);
			if (sgn == null)
			{
				saEditor = SymbolAccess.Indeterminate;
				return false;
			}
			ISymbolConfigVariable var = allSigns.FindSymbolVariable(sgn, variable);
			if (var == null)
			{
				saEditor = SymbolAccess.Indeterminate;
				return false;
			}
			if (variable.Type.ToString() != var.Type)
			{
                bObjectModified = true;
            }
			saEditor = var.Access;
			return true;
		}

        /// <summary>
        /// Replaces the stored variable of a selected signature with a new one carrying the
        /// compiled type text at the same index, keeping name, access, maximal access and kind. It
        /// returns true when a replacement happened.
        /// </summary>
        public static bool GetChangedSignature(ISignature signature, IVariable variable, SymbolConfigSignatureTable allSigns, IList<ISymbolConfigSignature> selectionSignatures)
        {
            Debug.Assert(allSigns != null);
            ISymbolConfigSignature sgn = allSigns.FindSymbolSignature (signature);
            if (sgn == null)
            {
                return false;
            }
            ISymbolConfigVariable var = allSigns.FindSymbolVariable(sgn, variable);
            if (var == null)
            {
                return false;
            }
            bool bRet = false;

            if (variable.Type.ToString() != var.Type)
            {
                foreach (ISymbolConfigSignature tmp in selectionSignatures)
                {
                    for (int i = 0; i < tmp.Variables.Count; i++)
                    {
                        ISymbolConfigVariable tmpVar = tmp.Variables[i];
                        if ((tmp == sgn) && (var == tmpVar) && (variable.Type.ToString() != var.Type))
                        {
                            ISymbolConfigVariable newVar = tmp.CreateVariable(var.Name, variable.Type.ToString(), var.Access, var.MaximalAccess, var.VariableType);
                            tmp.Variables.RemoveAt(i);
                            tmp.Variables.Insert(i, newVar);
                            bRet = true;
                            break;
                        }
                    }
                }
            }
            return bRet;
        }

		/// <summary>
		/// When both accesses are below Indeterminate in enum order, the smaller enum value wins;
		/// otherwise an Indeterminate attribute access yields the editor's, and any other attribute
		/// access is kept.
		/// </summary>
		private static SymbolAccess DeriveMinimalSymbolicAccess (SymbolAccess saAttributes, SymbolAccess saEditor)
		{
			if ((int)saAttributes < (int)SymbolAccess.Indeterminate &&
				(int)saEditor < (int)SymbolAccess.Indeterminate)
			{
				return (SymbolAccess)Math.Min ((int)saAttributes, (int)saEditor);
			}
			if (saAttributes == SymbolAccess.Indeterminate)
			{
				return saEditor;
			}
			return saAttributes;
		}

        /// <summary>
        /// Internal POUs, names containing "__", the hide attribute and the hidden flag all hide a
        /// signature.
        /// </summary>
        private bool IsHiddenSignature(ISignature signature)
        {
			if (signature.POUType == Operator.Internal)
			{
				return true;
			}
            if (signature.OrgName.Contains("__"))
            {
                return true;
            }
            if (signature.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE))
            {
                return true;
            }
            if (signature.GetFlag(SignatureFlag.Hidden))                
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Only programs and program instances that are not hidden are top-level signatures.
		/// </summary>
		private bool IsValidTopLevelSignature(ISignature signature)
		{
			if (signature.POUType != Operator.Program && signature.POUType != Operator.Program_Instance)
			{
				return false;
			}

            if (this.IsHiddenSignature(signature))
            {
                return false;
            }
			return true;
		}

		/// <summary>
		/// Accepts non-hidden signatures that are not top-level and are either structs or unions
		/// flagged as built-in.
		/// </summary>
		private bool IsValidDatatypeSignature(ISignature signature)
		{
			if (this.IsValidTopLevelSignature(signature))
			{
				return false;
			}

            if (this.IsHiddenSignature(signature))
            {
                return false;
            }

            if (signature.POUType != Operator.Struct && (signature.POUType != Operator.Union || !signature.GetFlag(SignatureFlag.Built_in)))
            {
                return false;
            }
			return true;
		}
        
		/// <summary>
		/// Recurses into the base signature first, so inherited variables precede the signature's
		/// own; a name declared on both levels appears twice.
		/// </summary>
		public void GetAllVariables(
            LList<IVariable> variables,
            ISignature sign,
            IScope scope)
		{
            ISignature baseSign = scope[sign.BaseSignatureId];
            if (baseSign != null)
            {
                this.GetAllVariables(variables, baseSign, scope);
            }
			IVariable [] vars = sign.All;
			foreach (IVariable var in vars)
			{
                variables.Add(var);
			}
		}

        #endregion

        public bool CreateBootProjectWithParent(bool bUserCommand)
        {
            ICompilerVersionManager compVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance (typeof (ICompilerVersionManager).FullName) as ICompilerVersionManager;
            if ( ( (Version)compVersionMgr.CompilerVersionToUse() ) >= new Version (3, 2, 2, 40))
            {
                SystemInstances.LanguageModelMgr.PutLanguageModel(this, true);
            }

            return true;
        }
        public bool OnlineChangePossible
        {
            get {return false;}
        }
        
        /// <summary>
        /// Climbs by stubs until a type implements IDeviceObject and reads that object; null when
        /// the root is passed or any lookup throws.
        /// </summary>
        private IDeviceObject GetContainingDevice()
        {
            try
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(this._metaObject.ProjectHandle, this._metaObject.ParentObjectGuid);
                while (stub != null)
                {
                    if (typeof (IDeviceObject).IsAssignableFrom(stub.ObjectType))
                    {
                        IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
                        return metaObject.Object as PELTELOR.ElreVia.DeviceObject.IDeviceObject;
                    }
                    else
                    {
                        stub = SystemInstances.ObjectMgr.GetMetaObjectStub(stub.ProjectHandle, stub.ParentObjectGuid);
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Adds one NoInit and NoDelete area for the symbol data. A positive max-area-size target
        /// setting limits it when the settings implement IMemorySettings2, and otherwise the area
        /// is created without a limit.
        /// </summary>
        void IMemorySettingsProvider.UpdateMemorySettings(IMemorySettings memorySettings)
        {
            IDeviceObject dev = this.GetContainingDevice();
            ITargetSettings targetSettings = null;
            if(dev != null)
            {
                targetSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(dev.DeviceIdentification);
            }
            int maxAreaSize = -1;

            if (targetSettings != null)
            {
                maxAreaSize = targetSettings.GetIntValue("symbolconfiguration\\max-area-size", -1);
            }
            
            IArea area;
            if(memorySettings is IMemorySettings2 && maxAreaSize > 0)
            {
                area = ((IMemorySettings2)memorySettings).CreateArea(
                    DataSegmentFlags.NoInit |
                    DataSegmentFlags.NoDelete,
                    KindOfArea.NormalArea,
                    0x1000,0,(int)MemoryBierarchie.StructDeclInit, maxAreaSize);
            }
            else
            {
                area = memorySettings.CreateArea(
                    DataSegmentFlags.NoInit |
                    DataSegmentFlags.NoDelete, KindOfArea.NormalArea, 0x1000, 0, (int)MemoryBierarchie.StructDeclInit);
            }
            memorySettings.AddArea(area);
        }

        #endregion

        #region ISymbolConfigObject2 Members

        /// <summary>
        /// Null is rejected; the same path may be added more than once, and then CopyXMLExport
        /// copies to it once per entry.
        /// </summary>
        bool ISymbolConfigObject2.AddAlternateXMLDirectory(string stPath)
        {
            if (stPath == null)
            {
                return false;
            }
            this._alternateXMLPaths.Add(stPath);
            return true;
        }
        /// <summary>
        /// Removes the first matching entry; the result is true even when the path was not in the
        /// list.
        /// </summary>
        bool ISymbolConfigObject2.RemoveAlternateXMLDirectory(string stPath)
        {
            if (stPath == null)
            {
                return false;
            }
            this._alternateXMLPaths.Remove(stPath);
            return true;
        }

        /// <summary>
        /// Returns a snapshot array, so later changes to the list do not affect it.
        /// </summary>
        bool ISymbolConfigObject2.GetAlternateXMLDirectories(out string[] stPaths)
        {
            stPaths = this._alternateXMLPaths.ToArray();
            return true;
        }

        /// <summary>
        /// With bForceGeneration the model is rebuilt first, which also writes the XML file when
        /// exporting is on, and then GenerateXML copies it to stPath.
        /// </summary>
        public void GenerateXML2(string stPath, bool bForceGeneration)
        {
            if (bForceGeneration)  // can be used to copy XML file independent from other OBJ modification
            {
                bool bObjectModified;
                this.AddLanguageModel(out bObjectModified);
            }
                
            ISymbolConfigObject2 xmlSymbols = this as ISymbolConfigObject2;
            if (xmlSymbols != null)
            {
                xmlSymbols.GenerateXML(stPath);
            }
        }

		/// <summary>
		/// Forces exporting on for the run. It compiles a separate application when outdated, puts
		/// the model, and generates code unless the application is up to date and the XML file
		/// already exists. It copies to stPath when given. Any failure is rethrown wrapped, and the
		/// export flag is restored on both paths.
		/// </summary>
		public void GenerateXML(string stPath)
		{
			bool bExpSymbols = this._bExportSymbols;
			this._bExportSymbols = true;
			try
			{
				bool bObjectModified;
				bool bCompiled;
 	            if (this.GenerateAsSeparateApplication)
	            {
					bCompiled = SystemInstances.LanguageModelMgr.IsUpToDate (
						this._metaObject.ParentObjectGuid, out bObjectModified);
					if (!bCompiled)
					{
						if (!SystemInstances.LanguageModelMgr.Compile (
							this._metaObject.ParentObjectGuid))
						{
							throw new Exception ("Compile error occurred");
						}
					}
	            }
				SystemInstances.LanguageModelMgr.PutLanguageModel(this, true);
				IMetaObjectStub appStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
				Guid appGuid = Guid.Empty;
				if (typeof(IApplicationObject).IsAssignableFrom(appStub.ObjectType))
				{
					appGuid = appStub.ObjectGuid;
				}
				
				bCompiled = SystemInstances.LanguageModelMgr.IsUpToDate (
					appGuid, out bObjectModified);
				if (bCompiled)
				{
					IPlcLogicObject plcLogic;
					plcLogic = plcLogic = GetPlcLogicObject();
					if (plcLogic != null)
					{
						string appName = GetAppName();
						string IecName = plcLogic.DeviceName;
						string projPath = SystemInstances.Engine.Projects.PrimaryProject.Path;
						string projDir = Path.GetDirectoryName(projPath);
						string projName = Path.GetFileNameWithoutExtension(projPath);
						// Unlike GetXMLFilename, the separator is always added here before the
						// file name.
						string newFilepath = projDir + "\\" + projName + "." + IecName + "." + appName + ".xml";

						bCompiled = File.Exists(newFilepath);
					}
				}
				if (!bCompiled && !SystemInstances.LanguageModelMgr.GenerateCode(appGuid, false, false))
				{
					throw new Exception("Compile error occurred");
				}

				if (stPath != null && !this.CopyXMLExport(stPath))
				{
					throw new Exception("Error during copying xml file");
				}
			}
			catch (Exception ex)
			{
                this._bExportSymbols = bExpSymbols;
	            throw new Exception("Exception occured during export", ex);
			}
            this._bExportSymbols = bExpSymbols;
		}

        /// <summary>
        /// The parent application's object when it implements IOnlineApplicationObject, otherwise
        /// null; null also when there is no parent guid or the object cannot be read.
        /// </summary>
        public IOnlineApplicationObject ParentOnlineApplicationObject
        {
            get
            {
                if (this.ParentApplicationGuid != Guid.Empty)
                {
                    IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(this._metaObject.ProjectHandle, this._metaObject.ParentObjectGuid);
                    if (metaObject == null)
                    {
                        return null;
                    }
                    return metaObject.Object as IOnlineApplicationObject;
                }
                return null;
            }
        }

        /// <summary>
        /// Null unless the parent application object implements IOnlineApplicationObject5.
        /// </summary>
        public IBootApplicationSettings
            ParentBootApplicationSettings
        {
            get
            {
                IOnlineApplicationObject5 exportableApp = this.ParentOnlineApplicationObject as
                    IOnlineApplicationObject5;

                if (exportableApp == null)
                {
                    return null;
                }
                return exportableApp.BootApplicationSettings;
            }
        }

        /// <summary>
        /// All settings start false; creating the boot application on download is switched on only
        /// when ParentBootAppUpToDate is true and the parent has boot settings.
        /// </summary>
        public IBootApplicationSettings BootApplicationSettings
        {
            get 
            {
                SymbolConfigBootApplicationSettings baS = new SymbolConfigBootApplicationSettings(
                    false, false, false);

                IBootApplicationSettings ibaS =
                    this.ParentBootApplicationSettings;

                if (this.ParentBootAppUpToDate)
                {
                    if (ibaS != null)
                    {
                        baS.CreateBootApplicationOnDownload = true;
                    }
                }
                return baS;
            }
        }

        /// <summary>
        /// False unless the parent application object implements IOnlineApplicationObject5, in
        /// which case its value is passed through.
        /// </summary>
        public bool TargetSupportsBootApplicationOnDownload
        {
            get 
            {
                IOnlineApplicationObject5 exportableApp = this.ParentOnlineApplicationObject as
                    IOnlineApplicationObject5;
                if (exportableApp == null)
                {
                    return false;
                }
                return exportableApp.TargetSupportsBootApplicationOnDownload;
            }
        }

        /// <summary>
        /// Returns CheckFileConsistency's first result (boot project up to date), and false without an
        /// IOnlineApplication8. It logs in temporarily and logs out only if it logged in itself.
        /// </summary>
        public bool ParentBootAppUpToDate
        {
            get
            {
                IOnlineApplication8 app =
                    (
                        SystemInstances.OnlineMgr.GetApplication(
                            this.ParentApplicationGuid)
                    ) as IOnlineApplication8;
                bool inconsistent=false;
                if (app != null)
                {
                    bool appStopped=false;
                    bool tmpIsLoggedIn=false;
                    try
                    {
                        if (!app.IsLoggedIn)
                        {
                            tmpIsLoggedIn = true;
                            ((IOnlineApplication)app).Login(false);
                        }
                        app.CheckFileConsistency(out inconsistent, out appStopped);
                        if (tmpIsLoggedIn && ((IOnlineApplication)app).IsLoggedIn)
                        {
                            ((IOnlineApplication)app).Logout();
                        }

                    }
                    catch
                    {
                        // Any exception leaves the result at its last value, false unless
                        // CheckFileConsistency already set it, after logging out when this call
                        // logged in.
                        if (tmpIsLoggedIn && ((IOnlineApplication)app).IsLoggedIn)
                        {
                            ((IOnlineApplication)app).Logout();
                        }
                    }
                }
                return inconsistent;
            }
        }


        /// <summary>
        /// Throws InvalidOperationException before the meta object is set; otherwise it is the
        /// negation of GenerateAsSeparateApplication.
        /// </summary>
        public bool SymbolConfigWithinApplication
        {
            get
            {
                if (this._metaObject == null)
                {
                    throw new InvalidOperationException("This object does not belong to a metaobject");
                }
                return this.GenerateAsSeparateApplication == false;
            }
        }

        #endregion

        #region ISymbolConfigObject3 Members

        /// <summary>
        /// Derives library namespaces relative to the parent application; AddLanguageModel creates
        /// one per run, lazily in GetNamespace.
        /// </summary>
        public INamespaceDerivation CreateNamespaceDerivation()
        {
            return new NamespaceDerivation (this._metaObject.ParentObjectGuid);
        }

        #endregion

        #region PropertyVariable

        /// <summary>
        /// A property with monitoring 'call' is a property variable, one with 'variable' is not,
        /// and any other or missing monitoring value throws. AddLanguageModel compares the thrown
        /// message with the same resource text to downgrade it to a warning.
        /// </summary>
        public static bool IsPropertyVariable(IVariable variable)
        {
            string stMonitoring =
                variable.GetAttributeValue(CompileAttributes.ATTRIBUTE_MONITORING);
            if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
            {
                if (stMonitoring != null && stMonitoring == CompileAttributes.ATTRIBUTEVALUE_CALL)
                {
                    return true;
                }
                else if (stMonitoring != null && stMonitoring == CompileAttributes.ATTRIBUTEVALUE_VARIABLE)
                {
                    return false;
                }
                else
                {
                    string stMessage = string.Format(
                Strings.GetString("SymbolConfig.Error.NoPopertyAttributes"));
                    throw new Exception(stMessage);
                }

            }
            return false;
        }

        /// <summary>
        /// Persisted flag, default false, stored from storage version 3.5.3.0.
        /// </summary>
        public bool ExportCommentsInXML
        {
            get
            {
                return this._bExportSymbolComments;
            }
            set
            {
                this._bExportSymbolComments = value;
            }
        }

        #endregion

        #region fields implementation
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GVLGuid")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private Guid _guidGVL = System.Guid.NewGuid();

        /// <summary>
        /// Persisted id of the __Symbols_InitCode program.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("POUGuid")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private Guid _guidPOU = System.Guid.NewGuid();
        
        /// <summary>
        /// Both selections are persisted and deep-copied on duplication; BeforeSerialize and
        /// AfterDeserialize route their library ids through _LibraryIds.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization ("SelectionSigns")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private LList<ISymbolConfigSignature> _selectionSignatures = new LList<ISymbolConfigSignature>();

        [StorageVersion ("3.3.0.0")]
        [DefaultSerialization ("SelectionTypeSigns")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private LList<ISymbolConfigSignature> _selectionTypeSignatures = new LList<ISymbolConfigSignature>();
		
		[StorageVersion("3.3.1.11")]
		[DefaultSerialization("ChangePouGuid")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private Guid _guidChangeDetectPou = System.Guid.NewGuid();

        /// <summary>
        /// Not persisted; every new or loaded instance starts with exporting on.
        /// </summary>
        private bool _bExportSymbols = true;
        private Guid _fatherDataId = Guid.Empty;
        private Version _libVersion=new Version ("3.2.2.0");
        private LList<string> _lstErrorMessages = new LList<string>();
        private LList<string> _alternateXMLPaths = new LList<string>();

        /// <summary>
        /// Running checksum that AddLanguageModel resets and fills with signature CRCs and exported
        /// variable lines, then writes as SymbolconfigCrc.
        /// </summary>
        private Crc32 _crc32Symbols = new Crc32();

        #endregion

		#region fields via attributes

		[StorageVersion("3.5.3.0")]
		[DefaultSerialization("ExportSymbolComments")]
		[StorageDefaultValue(false)]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private bool _bExportSymbolComments=false;
		
		/// <summary>
		/// Set through MetaObject; every project-tree walk, file name and guid in this class starts
		/// from it.
		/// </summary>
		private IMetaObject _metaObject=null;
		#endregion fields via attributes
    }
}
