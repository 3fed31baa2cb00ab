/*
 * Presents an embedded variable-declaration object as a program-unit interface and builds compiler
 * input from it. The constructor creates that embedded object and an optional generic extension
 * provider. Find/replace, position text and renaming are forwarded to the embedded object.
 * GetLanguageModel emits an XML string and GetStructuredLanguageModel builds the same content
 * through a builder; both merge the embedded declaration with implicit declarations from the
 * owning meta object's sub-objects. Both need MetaObject to be set, and both return null while an
 * implicit-declaration sub-object is not yet loaded. Event calls go to the optional provider, and
 * refactoring goes to a lazily resolved shared service.
 */
namespace PELTELOR.ElreVia.InterfaceObject
{
	#region Using Directives

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VarDeclObject;

#endregion

	/// <summary>
	/// This object represents the PLC language interface. It can be embedded e.g. into a function block.
	/// </summary>
	[TypeGuid("{6654496C-404D-479a-AAD2-8551054E5F1E}")]
	[StorageVersion("3.3.0.0")]
	public class InterfaceObject : GenericObject2, IInterfaceObject, ILanguageModelProvider, IFindReplace2, IGenericInterfaceExtensionProvider, IStructuredLanguageModelProvider, PELTELOR.ElreVia.Refactoring.ISupportRefactoring
	{
	#region Class Variables

		/// <summary>
		/// Lazy defers the system-instance lookup until Supports or Perform first reads
		/// RefactoringHelper, so the service is resolved once per process. The default
		/// Lazy&lt;T&gt; mode ensures only one thread runs the factory.
		/// </summary>
		private static readonly Lazy<PELTELOR.ElreVia.Refactoring.IRefactoringService> s_RefactoringService = new Lazy<Refactoring.IRefactoringService>(() => (Refactoring.IRefactoringService)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(Refactoring.IRefactoringService).ToString()));
		
		private static Refactoring.IRefactoringHelper RefactoringHelper { get { return s_RefactoringService.Value.Helper; } }

		/// <summary>
		/// Compreh: GUID of the type of the Interface property.
		/// </summary>
		private static readonly Guid GUID_VARDECLOBJECT = new Guid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}");
		
		/// <summary>
		/// Compreh: GUID of the namespace of a function block.
		/// </summary>
		private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");

		/// <summary>
		/// Compreh: GUID of the generic interface extension provider of the POU object.
		/// </summary>
		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
		/// <summary>
		/// Filled on first read of CompilerVersionMgr and shared by all instances; it stays null
		/// until a lookup returns a matching instance.
		/// </summary>
		private static ICompilerVersionManager s_compilerVersionMgr = null;

		/// <summary>
		/// Its state is persisted only through the private UniqueIdGeneratorString property, which
		/// is reset to its default value when the object is duplicated.
		/// </summary>
		private IUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();
		
		/// <summary>
		/// Holds the referenced IVarDeclObject of the meta object.
		/// </summary>
		private IVarDeclObject _interface;

		/// <summary>
		/// Holds the meta object.
		/// </summary>
		private IMetaObject _metaObject;

		/// <summary>
		/// Holds the reference to the generic interface extension provider of the POU object.
		/// </summary>
		private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;

		private static readonly Version VERSION_3310 = new Version(3, 3, 1, 0);
		private static readonly Version VERSION_3510 = new Version(3, 5, 1, 0);
	#endregion // Class Variables

	#region Constructor

		/// <summary>
		/// Initializes a new instance of the InterfaceObject class.
		/// </summary>
		public InterfaceObject()
		{
			// Assigned through the property rather than the field so that the new embedded object
			// gets this instance as its OwnerObject.
			Interface = (IVarDeclObject)ComponentManager.Singleton.CreateInstance(GUID_VARDECLOBJECT);

			// The provider is optional: if creation throws, the field stays null and RaiseEvent,
			// AttachToEvent and DetachFromEvent throw NotImplementedException.
			try
			{
				_baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
			}
			catch
			{
				// ignore exception - optional
			}
		}

	#endregion

	#region Properties

		/// <summary>
		/// The (meta) object which encapsulates this object.
		/// </summary>
		public IMetaObject MetaObject 
		{
			get { return _metaObject; } 
			set { _metaObject = value; }
		}

		/// <summary>
		/// Compreh: Returns all embedded objects.
		/// </summary>
		public IEmbeddedObject[] EmbeddedObjects
		{ 
			// Always returns a one-element array holding the current embedded interface, even when
			// that is null.
			get { return new IEmbeddedObject[] { _interface }; }
		}

		/// <summary>
		/// The interface object.
		/// Compreh: Reference to the IVarDeclObject embedded into the InterfaceObject..
		/// </summary>
		[DefaultSerialization("Interface"), DefaultDuplication(DuplicationMethod.Reference), StorageVersion("3.3.0.0")]
		public IVarDeclObject Interface
		{ 
			get { return _interface; }
			set 
			{
				// The owner link is set right after storing, so a null value is stored and then
				// causes a NullReferenceException on the OwnerObject assignment.
				_interface = value;
				((IEmbeddedObject)_interface).OwnerObject = this;
			}
		}

		/// <summary>
		/// Compreh: GUID of the given namespace of a function block.
		/// </summary>
		public Guid Namespace
		{
			get {return InterfaceObject.NamespaceGuid;}
		}

		public static Guid NamespaceGuid
		{
			get {return GUID_POUNAMESPACE;}
		}

		/// <summary>
		/// Compreh: OTC GUID for InterfaceObject
		/// </summary>
		/// <value>TypeGuid.</value>
		public static System.Guid TypeGuid
		{ 
			// Reads the TypeGuid attribute by reflection on every access; indexing [0] relies on
			// the attribute declared on this class.
			get { return ((TypeGuidAttribute)(typeof(InterfaceObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0])).Guid;}
		}

	#endregion // Properties


	#region Methods

		/// <summary>
		/// Checks if a name is valid.
		/// </summary>
		public bool CheckName(string stName)
		{
			return CheckIdentifier(stName);
		}

		
		/// <summary>
		/// Checks if a function name is valid.
		/// </summary>
		public static bool CheckIdentifier(string stText)
		{
			IScanner scanner;
			IToken token;
			
			// The result rests entirely on the scanner: the method returns true only when Match
			// reports a positive value for an identifier token.
			scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText,true,true,true,true);
			System.Diagnostics.Debug.Assert(scanner!=null);
			return (scanner.Match(TokenType.K_Identifier, true, out token) > 0);
		}

		
		/// <summary>
		/// Checks if a name list is valid.
		/// </summary>
		public static bool CheckIdentifierList(string stText)
		{
			System.Diagnostics.Debug.Assert(stText != null);
			// Split keeps empty entries and does not trim, so "A;;B" passes an empty element and "
			// B" passes a leading space to CheckIdentifier. The first element that fails returns
			// false, and text without ';' is checked as a single element.
			string[] stValues = stText.Split(';');

			foreach(string stValue in stValues)
			{
				if(!CheckIdentifier(stValue))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Notifies about object changes
		/// </summary>
		public void HandleRenamed()
		{
			if (_interface != null)
				_interface.HandleRenamed();
		}

		/// <summary>
		/// Returns a well-formed XML document that describes the language model environment of the compiler.
		/// </summary>
		/// <returns>A well-formed XML document that describes the language model environment of the compiler.</returns>
        public string GetLanguageModel()
        {
            // Both GetLanguageModel and GetStructuredLanguageModel need the meta object for the
            // project handle, sub-objects and parent.
            if (_metaObject == null)
                throw new InvalidOperationException("This object does not belong to a meta object.");

            // Returns null rather than a partial model while an implicit-declaration sub-object is
            // still unloaded.
            if (DeferLanguageModelProvision())
                return null;

            Guid deviceGuid, appGuid;
            GetParentGuids(out deviceGuid, out appGuid);

            // Writes <language-model> containing <pou id name> with optional <interface> and
            // <body> children. Parent id attributes are written only when non-empty, and
            // GetParentGuids sets at most one of them.
            StringWriter stw = new StringWriter();
            XmlTextWriter ws = new XmlTextWriter(stw);
            ws.WriteStartElement("language-model");
            if (appGuid != Guid.Empty)
                ws.WriteAttributeString("application-id", appGuid.ToString());
            if (deviceGuid != Guid.Empty)
                ws.WriteAttributeString("plclogic-id", deviceGuid.ToString());
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            System.Diagnostics.Debug.Assert(project != null);
            // The library-id attribute is added only for library projects; the structured variant
            // passes an empty string in that case.
            if (project.Library)
                ws.WriteAttributeString("library-id", project.Id);

            ws.WriteStartElement("pou");
            ws.WriteAttributeString("id", XmlConvert.ToString(_metaObject.ObjectGuid));
            ws.WriteAttributeString("name", _metaObject.Name);

            // Holds the explicit declaration followed by each implicit declaration, and each
            // implicit declaration is followed by CRLF. The explicit declaration gets no separator
            // of its own.
            StringBuilder sbInty = new StringBuilder();

            string stDeclaration = ((ILanguageModelSnippetProvider)Interface).GetDeclarationSnippet();
            string stImplementation = ((ILanguageModelSnippetProvider)Interface).GetImplementationSnippet();

            if (stDeclaration != null)
                sbInty.Append(stDeclaration);

            // Unlike the structured model, this visits sub-objects in stored order. It loads every
            // sub-object and tests the loaded object's type.
            foreach (Guid subObj in _metaObject.SubObjectGuids)
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, subObj);
                System.Diagnostics.Debug.Assert(mo != null);

                if (mo.Object is IImplicitDeclarationSnippetProvider)
                {
                    IImplicitDeclarationSnippetProvider snippetProvider = mo.Object as IImplicitDeclarationSnippetProvider;
                    string stImplicitDeclaration = snippetProvider.GetImplicitDeclarationSnippet();
                    if (stImplicitDeclaration != null)
                        sbInty.AppendFormat("{0}\r\n", stImplicitDeclaration);
                }
            }

            // The interface element is omitted when nothing was collected, and the body element is
            // omitted when the implementation snippet is null.
            if (sbInty.Length > 0)
                ws.WriteElementString("interface", sbInty.ToString());
            if (stImplementation != null)
                ws.WriteElementString("body", stImplementation);

            // The first WriteEndElement closes pou and the second closes language-model; Close
            // flushes into the StringWriter before it is read.
            ws.WriteEndElement();

            ws.WriteEndElement();

            ws.Close();

            return stw.ToString();
        }

		
		/// <summary>
		/// Indicates whether the POU may be renamed.
		/// </summary>
		public bool CanRename
		{
			get { return true; }
		}

		/// <summary>
		/// Compreh: Returns the text at position "nPosition".
		/// </summary>
		public string GetPositionText(long nPosition)
		{
			// Without an embedded interface there is no text, so null is returned.
			if (_interface == null)
				return null;
			return _interface.GetPositionText(nPosition);
		}

		/// <summary>
		/// Compreh: Returns a searchable string
		/// </summary>
		public string GetContentString(ref long nPosition,ref int nLength,bool bWord)
		{
			if (_interface == null)
				return null;
			return _interface.GetContentString(ref nPosition, ref nLength, bWord);
		}

		/// <summary>
		/// Gets/sets the unique id generator string.
		/// </summary>
		[DefaultSerialization("UniqueIdGenerator"), DefaultDuplication(DuplicationMethod.ToDefaultValue), StorageVersion("3.3.0.0")]
		private string UniqueIdGeneratorString
		{
			// Private, but serialized through its attribute, so the generator state round-trips as
			// a string.
			get { return _idGen.StoreToString(); }
			set { _idGen.RestoreFromString(value); }
		}

		/// <summary>
		/// Compreh: Returns the unique id generator.
		/// </summary>
		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return _idGen; }
		}

		public bool AcceptsChildObject(Type childObjectType)
		{
			return Common.AcceptsChildObject(childObjectType);
		}
		public bool AcceptsParentObject(IObject parentObject)
		{
			// Delegates to the shared Common rules, passing true as the extra argument.
			return Common.AcceptsParentObject(parentObject, true);
		}
		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			return Common.CheckRelationships(parentObject, childObjects); 
		}

		/// <summary>
		/// Retrieves a list of SearchableTextBlock objects.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			// When the embedded object does not implement IFindReplace, this returns null, and
			// Replace below does nothing.
			IFindReplace fr = _interface as IFindReplace;
			if (fr == null)
				return null;

			return fr.GetSearchableTextBlocks();
		}
		
		/// <summary>
		/// Retrieves a list of SearchableTextBlock objects.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
		{
			SearchableTextBlock[] sab = null;

			// Prefers the direct IFindReplace2 call. Otherwise it uses the generic CallFunction
			// route if the embedded object advertises "GetSearchableTextBlocks". With neither, it
			// returns null.
			if (_interface != null && _interface is IFindReplace2)
				sab = ((IFindReplace2)_interface).GetSearchableTextBlocks(nPosition, nLength);
			else if (_interface != null && _interface is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)_interface).IsFunctionAvailable("GetSearchableTextBlocks"))
			{
				// Builds the request shape that CallFunction below reads: an Input root with
				// nPosition and nLength children holding the numbers as text.
				XmlDocument inputBlock = new XmlDocument();
				inputBlock.AppendChild(inputBlock.CreateElement("Input"));

				inputBlock.DocumentElement.AppendChild(inputBlock.CreateElement("nPosition"));
				inputBlock.DocumentElement["nPosition"].InnerText = nPosition.ToString();

				inputBlock.DocumentElement.AppendChild(inputBlock.CreateElement("nLength"));
				inputBlock.DocumentElement["nLength"].InnerText = nLength.ToString();
				
				XmlDocument outputBlock = ((IGenericInterfaceExtensionProvider)_interface).CallFunction("GetSearchableTextBlocks", inputBlock);
				List<SearchableTextBlock> l = new List<SearchableTextBlock>();

				// For each SearchableTextBlock element, a missing Text child gives null text, and
				// a missing PositionIds or PositionOffsets child gives a null array. Entries that
				// do not parse are skipped, so
				// <PositionIds><PositionId>12</PositionId><PositionId>x</PositionId></PositionIds>
				// yields [12].
				foreach (XmlNode n in outputBlock.DocumentElement.ChildNodes)
				{
					if (n is XmlElement && n.Name == "SearchableTextBlock")
					{
						SearchableTextBlock s = new SearchableTextBlock();
						s.Text = ((XmlElement)n)["Text"] != null ? ((XmlElement)n)["Text"].InnerText : null;
						if (((XmlElement)n)["PositionIds"] != null)
						{
							List<long> ps = new List<long>();
							foreach (XmlNode np in ((XmlElement)n)["PositionIds"].ChildNodes)
							{
								if (np is XmlElement && np.Name == "PositionId")
								{
									long x;
									if (long.TryParse(((XmlElement)np).InnerText, out x))
										ps.Add(x);
								}
							}
							s.PositionIds = ps.ToArray();
						}
						else
							s.PositionIds = null;
						if (((XmlElement)n)["PositionOffsets"] != null)
						{
							List<int> po = new List<int>();
							foreach (XmlNode np in ((XmlElement)n)["PositionOffsets"].ChildNodes)
							{
								if (np is XmlElement && np.Name == "PositionOffset")
								{
									int x;
									if (int.TryParse(((XmlElement)np).InnerText, out x))
										po.Add(x);
								}
							}
							s.PositionOffsets = po.ToArray();
						}
						else
							s.PositionOffsets = null;
						l.Add(s);
					}
				}

				sab = l.ToArray();
			}
			
			return sab;
		}

		/// <summary>
		/// Do a replacement
		/// </summary>
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			// Does nothing when the embedded object does not support find/replace.
			IFindReplace fr = _interface as IFindReplace;
			if (fr != null)
				fr.Replace(nPosition, nLength, stReplacement);
		}

		/// <summary>
		/// Raises the given POU event. Implements IGenericInterfaceExtensionProvider.
		/// </summary>
		public void RaiseEvent(string stEvent, XmlDocument eventData)
		{
			// Events are handled only by the optional provider created in the constructor.
			if (_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			}
			else
				throw new NotImplementedException();
		}

		/// <summary>
		/// Registers a callback handler for the given event of the POU.
		/// </summary>
		public void AttachToEvent(string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
			else
				throw new NotImplementedException();
		}

		/// <summary>
		/// Unregisters a callback handler for the given event.
		/// </summary>
		public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
			else
				throw new NotImplementedException();
		}

		/// <summary>
		/// Indicates whether or not the POU supports the given function.
		/// </summary>
		public bool IsFunctionAvailable(string stFunction)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");
			// "GetSearchableTextBlocks" is the only name reported as available; every other name
			// returns false.
			switch (stFunction)
			{
				case "GetSearchableTextBlocks":
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Calls the given function of the POU.
		/// </summary>
		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");
			if (functionData == null)
				throw new ArgumentNullException("functionData");

			// The Output root is always created, so an unknown function name returns an empty
			// Output document instead of throwing.
			XmlDocument outputBlock = new XmlDocument();

			outputBlock.AppendChild(outputBlock.CreateElement("Output"));

			switch (stFunction)
			{
				case "GetSearchableTextBlocks":
				{
					// Expects the Input shape built above. A missing element throws
					// NullReferenceException, and non-numeric text throws FormatException.
					long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
					int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
					
					// Forwards to this object's GetSearchableTextBlocks and therefore to the
					// embedded interface. A null result leaves Output empty.
					SearchableTextBlock[] sab = GetSearchableTextBlocks(nPosition, nLength);
					if (sab != null)
					{
						foreach (SearchableTextBlock s in sab)
						{
							XmlElement searchableTextBlock = outputBlock.CreateElement("SearchableTextBlock");
							outputBlock.DocumentElement.AppendChild(searchableTextBlock);

							// A null Text or null array writes no child, which the reader above
							// maps back to null. An empty array writes an empty container, which
							// reads back as an empty array, so the XML round-trips both cases.
							if (s.Text != null)
							{
								XmlElement txt = outputBlock.CreateElement("Text");
								searchableTextBlock.AppendChild(txt);

								txt.InnerText = s.Text;
							}

							if (s.PositionIds != null)
							{
								XmlElement pis = outputBlock.CreateElement("PositionIds");
								searchableTextBlock.AppendChild(pis);

								foreach (long pi in s.PositionIds)
								{
									XmlElement posi = outputBlock.CreateElement("PositionId");
									pis.AppendChild(posi);

									posi.InnerText = pi.ToString();
								}
							}

							if (s.PositionOffsets != null)
							{
								XmlElement pos = outputBlock.CreateElement("PositionOffsets");
								searchableTextBlock.AppendChild(pos);

								foreach (int po in s.PositionOffsets)
								{
									XmlElement posi = outputBlock.CreateElement("PositionOffset");
									pos.AppendChild(posi);

									posi.InnerText = po.ToString();
								}
							}
						}
					}

					break;
				}
			}

			return outputBlock;
		}

		/// <summary>
		/// Returns a language model collection object that describes the statement list for the entity.
		/// </summary>
		/// <param name="lmbuilder">The language model builder.</param>
		public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder)
		{
			if (lmbuilder == null)
				throw new ArgumentNullException("lmbuilder");

			if (_metaObject == null)
				throw new InvalidOperationException("This object does not belong to a meta object.");

			// Builders that do not implement ILanguageModelBuilder3 get null, as do callers on
			// compilers older than 3.5.1.0.
			ILanguageModelBuilder3 lmb3 = lmbuilder as ILanguageModelBuilder3;
			if (lmb3 == null)
				return null;

		    if ((Version)CompilerVersionMgr.CompilerVersionToUse() < VERSION_3510)
		        return null;

		    if (DeferLanguageModelProvision())
		        return null;
            
            Guid deviceGuid, appGuid;
            GetParentGuids(out deviceGuid, out appGuid);
		    string libraryId = string.Empty;
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            System.Diagnostics.Debug.Assert(project != null);
            if (project.Library)
                libraryId = project.Id;
            ILanguageModel model = lmb3.CreateLanguageModel(appGuid, deviceGuid, _metaObject.ObjectGuid, libraryId);
            ILMPOU pou = lmb3.CreatePou(_metaObject.Name,  _metaObject.ObjectGuid);

            ISequenceStatement decl = null;
            ISequenceStatement body = null;

            // Structured snippets are tried first. decl and body then fall back to text parsing
            // independently, so one can be structured and the other parsed. op and stComment are
            // filled but not used afterwards.
            if (Interface is IStructuredLanguageModelSnippetProvider)
            {
		        // Received interface
		        Operator op = default(Operator);
		        string stComment = null;
				decl = ((IStructuredLanguageModelSnippetProvider)Interface).GetStructuredDeclarationSnippet(lmb3, ref op, ref stComment);

                body = ((IStructuredLanguageModelSnippetProvider)Interface).GetStructuredImplementationSnippet(lmb3);
            }

            // Fallback
			if (decl == null)
			{
				string stDecl = ((ILanguageModelSnippetProvider)Interface).GetDeclarationSnippet();
				if (stDecl != null)
					decl = lmb3.ParseInterfaceSnippet(stDecl, false);
			}

            if (body == null)
            {
				string stBody = ((ILanguageModelSnippetProvider)Interface).GetImplementationSnippet();
				if (stBody != null)
					body = lmb3.ParseSTSnippet(stBody, true);
            }

            IEnumerable<Guid> subObjects = GetOrderedSubObjectGuids();
            System.Diagnostics.Debug.Assert(subObjects != null);

            foreach (Guid subObj in subObjects)
            {
                ISequenceStatement sstate = null;
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, subObj);
                System.Diagnostics.Debug.Assert(mos != null);

                // The type is tested on the stub, so only sub-objects that can contribute are
                // loaded. The structured interface is checked first, so a type implementing both
                // contributes only its structured snippet.
                if (typeof(IStructuredImplicitDeclarationSnippetProvider).IsAssignableFrom(mos.ObjectType))
                {
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, subObj);
                    System.Diagnostics.Debug.Assert(mo != null);

                    IStructuredImplicitDeclarationSnippetProvider snippetProvider = (IStructuredImplicitDeclarationSnippetProvider)mo.Object;
                    sstate = snippetProvider.GetStructuredImplicitDeclarationSnippet(lmb3);
                }
                else if (typeof(IImplicitDeclarationSnippetProvider).IsAssignableFrom(mos.ObjectType))
                {
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, subObj);
                    System.Diagnostics.Debug.Assert(mo != null);

                    IImplicitDeclarationSnippetProvider snippetProvider = (IImplicitDeclarationSnippetProvider)mo.Object;
                    string stImplicitDeclaration = snippetProvider.GetImplicitDeclarationSnippet();
                    if (stImplicitDeclaration != null)
						sstate = lmb3.ParseInterfaceSnippet(stImplicitDeclaration, true);
                }

                // The first non-null implicit block becomes decl when no explicit declaration
                // exists. Later blocks have their statements appended to whatever sequence decl
                // holds, including one returned by the embedded interface.
                if (sstate != null)
                {
                    if (decl == null)
                        decl = sstate;
                    else
                        foreach (IStatement s in sstate.Statements)
                            decl.AddStatement(s);
                }
            }

		    pou.Interface = decl;
		    // Body can be null when neither a structured nor a text implementation is available.
		    pou.Body = body;

			model.AddPou(pou);

		    return model;
		}

		private IEnumerable<Guid> GetOrderedSubObjectGuids()
		{
			Guid[] guids = _metaObject.SubObjectGuids;

			if ((Version)CompilerVersionMgr.CompilerVersionToUse() >= VERSION_3310)
			{
				// Keyed by sub-object name with the default string comparer, so ordering is by
				// name. Duplicate names overwrite each other: sub-objects "B", "A", "A" yield two
				// GUIDs, A's last one then B.
				SortedDictionary<string, Guid> sd = new SortedDictionary<string, Guid>();

				foreach (Guid g in guids)
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, g);
					System.Diagnostics.Debug.Assert(mos != null);

					sd[mos.Name] = g;
				}

				return sd.Values;
			}

			return guids;
		}

        private bool DeferLanguageModelProvision()
        {
            // Only an object manager implementing IObjectManager2 can report load state; with any
            // other manager this never defers.
            IObjectManager2 om2 = SystemInstances.ObjectMgr as IObjectManager2;
            if (om2 != null)
            {
                foreach (Guid subObj in _metaObject.SubObjectGuids)
                {
                    IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, subObj);
                    System.Diagnostics.Debug.Assert(mos != null);

                    // Only sub-objects implementing IImplicitDeclarationSnippetProvider are
                    // checked; an unloaded one makes the whole model be deferred.
                    if (typeof(IImplicitDeclarationSnippetProvider).IsAssignableFrom(mos.ObjectType))
                    {
						if (!om2.IsObjectLoaded(mos.ProjectHandle, mos.ObjectGuid))
							return true;
                    }
                }
            }

            return false;
        }

        private void GetParentGuids(out Guid deviceGuid, out Guid applicationGuid)
        {
            // Both outputs stay empty unless the direct parent is an application or a PLC logic
            // object. Because of the else-if, the application check wins if the parent's type
            // matches both.
            deviceGuid = applicationGuid = Guid.Empty;

            if (_metaObject.ParentObjectGuid != Guid.Empty)
            {
                IMetaObjectStub mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);

                System.Diagnostics.Debug.Assert(mosParent != null);

                if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(mosParent.ObjectType))
                    applicationGuid = mosParent.ObjectGuid;
                else if (typeof(PlcLogicObject.IPlcLogicObject).IsAssignableFrom(mosParent.ObjectType))
                    deviceGuid = mosParent.ObjectGuid;
            }
        }

		private static ICompilerVersionManager CompilerVersionMgr
		{
			get
			{
				// A failed or mismatched lookup leaves the cache null, so the lookup is retried on
				// the next access.
				if(s_compilerVersionMgr == null)	
					s_compilerVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;	
				return s_compilerVersionMgr;
			}
		}

        /// <summary>
        /// Returns true if this object supports the refactoring operation.
        /// </summary>
        /// <param name="operation">Type of refactoring operation.</param>
        /// <returns>Whether the refactoring operation is supported by this object.</returns>
        public bool Supports(Type operation)
        {
            // The embedded interface is passed as the only embedded object, so support is decided
            // by the helper for that object.
            return RefactoringHelper.CheckRefactoringSupportForEmbeddedObjects(operation, new IEmbeddedObject[] { Interface });
        }

        /// <summary>
        /// Performs the refactoring operation.
        /// </summary>
        public bool Perform(PELTELOR.ElreVia.Refactoring.RefactoringExecutionPerformerEventArgs refactoringEvent, PELTELOR.ElreVia.Refactoring.ICrossRefCollection crossReferences)
        {
            // The refactoring is carried out by the helper on the embedded interface alone, and
            // its result is returned unchanged.
            return RefactoringHelper.PerformRefactoringForEmbeddedObjects(refactoringEvent, crossReferences, new IEmbeddedObject[] { Interface });
        }
#endregion
	}
}
