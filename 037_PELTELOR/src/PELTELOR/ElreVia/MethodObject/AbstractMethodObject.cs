/*
 * Abstract method object that pairs a declaration part (Interface, a var-decl object created in
 * the constructor) with an implementation part that subclasses supply, and forwards most work to
 * both parts, Interface first and then Implementation. Assigning MetaObject re-owns the
 * implementation. Once a meta object is set, the object can also emit an XML language model or a
 * structured language model, with parent GUIDs found by walking two levels up the object tree.
 * Find/replace merges text blocks from both parts, either by calling IFindReplace2 directly or
 * through the generic "GetSearchableTextBlocks" XML call; CallFunction writes that XML format and
 * the static helper reads it back. Refactoring checks and operations go to a helper taken from a
 * service that is resolved lazily.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Refactoring;

namespace PELTELOR.ElreVia.MethodObject
{
    public abstract class AbstractMethodObject :
        GenericObject2,
        IFindReplace2,
        IGenericInterfaceExtensionProvider,
        IStructuredLanguageModelProvider,
        ISupportRefactoring
    {
        /// <summary>
        /// Resolved on first use of RefactoringHelper and then reused by every instance;
        /// Lazy&lt;T&gt; with the default mode runs the factory at most once, even across threads.
        /// </summary>
        private static readonly Lazy<IRefactoringService> s_RefactoringService = new Lazy<IRefactoringService>(
           () => ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IRefactoringService).ToString()) as IRefactoringService);

        /// <summary>
        /// Always assign this through the Interface property so that the embedded object's
        /// OwnerObject is set to this method.
        /// </summary>
        private IVarDeclObject _interface = null;
        /// <summary>
        /// Stays null until MetaObject is assigned; GetLanguageModel and GetStructuredLanguageModel
        /// throw InvalidOperationException while it is null.
        /// </summary>
        private IMetaObject _metaObject = null;
        /// <summary>
        /// Null if creating the provider threw in the constructor; RaiseEvent, AttachToEvent and
        /// DetachFromEvent then throw NotSupportedException.
        /// </summary>
        private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider = null;

        private static readonly Guid GUID_VARDECLOBJECT = new Guid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}");
        private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
        private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
        /// <summary>
        /// Persisted as a single string through UniqueIdGeneratorString rather than as its own
        /// storage element.
        /// </summary>
        private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();

        /// <summary>
        /// Filled on the first read of CompilerVersionMgr and shared by all instances afterwards.
        /// </summary>
        private static ICompilerVersionManager s_compilerVersionMgr = null;
        /// <summary>
        /// Minimum compiler version; GetStructuredLanguageModel returns null for any version below
        /// this one.
        /// </summary>
        private static readonly Version VERSION_3510 = new Version("3.5.1.0");


        public AbstractMethodObject() : base()
        {
            // Assigned through the property, so the new var-decl object's OwnerObject points at
            // this method from construction on.
            Interface = ComponentManager.Singleton.CreateInstance(GUID_VARDECLOBJECT) as IVarDeclObject;
            // A failure to create the extension provider is swallowed so construction still
            // succeeds. Only event forwarding depends on the field; IsFunctionAvailable and
            // CallFunction are handled here and do not use it.
            try
            {
                _baseGenericInterfaceExtensionProvider = ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER) as IGenericInterfaceExtensionProvider;
            }
            catch
            {
            }
        }


        #region IMethodObject Members

        public IMetaObject MetaObject
        {
            get { return _metaObject; }
            // Every assignment re-runs UpdateImplementation, so the implementation's owner is set
            // again even when the same meta object is assigned twice.
            set
            {
                _metaObject = value;

                UpdateImplementation();
            }
        }


        /// <summary>
        /// Subclasses decide where the implementation is stored. It may be null: every member here
        /// checks for null before using it.
        /// </summary>
        public abstract IImplementationObject Implementation
        {
            get;
            set;
        }


        /// <summary>
        /// Stored under the name "Interface" and deep-copied when the object is duplicated, so a
        /// duplicate gets its own declaration part.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [DefaultSerialization("Interface")]
        public IVarDeclObject Interface
        {
            get { return _interface; }
            // The value must be non-null and implement IEmbeddedObject. Otherwise the cast or the
            // OwnerObject assignment throws, after _interface has already been overwritten.
            set
            {
                _interface = value;
                ((IEmbeddedObject)_interface).OwnerObject = this;
            }
        }


        /// <summary>
        /// Returns the same object as Interface.
        /// </summary>
        public IVarDeclObject VarDeclObject
        {
            get { return Interface; }
        }


        public abstract IEmbeddedObject[] EmbeddedObjects
        {
            get;
        }


        #endregion

        #region static methods

        /// <summary>
        /// Static, so callers can get the POU namespace GUID without an instance; the instance
        /// property Namespace returns the same value.
        /// </summary>
        public static Guid NamespaceGuid
        {
            get { return GUID_POUNAMESPACE; }
        }

        #endregion static methods

        #region INamespaceMember Member

        public Guid Namespace
        {
            get { return NamespaceGuid; }
        }

        #endregion

        #region INamedObject members

        /// <summary>
        /// Same rule as the static CheckIdentifier. The name is judged only by the language
        /// scanner, not by uniqueness or by the object's context.
        /// </summary>
        public bool CheckName(string stName)
        {
            return CheckIdentifier(stName);
        }

        /// <summary>
        /// Checks, if stName is a valid identifier.
        /// </summary>
        /// <param name="stName">identifier</param>
        /// <returns>true, if stName is a valid identifier, else false</returns>
        public static bool CheckIdentifier(string stName)
        {
            // The scanner is created over the name alone; the meaning of the four flags belongs to
            // the language model manager.
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stName, true, true, true, true);
            Debug.Assert(scanner != null);

            IToken identToken;
            // Match returns the length of the identifier token it recognises at the start of
            // stName. Any positive length counts as valid: a match of length 3 gives true, a match
            // of length 0 gives false. The length is not compared with stName.Length.
            int len = scanner.Match(TokenType.Identifier, true, out identToken);
            return len > 0;
        }

        #endregion

        #region IEmbeddedObject2 Members

        /// <summary>
        /// Only the declaration part is told about the rename; the implementation part is not
        /// notified here.
        /// </summary>
        public void HandleRenamed()
        {
            if (_interface != null)
            {
                _interface.HandleRenamed();
            }
        }

        /// <summary>
        /// Builds XML of the form language-model (optional application-id, plclogic-id and
        /// library-id attributes) containing a method element with id, pou-id and name attributes
        /// and interface and body text elements. It requires MetaObject to be set.
        /// </summary>
        public string GetLanguageModel()
        {
            if (_metaObject == null)
                throw new InvalidOperationException("This object does not belong to a meta object.");

            Guid deviceGuid, applicationGuid;
            // GetParentGuids sets at most one of the two GUIDs to a non-empty value, so the output
            // carries at most one of application-id and plclogic-id.
            GetParentGuids(out deviceGuid, out applicationGuid);

            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(stringWriter);

            writer.WriteStartElement("language-model");
            // An empty GUID means the ancestor was not found or had another type, so the attribute
            // is left out rather than written as zeros.
            if (applicationGuid != Guid.Empty)
                writer.WriteAttributeString("application-id", applicationGuid.ToString());
            if (deviceGuid != Guid.Empty)
                writer.WriteAttributeString("plclogic-id", deviceGuid.ToString());
            // The project is looked up by the meta object's handle, and library-id is written only
            // when that project is a library.
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            Debug.Assert(project != null);
            if (project.Library)
                writer.WriteAttributeString("library-id", project.Id);

            writer.WriteStartElement("method");
            // id is the method's own object GUID and pou-id its parent's, both written in
            // XmlConvert's GUID text form.
            writer.WriteAttributeString("id", XmlConvert.ToString(this._metaObject.ObjectGuid));
            writer.WriteAttributeString("pou-id", XmlConvert.ToString(this._metaObject.ParentObjectGuid));
            writer.WriteAttributeString("name", this._metaObject.Name);

            StringBuilder interfaceContent = new StringBuilder();
            StringBuilder implementationContent = new StringBuilder();

            // The interface's implementation snippet goes into the body element together with the
            // implementation's own snippet, not into the interface element.
            string declarationSnippet = this.Interface.GetDeclarationSnippet();
            string declarationSnippet2 = this.Implementation != null ? this.Implementation.GetDeclarationSnippet() : null;
            string implementationSnippet = this.Interface.GetImplementationSnippet();
            string implementationSnippet2 = this.Implementation != null ? this.Implementation.GetImplementationSnippet() : null;
            string declPragma = null;
            if (this.Implementation is ISignatureAttribute)
            {
                declPragma = (this.Implementation as ISignatureAttribute).SignatureAttributes;
            }
            if (declPragma == null)
                declPragma = string.Empty;

            if (declarationSnippet != null)
                interfaceContent.AppendFormat("{0}\r\n{1}\r\n", declPragma, declarationSnippet);
            if (declarationSnippet2 != null)
                interfaceContent.AppendFormat("{0}\r\n", declarationSnippet2);
            // The body text is the interface's implementation snippet followed by the
            // implementation's, each ended by CRLF; a null snippet adds nothing.
            if (implementationSnippet != null)
                implementationContent.AppendFormat("{0}\r\n", implementationSnippet);
            if (implementationSnippet2 != null)
                implementationContent.AppendFormat("{0}\r\n", implementationSnippet2);

            // WriteElementString escapes the snippet text, so markup characters in code do not
            // break the XML.
            writer.WriteElementString("interface", interfaceContent.ToString());
            writer.WriteElementString("body", implementationContent.ToString());

            // Closes method and then language-model. Close flushes the writer, which has to happen
            // before stringWriter.ToString is read.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Close();
            return stringWriter.ToString();
        }

        /// <summary>
        /// Retrieves, whether the object can be renamed.
        /// </summary>
        public bool CanRename
        {
            get { return true; }
        }


        /// <summary>
        /// Gets the text at a given position in object
        /// This text appears in list of 'goto position'.
        /// </summary>
        /// <param name="nPosition">position</param>
        /// <returns>Text at position of the POU object</returns>
        public string GetPositionText(long nPosition)
        {
            // The interface is asked first, and the implementation only when the interface returns
            // no text. The matching resource label ("Decl" or "Impl") is appended in parentheses,
            // so text "a := 1" from the interface becomes "a := 1 (Decl)". The method returns null
            // when neither part has text for the position.
            String stObjPart = null;
            String stPOUPart = null;

            if (Interface != null)
            {
                stObjPart = ((IEmbeddedObject)Interface).GetPositionText(nPosition);
                stPOUPart = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Decl");
            }

            if (stObjPart == null && Implementation != null)
            {
                stObjPart = ((IEmbeddedObject)Implementation).GetPositionText(nPosition);
                stPOUPart = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Impl");
            }

            if (stObjPart != null && stPOUPart != null)
            {
                return String.Format("{0} ({1})", stObjPart, stPOUPart);
            }

            return null;
        }

        /// <summary>
        /// Retrieves the exact content of the POU defined by the uniqueId at start position.
        /// </summary>
        /// <param name="nPosition">Position at that the content starts.</param>
        /// <param name="nLength">Returns the length of the matched text.</param>
        /// <param name="bWord">Whether only a whole word or the exact match shall be returned.</param>
        /// <returns>The exact match or null if no text was matched.</returns>
        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            // Same priority as GetPositionText: the interface's answer wins, and the
            // implementation is consulted only when the interface returns null. nPosition and
            // nLength come back through the ref parameters of whichever part was asked.
            String stRetval = null;

            if (Interface != null)
            {
                stRetval = ((IEmbeddedObject)Interface).GetContentString(ref nPosition, ref nLength, bWord);
            }

            if (stRetval == null && Implementation != null)
            {
                stRetval = ((IEmbeddedObject)Implementation).GetContentString(ref nPosition, ref nLength, bWord);
            }

            return stRetval;
        }


        // don't use storage tools to save the unique id generator, because we don't want an xml element in storage, 
        // but a single string property directly in the setup section
        [DefaultSerialization("UniqueIdGenerator")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.None)]
        private string UniqueIdGeneratorString
        {
            // StoreToString and RestoreFromString must stay inverse to each other so that ids
            // survive saving and loading. Duplication does not copy the generator, as the
            // attribute above specifies.
            get
            {
                return _idGen.StoreToString();
            }
            set
            {
                _idGen.RestoreFromString(value);
            }
        }

        /// <summary>
        /// Gets the local unique id generator.
        /// The local unique id generator is a local object provider which is used to make common dependencies in different embedded objects 
        /// of this object available. E.g. used to bind the error list to the method object, without the need that both Interface and
        /// Implementation objects are POU parts.
        /// </summary>
        public IUniqueIdGenerator UniqueIdGenerator
        {
            get { return _idGen; }
        }


        #endregion

        #region OgPouObject Members

        /// <summary>
        /// All three relationship checks delegate to Common and pass the runtime type, so
        /// subclasses get rules keyed on their own type.
        /// </summary>
        public bool AcceptsChildObject(Type childObjectType)
        {
            return Common.AcceptsChildObject(childObjectType);
        }


        public bool AcceptsParentObject(IObject parentObject)
        {
            return Common.AcceptsParentObject(parentObject, GetType(), true);
        }


        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return Common.CheckRelationships(parentObject, childObjects, GetType());
        }


        /// <summary>
        /// Protected so that subclasses can re-own the implementation after replacing it. It does
        /// nothing while Implementation is null.
        /// </summary>
        protected void UpdateImplementation()
        {
            if (Implementation != null)
                ((IEmbeddedObject)Implementation).OwnerObject = this;
        }

        #endregion


        #region IFindReplace2 Member
        /// <summary>
        /// Concatenates the interface blocks and then the implementation blocks. A part that does
        /// not implement IFindReplace, or that returns null, adds nothing, so the result is never
        /// null and is an empty array when neither part contributes.
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            IFindReplace interfaceFindReplace = Interface as IFindReplace;
            IFindReplace implementationFindReplace = Implementation as IFindReplace;

            ArrayList searchableTextBlocks = new ArrayList();

            if (interfaceFindReplace != null)
            {
                SearchableTextBlock[] interfaceSearchableTextBlocks = interfaceFindReplace.GetSearchableTextBlocks();
                if (interfaceSearchableTextBlocks != null)
                {
                    searchableTextBlocks.AddRange(interfaceSearchableTextBlocks);
                }
            }

            if (implementationFindReplace != null)
            {
                SearchableTextBlock[] implementationSearchableTextBlocks = implementationFindReplace.GetSearchableTextBlocks();
                if (implementationSearchableTextBlocks != null)
                {
                    searchableTextBlocks.AddRange(implementationSearchableTextBlocks);
                }
            }

            SearchableTextBlock[] retval = new SearchableTextBlock[searchableTextBlocks.Count];
            searchableTextBlocks.CopyTo(retval);

            return retval;
        }

        /// <summary>
        /// Returns null when o supports neither IFindReplace2 nor the generic
        /// "GetSearchableTextBlocks" function; callers treat null as "unknown". The direct
        /// interface is preferred over the XML round trip when both are available.
        /// </summary>
        static SearchableTextBlock[] GetSearchableTextBlocks(object o, long nPosition, int nLength)
        {
            SearchableTextBlock[] retval = null;
            if (o != null && o is IFindReplace2)
            {
                retval = ((IFindReplace2)o).GetSearchableTextBlocks(nPosition, nLength);
            }
            else if (o != null && o is IGenericInterfaceExtensionProvider && (o as IGenericInterfaceExtensionProvider).IsFunctionAvailable("GetSearchableTextBlocks"))
            {
                // build function data
                XmlDocument functionData = new XmlDocument();
                // The input XML is Input containing nPosition and nLength as decimal text. This is
                // exactly what CallFunction below reads with long.Parse and int.Parse.
                functionData.AppendChild(functionData.CreateElement("Input"));
                functionData.DocumentElement.AppendChild(functionData.CreateElement("nPosition"));
                functionData.DocumentElement["nPosition"].InnerText = nPosition.ToString();
                functionData.DocumentElement.AppendChild(functionData.CreateElement("nLength"));
                functionData.DocumentElement["nLength"].InnerText = nLength.ToString();

                // call interface function on object
                XmlDocument functionOutput = (o as IGenericInterfaceExtensionProvider).CallFunction("GetSearchableTextBlocks", functionData);

                // convert output data
                List<SearchableTextBlock> searchableTextBlocks = new List<SearchableTextBlock>();
                // Only SearchableTextBlock elements directly under the output root are read; text
                // nodes, comments and other element names are skipped.
                foreach (XmlNode node in functionOutput.DocumentElement.ChildNodes)
                {
                    if (!(node is XmlElement) || node.Name != "SearchableTextBlock") continue;

                    SearchableTextBlock searchableTextBlock = new SearchableTextBlock();
                    // A missing Text element gives a null Text, which is how CallFunction encodes
                    // a null Text.
                    searchableTextBlock.Text = (node as XmlElement)["Text"] != null ? (node as XmlElement)["Text"].InnerText : null;
                    if ((node as XmlElement)["PositionIds"] != null)
                    {
                        List<long> positionIds = new List<long>();
                        foreach (XmlNode positionIdNode in (node as XmlElement)["PositionIds"].ChildNodes)
                        {
                            if (!(positionIdNode is XmlElement) || positionIdNode.Name != "PositionId") continue;
                            long positionId;
                            // Entries that do not parse are dropped without error. For example,
                            // PositionId values "12", "x" and "7" give [12, 7].
                            if (long.TryParse((positionIdNode as XmlElement).InnerText, out positionId))
                            {
                                positionIds.Add(positionId);
                            }
                        }
                        searchableTextBlock.PositionIds = positionIds.ToArray();
                    }
                    else
                    {
                        // A missing PositionIds container maps to null, while a present but empty
                        // container maps to an empty array. This mirrors how CallFunction writes
                        // the container only for non-null arrays.
                        searchableTextBlock.PositionIds = null;
                    }
                    if ((node as XmlElement)["PositionOffsets"] != null)
                    {
                        List<int> positionOffsets = new List<int>();
                        foreach (XmlNode positionOffsetNode in (node as XmlElement)["PositionOffsets"].ChildNodes)
                        {
                            if (!(positionOffsetNode is XmlElement) || positionOffsetNode.Name != "PositionOffset") continue;
                            int positionOffset;
                            if (int.TryParse((positionOffsetNode as XmlElement).InnerText, out positionOffset))
                            {
                                positionOffsets.Add(positionOffset);
                            }
                        }
                        searchableTextBlock.PositionOffsets = positionOffsets.ToArray();
                    }
                    else
                    {
                        // The same null-versus-empty mapping as for PositionIds applies to the
                        // offsets.
                        searchableTextBlock.PositionOffsets = null;
                    }

                    searchableTextBlocks.Add(searchableTextBlock);
                }
                retval = searchableTextBlocks.ToArray();
            }
            return retval;
        }

        /// <summary>
        /// All or nothing. If a present part cannot supply blocks, the whole result is null, even
        /// when the other part succeeded. A null Interface or Implementation is skipped and does
        /// not count as a failure.
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
        {
            // combine results from interface and implementation
            List<SearchableTextBlock> searchableTextBlocks = new List<SearchableTextBlock>();

            if (Interface != null)
            {
                SearchableTextBlock[] interfaceSearchableTextBlocks = GetSearchableTextBlocks(Interface, nPosition, nLength);
                if (interfaceSearchableTextBlocks != null)
                {
                    searchableTextBlocks.AddRange(interfaceSearchableTextBlocks);
                }
                else
                {
                    // can't search text blocks in interface => result is unknown
                    return null;
                }
            }
            if (Implementation != null)
            {
                SearchableTextBlock[] implementationSearchableTextBlocks = GetSearchableTextBlocks(Implementation, nPosition, nLength);
                if (implementationSearchableTextBlocks != null)
                {
                    searchableTextBlocks.AddRange(implementationSearchableTextBlocks);
                }
                else
                {
                    // can't search text blocks in implementation => result is unknown
                    return null;
                }
            }

            return searchableTextBlocks.ToArray();
        }

        /// <summary>
        /// The same position, length and replacement go to both parts, interface first. A part that
        /// does not implement IFindReplace is skipped.
        /// </summary>
        public void Replace(long nPosition, int nLength, String stReplacement)
        {
            IFindReplace interfaceFindReplace = Interface as IFindReplace;
            IFindReplace implementationFindReplace = Implementation as IFindReplace;

            if (interfaceFindReplace != null)
            {
                interfaceFindReplace.Replace(nPosition, nLength, stReplacement);
            }

            if (implementationFindReplace != null)
            {
                implementationFindReplace.Replace(nPosition, nLength, stReplacement);
            }
        }

        #endregion

        #region IGenericInterfaceExtensionProvider Members

        /// <summary>
        /// Event handling exists only through the provider created in the constructor; without it,
        /// all three event methods throw NotSupportedException.
        /// </summary>
        public void RaiseEvent(string stEvent, XmlDocument eventData)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
            {
                _baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public void AttachToEvent(string stEvent, GenericEventDelegate callback)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
            {
                _baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
        {
            if (_baseGenericInterfaceExtensionProvider != null)
            {
                _baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only "GetSearchableTextBlocks" is advertised, and the static helper above checks this
        /// before it calls CallFunction on another object. A null name throws
        /// ArgumentNullException.
        /// </summary>
        public bool IsFunctionAvailable(string stFunction)
        {
            if (stFunction == null) throw new ArgumentNullException("stFunction");

            switch (stFunction)
            {
                case "GetSearchableTextBlocks":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An unknown function name still returns a document with an empty Output root rather than
        /// throwing. For "GetSearchableTextBlocks", the input needs nPosition and nLength child
        /// elements with numeric text; Parse or the element lookup throws otherwise.
        /// </summary>
        public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
        {
            if (stFunction == null) throw new ArgumentNullException("stFunction");
            if (functionData == null) throw new ArgumentNullException("functionData");

            XmlDocument output = new XmlDocument();
            output.AppendChild(output.CreateElement("Output"));
            switch (stFunction)
            {
                case "GetSearchableTextBlocks":
                    {
                        long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
                        int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
                        SearchableTextBlock[] searchableTextBlocks = GetSearchableTextBlocks(nPosition, nLength);
                        // A null (unknown) result from GetSearchableTextBlocks and an empty result
                        // both produce an Output element with no children.
                        if (searchableTextBlocks != null)
                        {
                            foreach (SearchableTextBlock searchableTextBlock in searchableTextBlocks)
                            {
                                XmlElement item = output.CreateElement("SearchableTextBlock");
                                output.DocumentElement.AppendChild(item);

                                // Null members are omitted rather than written empty, which lets
                                // the static parser restore them as null.
                                if (searchableTextBlock.Text != null)
                                {
                                    XmlElement text = output.CreateElement("Text");
                                    item.AppendChild(text);
                                    text.InnerText = searchableTextBlock.Text;
                                }
                                if (searchableTextBlock.PositionIds != null)
                                {
                                    XmlElement positionIds = output.CreateElement("PositionIds");
                                    item.AppendChild(positionIds);

                                    foreach (long l in searchableTextBlock.PositionIds)
                                    {
                                        XmlElement positionId = output.CreateElement("PositionId");
                                        positionIds.AppendChild(positionId);
                                        positionId.InnerText = l.ToString();
                                    }
                                }
                                if (searchableTextBlock.PositionOffsets != null)
                                {
                                    XmlElement positionOffsets = output.CreateElement("PositionOffsets");
                                    item.AppendChild(positionOffsets);

                                    foreach (int i in searchableTextBlock.PositionOffsets)
                                    {
                                        XmlElement positionOffset = output.CreateElement("PositionOffset");
                                        positionOffsets.AppendChild(positionOffset);
                                        positionOffset.InnerText = i.ToString();
                                    }
                                }
                            }
                        }
                        break;
                    }
            }

            return output;
        }

        #endregion

        #region GetStructuredLanguageModel

        /// <summary>
        /// Builds a language model that holds one POU for this method. It throws on a null builder
        /// or an unset meta object, and returns null when the builder is not an
        /// ILanguageModelBuilder3 or the compiler version is below VERSION_3510.
        /// </summary>
        public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder)
        {
            if (lmbuilder == null) throw new ArgumentNullException("lmbuilder");
            if (_metaObject == null)
                throw new InvalidOperationException("This object does not belong to a meta object.");

            ILanguageModelBuilder3 builder = lmbuilder as ILanguageModelBuilder3;
            if (builder == null)
                return null;

            if ((Version)CompilerVersionMgr.CompilerVersionToUse() < VERSION_3510)
                return null;

            Guid deviceGuid, applicationGuid;
            GetParentGuids(out deviceGuid, out applicationGuid);


            // Stays empty for non-library projects. This matches GetLanguageModel, which writes
            // library-id only for libraries.
            string libraryId = String.Empty;
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            Debug.Assert(project != null);
            if (project.Library)
                libraryId = project.Id;

            ILanguageModel lm = lmbuilder.CreateLanguageModel(deviceGuid, applicationGuid, _metaObject.ObjectGuid, libraryId);

            // create POU
            ILMPOU pouMethod = lmbuilder.CreatePou(_metaObject.Name, _metaObject.ObjectGuid);
            // POUGuid repeats the GUID given to CreatePou, and ParentObjectGuid links the POU to
            // the owning object.
            pouMethod.POUGuid = this._metaObject.ObjectGuid;
            pouMethod.ParentObjectGuid = this._metaObject.ParentObjectGuid;

            // custom attributes (from interface snippet)
            ISequenceStatement attribPart = null;
            // Each of the four parts is built the same way. A structured snippet is tried first,
            // and the text snippet is parsed only when the part is not a provider or the provider
            // returns null.
            if (this.Interface is IStructuredLanguageModelSnippetProvider)
            {
                Operator op;
                string snippetPattern;
                attribPart = ((IStructuredLanguageModelSnippetProvider)Interface).GetStructuredDeclarationSnippet(builder, out op, out snippetPattern);
            }
            if (attribPart == null)
            {
                string attribSnippet = this.Interface.GetDeclarationSnippet();
                // The interface declaration snippet is parsed with the flag false, while the
                // implementation's declaration snippet below uses true.
                if (attribSnippet != null)
                    attribPart = builder.ParseInterfaceSnippet(attribSnippet, false);
            }

            // custom attributes (from implementation object)
            ISequenceStatement attribPart2 = null;
            if (this.Implementation != null)
            {
                if (this.Implementation is IStructuredLanguageModelSnippetProvider)
                {
                    Operator op;
                    string snippetPattern;
                    attribPart2 = ((IStructuredLanguageModelSnippetProvider)Implementation).GetStructuredDeclarationSnippet(builder, out op, out snippetPattern);
                }
                if (attribPart2 == null)
                {
                    string attribSnippet2 = this.Implementation.GetDeclarationSnippet();
                    if (attribSnippet2 != null)
                        attribPart2 = builder.ParseInterfaceSnippet(attribSnippet2, true);
                }
            }

            // build interface
            ISequenceStatement interfacePart = null;
            if (this.Interface is IStructuredLanguageModelSnippetProvider)
            {
                interfacePart = ((IStructuredLanguageModelSnippetProvider)Interface).GetStructuredImplementationSnippet(builder);
            }
            if (interfacePart == null)
            {
                // The interface's implementation snippet is parsed as ST and ends up in the POU
                // body, in the same way as in GetLanguageModel.
                string declarationText = this.Interface.GetImplementationSnippet();
                if (declarationText != null)
                    interfacePart = builder.ParseSTSnippet(declarationText, true);
            }

            // build body
            ISequenceStatement bodyPart = null;
            if (this.Implementation != null)
            {
                if (this.Implementation is IStructuredLanguageModelSnippetProvider)
                {
                    bodyPart = ((IStructuredLanguageModelSnippetProvider)Implementation).GetStructuredImplementationSnippet(builder);
                }
                if (bodyPart == null)
                {
                    string bosyString = this.Implementation.GetImplementationSnippet();
                    if (bosyString != null)
                        bodyPart = builder.ParseSTSnippet(bosyString, true);
                }
            }

            // signature attributes
            ISequenceStatement signatureAttributes = null;
            // Signature attributes are read only from an implementation that implements
            // ISignatureAttribute, and a null value adds nothing.
            if (Implementation is ISignatureAttribute)
            {
                string attributes = (Implementation as ISignatureAttribute).SignatureAttributes;
                if (attributes != null)
                    signatureAttributes = builder.ParseSTSnippet(attributes, true);
            }

            // create complete interface statement list
            ISequenceStatement interfaceStatement = builder.CreateSequenceStatement(null);
            if (signatureAttributes != null)
            {
                foreach (IStatement statement in signatureAttributes.Statements)
                {
                    interfaceStatement.AddStatement(statement);
                }
            }
            if (attribPart != null)
            {
                foreach (IStatement statement in attribPart.Statements)
                {
                    interfaceStatement.AddStatement(statement);
                }
            }
            if (attribPart2 != null)
            {
                foreach (IStatement statement in attribPart2.Statements)
                {
                    interfaceStatement.AddStatement(statement);
                }
            }

            // create complete implementation statement list
            ISequenceStatement implementationStatement = builder.CreateSequenceStatement(null);
            if (interfacePart != null)
            {
                foreach (IStatement statement in interfacePart.Statements)
                {
                    implementationStatement.AddStatement(statement);
                }
            }
            if (bodyPart != null)
            {
                foreach (IStatement statement in bodyPart.Statements)
                {
                    implementationStatement.AddStatement(statement);
                }
            }

            // store POU elements in POU
            pouMethod.Interface = interfaceStatement;
            pouMethod.Body = implementationStatement;

            // insert POU into model
            lm.AddPou(pouMethod);

            return lm;
        }

        /// <summary>
        /// Walks two levels up: from the method to its parent, and then to that parent's parent. If
        /// the grandparent is an application, only applicationGuid is set. Otherwise, if it is a
        /// PLC logic object, only deviceGuid is set. In every other case both stay empty. It relies
        /// on _metaObject being set, which both callers check first.
        /// </summary>
        private void GetParentGuids(out Guid deviceGuid, out Guid applicationGuid)
        {
            deviceGuid = Guid.Empty;
            applicationGuid = Guid.Empty;
            if (_metaObject.ParentObjectGuid != Guid.Empty)
            {
                IMetaObjectStub parentMetaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(this._metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                Debug.Assert(parentMetaObjectStub != null);
                if (parentMetaObjectStub.ParentObjectGuid != Guid.Empty)
                {
                    IMetaObjectStub parentParentMetaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(this._metaObject.ProjectHandle, parentMetaObjectStub.ParentObjectGuid);
                    Debug.Assert(parentParentMetaObjectStub != null);
                    if (typeof(IApplicationObject).IsAssignableFrom(parentParentMetaObjectStub.ObjectType))
                    {
                        applicationGuid = parentParentMetaObjectStub.ObjectGuid;
                        return;
                    }
                    if (typeof(IPlcLogicObject).IsAssignableFrom(parentParentMetaObjectStub.ObjectType))
                    {
                        deviceGuid = parentParentMetaObjectStub.ObjectGuid;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ICompilerVersionManager instance.
        /// </summary>
        private static ICompilerVersionManager CompilerVersionMgr
        {
            get
            {
                // The cache is filled only by a non-null lookup result; a null result leads to a
                // fresh lookup on the next read.
                if (s_compilerVersionMgr == null)
                {
                    s_compilerVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
                }
                return s_compilerVersionMgr;
            }
        }

        #endregion


        #region ISupportRefactoring Members

        /// <summary>
        /// The interface is always included, and the implementation is added to the array only when
        /// it is non-null, so the helper never receives a null entry for it.
        /// </summary>
        public bool Supports(Type operation)
        {
            if (Implementation != null)
            {
                return RefactoringHelper.CheckRefactoringSupportForEmbeddedObjects(
                    operation, new IEmbeddedObject[] { Interface, Implementation });
            }
            else
            {
                return RefactoringHelper.CheckRefactoringSupportForEmbeddedObjects(
                    operation, new IEmbeddedObject[] { Interface });
            }
        }


        /// <summary>
        /// Uses the same part selection as Supports, so the parts that are checked are the parts on
        /// which the operation is performed.
        /// </summary>
        public bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent, ICrossRefCollection crossReferences)
        {
            if (Implementation != null)
            {
                return RefactoringHelper.PerformRefactoringForEmbeddedObjects(
                    refactoringEvent, crossReferences, new IEmbeddedObject[] { Interface, Implementation });
            }
            else
            {
                return RefactoringHelper.PerformRefactoringForEmbeddedObjects(
                    refactoringEvent, crossReferences, new IEmbeddedObject[] { Interface });
            }
        }


        static IRefactoringHelper RefactoringHelper
        {
            // The first access triggers the lazy service lookup declared at the top of the class.
            get { return s_RefactoringService.Value.Helper; }
        }


        #endregion
    }
}
