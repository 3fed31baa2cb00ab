/*
 * Represents a property whose declaration text lives in an embedded variable-declaration object
 * (_interface), and forwards text lookup, find/replace, renaming and refactoring to that object.
 * The declaration snippet must begin with the SbLeftParenthesis operator token, optionally
 * followed by an access modifier and ABSTRACT, and then the name, a colon and the type.
 * GetTypeDefinition, GetDeclaration and GetWatchVariable each scan that snippet on their own.
 * GetImplicitDeclarationSnippet combines their results with the accessor sub-objects and the
 * parent's kind into a VAR or VAR_GLOBAL block. MetaObject must be set before the snippet,
 * watch-variable, dependency and refactoring-context members are used, because they read the
 * project handle, GUIDs and names from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.PropertyObject
{
	/// <summary>
	/// The static TypeGuid property reads this TypeGuid attribute back by reflection, so the
	/// attribute has to stay on this class.
	/// </summary>
	[TypeGuid("{5a3b8626-d3e9-4f37-98b5-66420063d91e}")]
	[StorageVersion("3.3.0.0")]
	public class PropertyObject: GenericObject2, IPropertyObject, IInterfacePropertyObject, IFindReplace2, IImplicitDeclarationSnippetProvider, ILanguageModelProviderWithDependencies, IGenericInterfaceExtensionProvider, ISupportRefactoring, IRefactoringCommandContext
	{
		/// <summary>
		/// Set through MetaObject; supplies the project handle, object GUID, parent GUID, name and
		/// sub-object GUIDs that the snippet, watch-variable, dependency and refactoring members
		/// use.
		/// </summary>
		private   IMetaObject _metaObject;
		/// <summary>
		/// Embedded declaration object that most members delegate to. It is created in the
		/// constructor and replaced through the Interface setter, which also links it back to this
		/// owner.
		/// </summary>
		private   IVarDeclObject	_interface;
		/// <summary>
		/// Stays null if its creation threw in the constructor; in that case the event members
		/// below throw NotImplementedException instead of forwarding.
		/// </summary>
		private   IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;

		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
		private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
		private static readonly Guid GUID_VARDECLOBJECT = new Guid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}");

		/// <summary>
		/// Resolved on the first use of RefactoringHelper and then shared by every instance; Lazy's
		/// default mode runs the factory only once, even under concurrent first access.
		/// </summary>
		static readonly Lazy<IRefactoringService> s_RefactoringService = new Lazy<IRefactoringService>(() => (IRefactoringService)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IRefactoringService).ToString()));
		internal static IRefactoringHelper RefactoringHelper { get { return s_RefactoringService.Value.Helper; } }

		//Constructor
		public PropertyObject()
		{
			// Assigned through the property rather than the field, so the new declaration object
			// gets OwnerObject set to this instance.
			Interface = (IVarDeclObject)ComponentManager.Singleton.CreateInstance(GUID_VARDECLOBJECT);

			try
			{
				// A failure here is swallowed and leaves the base provider null; the object is
				// still usable apart from event attach, detach and raise.
				_baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
			}
			catch { }

		}

		public IMetaObject MetaObject
		{
			get { return _metaObject; }
			set
			{
				_metaObject = value;
				UpdateImplementation();
			}
		}

		/// <summary>
		/// Its state is persisted as a string through UniqueIdGeneratorString.
		/// </summary>
		IUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();

		#region IEmbeddedObjectExecute Members

		public IEmbeddedObject[] EmbeddedObjects
		{
			get
			{
				// Always a one-element array that holds the current declaration object.
				return new IEmbeddedObject[] { _interface };
			}
		}

		#endregion

		/// <summary>
		/// Returns the parsed declaration of the interface of the function if there is any
		/// </summary>
		/// <param name="stAccessModifier">an optional access modifier</param>
		/// <returns>the parsed declaration, or <c>null</c> if there is no declaration or it is invalid</returns>
		public ICompiledType GetTypeDefinition(out string stAccessModifier)
		{
			// Assigned before any early return so the out parameter is always set; it stays empty
			// unless modifiers are found.
			stAccessModifier = string.Empty;

			if (_interface == null || _interface.GetDeclarationSnippet() == null)
				return null;
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(_interface.GetDeclarationSnippet(), false, false, false, false);
			IToken token;
			// Anything other than the SbLeftParenthesis operator as the first token means the
			// snippet is not a property declaration, so there is no type to parse.
			if (scanner.GetNext(out token) != TokenType.Operator ||
				scanner.GetOperator(token) != Operator.SbLeftParenthesis)
			{
				return null;
			}
			// now parse out the access modifier
			if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 4, 0))
			{
				// PUBLIC or PRIVATE or INTERNAL or PROTECTED
				if (scanner.GetNext(out token) == TokenType.Operator &&
					(scanner.GetOperator(token) == Operator.Public || scanner.GetOperator(token) == Operator.Private ||
					 scanner.GetOperator(token) == Operator.Internal || scanner.GetOperator(token) == Operator.Protected))
				{
					// SetPosition in the else branches puts the scanner back at the token just
					// read, so the next check examines it again. For example, tokens PUBLIC then
					// ABSTRACT yield "PUBLIC ABSTRACT", while ABSTRACT alone yields " ABSTRACT"
					// with a leading space.
					stAccessModifier = scanner.GetTokenText(token);
				}
				else
					scanner.SetPosition(token);
				// ABSTRACT
				if (scanner.GetNext(out token) == TokenType.Operator &&
					scanner.GetOperator(token) == Operator.Abstract)
				{
					// actually it might be more than a single token, but we are cheating - and waiting for the error to
					// remind us.
					stAccessModifier += " " + scanner.GetTokenText(token);
				}
				else
					scanner.SetPosition(token);
			}
			// Consumes the name and the colon, so the scanner is left right before the type; for
			// "Speed : INT" the parser then starts at INT.
			if (scanner.GetNext(out token) != TokenType.Identifier ||
				scanner.GetNext(out token) != TokenType.Operator || scanner.GetOperator(token) != Operator.Colon)
			{
				return null;
			}
			// The parser reads from the same scanner, so it continues at the position left after
			// the colon.
			IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
			return parser.ParseTypeDeclaration();
		}

		/// <summary>
		/// Serialized under the name "Interface" and cloned on duplication, so a copy gets its own
		/// declaration object; the setter then re-links the owner.
		/// </summary>
		[DefaultSerialization("Interface"), DefaultDuplicationAttribute(DuplicationMethod.Clone), StorageVersion("3.3.0.0")]
		public IVarDeclObject Interface
		{
			get
			{
				return _interface;
			}
			set
			{
				_interface = value;
				_interface.OwnerObject = this;
			}
		}

		#region IGenericObjectWithName Members

		public Guid Namespace
		{
			get
			{
				return GUID_POUNAMESPACE;
			}
		}

		/// <summary>
		/// Indexing [0] relies on the TypeGuid attribute declared on this class.
		/// </summary>
		public static Guid TypeGuid
		{
			get
			{
				return ((TypeGuidAttribute)typeof(PropertyObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}

		/// <summary>
		/// Returns the same constant as the instance Namespace property.
		/// </summary>
		static public Guid NamespaceGuid
		{
			get
			{
				return GUID_POUNAMESPACE;
			}
		}

		public bool CheckName(string stName)
		{
			return CheckIdentifier(stName);
		}

		/// <summary>
		/// Succeeds when the scanner matches at least one identifier token in the text.
		/// </summary>
		public static bool CheckIdentifier(string stText)
		{
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
			Debug.Assert(scanner != null);
			IToken token;
			return (scanner.Match(TokenType.Identifier, true, out token) > 0);
		}

		/// <summary>
		/// Passes the rename notification on to the embedded declaration; it does nothing when
		/// there is none.
		/// </summary>
		public void HandleRenamed()
		{
			if (_interface != null)
				_interface.HandleRenamed();
		}

		public bool CanRename
		{
			get
			{
				return true;
			}
		}


		#endregion


		#region ILanguageModelBasedNamedObject members

		/// <summary>
		/// Both text lookups go through IEmbeddedObject on the declaration and return null when
		/// there is no declaration.
		/// </summary>
		public string GetPositionText(long nPosition)
		{
			if (_interface == null)
				return null;
			return ((IEmbeddedObject)_interface).GetPositionText(nPosition);
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			if (_interface == null)
				return null;
			return ((IEmbeddedObject)_interface).GetContentString(ref nPosition, ref nLength, bWord);
		}

		#endregion

		/// <summary>
		/// Stores the id generator's state as a string. It is marked not to be cloned, so a
		/// duplicate is not given this generator's state.
		/// </summary>
		[DefaultSerialization("UniqueIdGenerator"), DefaultDuplication(DuplicationMethod.DontClone), StorageVersion("3.3.0.0")]
		string UniqueIdGeneratorString
		{
			get
			{
				return _idGen.StoreToString();
			}
			set
			{
				_idGen.RestoreFromString(value);
			}
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return _idGen;
			}
		}

		#region IGenericObject Members

		/// <summary>
		/// The relationship checks delegate to Common and pass this object's runtime type.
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

		#endregion

		void UpdateImplementation()
		{
		}

		#region IFindReplace members

		/// <summary>
		/// Returns null when the declaration does not implement IFindReplace.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			IFindReplace fr = _interface as IFindReplace;
			if (fr == null)
				return null;
			return fr.GetSearchableTextBlocks();
		}

		/// <summary>
		/// Two routes are tried in order: a direct IFindReplace2 call, or the generic XML function
		/// when the declaration advertises it. If neither applies, the result is null.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
		{
			SearchableTextBlock[] stbs = null;

			if (_interface != null && _interface is IFindReplace2)
			{
				stbs = ((IFindReplace2)_interface).GetSearchableTextBlocks(nPosition, nLength);
			}
			else if (_interface != null && _interface is IGenericInterfaceExtensionProvider &&
					 ((IGenericInterfaceExtensionProvider)_interface).IsFunctionAvailable("GetSearchableTextBlocks"))
			{
				// Builds <Input><nPosition>…</nPosition><nLength>…</nLength></Input>, which is the
				// shape CallFunction reads; for example, position 42 and length 5 become the texts
				// "42" and "5".
				XmlDocument funcInput = new XmlDocument();
				funcInput.AppendChild(funcInput.CreateElement("Input"));
				funcInput.DocumentElement.AppendChild(funcInput.CreateElement("nPosition"));
				funcInput.DocumentElement["nPosition"].InnerText = nPosition.ToString();
				funcInput.DocumentElement.AppendChild(funcInput.CreateElement("nLength"));
				funcInput.DocumentElement["nLength"].InnerText = nLength.ToString();

				XmlDocument funcOutput = ((IGenericInterfaceExtensionProvider)_interface).CallFunction("GetSearchableTextBlocks", funcInput);

				List<SearchableTextBlock> listStbs = new List<SearchableTextBlock>();

				// Only child elements named SearchableTextBlock become blocks; all other nodes are
				// skipped.
				foreach (XmlNode blockNode in funcOutput.DocumentElement.ChildNodes)
				{
					if (blockNode is XmlElement && blockNode.Name == "SearchableTextBlock")
					{
						SearchableTextBlock stb = new SearchableTextBlock();
						// A missing Text element gives a null Text rather than an empty string.
						stb.Text = (((XmlElement)blockNode)["Text"] != null ? ((XmlElement)blockNode)["Text"].InnerText : null);

						if (((XmlElement)blockNode)["PositionIds"] != null)
						{
							List<long> positionIds = new List<long>();

							foreach (XmlNode idNode in ((XmlElement)blockNode)["PositionIds"].ChildNodes)
							{
								long positionId;
								// Ids that fail to parse are dropped without error, so the array
								// can be shorter than the number of PositionId elements.
								if (idNode is XmlElement && idNode.Name == "PositionId" && long.TryParse(((XmlElement)idNode).InnerText, out positionId))
									positionIds.Add(positionId);
							}

							stb.PositionIds = positionIds.ToArray();
						}
						else
						{
							// A missing PositionIds element yields null rather than an empty
							// array, which matches CallFunction omitting the element for null ids;
							// the null-versus-empty distinction survives the round trip.
							stb.PositionIds = null;
						}

						if (((XmlElement)blockNode)["PositionOffsets"] != null)
						{
							List<int> positionOffsets = new List<int>();

							foreach (XmlNode offsetNode in ((XmlElement)blockNode)["PositionOffsets"].ChildNodes)
							{
								int positionOffset;
								if (offsetNode is XmlElement && offsetNode.Name == "PositionOffset" && int.TryParse(((XmlElement)offsetNode).InnerText, out positionOffset))
									positionOffsets.Add(positionOffset);
							}

							stb.PositionOffsets = positionOffsets.ToArray();
						}
						else
						{
							stb.PositionOffsets = null;
						}

						listStbs.Add(stb);
					}
				}

				stbs = listStbs.ToArray();
			}

			return stbs;
		}

		/// <summary>
		/// Does nothing when the declaration does not support IFindReplace.
		/// </summary>
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			IFindReplace fr = _interface as IFindReplace;
			if(fr != null)
				fr.Replace(nPosition, nLength, stReplacement);
		}

		#endregion

		#region IImplicitDeclarationSnippetProvider Members

		public string GetImplicitDeclarationSnippet()
		{
			if (_interface == null)
				return null;
			string stGetAccess = string.Empty;
			string stSetAccess = string.Empty;
			IMetaObjectStub objStub = SystemInstances.ObjectMgr.GetMetaObjectStub(MetaObject.ProjectHandle, MetaObject.ObjectGuid);
			if (objStub != null)
			{
				// Each sub-object whose type is a property accessor sets the get or set flag
				// according to IsGetAccessor; several accessors of the same kind just set the same
				// flag again.
				foreach (Guid subGuid in objStub.SubObjectGuids)
				{
					if (typeof(IPropertyAccessorObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(MetaObject.ProjectHandle, subGuid).ObjectType))
					{
						IPropertyAccessorObject accessor = (IPropertyAccessorObject)SystemInstances.ObjectMgr.GetObjectToRead(MetaObject.ProjectHandle, subGuid).Object;
						if (accessor != null && accessor.IsGetAccessor)
							stGetAccess = "get";
						if (accessor != null && !accessor.IsGetAccessor)
							stSetAccess = "set";
					}
				}
			}

			// Properties whose parent is a GVL object are declared in VAR_GLOBAL; every other
			// parent, or a missing parent stub, gives VAR.
			string stDecl = "VAR\r\n";
			IMetaObjectStub stubParent = SystemInstances.ObjectMgr.GetMetaObjectStub(MetaObject.ProjectHandle, MetaObject.ParentObjectGuid);
			if (stubParent != null && typeof(IGVLObject).IsAssignableFrom(stubParent.ObjectType))
				stDecl = "VAR_GLOBAL\r\n";
			string stAccess = string.Empty;
			if (stGetAccess != string.Empty)
				stAccess = "{attribute 'get'}\r\n";
			if (stSetAccess != string.Empty)
				stAccess += "{attribute 'set'}\r\n";
			string stAttributes = string.Empty;
			// Returns the declaration with the opening token and modifiers removed; any text in
			// front of the opening token comes back in stAttributes.
			string stPropDecl = GetDeclaration(out stAttributes);
			stDecl += "{messageguid '" + _metaObject.ObjectGuid + "'}\r\n" +
					  "{attribute 'property'}\r\n" +
					  stAccess + stAttributes + stPropDecl + ";\r\n";
			bool bCheckForCalls;
			string stWVName = GetWatchVariable(out bCheckForCalls);
			// Adds a hidden implicit copy of the declaration in which the property's name is
			// replaced by the watch name. For property Speed in POU Motor, "Speed : INT" becomes
			// "__Watch_Motor_Speed : INT".
			if (stWVName != null)
			{
				string stWVVar = "{implicit on}\r\n" +
					"{attribute 'hide'}" +
					"{attribute 'uselocation' := '" + objStub.Name + "'}" +
					stPropDecl.Replace(objStub.Name, stWVName) + ";\r\n" +
					"{implicit off}\r\n";
				stDecl += stWVVar;
			}
			stDecl += "END_VAR\r\n";
			return stDecl;
		}

		/// <summary>
		/// Looks for a monitoring attribute in the snippet. "variable" returns a watch-variable
		/// name, while "call" sets bByCall and returns null.
		/// </summary>
		public string GetWatchVariable(out bool bByCall)
		{
			bByCall = false;
			string stPouPart = _interface.GetDeclarationSnippet();
			// The parent's stub supplies the watch name; without a parent stub even 'variable'
			// monitoring returns null.
			IMetaObjectStub stubMethod = SystemInstances.ObjectMgr.GetMetaObjectStub(MetaObject.ProjectHandle, MetaObject.ParentObjectGuid);

			// Older compilers use a text search. The text in front of the opening token has its
			// spaces removed and is lowercased, so "{attribute 'monitoring' := 'Variable'}"
			// becomes "{attribute'monitoring':='variable'}" and matches.
			if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 4, 0, 0))
			{
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stPouPart, false, false, false, false);
				IToken token;
				if (scanner.GetNext(out token) == TokenType.Operator && scanner.GetOperator(token) == Operator.SbLeftParenthesis)
				{
					string stText = stPouPart.Substring(0, token.SourceOffset);
					stText = stText.Replace(" ", "");
					stText = stText.ToLowerInvariant();
					if (stText.IndexOf("{attribute'monitoring':='variable'}") >= 0)
					{
						if (stubMethod == null)
							return null;
						return "__Watch_" + stubMethod.Name + "_" + MetaObject.Name;
					}
					if (stText.IndexOf("{attribute'monitoring':='call'}") >= 0)
					{
						bByCall = true;
						return null;
					}
					return null;
				}
				return null;
			}
			// new version here. This has to deal with illegal pragmas, so it can't be the same. We need
			// the pragma separator of the SCON format here
			IScanner scon = SystemInstances.LanguageModelMgr.CreateScanner(stPouPart, false, false, true, false);
			IToken pragmaToken;
			while (scon.GetNext(out pragmaToken) == TokenType.Pragma)
			{
				// get the content of the pragma
				string sPragma = scon.GetPragma(pragmaToken);
				IScanner scan = SystemInstances.LanguageModelMgr.CreateScanner(sPragma, false, false, false, false);
				IToken token;
				// inside get the first id - it has to be an identifier ( which we can't know for sure until we
				// actually try)
				if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 4, 4, 0))
				{
					if (scan.GetNext(out token) != TokenType.Identifier)
						continue;
					if (string.Compare(scan.GetIdentifier(token), "attribute", true) != 0)
						continue;
				}
				else if (scan.GetNext(out token) != TokenType.Identifier || string.Compare(scan.GetIdentifier(token), "attribute", false) != 0)
					continue;
				// this has to be the attribute monitoring -
				if (scan.GetNext(out token) != TokenType.Char || scan.GetSingleByteString(token) != CompileAttributes.ATTRIBUTE_MONITORING)
					continue;
				// the next one has to be a ':='
				if (scan.GetNext(out token) != TokenType.Operator || scan.GetOperator(token) != Operator.ColonEqual)
					continue;
				// and at last equals the content we need
				if (scan.GetNext(out token) != TokenType.Char)
					continue;
				string stValue = scan.GetSingleByteString(token);
				if (stValue == "variable")
				{
					bByCall = false;
					if (stubMethod == null)
						return null;
					return "__Watch_" + stubMethod.Name + "_" + MetaObject.Name;
				}
				if (stValue == "call")
					bByCall = true;
			}

			return null;
		}

		public string GetDeclaration(out string stAttributes)
		{
			stAttributes = string.Empty;
			string stPouPart = _interface.GetDeclarationSnippet();
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stPouPart, false, false, false, false);
			IToken token;
			int idx;
			if (scanner.GetNext(out token) == TokenType.Operator && scanner.GetOperator(token) == Operator.SbLeftParenthesis)
			{
				// this has to be a property interface
				stAttributes = stPouPart.Substring(0, token.SourceOffset);
				// idx moves past the opening token, then past an access modifier and ABSTRACT if
				// present; the returned remainder keeps its leading whitespace, for example "
				// Speed : INT".
				idx = token.SourceOffset + scanner.GetOperatorText(Operator.SbLeftParenthesis).Length;

				if (scanner.GetNext(out token) == TokenType.Operator &&
					(scanner.GetOperator(token) == Operator.Public || scanner.GetOperator(token) == Operator.Private ||
					 scanner.GetOperator(token) == Operator.Internal || scanner.GetOperator(token) == Operator.Protected))
				{
					idx = token.SourceOffset + scanner.GetOperatorText(scanner.GetOperator(token)).Length;
				}
				else if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 5, 3, 0))
					scanner.SetPosition(token);
				// ABSTRACT
				if (scanner.GetNext(out token) == TokenType.Operator && scanner.GetOperator(token) == Operator.Abstract)
				{
					idx = token.SourceOffset + scanner.GetOperatorText(scanner.GetOperator(token)).Length;
				}
				return stPouPart.Substring(idx);
			}
			// if no propertyinterface is given the pou has to be an interface
			string stError = "{error '\"PROPERTY\" expected instead of " + scanner.GetTokenText(token) + "'}\r\n";
			return stError + stPouPart;
		}

		#endregion

		#region ILanguageModelProvider members

		public string GetLanguageModel()
		{
			// This object contributes no language model text of its own.
			return string.Empty;
		}

		#endregion

		#region ILanguageModelProviderWithDependencies Members

		public Guid[] ObjectsToUpdate
		{
			get
			{
				Debug.Assert(_metaObject != null);
				// The parent comes first, followed by every sub-object; with two accessors the
				// array holds three GUIDs.
				Guid[] objectsToUpdate = new Guid[_metaObject.SubObjectGuids.Length + 1];
				objectsToUpdate[0] = _metaObject.ParentObjectGuid;
				_metaObject.SubObjectGuids.CopyTo(objectsToUpdate, 1);
				return objectsToUpdate;
			}
		}

		#endregion

		#region IGenericInterfaceExtensionProvider Members

		/// <summary>
		/// The three event members forward to the base provider and throw NotImplementedException
		/// when that provider could not be created.
		/// </summary>
		public void RaiseEvent(string stEvent, XmlDocument eventData)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			}
			else
			{
				throw new NotImplementedException();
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
				throw new NotImplementedException();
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
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// A null name throws; only "GetSearchableTextBlocks" is reported as available.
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
		/// An unknown function name returns an empty &lt;Output/&gt;. For GetSearchableTextBlocks,
		/// missing or non-numeric nPosition or nLength elements make the parse calls throw.
		/// </summary>
		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");

			if (functionData == null)
				throw new ArgumentNullException("functionData");

			XmlDocument functionOutput = new XmlDocument();
			functionOutput.AppendChild(functionOutput.CreateElement("Output"));

			switch (stFunction)
			{
				case "GetSearchableTextBlocks":
					{
						long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
						int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);

						// Calls the overload above, which asks the embedded declaration, so the
						// output mirrors the declaration's own blocks.
						SearchableTextBlock[] stbs = GetSearchableTextBlocks(nPosition, nLength);

						if (stbs != null)
						{
							foreach (SearchableTextBlock stb in stbs)
							{
								XmlElement stbElement = functionOutput.CreateElement("SearchableTextBlock");
								functionOutput.DocumentElement.AppendChild(stbElement);

								// Null Text, ids or offsets are left out, so the reader in
								// GetSearchableTextBlocks restores them as null.
								if (stb.Text != null)
								{
									XmlElement stbText = functionOutput.CreateElement("Text");
									stbElement.AppendChild(stbText);
									stbText.InnerText = stb.Text;
								}

								if (stb.PositionIds != null)
								{
									XmlElement stbPids = functionOutput.CreateElement("PositionIds");
									stbElement.AppendChild(stbPids);

									foreach (long pid in stb.PositionIds)
									{
										XmlElement stbPid = functionOutput.CreateElement("PositionId");
										stbPids.AppendChild(stbPid);
										stbPid.InnerText = pid.ToString();
									}
								}

								if (stb.PositionOffsets != null)
								{
									XmlElement stbPids = functionOutput.CreateElement("PositionOffsets");
									stbElement.AppendChild(stbPids);

									foreach (int offset in stb.PositionOffsets)
									{
										XmlElement stbPid = functionOutput.CreateElement("PositionOffset");
										stbPids.AppendChild(stbPid);
										stbPid.InnerText = offset.ToString();
									}
								}
							}
						}
					}
					break;
			}

			return functionOutput;
		}

		#endregion

		#region ISupportRefactoring

		public bool Supports(Type operation)
		{

			// Whether a refactoring operation is supported is decided by the helper from the
			// embedded Interface alone.
			return RefactoringHelper.CheckRefactoringSupportForEmbeddedObjects(operation, Interface);
		}

		public bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent, ICrossRefCollection crossReferences)
		{
			return RefactoringHelper.PerformRefactoringForEmbeddedObjects(refactoringEvent, crossReferences, Interface);
		}

		/// <summary>
		/// With a MetaObject the context is the parent POU, described by the property's name;
		/// without one it is None with an empty GUID and empty description.
		/// </summary>
		public RefactoringContextType GetRefactoringContext(out Guid signatureGuid, out string stDescription)
		{
			if (MetaObject != null)
			{
				signatureGuid = MetaObject.ParentObjectGuid;
				stDescription = MetaObject.Name;
				return RefactoringContextType.POU;
			}

			signatureGuid = Guid.Empty;
			stDescription = string.Empty;
			return RefactoringContextType.None;
		}

		#endregion
	}
}
