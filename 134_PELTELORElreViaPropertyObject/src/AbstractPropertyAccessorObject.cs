/*
 * Builds the textual language model for one get or set accessor of a property and forwards
 * find/replace, generic extension calls and refactoring to the accessor's two embedded parts: the
 * variable declaration (Interface) and the implementation supplied by subclasses. GetLanguageModel
 * walks up the meta object tree (accessor, property, owning POU, then application or PLC logic),
 * asks GetLanguageModelInterface for the declaration and the subclass for the body, and writes
 * both into a language-model XML fragment. GetLanguageModelInterfaceRaw derives a METHOD
 * declaration from the parent property's type and declaration, and it caches the property's
 * comments and attributes in fields that GetAttributesAndComment reads while the same string is
 * being formatted. Several outputs change with the compiler version that CompilerVersionManager
 * selects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.InterfaceObject;

namespace PELTELOR.ElreVia.PropertyObject
{
    /// <summary>
    /// Subclasses supply Implementation, EmbeddedObjects and the body text, and this base class
    /// owns the declaration, the accessor kind, the id generator and the language-model assembly.
    /// </summary>
    public abstract class AbstractPropertyAccessorObject : GenericObject2, IFindReplace2, IGenericInterfaceExtensionProvider, ILanguageModelProviderWithDependencies, ISupportRefactoring
    {
        /// <summary>
        /// Used in the constructor to create the fallback provider that the event methods of
        /// IGenericInterfaceExtensionProvider delegate to.
        /// </summary>
        static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
        public abstract IImplementationObject Implementation { get; set; }

        /// <summary>
        /// Embedded variable declaration of the accessor, and it becomes the METHOD's trailing
        /// declarations in the generated interface.
        /// </summary>
        protected IVarDeclObject _interface;
        protected IMetaObject _metaObject;
        /// <summary>
        /// True for a get accessor and false for a set accessor, and this picks the "__get"/"__set"
        /// name prefix and the METHOD shape.
        /// </summary>
        protected bool _bGet;

        private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
        private static readonly Guid GUID_VARDECLOBJECT = new Guid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}");

        /// <summary>
        /// Stays null when the component could not be created, and then RaiseEvent, AttachToEvent
        /// and DetachFromEvent throw NotImplementedException.
        /// </summary>
        private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;

        /// <summary>
        /// These three are filled by GetLanguageModelInterfaceRaw from the property's declaration
        /// and read back by GetAttributesAndComment, so they only hold meaningful text after Raw
        /// has run.
        /// </summary>
        private string _stNormalComments;
        private string _stDocuComments;
        private string _stAttributes;

        public AbstractPropertyAccessorObject()
        {
            // A fresh declaration object is created for every new accessor, and it goes through
            // the Interface setter so that its owner is set to this accessor.
            Interface = (IVarDeclObject)ComponentManager.Singleton.CreateInstance(GUID_VARDECLOBJECT);
            try
            {
                // Creation failures are swallowed, so an accessor can still be built without the
                // fallback extension provider.
                this._baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider) ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
            }
            catch
            {
                //failed to create generic interface extension provider...
            }
        }

        [DefaultSerialization("Interface")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Embed)]
        public IVarDeclObject Interface
        {
            get { return _interface; }
            // Re-parents the assigned declaration to this accessor, and a null value is stored
            // without touching any owner.
            set 
            {
                _interface = value;
                if (_interface != null)
                    _interface.OwnerObject = this;
            }
        }

        public IVarDeclObject VarDeclObject
        {
            get { return Interface; }
        }

        public IMetaObject MetaObject
        {
            get
            {
                return this._metaObject;
            }
            // Setting the meta object also re-points the implementation's owner at this accessor
            // through UpdateImplementation.
            set
            {
                _metaObject = value;
                UpdateImplementation();
            }
        }

        [DefaultSerialization("IsGet")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Embed)]
        public bool IsGetAccessor
        {
            get { return _bGet; }
            set { _bGet = value; }
        }

        public Guid Namespace
        {
            get { return NamespaceGuid; }
        }

        public static Guid NamespaceGuid
        {
            get { return GUID_POUNAMESPACE; }
        }


        /// <summary>
        /// Hands out the ids embedded into set accessor declarations, and its state is persisted
        /// through UniqueIdGeneratorString.
        /// </summary>
        protected IUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();

        public bool CheckName(string stName)
        {
            return CheckIdentifier(stName);
        }

        /// <summary>
        /// Returns true only when the scanner's Match for an identifier gives a positive token
        /// type, so a value of zero or below (no identifier) gives false.
        /// </summary>
        static public bool CheckIdentifier(string stText)
        {
            // Create scanner to analyze text
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
            Debug.Assert(scanner != null);

            // Get first token
            IToken token;
            TokenType nTokenType = (TokenType)scanner.Match(TokenType.Identifier, true, out token);

            // Return successfully for identifiers matching the entire string
            return (nTokenType > 0);
        }

        // declared in Interface IObject
        public void HandleRenamed()
        {
        }

        /// <summary>
        /// Builds the accessor's method name from the parent property's name: for a property named
        /// Speed a getter gives "__getSpeed" and a setter "__setSpeed". Without a meta object or
        /// parent the literal "Error" is returned.
        /// </summary>
        public string GetLanguageModelName()
        {
            if (_metaObject == null)
                return "Error";

            if (this.MetaObject.ParentObjectGuid == Guid.Empty)
                return "Error";

            IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(this.MetaObject.ProjectHandle, this.MetaObject.ParentObjectGuid);
            Debug.Assert(metaObject != null);

            if (this.IsGetAccessor)
                return "__get" + metaObject.Name;
            else
                return "__set" + metaObject.Name;
        }

        public string GetLanguageModelInterface()
        {
            string stInterface = GetLanguageModelInterfaceRaw();

            if (stInterface == null)
                return null;

            string sSignatureAttributes = string.Empty;

            if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.3.30"))
            {
                if (this.Implementation is ISignatureAttribute)
                    sSignatureAttributes = ((ISignatureAttribute)this.Implementation).SignatureAttributes;
                if (!string.IsNullOrEmpty(sSignatureAttributes))
                    sSignatureAttributes = "\r\n" + sSignatureAttributes;
            }

            string aspecttext = null;
            if (Implementation != null && Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 2, 10))
            {
                aspecttext = ((ILanguageModelSnippetProvider)this.Implementation).GetDeclarationSnippet();
            }

            if (aspecttext == null)
                aspecttext = string.Empty;

            return "{implicit on}\r\n" + "{attribute 'property'}" + "\r\n" + "{attribute 'hide'}" + sSignatureAttributes + stInterface + aspecttext + "\r\n" + "{implicit off}";
        }

        /// <summary>
        /// Produces the METHOD declaration text for the accessor, typed by the parent property, and
        /// as a side effect refreshes the cached comments and attributes used in the header.
        /// </summary>
        public virtual string GetLanguageModelInterfaceRaw()
        {
            if (_metaObject == null)
                return null;

            if (this._metaObject.ParentObjectGuid == Guid.Empty)
                return null;

            // Get parent metaobject (which contains the property)
            IMetaObject metaPropertyObject = SystemInstances.ObjectMgr.GetObjectToRead(this.MetaObject.ProjectHandle, this.MetaObject.ParentObjectGuid);
            Debug.Assert(metaPropertyObject != null);
            PropertyObject propertyObject = metaPropertyObject.Object as PropertyObject;

            if (propertyObject == null)
                return null;

            string stError = string.Empty;
            ICompiledType dataType = propertyObject.GetTypeDefinition(out stError);
            // Falls back to INT when the property's type cannot be resolved.
            string stDataType = dataType == null ? "INT" : dataType.ToString();

            string varDecls = null;

            if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 2, 0))
            {
                varDecls = ((ILanguageModelSnippetProvider)propertyObject.Interface).GetDeclarationSnippet();
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(varDecls, true, false, true, false);
                List<string> normalComments = new List<string>();
                List<string> doucComments = new List<string>();
                List<string> attributes = new List<string>();
                string tokenText = null;
                IToken token = null;
                TokenType tokenType;
                // Reads tokens until EOF, and any token type without a case below is ignored.
                for (tokenType = scanner.GetNext(out token); (TokenType)LexTokenId.EOF != tokenType; tokenType = scanner.GetNext(out token))
                {
                    tokenText = scanner.GetTokenText(token);
                    switch (tokenType)
                    {
                        case (TokenType)LexTokenId.NormalComment:
                            normalComments.Add(tokenText);
                            break;
                        case (TokenType)LexTokenId.MultiLineComment:
                            doucComments.Add(tokenText);
                            break;
                        case (TokenType)LexTokenId.Attribute:
                            attributes.Add(tokenText);
                            break;
                    }
                }
                // Each list is collapsed to one string, or to null when the scan found no token of
                // that kind.
                _stNormalComments = RetrieveSTDeclatationSnippet(normalComments);
                _stDocuComments = RetrieveSTDeclatationSnippet(doucComments);
                _stAttributes = RetrieveSTDeclatationSnippet(attributes);
            }
            else
            {
                _stNormalComments = null;
                _stDocuComments = null;
                _stAttributes = null;
            }

            // A reference-typed property gets its declared type spelled as "REFERENCE TO " plus
            // its base type, so a reference to INT becomes "REFERENCE TO INT".
            if (dataType != null && dataType.Class == TypeClass.Reference)
                stDataType = "REFERENCE TO " + dataType.BaseType.ToString();

            string varDecl = ((ILanguageModelSnippetProvider)this.Interface).GetDeclarationSnippet();

            string stPrefix = string.Empty;
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 4, 0))
            {
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(varDecl, false, false, false, false);
                IToken token;
                if (scanner.GetNext(out token) == TokenType.Keyword)
                {
                    if (scanner.GetOperator(token) == Operator.ST_Public ||
                        scanner.GetOperator(token) == Operator.ST_Internal ||
                        scanner.GetOperator(token) == Operator.ST_Protected ||
                        scanner.GetOperator(token) == Operator.ST_Private)
                    {
                        stPrefix = scanner.GetTokenText(token);
                        varDecl = varDecl.Substring(token.SourceOffset + token.Length);
                    }
                }
            }

            // A getter becomes a method returning the property type with a local variable named
            // after the property. Placeholders: {0} method name, {1} property name, {2} type, {3}
            // remaining declaration, {4} attributes and comments, {5} access prefix.
            if (IsGetAccessor)
                return string.Format(@"{4}
				METHOD {5} {0} : {2}
				VAR
					{1} : {2};
				END_VAR
				{3}
				",
                    this.GetLanguageModelName(),
                    metaPropertyObject.Name,
                    stDataType,
                    varDecl,
                    GetAttributesAndComment(),
                    stPrefix);
            else
            {
                long lIDOfInVariable = _idGen.GetNext(false);
                return string.Format(@"
			METHOD {6} {0} : BOOL
			VAR_INPUT{{p {5}}}{4}
				{1} : {2};
			END_VAR
			{3}
			",
                    this.GetLanguageModelName(),
                    metaPropertyObject.Name,
                    stDataType,
                    varDecl,
                    GetAttributesAndComment(),
                    lIDOfInVariable,
                    stPrefix);
            }
        }

        /// <summary>
        /// Joins the cached attributes, normal comments and docu comments in that order, each
        /// preceded by a CR LF, and returns an empty string when all three are null.
        /// </summary>
        private string GetAttributesAndComment()
        {
            StringBuilder sbReturn = new StringBuilder();

            if (_stAttributes != null)
            {
                sbReturn.Append("\r\n");
                sbReturn.Append(_stAttributes);
            }

            if (_stNormalComments != null)
            {
                sbReturn.Append("\r\n");
                sbReturn.Append(_stNormalComments);
            }

            if (_stDocuComments != null)
            {
                sbReturn.Append("\r\n");
                sbReturn.Append(_stDocuComments);
            }

            return sbReturn.ToString();
        }

        /// <summary>
        /// Returns null for an empty list, and otherwise joins the entries with line breaks, so
        /// ["(* a *)", "(* b *)"] becomes the two comments on two lines.
        /// </summary>
        static string RetrieveSTDeclatationSnippet(List<string> list)
        {
            string sReturn = null;
            if (0 < list.Count)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string s in list)
                {
                    if (0 < sb.Length)
                        sb.AppendLine();
                    sb.Append(s);
                }
                sReturn = sb.ToString();
            }
            return sReturn;
        }

        public abstract IEmbeddedObject[] EmbeddedObjects
        {
            get;
        }

        public abstract string GetLanguageModelImplementation();

        /// <summary>
        /// Throws unless a meta object is set, and returns null when no interface can be built,
        /// before any XML is written.
        /// </summary>
        public string GetLanguageModel()
        {
            if (_metaObject == null)
                throw new InvalidOperationException("This object does not belong to a meta object.");

            string stInterface = GetLanguageModelInterface();

            if (stInterface == null)
                return null;

            Guid appId = Guid.Empty;
            Guid plcId = Guid.Empty;
            Guid propertyId = Guid.Empty;

            PropertyObject propertyObject = null;
            IMetaObject metaObject;
            // Walks up to three ancestors. The parent is the property, the grandparent's guid
            // becomes pou-id, and the great-grandparent is written as application-id or
            // plclogic-id depending on its object type. Missing levels leave the ids at
            // Guid.Empty, and the application and PLC logic ids are then omitted while pou-id is
            // still written.
            if (this.MetaObject.ParentObjectGuid != Guid.Empty)
            {
                metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, this.MetaObject.ParentObjectGuid);
                Debug.Assert(metaObject != null);
                propertyObject = metaObject.Object as PropertyObject;

                if (metaObject.ParentObjectGuid != Guid.Empty)
                {
                    IMetaObject metaObject2 = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, metaObject.ParentObjectGuid);
                    Debug.Assert(metaObject2 != null);
                    propertyId = metaObject2.ObjectGuid;

                    if (metaObject2.ParentObjectGuid != Guid.Empty)
                    {
                        IMetaObject metaObject3 = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, metaObject2.ParentObjectGuid);
                        Debug.Assert(metaObject3 != null);
                        if (metaObject3.Object is IApplicationObject)
                            appId = metaObject3.ObjectGuid;
                        else if (metaObject3.Object is IPlcLogicObject)
                            plcId = metaObject3.ObjectGuid;
                    }
                }
            }

            // Create output string
            StringWriter writer = new StringWriter();

            // Create XML writer to write obj data into
            XmlTextWriter xmlWriter = new XmlTextWriter(writer);

            // <language-model>
            xmlWriter.WriteStartElement("language-model");

            // Write application id
            if (appId != Guid.Empty)
                xmlWriter.WriteAttributeString("application-id", appId.ToString());

            // Write plclogic id
            if (plcId != Guid.Empty)
                xmlWriter.WriteAttributeString("plclogic-id", plcId.ToString());

            // Write library id
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            Debug.Assert(project != null);
            // Only library projects get a library-id attribute, taken from the project's Id.
            if (project.Library)
                xmlWriter.WriteAttributeString("library-id", project.Id);

            // <method>
            xmlWriter.WriteStartElement("method");

            // write method ID
            xmlWriter.WriteAttributeString("id", XmlConvert.ToString(_metaObject.ObjectGuid));

            // write property ID
            xmlWriter.WriteAttributeString("pou-id", XmlConvert.ToString(propertyId));

            // write method name
            xmlWriter.WriteAttributeString("name", GetLanguageModelName());

            bool bEnableSystemCall = false;
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 20) && propertyObject != null && propertyObject.GetWatchVariable(out bEnableSystemCall) == null)
            {
                if (bEnableSystemCall)
                    xmlWriter.WriteAttributeString("enable-system-call", "true");
            }

            // The interface is built again here, so a set accessor draws another id from the
            // generator for this element.
            xmlWriter.WriteElementString("interface", GetLanguageModelInterface());
            string stImplementation = GetLanguageModelImplementation();
            // The body element is omitted when the subclass returns null for the implementation.
            if (stImplementation != null)
                xmlWriter.WriteElementString("body", stImplementation);

            // </method>
            xmlWriter.WriteEndElement();

            // </language-model>
            xmlWriter.WriteEndElement();

            // Closing the XML writer finishes the document before the StringWriter's text is read.
            xmlWriter.Close();

            return writer.ToString();
        }

        /// <summary>
        /// Persists the generator state as a string, so ids handed out after loading continue from
        /// the stored state.
        /// </summary>
        [DefaultSerialization("UniqueIdGenerator")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        string UniqueIdGeneratorString
        {
            get { return _idGen.StoreToString(); }
            set { _idGen.RestoreFromString(value); }
        }

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get { return _idGen; }
        }
        #region IFindReplace Members

        /// <summary>
        /// Always false, so accessors are never renamed through find/replace.
        /// </summary>
        public bool CanRename
        {
            get { return false; }
        }

        /// <summary>
        /// Position queries are answered only by the implementation, and the result is null when
        /// there is none.
        /// </summary>
        public string GetPositionText(long nPosition)
        {
            if (Implementation == null)
                return null;

            return Implementation.GetPositionText(nPosition);
        }

        public string GetContentString(
            ref long nPosition,
            ref int nLength,
            bool bWord)
        {
            if (Implementation == null)
                return null;

            return Implementation.GetContentString(
                ref nPosition,
                ref nLength,
                bWord);
        }

        public bool AcceptsChildObject(System.Type childObjectType)
        {
            return false;
        }

        /// <summary>
        /// Only a property object may be the parent of an accessor.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject is IPropertyObject;
        }

        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return 0; // no errors
        }

        /// <summary>
        /// Keeps the implementation's owner pointing at this accessor, and it is called whenever
        /// the meta object changes.
        /// </summary>
        protected void UpdateImplementation()
        {
            if (Implementation != null)
                Implementation.OwnerObject = this;
        }
        #endregion

        #region IFindReplace Members

        /// <summary>
        /// Collects all searchable blocks, interface first and then implementation. A part that
        /// does not implement IFindReplace, or that returns null, adds nothing, so the result is
        /// never null.
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            IFindReplace frInterface = this.Interface as IFindReplace;
            IFindReplace frImplementation = this.Implementation as IFindReplace;

            ArrayList arrList = new ArrayList();
            if (frInterface != null)
            {
                SearchableTextBlock[] interfaceBlocks = frInterface.GetSearchableTextBlocks();
                if (interfaceBlocks != null)
                    arrList.AddRange(interfaceBlocks);
            }
            if (frImplementation != null)
            {
                SearchableTextBlock[] implementationBlocks = frImplementation.GetSearchableTextBlocks();
                if (implementationBlocks != null)
                    arrList.AddRange(implementationBlocks);
            }
            SearchableTextBlock[] blocks = new SearchableTextBlock[arrList.Count];
            arrList.CopyTo(blocks);
            return blocks;
        }

        /// <summary>
        /// Queries one embedded part, either directly through IFindReplace2 or, failing that,
        /// through the generic "GetSearchableTextBlocks" function using the XML format that
        /// CallFunction below produces. The result is null when the object supports neither.
        /// </summary>
        private static SearchableTextBlock[] GetSearchableTextBlocks(object o, long nPosition, int nLength)
        {
            SearchableTextBlock[] sTextBlocks = null;
            if (o != null && o is IFindReplace2)
            {
                sTextBlocks = ((IFindReplace2)o).GetSearchableTextBlocks(nPosition, nLength);
            }
            else if (o != null && o is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)o).IsFunctionAvailable("GetSearchableTextBlocks"))
            {
                // Input document shape:
                // <Input><nPosition>…</nPosition><nLength>…</nLength></Input>, with both values
                // written in decimal.
                XmlDocument xmlDataIn = new XmlDocument();
                xmlDataIn.AppendChild(xmlDataIn.CreateElement("Input"));
                xmlDataIn.DocumentElement.AppendChild(xmlDataIn.CreateElement("nPosition"));
                xmlDataIn.DocumentElement["nPosition"].InnerText = nPosition.ToString();
                xmlDataIn.DocumentElement.AppendChild(xmlDataIn.CreateElement("nLength"));
                xmlDataIn.DocumentElement["nLength"].InnerText = nLength.ToString();
                XmlDocument xmlDataOut = ((IGenericInterfaceExtensionProvider)o).CallFunction("GetSearchableTextBlocks", xmlDataIn);

                List<SearchableTextBlock> blocks = new List<SearchableTextBlock>();
                foreach(XmlNode xmlSearchableText in xmlDataOut.DocumentElement.ChildNodes)
                {
                    // Only <SearchableTextBlock> elements are read, and a missing Text child gives
                    // null text.
                    if(xmlSearchableText is XmlElement && xmlSearchableText.Name == "SearchableTextBlock")
                    {
                        SearchableTextBlock searchabletext;
                        searchabletext.Text = ((XmlElement)xmlSearchableText)["Text"] != null ? ((XmlElement)xmlSearchableText)["Text"].InnerText : null;

                        if(((XmlElement)xmlSearchableText)["PositionIds"] != null)
                        {
                            List<long> positionIds = new List<long>();
                            foreach (XmlNode xmlPositionId in ((XmlElement)xmlSearchableText)["PositionIds"].ChildNodes)
                            {
                                long lPositionId;
                                // Entries that are not <PositionId> elements or do not parse as
                                // long are skipped, so "12", "x", "15" yields the ids 12 and 15.
                                if (xmlPositionId is XmlElement && xmlPositionId.Name == "PositionId" && long.TryParse(((XmlElement)xmlPositionId).InnerText, out lPositionId))
                                {
                                    positionIds.Add(lPositionId);
                                }
                            }
                            searchabletext.PositionIds = positionIds.ToArray();
                        }
                        else
                        {
                            // An absent PositionIds element gives null rather than an empty array,
                            // and PositionOffsets below is handled the same way.
                            searchabletext.PositionIds = null;
                        }

                        if (((XmlElement)xmlSearchableText)["PositionOffsets"] != null)
                        {
                            List<int> positionOffsets = new List<int>();
                            foreach (XmlNode xmlPositionOffset in ((XmlElement)xmlSearchableText)["PositionOffsets"].ChildNodes)
                            {
                                int iPositionOffset;
                                if (xmlPositionOffset is XmlElement && xmlPositionOffset.Name == "PositionOffset" && int.TryParse(((XmlElement)xmlPositionOffset).InnerText, out iPositionOffset))
                                {
                                    positionOffsets.Add(iPositionOffset);
                                }
                            }
                            searchabletext.PositionOffsets = positionOffsets.ToArray();
                        }
                        else
                        {
                            searchabletext.PositionOffsets = null;
                        }

                        blocks.Add(searchabletext);
                    }
                }
                sTextBlocks = blocks.ToArray();
            }
            return sTextBlocks;
        }

        /// <summary>
        /// Unlike the parameterless overload, this returns null for the whole accessor as soon as
        /// either existing part yields null. A null part, by contrast, is skipped.
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
        {
            List<SearchableTextBlock> arrList = new List<SearchableTextBlock>();
            
            // The interface of the property is always implicitly declared straight at the pou. These are totally internal variables.
            if (this.Interface != null)
            {
                // The find/replace engine relies on the fact that _all_ searchable text is returned, i.e. there are no limits.
                SearchableTextBlock[] interfaceBlocks = GetSearchableTextBlocks(this.Interface, nPosition, nLength);
                if (interfaceBlocks != null)
                    arrList.AddRange(interfaceBlocks);
                else
                    return null;
            }

            if (this.Implementation != null)
            {
                SearchableTextBlock[]implementationBlocks = GetSearchableTextBlocks(this.Implementation, nPosition, nLength);
                if (implementationBlocks != null)
                    arrList.AddRange(implementationBlocks);
                else
                    return null;
            }
            return arrList.ToArray();
        }

        /// <summary>
        /// The same position, length and replacement are passed to both the interface and the
        /// implementation, where each implements IFindReplace.
        /// </summary>
        public void Replace(long nPosition, int nLength, string stReplacement)
        {
            IFindReplace frInterface = this.Interface as IFindReplace;
            IFindReplace frImplementation = this.Implementation as IFindReplace;

            if (frInterface != null)
            {
                frInterface.Replace(nPosition, nLength, stReplacement);
            }

            if (frImplementation != null)
            {
                frImplementation.Replace(nPosition, nLength, stReplacement);
            }
        }

        #endregion

        #region IGenericInterfaceExtensionProvider Members

        /// <summary>
        /// The event methods only delegate to the fallback provider created in the constructor and
        /// throw NotImplementedException when it is missing.
        /// </summary>
        public void RaiseEvent(string stEvent, XmlDocument eventData)
        {
            if(_baseGenericInterfaceExtensionProvider != null)
            {
                _baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
                return;
            }
            throw new NotImplementedException();
        }

        public void AttachToEvent(string stEvent, GenericEventDelegate callback)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
            {
                _baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
                return;
            }
            throw new NotImplementedException();
        }

        public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
            {
                _baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
                return;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// The one function this accessor answers locally is "GetSearchableTextBlocks", and null
        /// names throw.
        /// </summary>
        public bool IsFunctionAvailable(string stFunction)
        {
            if (stFunction == null)
                throw new ArgumentNullException("stFunction");

            switch (stFunction)
            {
                case "GetSearchableTextBlocks":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Always returns an &lt;Output&gt; document. An unknown function name leaves it empty,
        /// while missing or non-numeric nPosition or nLength input makes the lookup or parse throw.
        /// </summary>
        public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
        {
            if (stFunction == null)
                throw new ArgumentNullException("stFunction");
            if (functionData == null)
                throw new ArgumentNullException("functionData");
            
            XmlDocument xmlDataOut = new XmlDocument();
            xmlDataOut.AppendChild(xmlDataOut.CreateElement("Output"));

            switch (stFunction)
            {
                case "GetSearchableTextBlocks":
                    long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
                    int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
                    SearchableTextBlock[] sTxtBlocks = this.GetSearchableTextBlocks(nPosition, nLength);

                    // A null block list from the ranged lookup produces an empty Output, so
                    // callers cannot tell it apart from "no blocks".
                    if(sTxtBlocks != null)
                    {
                        foreach(SearchableTextBlock sTxtblock in sTxtBlocks)
                        {
                            XmlElement xmlSearchableText = xmlDataOut.CreateElement("SearchableTextBlock");
                            xmlDataOut.DocumentElement.AppendChild(xmlSearchableText);

                            // Null text, ids or offsets are written by leaving out their element,
                            // which the reader above turns back into null.
                            if(sTxtblock.Text != null)
                            {
                                XmlElement eleText = xmlDataOut.CreateElement("Text");
                                xmlSearchableText.AppendChild(eleText);
                                eleText.InnerText = sTxtblock.Text;
                            }

                            if(sTxtblock.PositionIds != null)
                            {
                                XmlElement elePositionIds = xmlDataOut.CreateElement("PositionIds");
                                xmlSearchableText.AppendChild(elePositionIds);
                                foreach(long l in sTxtblock.PositionIds)
                                {
                                    XmlElement elePositionId = xmlDataOut.CreateElement("PositionId");
                                    elePositionIds.AppendChild(elePositionId);
                                    elePositionId.InnerText = l.ToString();
                                }
                            }

                            if (sTxtblock.PositionOffsets != null)
                            {
                                XmlElement elePositionOffsets = xmlDataOut.CreateElement("PositionOffsets");
                                xmlSearchableText.AppendChild(elePositionOffsets);
                                foreach (int n in sTxtblock.PositionOffsets)
                                {
                                    XmlElement elePositionOffset = xmlDataOut.CreateElement("PositionOffset");
                                    elePositionOffsets.AppendChild(elePositionOffset);
                                    elePositionOffset.InnerText = n.ToString();
                                }
                            }
                        }
                    }
                    break;
            }

            return xmlDataOut;
        }

        #endregion

        public Guid[] ObjectsToUpdate
        {
            get
            {
                if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 5, 1, 0))
                    return new Guid[] { };

                Debug.Assert(this._metaObject != null);
                //this calls the property ObjectsToUpdate so we need to take a look at the parent object instead (propertyobject)
                Debug.Assert(this._metaObject.ParentObjectGuid != Guid.Empty);

                // ObjectsToUpdate: Accessors depend on the name of the property
                IMetaObjectStub metaParent = SystemInstances.ObjectMgr.GetMetaObjectStub(this._metaObject.ProjectHandle, this._metaObject.ParentObjectGuid);
                // Returns the property's parent, i.e. the accessor's grandparent. Both parent
                // guids are asserted non-empty, and the asserts are the only check, so a missing
                // parent is not handled here.
                Debug.Assert(metaParent.ParentObjectGuid != Guid.Empty);
                return new Guid[] { metaParent.ParentObjectGuid };
            }
        }

        #region ISupportRefactoring Members

        /// <summary>
        /// Without an implementation only the declaration is checked for support of the refactoring
        /// operation, and otherwise both parts are.
        /// </summary>
        public bool Supports(Type operation)
        {
            if (this.Implementation == null)
                return PropertyObject.RefactoringHelper.CheckRefactoringSupportForEmbeddedObjects(operation, new IEmbeddedObject[] { this.Interface });
            else
                return PropertyObject.RefactoringHelper.CheckRefactoringSupportForEmbeddedObjects(operation, new IEmbeddedObject[] { this.Interface, this.Implementation });
        }

        /// <summary>
        /// Performs the refactoring on the same set of embedded parts that Supports checks.
        /// </summary>
        public bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent, ICrossRefCollection crossReferences)
        {
            if (this.Implementation == null)
                return PropertyObject.RefactoringHelper.PerformRefactoringForEmbeddedObjects(refactoringEvent, crossReferences, new IEmbeddedObject[] { this.Interface });
            else
                return PropertyObject.RefactoringHelper.PerformRefactoringForEmbeddedObjects(refactoringEvent, crossReferences, new IEmbeddedObject[] { this.Interface, this.Implementation });
        }

        #endregion
    }
}
