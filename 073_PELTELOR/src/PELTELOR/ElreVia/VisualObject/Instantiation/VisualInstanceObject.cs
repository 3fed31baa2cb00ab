/*
 * Defines a persisted object that instantiates a visualization by reference. VisualInstanceObject
 * holds a VisualObjectIdentification (library name plus object GUID), cached short and qualified
 * names, and a LanguageModelData whose FB description and GVL GUID are fixed when it is created.
 * Setting VisualizationIdentification checks the target and refreshes the names. GetLanguageModel
 * then builds a language-model XML fragment, either from VisuRegistrationCodeGeneration or, when
 * the error checks return text, from a dummy POU that carries that text. MetaObject must be
 * assigned before a non-empty identification is set or a language model is requested, because both
 * read its parent, project and GUID.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Xml;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using System.Diagnostics;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualObject.Instantiation
{
    [TypeGuid("{B3A21D77-F4F3-44AB-9176-F486953F5497}")]
    [StorageVersion("3.3.0.0")]
    public class VisualInstanceObject : GenericObject2, IVisualInstanceObject, PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelProvider
    {
        #region IVisualInstanceObject Members

        public string QualifiedVisualizationName
        {
            get
            {
                return this._stQualifiedName;
            }
        }

        public string VisualizationName
        {
            get
            {
                return this._stName;
            }
        }

        public IVisualObjectIdentification VisualizationIdentification
        {
            get
            {
                return _id;
            }

            // Null is rejected. An empty ObjectGuid is accepted without any lookup. A non-empty
            // one must resolve through ObjectUtils.FindVisualObject in the given library;
            // otherwise VisualObjectNotExistingException is thrown and _id keeps its old value.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("VisualizationIdentification");

                if (value.ObjectGuid != Guid.Empty &&
                    ObjectUtils.FindVisualObject(value.LibraryDisplayName, value.ObjectGuid) == null)
                    throw new VisualObjectNotExistingException(value);

                _id = value;
                // UpdateNames reads _id, so it must run after the assignment; without it the
                // cached names would keep describing the previous target.
                UpdateNames();
            }
        }

        /// <summary>
        /// Looks the target up again on every access instead of caching it. Throws
        /// VisualObjectNotExistingException with the current identification when nothing is found.
        /// </summary>
        public IMetaObjectStub VisualObjectStub
        {
            get
            {
                IMetaObjectStub mos = ReferencedObjectStubIfAvailable;
                if (mos == null)
                    throw new VisualObjectNotExistingException(_id);
                return mos;
            }
        }

        /// <summary>
        /// Non-throwing counterpart of VisualObjectStub, using the same lookup.
        /// </summary>
        public bool ExistsVisualObject()
        {
            return (ReferencedObjectStubIfAvailable != null);
        }

        #endregion

        #region IObject Members

        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return Common.CheckRelationships(parentObject, childObjects);
        }

        public bool CanRename
        {
            get
            {
                return true;
            }
        }

        public bool AcceptsChildObject(Type childObjectType)
        {
            return Common.AcceptsChildObject(childObjectType);
        }

        public Guid Namespace
        {
            get { return Guids.NamespaceGuid; }
        }

        #endregion

        #region IGenericObject Members

        public void HandleRenamed()
        {
        }

        public string GetPositionText(long nPosition)
        {
            return null;
        }

        public IMetaObject MetaObject
        {
            set
            {
                _metaObject = value;
            }
            get
            {
                return _metaObject;
            }
        }

        /// <summary>
        /// Only requires a non-null, non-empty string; whitespace-only names pass, and no character
        /// rules apply.
        /// </summary>
        public bool CheckName(string stName)
        {
            return stName != null && stName.Length > 0;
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

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return null;
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            return Common.AcceptsParentObject(parentObject);
        }

        #endregion

        #region ILanguageModelProvider Members

        /// <summary>
        /// Throws if MetaObject is unset and returns an empty string when generation is deferred.
        /// Otherwise it returns one language-model element. The element has application-id taken
        /// from the parent GUID, plus library-id when the owning project is a library. Inside it is
        /// either the registration entry or a dummy POU carrying the error text.
        /// </summary>
        public string GetLanguageModel()
        {
            if (_metaObject == null)
                throw new InvalidOperationException("This object does not belong to a meta object.");

            if (DeferredVisualObjectLanguageModelProvision.Singleton.DeferObjectIfNecessary(this))
                // the deferred language model is pushed by the deferred provision object at a later stage.
                return string.Empty;

            // The XML is collected in a StringWriter. Both writers are closed in finally, and the
            // text is read after closing, which StringWriter still permits.
            StringWriter sw = new StringWriter();
            XmlWriter writer = null;
            try
            {
                writer = new XmlTextWriter(sw);
                writer.WriteStartElement("language-model");
                writer.WriteAttributeString("application-id", _metaObject.ParentObjectGuid.ToString());
                IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
                Debug.Assert(project != null);
                if (project.Library)
                    writer.WriteAttributeString("library-id", project.Id);

                ILibraryIdentifiers ids = LibraryIdentifiersFactory.CreateLibraryIdentifiers(_metaObject);

                // check for errors
                string errors = CheckAndGetErrors();
                // Null means no finding at all. Any returned string, including the no-reference
                // warning, takes the dummy branch instead of generating registration code.
                if (errors == null)
                {
                    IVisualizationProfile profile = Utilities.GetActiveVisualizationProfile();
                    Debug.Assert(profile != null);
                    var mos = ReferencedObjectStubIfAvailable;
                    // The registration name is the qualified visualization name with
                    // VISU_FB_EXTENSION appended. CreateWithOptionalMos accepts a null stub, which
                    // is why IncludeNotExistingError is switched on below.
                    var reg = VisuRegistrationObject.CreateWithOptionalMos(_stQualifiedName + global::PELTELOR.ElreVia.VisualObject.Common.VISU_FB_EXTENSION, VisualUsageType.Undefined, mos);

                    var vrc = new VisuRegistrationCodeGeneration(this._lmData.InstanceDescription, this._lmData.GvlGuid, reg, MessageGuid, /*fIsVisu = */false, ids,
                        profile.CalculateCompatibilityId());
                    // Optionalmos means: this is valid also if the visu at this GUID does not exist. Which is not what we
                    // want here
                    vrc.IncludeNotExistingError = true;

                    // WriteRaw inserts the entry without escaping, so the generator's text must
                    // already be well-formed XML.
                    writer.WriteRaw(vrc.LanguageModelEntry);
                }
                else
                {
                    //Create dummy program element
                    writer.WriteStartElement("pou");
                    // The dummy POU uses the same GVL GUID as its id that the registration path
                    // passes to the code generator.
                    writer.WriteAttributeString("id", System.Xml.XmlConvert.ToString(_lmData.GvlGuid));
                    writer.WriteAttributeString("name", "__dummy");
                    writer.WriteElementString("interface", "{implicit on}\r\nFUNCTION __dummy : BOOL\r\n{implicit off}");
                    string stDummyBodyLine = MessageGuid + ";\r\n";
                    stDummyBodyLine = stDummyBodyLine + errors;
                    writer.WriteElementString("body", stDummyBodyLine);
                    writer.WriteEndElement();
                }

                // Closes the language-model element opened before the branch.
                writer.WriteEndElement();
            }
            finally
            {
                if (writer != null) writer.Close();
                if (sw != null) sw.Close();
            }

            return sw.ToString();
        }

        /// <summary>
        /// Resolves _id on each read; null means the target cannot currently be found.
        /// </summary>
        private IMetaObjectStub ReferencedObjectStubIfAvailable
        {
            get
            {
                return ObjectUtils.FindVisualObject(_id.LibraryDisplayName, _id.ObjectGuid);
            }
        }



        #endregion

        #region Private Methods
        /// <summary>
        /// For a non-empty GUID, takes the short name from the stub and builds the full name with
        /// VisuNameUtils relative to the owning application. For an empty GUID, both names become
        /// empty, which later makes CheckAndGetErrors return the no-reference warning.
        /// </summary>
        private void UpdateNames()
        {
            IMetaObjectStub mos = ObjectUtils.FindVisualObject(_id.LibraryDisplayName, _id.ObjectGuid);

            if (_id.ObjectGuid != Guid.Empty)
            {
                Debug.Assert(mos != null);

                _stName = mos.Name;
                _stQualifiedName = VisuNameUtils.GetFullVisuname(mos, _metaObject.ParentObjectGuid);
            }
            else
            {
                _stName = _stQualifiedName = string.Empty;
            }
        }

        private string CheckAndGetErrors()
        {
            string errmessage = null;

            string visualProfileMissingCompileError = GlobalErrorChecks.CheckProfileAvailable();
            if (visualProfileMissingCompileError != null)
            {
                return string.Format("{{error '{0}' show_compile}}", visualProfileMissingCompileError);
            }

            if (_stQualifiedName == null || _stQualifiedName.Trim().Length == 0)
            {
                errmessage = string.Format("{{warning '{0}'}}",
                    SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoVisuReferenceConfigured_Warning"));
                return errmessage;
            }

            // One segment, e.g. 'Main' rather than 'Lib.Main', means the name is not qualified by
            // a library, so it may point at a visualization of this same application.
            string[] sQualifiedName = this._stQualifiedName.Split('.');
            if (sQualifiedName.Length == 1)
            {
                //check whether this visualization is another visualization of the same application
                IMetaObjectStub mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(this._metaObject.ProjectHandle, this._metaObject.ParentObjectGuid);
                // Every sibling is checked with no early exit. Any case-insensitive name match
                // among visual objects sets the same error, so the outcome is that error or null.
                foreach (Guid guidChildObject in mosParent.SubObjectGuids)
                {
                    IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(this._metaObject.ProjectHandle, guidChildObject);
                    if (typeof(IVisualObject).IsAssignableFrom(mosChild.ObjectType))
                    {
                        if (mosChild.Name.Equals(sQualifiedName[0], StringComparison.OrdinalIgnoreCase))
                        {
                            errmessage = string.Format("{{error '{0}'}}",
                                SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReferenceToAppVisuNotAllowed"));
                        }
                    }
                }
            }
            return errmessage;
        }
        #endregion

        #region internal members
        private string MessageGuid
        {
            get
            {
                Debug.Assert(_metaObject != null);
                return string.Format("{{messageguid '{0}'}}", _metaObject.ObjectGuid);
            }
        }

        #endregion

        #region private members

        #region IMetaObject-related state

        /// <summary>
        /// Assigned through MetaObject; GetLanguageModel, UpdateNames and MessageGuid read it.
        /// </summary>
        private IMetaObject _metaObject;

        #endregion

        #region visualisation data

        /// <summary>
        /// Starts as an empty identification, so no visualization is referenced until
        /// VisualizationIdentification is assigned.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Id")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private IVisualObjectIdentification _id = new VisualObjectIdentification();

        /// <summary>
        /// Created with a fresh GVL GUID and stored with the object, so the GUID stays fixed for
        /// this instance after that.
        /// </summary>
        [DefaultSerialization("LanModData")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        private LanguageModelData _lmData = new LanguageModelData();

        /// <summary>
        /// Cached names are stored with the object so they can be read without resolving the
        /// target; only UpdateNames writes them.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("QualVisuName")]
        [StorageVersion("3.3.0.0")]
        private string _stQualifiedName = String.Empty;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("VisuName")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        string _stName = String.Empty;

        #endregion

        #endregion
    }

    /// <summary>
    /// Identifies a visualization by library display name (empty outside library projects) and
    /// object GUID. When read-only, every mutator throws InvalidOperationException.
    /// </summary>
    [TypeGuid("{393E8279-4352-49C8-BC4C-3007620081DA}")]
    [StorageVersion("3.3.0.0")]
    public class VisualObjectIdentification : GenericObject2, IVisualObjectIdentification
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("ObjectGuid")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private Guid _gdObject;

        /// <summary>
        /// Set only by the constructor; no member clears it.
        /// </summary>
        [DefaultSerialization("ReadOnly")]
        [StorageVersion("3.4.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private bool _bReadOnly;

        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("LibDispName")]
        private string _stLibName = string.Empty;

        public VisualObjectIdentification()
        {

        }

        /// <summary>
        /// Takes the project Id as the library name when the stub's project is a library, otherwise
        /// an empty string. Throws on a null stub or an unknown project handle.
        /// </summary>
        public VisualObjectIdentification(IMetaObjectStub mos, bool bReadOnly)
        {
            if (mos == null)
                throw new ArgumentNullException("mos");

            IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(mos.ProjectHandle);
            if (proj == null)
                throw new InvalidOperationException(String.Format("Invalid Project handle {0} referenced", mos.ProjectHandle));

            _stLibName = proj.Library ? proj.Id : string.Empty;
            _gdObject = mos.ObjectGuid;
            _bReadOnly = bReadOnly;
        }

        public string LibraryDisplayName
        {
            get
            {
                return _stLibName;
            }
            set
            {
                // The null check comes before the read-only check, so null throws
                // ArgumentNullException even on a read-only instance. An empty string is allowed.
                if (value == null)
                    throw new ArgumentNullException("LibraryDisplayName");
                if (_bReadOnly)
                    throw new InvalidOperationException("This identification must not be altered");

                _stLibName = value;
            }
        }

        public Guid ObjectGuid
        {
            get
            {
                return _gdObject;
            }
            set
            {
                if (_bReadOnly)
                    throw new InvalidOperationException("This identification must not be altered");

                _gdObject = value;
            }
        }

        /// <summary>
        /// Returns to the unset state of an empty GUID and empty library name, which
        /// VisualizationIdentification accepts without a lookup.
        /// </summary>
        public void Clear()
        {
            if (_bReadOnly)
                throw new InvalidOperationException("This identification must not be altered");

            _gdObject = Guid.Empty;
            _stLibName = string.Empty;
        }
    }

    /// <summary>
    /// Per-instance code-generation data: an FB description from CreateVisuRegisterDescription and
    /// a GVL GUID from Guid.NewGuid. Both are set once at construction and only exposed for
    /// reading.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{A1B9809B-F10A-46B8-8D9B-3FCB2CD6CB9C}")]
    class LanguageModelData : GenericObject2
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("InstFb")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private GenericFbDescription _descInstantiationFb;

        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("GuidGvl")]
        private Guid _gdGvl;

        public LanguageModelData()
        {
            _descInstantiationFb = GenericFbDescription.CreateVisuRegisterDescription();
            _gdGvl = Guid.NewGuid();
        }

        public GenericFbDescription InstanceDescription
        {
            get
            {
                return _descInstantiationFb;
            }
        }

        public Guid GvlGuid
        {
            get
            {
                return _gdGvl;
            }
        }
    }
}
