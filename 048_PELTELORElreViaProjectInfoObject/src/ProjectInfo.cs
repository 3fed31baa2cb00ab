/*
 * Keeps a project-wide table of named properties and, on request, turns it into seven generated
 * Structured Text functions that return the company, the title, the version, and keyed text,
 * number, boolean and version values. Setting GeneratePropertyAccessorFunctions to true builds
 * declaration and body text from the table and creates or updates one POU per function inside one
 * undo compound action, keeping each POU's GUID in a field. Setting it to false removes those
 * POUs, and also removes their folder once it is empty. Static handlers, registered in the static
 * constructor, listen to the object manager. They cancel removal of the info object, and removal,
 * renaming or modification of the generated POUs, except that removal and modification go through
 * while the shared static flag marks a change made by this class itself. A separate protector
 * class applies the same modification check for editors.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Collections;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ImplementationObject;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.ProjectInfoObject
{
	/// <summary>
	/// Stores the project information as a key/value table together with the object GUIDs of the
	/// accessor functions generated from it.
	/// </summary>
	[TypeGuid("{085AFE48-C5D8-4ea5-AB0D-B35701FA6009}")]
	[StorageVersion("3.3.0.0")]
	public class ProjectInfoObject : GenericObject2, IProjectInfoObject2, IProjectInfoObject, IObject, IGenericObject, IHasLocalizedDisplayName
    {
        #region Base

        /// <summary>
        /// Assigned through the MetaObject property; RegeneratePropertyAccessorFunction and
        /// RemovePropertyAccessorFunction read its ProjectHandle, so it must be set before either
        /// runs.
        /// </summary>
        private IMetaObject _metaObject = null;

		[DefaultSerialization("Properties")]
		[DefaultDuplication(DuplicationMethod.Deep)]
        [StorageVersion("3.3.0.0")]
        private Hashtable _properties = new Hashtable();

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GetCompanyGUID")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private Guid _getCompanyGuid = Guid.Empty;
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GetTitleGUID")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private Guid _getTitleGuid = Guid.Empty;
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GetVersionGUID")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private Guid _getVersionGuid = Guid.Empty;
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GetTextPropertyGUID")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private Guid _getTextPropertyGuid = Guid.Empty;
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GetNumberPropertyGUID")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private Guid _getNumberPropertyGuid = Guid.Empty;
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GetBooleanPropertyGUID")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private Guid _getBooleanPropertyGuid = Guid.Empty;
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("GetVersionPropertyGUID")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private Guid _getVersionPropertyGuid = Guid.Empty;

        /// <summary>
        /// Sorted snapshot of the table keys, built lazily by Keys; null means stale, and PutValue
        /// and RemoveValue set it back to null.
        /// </summary>
        private string[] _cachedKeys = null;

        /// <summary>
        /// Static, so shared by every instance and every project: while true, the event handlers
        /// let removal and modification of accessor POUs through, which is how this class changes
        /// its own generated functions.
        /// </summary>
        private static bool s_bDuringImplicitModification = false;

        /// <summary>
        /// Per-project-handle cache of the project info object's GUID, filled by
        /// GetProjectInfoObject; entries are added only when an object is found.
        /// </summary>
        private static Dictionary<int, Guid> s_projectInfoObjects = new Dictionary<int, Guid>();

        public bool ContainsValue(string stKey)
        {
            // Tests for the key, not a value, so a key stored with a null value still returns
            // true.
            return _properties.ContainsKey(stKey);
        }

        public object GetValue(string stKey)
        {
            // The Hashtable indexer yields null for a missing key, so a missing key looks the same
            // as one stored with null; the generators rely on this to skip absent entries.
            return _properties[stKey];
        }

        public void PutValue(string stKey, object value)
        {
            _properties[stKey] = value;
            // Clearing the cache makes Keys pick up a new key; without it, the generated bodies
            // would leave out the new entry.
            _cachedKeys = null;
        }

        public string[] Keys
        {
            get
            {
                // Rebuilds only after invalidation, and returns the same array instance until the
                // next PutValue or RemoveValue; its order decides the order of the IF/ELSIF
                // branches in the generated functions.
                if (_cachedKeys == null)
                {
                    _cachedKeys = new string[_properties.Count];
                    _properties.Keys.CopyTo(_cachedKeys, 0);
                    Array.Sort(_cachedKeys);
                }
                return _cachedKeys;
            }
        }

	    public void RemoveValue(string stKey)
        {
            // Removing an absent key changes nothing in the Hashtable, yet the cache is still
            // cleared.
            _properties.Remove(stKey);
            _cachedKeys = null;
        }

	    public bool GeneratePropertyAccessorFunctions
        {
            get
            {
                // Only the title accessor GUID is checked, so this reads true whenever GetTitle
                // has a GUID, whatever the other six fields hold.
                return _getTitleGuid != Guid.Empty;
            }
            set
            {
                // Both branches run inside one undo compound action on the primary project, so
                // creating or removing all functions is undone as one step; the finally block ends
                // the action even when a branch throws.
                try
                {
                    SystemInstances.ObjectMgr.GetUndoManager(
                        SystemInstances.Engine.Projects.PrimaryProject.Handle).BeginCompoundAction(string.Empty);
                    if (value)
                    {
                        RegeneratePropertyAccessorFunctions();
                    }
                    else
                    {
                        RemovePropertyAccessorFunctions();
                    }
                }
                finally
                {
                    SystemInstances.ObjectMgr.GetUndoManager(
                        SystemInstances.Engine.Projects.PrimaryProject.Handle).EndCompoundAction();
                }
            }
        }

        private void RegeneratePropertyAccessorFunctions()
        {
            string stPrimaryProject = SystemInstances.Engine.Projects.PrimaryProject.Path;
            string stPrimaryProjectName = Path.GetFileNameWithoutExtension(stPrimaryProject);
            // Stores the primary project's file name without extension under the key Project
            // before any body is built; being a string, it gets its own GetTextProperty branch,
            // e.g. a project file Plant.xyz yields Project = Plant.
            PutValue("Project", Path.GetFileNameWithoutExtension(SystemInstances.Engine.Projects.PrimaryProject.Path));

            // Collects only the first failure, so each of the seven functions is still attempted;
            // the body texts are built as arguments before each call, so an exception while
            // building one leaves this method directly.
            Exception exception = null;
            RegeneratePropertyAccessorFunction(ref _getCompanyGuid, "GetCompany", GetCompanyDecl(), GetCompanyImpl(),
                ref exception);
            RegeneratePropertyAccessorFunction(ref _getTitleGuid, "GetTitle", GetTitleDecl(), GetTitleImpl(), ref exception);
            RegeneratePropertyAccessorFunction(ref _getVersionGuid, "GetVersion", GetVersionDecl(), GetVersionImpl(),
                ref exception);
            RegeneratePropertyAccessorFunction(ref _getTextPropertyGuid, "GetTextProperty", GetTextPropertyDecl(),
                GetTextPropertyImpl(), ref exception);
            RegeneratePropertyAccessorFunction(ref _getNumberPropertyGuid, "GetNumberProperty", GetNumberPropertyDecl(),
                GetNumberPropertyImpl(), ref exception);
            RegeneratePropertyAccessorFunction(ref _getBooleanPropertyGuid, "GetBooleanProperty", GetBooleanPropertyDecl(),
                GetBooleanPropertyImpl(), ref exception);
            RegeneratePropertyAccessorFunction(ref _getVersionPropertyGuid, "GetVersionProperty", GetVersionPropertyDecl(),
                GetVersionPropertyImpl(), ref exception);

            // Rethrows the first collected failure after all functions were processed; functions
            // that succeeded stay created or updated within the caller's compound action.
            if (exception != null)
            {
                throw exception;
            }
        }

	    public bool IsPropertyAccessor(Guid guid)
        {
            // Unset GUID fields are Guid.Empty, so an empty argument would otherwise match them
            // and report an accessor.
            if (guid == Guid.Empty)
            {
                return false;
            }
            if (_getCompanyGuid == guid
                || _getTitleGuid == guid
                || _getVersionGuid == guid
                || _getTextPropertyGuid == guid
                || _getNumberPropertyGuid == guid
                || _getBooleanPropertyGuid == guid
                || _getVersionPropertyGuid == guid)
            {
                return true;
            }
            return false;
        }

        private void RegeneratePropertyAccessorFunction(
            ref Guid guid,
            string stName,
            string stDecl,
            string stImpl,
            ref Exception exception)
        {
            // Saves the current flag so that the finally block restores the earlier value rather
            // than forcing false.
            bool bOldDuringImplicitModification = s_bDuringImplicitModification;
            IMetaObject mo = null;
            // The handle comes from this object's meta object, so the functions are created in the
            // project that owns this info object.
            int nProjectHandle = MetaObject.ProjectHandle;

            try
            {
                s_bDuringImplicitModification = true;
                // Taken whenever the stored GUID names no existing object, such as after the POU
                // was deleted; a fresh GUID then replaces the stored one through the ref
                // parameter.
                if (!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guid))
                {
                    // Add function
                    guid = Guid.NewGuid();
                    IPOUObject pouFunction =
                        (IPOUObject)ComponentManager.Singleton.CreateInstance(GUID_POUOBJECT);
                    ISTImplementationObject implementationFunction =
                        (ISTImplementationObject)ComponentManager.Singleton.CreateInstance(GUID_STIMPLEMENTATIONOBJECT);
                    // The POU's interface serves as the declaration part and receives the FUNCTION
                    // and VAR_INPUT text, while the ST implementation object receives the body.
                    ITextVarDeclObject varDeclFunction = (ITextVarDeclObject)pouFunction.Interface;
                    pouFunction.Implementation = (IImplementationObject)implementationFunction;
                    varDeclFunction.TextDocument.Text = stDecl;
                    implementationFunction.TextDocument.Text = stImpl;
                    // With the newer object manager interface, the function goes under a shared
                    // folder node, created on first use and named with LocalizedDisplayName;
                    // otherwise it is added at the top level with an empty parent GUID.
                    if (SystemInstances.ObjectMgr is IObjectManager8)
                    {
                        IProjectStructure projectStructure =
                            ((IObjectManager8)SystemInstances.ObjectMgr).GetProjectStructure(nProjectHandle);
                        IPSNode folder = projectStructure.FindNode(GUID_FOLDEROBJECT, false);
                        if (folder == null)
                        {
                            IFolderObject folderObject
                                = (IFolderObject)ComponentManager.Singleton.CreateInstance(GUID_FOLDEROBJECTTYPE);
                            folder = projectStructure.AddNode(
                                GUID_FOLDEROBJECT,
                                folderObject,
                                LocalizedDisplayName);
                        }
                        folder.AddNode(guid, pouFunction, stName, -1);
                    }
                    else
                    {
                        SystemInstances.ObjectMgr.AddObject(nProjectHandle, Guid.Empty, guid, pouFunction, stName, -1);
                    }
                    // The newly added object is reopened for modification to attach a build
                    // property with EnableSystemCall set; the finally block commits it through
                    // SetObject.
                    mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guid);
                    IBuildProperty bp =
                        (IBuildProperty) ComponentManager.Singleton.CreateInstance(GUID_BUILDPROPERTIES);
                    bp.EnableSystemCall = true;
                    mo.AddProperty(bp);
                }
                else
                {
                    // Existing functions are opened for reading first and reopened for
                    // modification only when the stored text differs, so an unchanged table leaves
                    // the POU unmodified.
                    mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid);

                    // Check whether update is necessary
                    IPOUObject pouFunction = mo.Object as IPOUObject;
                    ITextVarDeclObject varDecl = pouFunction != null ? pouFunction.Interface as ITextVarDeclObject : null;
                    ISTImplementationObject impl = pouFunction != null
                                                       ? pouFunction.Implementation as ISTImplementationObject
                                                       : null;
                    if (varDecl != null && impl != null)
                    {
                        if (varDecl.TextDocument.Text != stDecl || impl.TextDocument.Text != stImpl)
                        {
                            // Writes go through the copy fetched for modification, so the
                            // interface and implementation are looked up again on it before the
                            // texts are replaced.
                            mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guid);
                            pouFunction = mo.Object as IPOUObject;
                            varDecl = pouFunction != null ? pouFunction.Interface as ITextVarDeclObject : null;
                            impl = pouFunction != null ? pouFunction.Implementation as ISTImplementationObject : null;
                            varDecl.TextDocument.Text = stDecl;
                            impl.TextDocument.Text = stImpl;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Keeps only the first exception; later ones are dropped, so the caller rethrows a
                // single failure after all functions have been tried.
                if (exception == null)
                {
                    exception = exc;
                }
            }
            finally
            {
                // Commits only objects opened for modification, even when an exception came after
                // the fetch, and restores the flag so the handlers go back to blocking other
                // changes.
                if (mo != null && mo.IsToModify)
                {
                    SystemInstances.ObjectMgr.SetObject(mo, true, null);
                }
                s_bDuringImplicitModification = bOldDuringImplicitModification;
            }
        }

        private string GetCompanyDecl()
        {
            // Title, company and version accessors take no input; the keyed accessors pass true to
            // add the stKey parameter.
            return GetDecl("GetCompany", "WSTRING", false);
        }

        private string GetTitleDecl()
        {
            return GetDecl("GetTitle", "WSTRING", false);
        }

        private string GetVersionDecl()
        {
            // VERSION is the return type whose uiMajor, uiMinor, uiServicePack and uiPatch members
            // the version bodies assign.
            return GetDecl("GetVersion", "VERSION", false);
        }

        private string GetTextPropertyDecl()
        {
            return GetDecl("GetTextProperty", "WSTRING", true);
        }

        private string GetNumberPropertyDecl()
        {
            return GetDecl("GetNumberProperty", "DINT", true);
        }

        private string GetBooleanPropertyDecl()
        {
            return GetDecl("GetBooleanProperty", "BOOL", true);
        }

        private string GetVersionPropertyDecl()
        {
            return GetDecl("GetVersionProperty", "VERSION", true);
        }

        private string GetDecl(string stName, string stType, bool bKeyParam)
        {
            // Doubled braces in the format string produce literal braces, so this yields one line
            // of the form {attribute 'flag name' := 'number'} followed by a newline.
            string stSignatureAttribute = string.Format(
                "{{attribute '{0}' := '{1}'}}\n",
                CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG,
                1073741824L);
            StringBuilder stringBuilder = new StringBuilder();
            // For GetNumberProperty the result is the generated-code comment, the two attribute
            // lines, FUNCTION GetNumberProperty : DINT, VAR_INPUT, a tab followed by stKey:
            // WSTRING;, and END_VAR; without a key, the VAR_INPUT block holds only a tab.
            stringBuilder.AppendFormat(
                "// This function has been automatically generated from the project information.\n" +
                "{0}{{attribute 'register_in_runtime'}}\n" +
                "FUNCTION {1} : {2}\n" +
                "VAR_INPUT\n" +
                "\t{3}\n" +
                "END_VAR",
                stSignatureAttribute,
                stName,
                stType,
                bKeyParam ? "stKey: WSTRING;" : string.Empty);
            return stringBuilder.ToString();
        }

        private string GetCompanyImpl()
        {
            // A missing key or a non-string value counts as empty, so the function then returns an
            // empty WSTRING; with Company set to Demo the body is GetCompany := "Demo";.
            string stCompany = GetValue("Company") as string;
            if (stCompany == null)
            {
                stCompany = string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat(
                "GetCompany := \"{0}\";\n",
                EscapeWString(stCompany));
            return stringBuilder.ToString();
        }

        private string GetTitleImpl()
        {
            // Same pattern as the company body, using the Title key.
            string stTitle = GetValue("Title") as string;
            if (stTitle == null)
            {
                stTitle = string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat(
                "GetTitle := \"{0}\";\n",
                EscapeWString(stTitle));
            return stringBuilder.ToString();
        }

        private string GetVersionImpl()
        {
            StringBuilder stringBuilder = new StringBuilder();
            IVersion version = GetValue("Version") as IVersion;
            if (version != null)
            {
                stringBuilder.AppendFormat(
                    "GetVersion.uiMajor := {0};\n",
                    version.Major.ToString(CultureInfo.InvariantCulture));
                stringBuilder.AppendFormat(
                    "GetVersion.uiMinor := {0};\n",
                    version.Minor.ToString(CultureInfo.InvariantCulture));
                stringBuilder.AppendFormat(
                    "GetVersion.uiServicePack := {0};\n",
                    version.Build.ToString(CultureInfo.InvariantCulture));
                stringBuilder.AppendFormat(
                    "GetVersion.uiPatch := {0};\n",
                    version.Revision.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                stringBuilder.Append("GetVersion.uiMajor := 0;\n");
                stringBuilder.Append("GetVersion.uiMinor := 0;\n");
                stringBuilder.Append("GetVersion.uiServicePack := 0;\n");
                stringBuilder.Append("GetVersion.uiPatch := 0;\n");
            }
            return stringBuilder.ToString();
        }

        private string GetTextPropertyImpl()
        {
            // Keys is sorted, so branches follow key order; e.g. Project = Plant and Title = Demo
            // produce IF stKey = "Project" THEN, then ELSIF stKey = "Title" THEN, each assigning
            // its escaped value.
            string[] astKeys = Keys;
            Debug.Assert(astKeys != null);

            StringBuilder stringBuilder = new StringBuilder();
            bool bRecognizedFirst = false;
            foreach (string stKey in astKeys)
            {
                // Only string values produce a branch; numbers, bools and versions are left to
                // their own accessors.
                string stValue = GetValue(stKey) as string;
                if (stValue == null)
                {
                    continue;
                }
                stringBuilder.AppendFormat(
                    "{0} stKey = \"{1}\" THEN\n",
                    bRecognizedFirst ? "ELSIF" : "IF",
                    EscapeWString(stKey));
                stringBuilder.AppendFormat(
                    "	GetTextProperty := \"{0}\";\n",
                    EscapeWString(stValue));
                bRecognizedFirst = true;
            }
            // With at least one branch, the empty-string default goes under ELSE, indented by the
            // tab appended here, and END_IF closes the chain; with none, the body is just the
            // default assignment, so the function still assigns its result.
            if (bRecognizedFirst)
            {
                stringBuilder.Append("ELSE\n	");
            }
            stringBuilder.Append("GetTextProperty := \"\";\n");
            if (bRecognizedFirst)
            {
                stringBuilder.Append("END_IF\n");
            }
            return stringBuilder.ToString();
        }

        private string GetNumberPropertyImpl()
        {
            string[] astKeys = Keys;
            Debug.Assert(astKeys != null);

            StringBuilder stringBuilder = new StringBuilder();
            bool bRecognizedFirst = false;
            foreach (string stKey in astKeys)
            {
                int nValue;
                object oValue = GetValue(stKey);
                if (oValue == null)
                {
                    continue;
                }
                // Decimals are rounded with Math.Round's default round-half-to-even rule before
                // the cast, e.g. 2.5 becomes 2 and 3.5 becomes 4; a decimal outside the int range
                // makes the cast throw OverflowException before the number, boolean and
                // version-property functions are regenerated.
                if (oValue is decimal)
                {
                    nValue = (int)Math.Round((decimal)oValue);
                }
                else if (oValue is int)
                {
                    nValue = (int)oValue;
                }
                else
                {
                    // Any other value type, such as strings or bools, is skipped and gets no
                    // numeric branch.
                    continue;
                }
                stringBuilder.AppendFormat(
                    "{0} stKey = \"{1}\" THEN\n",
                    bRecognizedFirst ? "ELSIF" : "IF",
                    EscapeWString(stKey));
                stringBuilder.AppendFormat(
                    "	GetNumberProperty := {0};\n",
                    nValue.ToString(CultureInfo.InvariantCulture));
                bRecognizedFirst = true;
            }
            if (bRecognizedFirst)
            {
                stringBuilder.Append("ELSE\n	");
            }
            stringBuilder.Append("GetNumberProperty := 0;\n");
            if (bRecognizedFirst)
            {
                stringBuilder.Append("END_IF\n");
            }
            return stringBuilder.ToString();
        }

        private string GetBooleanPropertyImpl()
        {
            string[] astKeys = Keys;
            Debug.Assert(astKeys != null);

            StringBuilder stringBuilder = new StringBuilder();
            bool bRecognizedFirst = false;
            foreach (string stKey in astKeys)
            {
                object oValue = GetValue(stKey);
                // Only boxed bool values are used, and they are written as the ST literals TRUE
                // and FALSE.
                if (oValue == null || !(oValue is bool))
                {
                    continue;
                }
                stringBuilder.AppendFormat(
                    "{0} stKey = \"{1}\" THEN\n",
                    bRecognizedFirst ? "ELSIF" : "IF",
                    EscapeWString(stKey));
                stringBuilder.AppendFormat(
                    "	GetBooleanProperty := {0};\n",
                    (bool)oValue ? "TRUE" : "FALSE");
                bRecognizedFirst = true;
            }
            if (bRecognizedFirst)
            {
                stringBuilder.Append("ELSE\n	");
            }
            // Same default, ELSE and END_IF layout as the text and number bodies, returning FALSE
            // for keys that have no branch.
            stringBuilder.Append("GetBooleanProperty := FALSE;\n");
            if (bRecognizedFirst)
            {
                stringBuilder.Append("END_IF");
            }
            return stringBuilder.ToString();
        }

        private string GetVersionPropertyImpl()
        {
            string[] astKeys = Keys;
            Debug.Assert(astKeys != null);

            StringBuilder stringBuilder = new StringBuilder();
            bool bRecognizedFirst = false;
            foreach (string stKey in astKeys)
            {
                // Each IVersion value produces a branch that sets all four members of the VERSION
                // result.
                IVersion version = GetValue(stKey) as IVersion;
                if (version == null)
                {
                    continue;
                }
                stringBuilder.AppendFormat(
                    "{0} stKey = \"{1}\" THEN\n",
                    bRecognizedFirst ? "ELSIF" : "IF",
                    EscapeWString(stKey));
                stringBuilder.AppendFormat(
                    "	GetVersionProperty.uiMajor := {0};\n",
                    version.Major.ToString(CultureInfo.InvariantCulture));
                stringBuilder.AppendFormat(
                    "	GetVersionProperty.uiMinor := {0};\n",
                    version.Minor.ToString(CultureInfo.InvariantCulture));
                stringBuilder.AppendFormat(
                    "	GetVersionProperty.uiServicePack := {0};\n",
                    version.Build.ToString(CultureInfo.InvariantCulture));
                stringBuilder.AppendFormat(
                    "	GetVersionProperty.uiPatch := {0};\n",
                    version.Revision.ToString(CultureInfo.InvariantCulture));
                bRecognizedFirst = true;
            }
            // Keys without a branch get all four members zeroed under ELSE; when no versions are
            // stored, the four zero assignments are the whole body.
            if (bRecognizedFirst)
            {
                stringBuilder.Append("ELSE\n");
                stringBuilder.Append("	GetVersionProperty.uiMajor := 0;\n");
                stringBuilder.Append("	GetVersionProperty.uiMinor := 0;\n");
                stringBuilder.Append("	GetVersionProperty.uiServicePack := 0;\n");
                stringBuilder.Append("	GetVersionProperty.uiPatch := 0;\n");
                stringBuilder.Append("END_IF");
            }
            else
            {
                stringBuilder.Append("	GetVersionProperty.uiMajor := 0;\n");
                stringBuilder.Append("	GetVersionProperty.uiMinor := 0;\n");
                stringBuilder.Append("	GetVersionProperty.uiServicePack := 0;\n");
                stringBuilder.Append("	GetVersionProperty.uiPatch := 0;\n");
            }
            return stringBuilder.ToString();
        }

        private void RemovePropertyAccessorFunctions()
        {
            // All seven removals are attempted before the first failure is rethrown, and the
            // folder cleanup below runs only when every removal succeeded.
            Exception exception = null;
            RemovePropertyAccessorFunction(ref _getCompanyGuid, ref exception);
            RemovePropertyAccessorFunction(ref _getTitleGuid, ref exception);
            RemovePropertyAccessorFunction(ref _getVersionGuid, ref exception);
            RemovePropertyAccessorFunction(ref _getTextPropertyGuid, ref exception);
            RemovePropertyAccessorFunction(ref _getNumberPropertyGuid, ref exception);
            RemovePropertyAccessorFunction(ref _getBooleanPropertyGuid, ref exception);
            RemovePropertyAccessorFunction(ref _getVersionPropertyGuid, ref exception);
            if (exception != null)
            {
                throw exception;
            }
            // The shared folder is removed only when it exists and has no child nodes left, so
            // anything else placed in it keeps it.
            if (SystemInstances.ObjectMgr is IObjectManager8)
            {
                IProjectStructure projectStructure = ((IObjectManager8)SystemInstances.ObjectMgr).GetProjectStructure(
                    SystemInstances.Engine.Projects.PrimaryProject.Handle);
                IPSNode folder = projectStructure.FindNode(GUID_FOLDEROBJECT, false);
                if (folder != null)
                {
                    IPSNode[] nodes = folder.GetNodes();
                    if (nodes != null && nodes.Length == 0)
                    {
                        projectStructure.RemoveNodes(new IPSNode[] { folder });
                    }
                }
            }
        }

        private void RemovePropertyAccessorFunction(ref Guid guid, ref Exception exception)
        {
            try
            {
                // Lets OnObjectRemoving pass the deletion; without it, the handler would cancel
                // removing the accessor POU.
                s_bDuringImplicitModification = true;
                int nProjectHandle = MetaObject.ProjectHandle;
                // A GUID that names no existing object is kept; only a successful removal resets
                // the field to Guid.Empty, and once the title field is empty,
                // GeneratePropertyAccessorFunctions reads false.
                if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guid))
                {
                    SystemInstances.ObjectMgr.RemoveObject(nProjectHandle, guid);
                    guid = Guid.Empty;
                }
            }
            catch (Exception exc)
            {
                if (exception == null)
                {
                    exception = exc;
                }
            }
            finally
            {
                s_bDuringImplicitModification = false;
            }
        }

        #endregion

		#region IObject Members		
		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			// The parent test comes first, so an object with both a parent and children yields -1.
			if (parentObject != null)
				return -1;//root only
			if (childObjects != null && childObjects.Length > 0)
				return 1;//sub should not be allowed
			return 0;

		}

		public bool CanRename 
		{ 
			get
			{
				return false;
			}
		}

		public bool AcceptsChildObject(Type childObjectType)
		{
			return false;
		}

		public Guid Namespace
		{
			get
			{
				return Guid.Empty;
			}
		}

		public void HandleRenamed()
		{
		}

		public string GetPositionText(long nPosition)
		{
			return null;
		}


        public IMetaObject MetaObject
        {
			get{return _metaObject;}
			set{_metaObject = value;}
		}

        public bool CheckName(string stName)
        {
            return false;
        }

        public IEmbeddedObject[] EmbeddedObjects
        {
            get { return null; }
        }

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get { return null; }
        }
        #endregion

        #region IGenericObjectEditor Members

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return null;
        }

        #endregion

        #region IObjectParent Members

        public bool AcceptsParentObject(IObject parentObject)
        {
            // Only a null parent is accepted, in line with CheckRelationships returning -1 for any
            // parent.
            return parentObject == null;
        }

        #endregion

        #region Events of IObjectManager

        /// <summary>
        /// Cancels removal of every project info object, even during implicit modification, and
        /// cancels removal of accessor POUs unless the static flag shows this class is removing
        /// them itself.
        /// </summary>
        private static void OnObjectRemoving(object sender, ObjectCancelEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // The stub's ObjectType drives both checks; the assertion expects the object still to
            // exist when this event fires.
            IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            Debug.Assert(metaObject != null);

            // Project info object itself
            if (typeof(ProjectInfoObject).IsAssignableFrom(metaObject.ObjectType))
            {
                e.Cancel(new CannotRemoveProjectInfoObjectException());
            }

            // POU (access to property functions)
            if (!typeof(IPOUObject).IsAssignableFrom(metaObject.ObjectType))
            {
                return;
            }

            // The flag is tested first, so internal removals skip the lookup of the info object.
            if (!s_bDuringImplicitModification && IsPropertyAccessorFunction(e.ProjectHandle, e.ObjectGuid))
            {
                e.Cancel(new CannotRemovePropertyAccessorFunctionException());
            }
        }

        /// <summary>
        /// Renaming an accessor POU is always cancelled; unlike removal and modification, there is
        /// no exception for implicit changes, so the function names stay fixed.
        /// </summary>
        private static void OnObjectRenaming(object sender, ObjectRenamingEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (IsPropertyAccessorFunction(e.ProjectHandle, e.ObjectGuid))
            {
                e.Cancel(new CannotRenamePropertyAccessorFunctionException());
            }
        }

        private static void OnObjectModificationRequested(object sender, ObjectCancelEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // Checked before any lookup, so the modifications made by
            // RegeneratePropertyAccessorFunction go through.
            if (s_bDuringImplicitModification)
            {
                return;
            }
            IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (!typeof(IPOUObject).IsAssignableFrom(metaObject.ObjectType))
            {
                return;
            }
            // Generateable object types pass, so the cancel below applies only to other POUs whose
            // GUID matches an accessor field.
            if (typeof(IGenerateableObject).IsAssignableFrom(metaObject.ObjectType))
            {
                return; // During code generation
            }
            if (IsPropertyAccessorFunction(e.ProjectHandle, e.ObjectGuid))
            {
                e.Cancel(new CannotModifyPropertyAccessorFunctionException());
            }
        }

        /// <summary>
        /// Finds the project's info object, reads it and compares the GUID with all seven accessor
        /// fields; a missing or unreadable info object means no POU is treated as an accessor; the
        /// protector class below uses this as well.
        /// </summary>
        internal static bool IsPropertyAccessorFunction(int nProjectHandle, Guid objectGuid)
        {
            Guid projectInfoObjectGuid = GetProjectInfoObject(nProjectHandle);
            if (projectInfoObjectGuid == Guid.Empty
                || !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, projectInfoObjectGuid))
            {
                return false;
            }

            ProjectInfoObject projectInfoObject =
                SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, projectInfoObjectGuid).Object as ProjectInfoObject;
            if (projectInfoObject == null)
            {
                return false;
            }
            return objectGuid == projectInfoObject._getBooleanPropertyGuid
				|| objectGuid == projectInfoObject._getCompanyGuid
                || objectGuid == projectInfoObject._getNumberPropertyGuid
                || objectGuid == projectInfoObject._getTextPropertyGuid
                || objectGuid == projectInfoObject._getTitleGuid
                || objectGuid == projectInfoObject._getVersionGuid
                || objectGuid == projectInfoObject._getVersionPropertyGuid;
        }

        /// <summary>
        /// The first call per project scans all objects for a ProjectInfoObject type and caches its
        /// GUID; a project without one is not cached, so later calls scan again, and the caller
        /// checks that a cached GUID still exists.
        /// </summary>
        private static Guid GetProjectInfoObject(int nProjectHandle)
        {
            if (s_projectInfoObjects.ContainsKey(nProjectHandle))
            {
                return s_projectInfoObjects[nProjectHandle];
            }
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                if (typeof(ProjectInfoObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(
                        nProjectHandle, guid).ObjectType))
                {
                    // The assignment stores the GUID in the cache and returns it in one step.
                    return s_projectInfoObjects[nProjectHandle] = guid;
                }
            }
            return Guid.Empty;
        }

        #endregion

        #region Helpers for implicit code generation

        /// <summary>
        /// A double quote is written as $" and a $ as $$ inside the generated WSTRING literal, because
        /// $ is the escape character of IEC 61131-3 strings. Example: Say "Hi" becomes Say $"Hi$".
        /// </summary>
        private static string EscapeWString(string st)
        {
            Debug.Assert(st != null);
            // The $ replacement must run first; in the other order, the $ added before each quote
            // would be doubled into $$.
            return st.Replace("$", "$$").Replace("\"", "$\"");
        }

        #endregion

        #region Singleton registration for events

        /// <summary>
        /// Runs once, when the type is first used; the handlers are static and not tied to an
        /// instance, so one subscription covers every project and every info object.
        /// </summary>
        static ProjectInfoObject()
        {
            SystemInstances.ObjectMgr.ObjectRemoving += OnObjectRemoving;
            SystemInstances.ObjectMgr.ObjectRenaming += OnObjectRenaming;
            SystemInstances.ObjectMgr.ObjectModificationRequested += OnObjectModificationRequested;
        }

        #endregion

        #region IHasLocalizedDisplayName Members

        public string LocalizedDisplayName
        {
            get
            {
                // Used both as this object's display name and as the name of the folder that holds
                // the generated functions.
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProjectInfoObject_Name");
            }
        }

        #endregion

        #region Some static GUIDs

        /// <summary>
        /// Component type GUIDs passed to ComponentManager.CreateInstance for the POU, the ST
        /// implementation, the build property and the folder object; GUID_FOLDEROBJECT is instead
        /// the fixed node GUID of the shared folder, which lets FindNode locate it again.
        /// </summary>
        private static readonly Guid GUID_POUOBJECT = new Guid("{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}");
        private static readonly Guid GUID_STIMPLEMENTATIONOBJECT = new Guid("{3B83B776-FB25-43b8-99F2-3C507C9143FC}");
        private static readonly Guid GUID_BUILDPROPERTIES = new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}");
        private static readonly Guid GUID_FOLDEROBJECT = new Guid("{401DF53A-9A9A-46ed-A364-915901325EDA}");
        private static readonly Guid GUID_FOLDEROBJECTTYPE = new Guid("{738BEA1E-99BB-4f04-90BB-A7A567E74E3A}");

        #endregion
    }

	/// <summary>
	/// Editor-level counterpart of OnObjectModificationRequested that blocks edits to accessor POUs
	/// made through editors, with no exception for implicit modification or generateable types.
	/// </summary>
	[TypeGuid("{0766ee3d-e3bf-4517-9407-38775be000f2}")]
	public class ProjectInfoObjectPouProtector : IGeneratedObjectProtector
	{
		#region IGeneratedObjectProtector Members

		public void CheckPermissionToModify(IEditor editor, MetaObjectCancelEventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}
			// Objects that are not POUs cannot be accessor functions, so the lookup is skipped for
			// them.
			if (!(e.MetaObject.Object is IPOUObject))
			{
				return;
			}
			if (ProjectInfoObject.IsPropertyAccessorFunction(e.ProjectHandle, e.ObjectGuid))
			{
				e.Cancel(new CannotModifyPropertyAccessorFunctionException());
			}
		}

		#endregion
	}
}
