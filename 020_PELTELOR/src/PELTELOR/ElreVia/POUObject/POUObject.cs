/*
 * Represents a program organization unit as a persistent object that pairs a declaration part
 * (Interface, an IVarDeclObject) with a body part (Implementation) and keeps an ordered list of
 * child object GUIDs. Most editing services, such as position text, content lookup, find/replace
 * and refactoring, are answered by asking the declaration part first and the body part second. For
 * compilation it assembles the POU's source in two forms: an XML text model in GetLanguageModel
 * and a statement tree in GetStructuredLanguageModel. Each form combines both parts,
 * compiler-version-dependent attributes and implicit declarations contributed by child objects.
 * Both require MetaObject to be set first, and both return null while a child that contributes
 * implicit declarations is not yet loaded. Storage attributes on fields and properties drive
 * persistence, and a name filter hides the check-function placeholder value for ordinary POUs.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Refactoring;
using System.Diagnostics.CodeAnalysis;

namespace PELTELOR.ElreVia.POUObject
{
	/// <summary>
	/// Object type for Program Organization Units in ElreVia.
	/// </summary>
	[TypeGuid("{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}")]
	[StorageVersion("3.3.0.0")]
	public class POUObject : GenericObject2, IPOUObject3, ILanguageModelProvider, IFindReplace2, IGenericInterfaceExtensionProvider, IStructuredLanguageModelProvider, IGenerateableObject, ISupportRefactoring
	{
		#region SDK methods
		/// <summary>
		/// Runs once, before the first instance is created or a static member is used, so
		/// CopyPasteHelper.CheckInstance has been called before any POU object exists.
		/// </summary>
		static POUObject()
		{
			CopyPasteHelper.CheckInstance();
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public POUObject()
		{
			// Assigning through the Interface property rather than the field also sets the new
			// declaration object's OwnerObject to this POU.
			this.Interface = (IVarDeclObject)ComponentManager.Singleton.CreateInstance(GUID_VARDECLOBJECT);
            this._pouLevel = POULevel.POU;

            // The generic extension provider is optional: any exception while creating it is
            // swallowed and the field stays null, in which case RaiseEvent, AttachToEvent and
            // DetachFromEvent throw NotImplementedException.
            try
            {
                this._baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
            }
            catch
            {
                //
                // Ignore if not present
                //
            }
		}
		#region IMetaObjectExtension Members
		/// <summary>
		/// Set through MetaObject; both language-model builders and the child-ordering helpers read
		/// the project handle, name, parent and sub-object GUIDs from it, and throw or fail when it
		/// is missing.
		/// </summary>
		private IMetaObject _metaObject;

		public IMetaObject MetaObject
		{
			get
			{
				return _metaObject;
			}
			// Besides storing the value, this setter re-points the body's owner to this POU and,
			// when no child order list exists, rebuilds one from the meta object's sub-objects.
			set
			{
				_metaObject = value;

				UpdateImplementation();

				// The field initializer creates an empty list, so this rebuild only happens after
				// _childObjectGuids has been set to null. Stubs are sorted with
				// ChildObjectComparer before their GUIDs are copied, so the rebuilt order is that
				// comparer's order, not the raw SubObjectGuids order.
				if (_childObjectGuids == null && _metaObject != null)
				{
					List<IMetaObjectStub> childObjectStubs = new List<IMetaObjectStub>();

					foreach (Guid childObjectGuid in _metaObject.SubObjectGuids)
					{
						childObjectStubs.Add(SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, childObjectGuid));
					}

					childObjectStubs.Sort(ChildObjectComparer.Singleton);

					_childObjectGuids = new ArrayList();
					foreach (IMetaObjectStub childObjectStub in childObjectStubs)
					{
						_childObjectGuids.Add(childObjectStub.ObjectGuid);
					}
				}
			}
		}
		#endregion
		#region INamespaceMetaObject Members

		/// <summary>
		/// Every POU reports the same namespace, the static NamespaceGuid.
		/// </summary>
		public Guid Namespace
		{
			get
			{
				return NamespaceGuid;
			}
		}

		#endregion
		#region TypeGuid

		public static Guid TypeGuid
		{
			get
			{
				// The attribute is read by reflection from POUObject itself on every access, not
				// from the runtime type, so derived types report this same GUID through this
				// member.
				return ((TypeGuidAttribute)typeof(POUObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}

		#endregion
		#region NamespaceGuid

		public static Guid NamespaceGuid
		{
			get
			{
				return GUID_POUNAMESPACE;
				
			}
		}

		#endregion
		#region Implementation
		/// <summary>
		/// Body part of the POU; both language-model builders take a declaration snippet and an
		/// implementation snippet from it, just as they do from the declaration part.
		/// </summary>
		private IImplementationObject _implementation;

		/// <summary>
		/// Implementation of the body of the POUObject.
		/// </summary>
		[DefaultSerialization("Implementation")]
		[DefaultDuplication(DuplicationMethod.Move)]
		[StorageVersion("3.3.0.0")]
		public IImplementationObject Implementation
		{
			get
			{
				return _implementation;
			}
			set
			{
				// Each assignment re-runs UpdateImplementation so the new body object's
				// OwnerObject is this POU; assigning null only stores null.
				_implementation = value;

				UpdateImplementation();
			}
		}
		#endregion
		#region Interface
		private IVarDeclObject _interface;

		/// <summary>
		/// Interface (declaration) of the POUObject.
		/// </summary>
		[DefaultSerialization("Interface")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Move)]
		public IVarDeclObject Interface
		{
			get
			{
				return _interface;
			}
			set
			{
				// The value is dereferenced to set its OwnerObject to this POU, so callers pass a
				// non-null object.
				_interface = value;
				_interface.OwnerObject = this;
			}
		}


		#endregion

		#region Level
		/// <summary>
		/// Persisted under POULevel and copied on duplication; the constructor starts it at POU
		/// until Level is set.
		/// </summary>
		[DefaultSerialization("POULevel")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageVersion("3.3.0.0")]
		private POULevel _pouLevel;

		/// <summary>
		/// Level of the POU (POU, Action, Transition, Interface, ...)
		/// </summary>
		/// <value>POULevel</value>
		public POULevel Level
		{
			get
			{
				return this._pouLevel;
			}
			set
			{
				this._pouLevel = value;
			}
		}


        [DefaultSerialization("AddAttributeSubsequent")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageDefaultValue(false)]
        [StorageVersion("3.4.4.0")]
        private bool _bAddAttributeSubsequent;

        public bool AddAttributeSubsequent
        {
            get
            {
                return _bAddAttributeSubsequent;
            }
            set
            {
                _bAddAttributeSubsequent = value;
            }
        }

        #endregion
        #region KindOfCheckFunction
        /// <summary>
        /// A base POU never carries a check-function kind: the getter always returns CF_NONE and
        /// the setter discards the value. When an overriding type returns another kind, both
        /// builders prepend the check-function interface attributes and a 'no_check' attribute, the
        /// text model only from compiler 3.4.1.0.
        /// </summary>
        public virtual CheckFunctionSelection KindOfCheckFunction
        {
            get
            {
                return CheckFunctionSelection.CF_NONE;
            }
            // never set it in the base class
            set
            {
                return;
            }
        }
        #endregion
        #region LanguageModelProvision

        /// <summary>
        /// Scans declaration text for the first operator token whose value is Function,
        /// FunctionBlock, Program, Method, Interface, Action, Property or Transition, and returns
        /// it as kind. If the token right after it is an identifier, that identifier becomes name.
        /// Example: for tokens operator FunctionBlock, identifier FB_Axis, the result is
        /// FunctionBlock and FB_Axis. If no such operator occurs, kind stays Undefined and name
        /// stays null.
        /// </summary>
        internal static void GetHeaderInfo(string decl, out Operator kind, out string name)
        {
            IToken token = null;

            kind = Operator.Undefined;
            name = null;

            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(decl, false, false, false, false);
            Debug.Assert(scanner != null);

            bool found = false;
            while (scanner.GetNext(ref token) != TokenType.EOF)
            {
                if (token.Type == TokenType.Operator)
                {
                    Operator op = scanner.GetOperator(token);

                    switch (op)
                    {
                        case Operator.Function:
                        case Operator.FunctionBlock:
                        case Operator.Program:
                        case Operator.Method:
                        case Operator.Interface:
                        case Operator.Action:
                        case Operator.Property:
                        case Operator.Transition:
                            found = true;
                            kind = op;
                            break;

                    }

                    // The break inside the switch only leaves the switch; this check is what stops
                    // the token loop at the first matching keyword.
                    if (found)
                        break;
                }
            }

            if (found)
            {
                // Only the very next token is examined; if it is not an identifier, kind is set
                // but name stays null.
                if (scanner.GetNext(ref token) == TokenType.Identifier)
                {
                    name = scanner.GetIdentifier(token);
                }

            }

        }

        /// <summary>
        /// Produces the POU's source as XML: a language-model element with optional application-id,
        /// plclogic-id and library-id attributes, containing one pou element whose interface and
        /// body children hold the assembled declaration and implementation text. Throws when no
        /// meta object is set and returns null while DeferLanguageModelProvision reports an
        /// unloaded child.
        /// </summary>
        public string GetLanguageModel()
		{
			if (_metaObject == null)
				throw new InvalidOperationException("This object does not belong to a meta object.");

            if (DeferLanguageModelProvision())
                return null;

            Guid deviceGuid;
            Guid applicationGuid;
            // Only the direct parent is consulted; a GUID left empty means its attribute is
            // omitted below.
            GetParentGuids(out deviceGuid, out applicationGuid);

            StringWriter sw = new StringWriter();

            // WriteElementString escapes the text it writes, so the code text can contain
            // characters such as < and & without breaking the XML.
            XmlTextWriter xtw = new XmlTextWriter(sw);
            xtw.WriteStartElement("language-model");
            if (applicationGuid != Guid.Empty)
                xtw.WriteAttributeString("application-id", applicationGuid.ToString());
            if (deviceGuid != Guid.Empty)
                xtw.WriteAttributeString("plclogic-id", deviceGuid.ToString());
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);

            Debug.Assert(project != null);
            // For library projects the project Id is written as library-id; other projects get no
            // such attribute.
            if (project.Library)
                xtw.WriteAttributeString("library-id", project.Id);

            xtw.WriteStartElement("pou");
            xtw.WriteAttributeString("id", XmlConvert.ToString(_metaObject.ObjectGuid));
            xtw.WriteAttributeString("name", _metaObject.Name); // POU name as in projecttree : not nescessarily the POU name as in interface/header
            StringBuilder sbInterface = new StringBuilder();
            StringBuilder sbImplementation = new StringBuilder();

            // Each embedded part gives two snippets: its declaration text goes into sbInterface
            // and its implementation text into sbImplementation. Both parts are cast to
            // ILanguageModelSnippetProvider, and a null snippet is skipped.
            string declDecl = ((ILanguageModelSnippetProvider)this.Interface).GetDeclarationSnippet();
            string declImpl = ((ILanguageModelSnippetProvider)this.Implementation).GetDeclarationSnippet();
            string implDecl = ((ILanguageModelSnippetProvider)this.Interface).GetImplementationSnippet();
            string implImpl = ((ILanguageModelSnippetProvider)this.Implementation).GetImplementationSnippet();

            // The prefix attributes are only added when the declaration part has a declaration.
            // Their order is check-function attributes, object-name attribute, 'no_check',
            // 'subsequent', then the declaration itself, each followed by CRLF.
            if (declDecl != null)
            {
                if (this.KindOfCheckFunction != CheckFunctionSelection.CF_NONE)
                {
                    sbInterface.AppendFormat("{0}\r\n", CheckPOUWizardPage.GetInterfaceAttributes(this.KindOfCheckFunction));
                }

                // get header info to know if the pou name in the interface/header differs from the name of 
                // object in projec tree
                Operator kind;
                string nameInInterface;

                GetHeaderInfo(declDecl, out kind, out nameInInterface);

                string attributeForNameWhenObjectNameIsFromProjectTree = string.Empty;
                if (CompilerVersionMgr.CompilerVersionToUse() >= VERSION_3310 && nameInInterface != null
                    && nameInInterface.ToUpper() != _metaObject.Name.ToUpper())
                {
                    string attributeName = CompileAttributes.ATTRIBUTE_OBJECT_NAME;
                    string attributeForObjectName = string.Format("attribute '{0}' := '{1}'", attributeName, _metaObject.Name);
                    attributeForNameWhenObjectNameIsFromProjectTree = "{" + attributeForObjectName + "}";
                    sbInterface.AppendFormat("{0}\r\n", attributeForNameWhenObjectNameIsFromProjectTree);
                }

                if (KindOfCheckFunction != CheckFunctionSelection.CF_NONE && CompilerVersionMgr.CompilerVersionToUse() >= VERSION_3410)
                {
                    string attributeForDisable = "{attribute 'no_check'}";
                    sbInterface.AppendLine(attributeForDisable);
                }

                // Depends on GetHeaderInfo having recognized the header keyword as Function; any
                // other kind, or none, adds nothing.
                if (AddAttributeSubsequent && kind == Operator.Function)
                {
                    string attributeSubsequent = "{attribute 'subsequent'}";
                    sbInterface.AppendLine(attributeSubsequent);
                }

                sbInterface.AppendFormat("{0}\r\n", declDecl);
            }
            // The body part's declaration text is appended after the interface declaration, so it
            // ends up in the same interface text.
            if (declImpl != null)
            {
                sbInterface.AppendFormat("{0}\r\n", declImpl);
            }
            if (implDecl != null)
            {
                sbImplementation.AppendFormat("{0}\r\n", implDecl);
            }
            if (implImpl != null)
            {
                sbImplementation.AppendFormat("{0}\r\n", implImpl);
            }


            IEnumerable<Guid> subObjectGuids = this.GetOrderedSubObjectGuids();
            Debug.Assert(subObjectGuids != null);

            foreach (Guid subObjectGuid in subObjectGuids)
            {
                IMetaObjectStub subObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, subObjectGuid);
                Debug.Assert(subObjectStub != null);

                //
                // child objects excluded from build are skipped, except for compiler versions
                // below 3.4.5.50 and from 3.5.0.0 below 3.5.2.20
                //
                if (
                    !(
                        !(CompilerVersionMgr.CompilerVersionToUse() >= (new Version(3, 5, 2, 20)))
                        &&
                        (
                            !(CompilerVersionMgr.CompilerVersionToUse() >= (new Version(3, 4, 5, 50)))
                            ||
                            !(CompilerVersionMgr.CompilerVersionToUse() < (new Version(3, 5, 0, 0)))
                        )
                    )
                    && IsExcludedFromBuild(subObjectStub.ProjectHandle, subObjectStub.ObjectGuid))
                {
                    continue;
                }

                // The type test runs on the stub, so only children implementing
                // IImplicitDeclarationSnippetProvider are opened for reading; the others are never
                // loaded here.
                if (typeof(IImplicitDeclarationSnippetProvider).IsAssignableFrom(subObjectStub.ObjectType))
                {
                    IMetaObject subObject = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, subObjectGuid);
                    Debug.Assert(subObject != null);

                    IImplicitDeclarationSnippetProvider idsp = (IImplicitDeclarationSnippetProvider)subObject.Object;
                    string implicitDeclarationSnippet = idsp.GetImplicitDeclarationSnippet();
                    if (implicitDeclarationSnippet != null)
                    {
                        sbInterface.AppendFormat("{0}\r\n", implicitDeclarationSnippet);
                    }
                }
            }


            // Both elements are always written, even when a builder is empty.
            xtw.WriteElementString("interface", sbInterface.ToString());
            xtw.WriteElementString("body", sbImplementation.ToString());
            // The first WriteEndElement closes pou and the second closes language-model; Close
            // flushes the writer into the StringWriter before its content is returned.
            xtw.WriteEndElement();

            xtw.WriteEndElement();
            xtw.Close();

            return sw.ToString();
        }

        #endregion

        #endregion
        #region IEmbeddedObjectContainer Members

        /// <summary>
        /// Builds a new array on every call with the declaration part first; a part that is not set
        /// appears as null.
        /// </summary>
        public IEmbeddedObject[] EmbeddedObjects
        {
            get
            {
                return new IEmbeddedObject[] { this.Interface, this.Implementation };
            }
        }

        #endregion
        #region IObject Members

        public bool CheckName(string stName)
        {
            return CheckIdentifier(stName);
        }

        /// <summary>
        /// Accepts the text when the scanner's Match for an identifier token returns a value
        /// greater than zero.
        /// </summary>
        public static bool CheckIdentifier(string stText)
        {
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
            Debug.Assert(scanner != null);

            IToken token;
            return scanner.Match(TokenType.Identifier, true, out token) > 0;
        }

        /// <summary>
        /// Splits on commas without trimming, so parts are checked as written, including
        /// surrounding spaces. An empty input yields one empty part, and a trailing comma yields an
        /// empty last part, each passed to CheckIdentifier.
        /// </summary>
        public static bool CheckIdentifierList(string stText)
        {
            Debug.Assert(stText != null);

            string[] parts = stText.Split(new char[] { ',' });
            foreach (string part in parts)
            {
                if (!CheckIdentifier(part))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the list variant, each dot-separated part is trimmed before checking. Example: 'A
        /// . B' is checked as 'A' and 'B'.
        /// </summary>
        public static bool CheckIdentifierPath(string stText)
        {
            Debug.Assert(stText != null);

            string[] parts = stText.Split(new char[] { '.' });
            foreach (string part in parts)
            {
                if (!CheckIdentifier(part.Trim()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Combines both checks: 'A.B, C' splits into 'A.B' and ' C', and the path check then trims
        /// ' C' to 'C', so spaces after commas are accepted here.
        /// </summary>
        public static bool CheckIdentifierPathList(string stText)
        {
            Debug.Assert(stText != null);

            string[] parts = stText.Split(new char[] { ',' });
            foreach (string part in parts)
            {
                if (!CheckIdentifierPath(part))
                    return false;
            }

            return true;
        }

        public bool CanRename
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Only the declaration part is told about the rename; the body part is not notified by
        /// this method.
        /// </summary>
        public void HandleRenamed()
        {
            if (_interface != null)
                _interface.HandleRenamed();
        }

        #endregion

        #region IEmbeddedObjectParent Members

        /// <summary>
        /// Asks the declaration part first and labels a hit with the localized 'Decl' string; only
        /// if that returns null is the body part asked, labelled 'Impl'. The result is formatted as
        /// text followed by the label in parentheses, or null when neither part knows the position.
        /// </summary>
        public string GetPositionText(long nPosition)
		{
			string stText = null;
			string stArea = null;

			if (this.Interface != null)
			{
				stText = this.Interface.GetPositionText(nPosition);
                stArea = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Decl");
			}

			if (stText == null && this.Implementation != null)
			{
				stText = this.Implementation.GetPositionText(nPosition);
                stArea = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Impl");
			}

			if (stText != null && stArea != null)
				return string.Format("{0} ({1})", stText, stArea);

			else
				return null;
		}

		/// <summary>
		/// Uses the same order as GetPositionText. The position and length are passed by reference,
		/// so when the declaration part returns null, the body part is called with whatever values
		/// the first call left in them.
		/// </summary>
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			string stResult = null;

			if (this.Interface != null)
				stResult = this.Interface.GetContentString(ref nPosition, ref nLength, bWord);

			if (stResult == null && this.Implementation != null)
				stResult = this.Implementation.GetContentString(ref nPosition, ref nLength, bWord);

			return stResult;
		}

		#endregion
		#region Unique IDs
		/// <summary>
		/// Generator for IDs local to this POU; its state is persisted as a single string through
		/// UniqueIdGeneratorString.
		/// </summary>
		private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();

		/// <summary>
		/// Private property used only for storage: saving calls StoreToString, and loading restores
		/// into the generator created by the field initializer.
		/// </summary>
		[DefaultSerialization("UniqueIdGenerator")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageVersion("3.3.0.0")]
		private string UniqueIdGeneratorString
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

		/// <summary>
		/// Exposes that same generator instance, so IDs handed out here continue the persisted
		/// sequence.
		/// </summary>
		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return _idGen;
			}
		}

		#endregion
		#region IContainerObjectRelationship

		/// <summary>
		/// Relationship rules are delegated to Common; this class adds none of its own.
		/// </summary>
		public bool AcceptsChildObject(System.Type childObjectType)
		{
			return Common.AcceptsChildObject(childObjectType);
		}

		/// <summary>
		/// Virtual, so a derived type can replace the parent rule that Common provides.
		/// </summary>
		public virtual bool AcceptsParentObject(IObject parentObject)
		{
			return Common.AcceptsParentObject(parentObject);
		}

		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			return Common.CheckRelationships(parentObject, childObjects);
		}

		#endregion
		#region Private methods

		/// <summary>
		/// Keeps the body's OwnerObject pointing at this POU; both the Implementation and
		/// MetaObject setters call it. A null body is left alone.
		/// </summary>
		private void UpdateImplementation()
		{
			if (_implementation != null)
			{
				_implementation.OwnerObject = this;
			}
		}

		#endregion
		#region IPOUObject2 Members

		/// <summary>
		///  Find the precompilecontext that represents the namespace for searching the pou with the name name
		/// </summary>
		/// <param name="exp">The expression (for namespace specification there could be multiple identifier separated by a dot)</param>
		/// <param name="comconMy">The base precompilecontext for searching the namespace</param>
		/// <returns>Found namespace Precompile context, null if not found</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "exp")]
		public IPreCompileContext FindPrecompileContext(IExpression exp, IPreCompileContext comconMy)
		{
			// Resolves a possibly dotted namespace expression from left to right by recursion.
			// Example: for A.B, A is first resolved among comconMy's LibraryContexts, and B is
			// then searched among that context's LibraryContexts. A plain name is searched
			// directly in comconMy's libraries, and null is returned when any step finds nothing.
			IPreCompileContext comconSearch = comconMy;	// default

			string stNamespace = exp.ToString().ToUpperInvariant();
			if (exp is ICompoAccessExpression)
			{
				ICompoAccessExpression cae = exp as ICompoAccessExpression;
				comconSearch = FindPrecompileContext(cae.Left, comconMy);
				stNamespace = cae.Right.ToString().ToUpperInvariant();
			}
			if (comconSearch != null)
			{
				// Both sides are uppercased with the invariant culture, and the first matching
				// library context wins.
				foreach (IPreCompileContext comcon in comconSearch.LibraryContexts)
				{
					// All namespace names will be capitalized, so we need to capitalize them here
					if (comcon.Namespace.ToUpperInvariant() == stNamespace)
						return comcon;
				}
			}
			// nothing found
			return null;
		}

		#endregion
		#region IFindReplace Members

		/// <summary>
		/// Concatenates the declaration part's blocks and then the body part's. Parts that do not
		/// implement IFindReplace, or that return null, contribute nothing, so the result is never
		/// null but may be empty.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			IFindReplace ifrInterface = this.Interface as IFindReplace;
			IFindReplace ifrImplementation = this.Implementation as IFindReplace;

			ArrayList listTextBlocks = new ArrayList();

			if (ifrInterface != null)
			{
				SearchableTextBlock[] interfaceTextBlocks = ifrInterface.GetSearchableTextBlocks();
				if (interfaceTextBlocks != null)
					listTextBlocks.AddRange(interfaceTextBlocks);
			}

			if (ifrImplementation != null)
			{
				SearchableTextBlock[] implementationTextBlocks = ifrImplementation.GetSearchableTextBlocks();
				if (implementationTextBlocks != null)
					listTextBlocks.AddRange(implementationTextBlocks);
			}

			SearchableTextBlock[] textBlocks = new SearchableTextBlock[listTextBlocks.Count];
			listTextBlocks.CopyTo(textBlocks);
			return textBlocks;
		}

		/// <summary>
		/// Gets blocks from one embedded part through whichever channel it offers: IFindReplace2
		/// directly, otherwise the generic extension function GetSearchableTextBlocks with an XML
		/// request. Returns null when the part offers neither.
		/// </summary>
		static private SearchableTextBlock[] GetSearchableTextBlocks(object o, long nPosition, int nLength)
		{
			SearchableTextBlock[] stbs = null;
			if (o != null && o is IFindReplace2)
			{
				stbs = ((IFindReplace2)o).GetSearchableTextBlocks(nPosition, nLength);
			}
			else if (o != null &&
					 o is IGenericInterfaceExtensionProvider &&
					 ((IGenericInterfaceExtensionProvider)o).IsFunctionAvailable("GetSearchableTextBlocks"))
			{
				// The request has the shape CallFunction reads: an Input root with nPosition and
				// nLength children holding the numbers as text.
				XmlDocument inputXml = new XmlDocument();
				inputXml.AppendChild(inputXml.CreateElement("Input"));
				inputXml.DocumentElement.AppendChild(inputXml.CreateElement("nPosition"));
				inputXml.DocumentElement["nPosition"].InnerText = nPosition.ToString();
				inputXml.DocumentElement.AppendChild(inputXml.CreateElement("nLength"));
				inputXml.DocumentElement["nLength"].InnerText = nLength.ToString();

				XmlDocument outputXml = ((IGenericInterfaceExtensionProvider)o).CallFunction("GetSearchableTextBlocks", inputXml);

				List<SearchableTextBlock> l = new List<SearchableTextBlock>();
				// Parses the reply in the format CallFunction writes: one SearchableTextBlock
				// element per block, with optional Text, PositionIds/PositionId and
				// PositionOffsets/PositionOffset children. Other elements and entries that do not
				// parse as numbers are skipped. A missing container element yields a null array
				// rather than an empty one.
				foreach (XmlNode node in outputXml.DocumentElement.ChildNodes)
				{
					if (node is XmlElement && node.Name == "SearchableTextBlock")
					{
						SearchableTextBlock stb = new SearchableTextBlock();
						stb.Text = ((XmlElement)node)["Text"] != null ? ((XmlElement)node)["Text"].InnerText : null;
						if (((XmlElement)node)["PositionIds"] != null)
						{
							List<long> tempLongList = new List<long>();
							foreach (XmlNode tempLongNode in ((XmlElement)node)["PositionIds"].ChildNodes)
							{
								long tempLong;
								if ((tempLongNode is XmlElement) && (tempLongNode.Name == "PositionId") && long.TryParse(((XmlElement)tempLongNode).InnerText, out tempLong))
								{
									tempLongList.Add(tempLong);
								}
							}
							stb.PositionIds = tempLongList.ToArray();
						}
						else
						{
							stb.PositionIds = null;
						}
						if (((XmlElement)node)["PositionOffsets"] != null)
						{
							List<int> tempIntList = new List<int>();
							foreach (XmlNode tempIntNode in ((XmlElement)node)["PositionOffsets"].ChildNodes)
							{
								int tempInt;
								if ((tempIntNode is XmlElement) && (tempIntNode.Name == "PositionOffset") && int.TryParse(((XmlElement)tempIntNode).InnerText, out tempInt))
								{
									tempIntList.Add(tempInt);
								}
							}
							stb.PositionOffsets = tempIntList.ToArray();
						}
						else
						{
							stb.PositionOffsets = null;
						}
						l.Add(stb);
					}
				}

				stbs = l.ToArray();
			}
			return stbs;
		}

		/// <summary>
		/// All-or-nothing: if a part that is set yields null, the whole result is null, even when
		/// the other part had blocks. With both parts unset the result is an empty array.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
		{
			List<SearchableTextBlock> l = new List<SearchableTextBlock>();

			if (Interface != null)
			{
				SearchableTextBlock[] stbs = POUObject.GetSearchableTextBlocks(Interface, nPosition, nLength);
				if (stbs != null)
				{
					l.AddRange(stbs);
				}
				else
				{
					return null;
				}
			}

			if (Implementation != null)
			{
				SearchableTextBlock[] stbs = POUObject.GetSearchableTextBlocks(Implementation, nPosition, nLength);
				if (stbs != null)
				{
					l.AddRange(stbs);
				}
				else
				{
					return null;
				}
			}

			return l.ToArray();
		}

		/// <summary>
		/// Both parts receive the same position, length and replacement; this method does not
		/// decide which part owns the position.
		/// </summary>
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			IFindReplace ifrInterface = this.Interface as IFindReplace;
			IFindReplace ifrImplementation = this.Implementation as IFindReplace;

			if (ifrInterface != null)
				ifrInterface.Replace(nPosition, nLength, stReplacement);

			if (ifrImplementation != null)
				ifrImplementation.Replace(nPosition, nLength, stReplacement);
		}

		#endregion

		#region IGenericInterfaceExtensionProvider Members
		/// <summary>
		/// Set in the constructor when the component can be created; the three event methods below
		/// only forward to it.
		/// </summary>
		private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;


		/// <summary>
		/// Forwards to the base provider; without one, this method and the two event methods below
		/// it throw NotImplementedException.
		/// </summary>
		public void RaiseEvent(string stEvent, XmlDocument eventData)
		{
			if (this._baseGenericInterfaceExtensionProvider != null)
			{
				this._baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		public void AttachToEvent(string stEvent, GenericEventDelegate callback)
		{
			if (this._baseGenericInterfaceExtensionProvider != null)
			{
				this._baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
		{
			if (this._baseGenericInterfaceExtensionProvider != null)
			{
				this._baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Only GetSearchableTextBlocks is offered, matched case-sensitively. The base provider is
		/// not consulted, so none of its functions are advertised here.
		/// </summary>
		public bool IsFunctionAvailable(string stFunction)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");

			switch (stFunction)
			{
				case "GetSearchableTextBlocks":
					return (true);
			}

			return (false);
		}

		/// <summary>
		/// Serves the generic-interface form of GetSearchableTextBlocks, the counterpart of the
		/// static parser above. nPosition and nLength are read with Parse, so a missing element or
		/// non-numeric text throws. An unknown function name and a null search result both yield an
		/// empty Output element, so callers cannot tell the two apart.
		/// </summary>
		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");

			if (functionData == null)
				throw new ArgumentNullException("functionData");

			XmlDocument outputXml = new XmlDocument();
			outputXml.AppendChild(outputXml.CreateElement("Output"));

			switch (stFunction)
			{
				case "GetSearchableTextBlocks":
					long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
					int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
					SearchableTextBlock[] stbs = GetSearchableTextBlocks(nPosition, nLength);
					if (stbs != null)
					{
						foreach (SearchableTextBlock stb in stbs)
						{
							// Optional children are written only when non-null, which lets the
							// parser restore null Text, PositionIds or PositionOffsets from a
							// missing element.
							XmlElement SearchableTextBlock = outputXml.CreateElement("SearchableTextBlock");
							outputXml.DocumentElement.AppendChild(SearchableTextBlock);
							if (stb.Text != null)
							{
								XmlElement Text = outputXml.CreateElement("Text");
								SearchableTextBlock.AppendChild(Text);
								Text.InnerText = stb.Text;
							}
							if (stb.PositionIds != null)
							{
								XmlElement PositionIds = outputXml.CreateElement("PositionIds");
								SearchableTextBlock.AppendChild(PositionIds);
								foreach (long tempLong in stb.PositionIds)
								{
									XmlElement PositionId = outputXml.CreateElement("PositionId");
									PositionIds.AppendChild(PositionId);
									PositionId.InnerText = tempLong.ToString();
								}
							}
							if (stb.PositionOffsets != null)
							{
								XmlElement PositionOffsets = outputXml.CreateElement("PositionOffsets");
								SearchableTextBlock.AppendChild(PositionOffsets);
								foreach (int tempInt in stb.PositionOffsets)
								{
									XmlElement PositionOffset = outputXml.CreateElement("PositionOffset");
									PositionOffsets.AppendChild(PositionOffset);
									PositionOffset.InnerText = tempInt.ToString();
								}
							}
						}
					}
					break;
			}

			return (outputXml);
		}

        #endregion
        #region IContainerObjectRelationship Members


        /// <summary>
        /// The index is ignored; acceptance depends only on the child type.
        /// </summary>
        public bool AcceptsChildObject(Type childObjectType, int nIndex)
        {
            return AcceptsChildObject(childObjectType);
        }

        /// <summary>
        /// Persisted child order, kept apart from the meta object's SubObjectGuids; AddChild and
        /// RemoveChild maintain it, and the MetaObject setter rebuilds it when it is null.
        /// </summary>
        [DefaultSerialization("ChildObjectGuids")]
        [DefaultDuplication(DuplicationMethod.Move)]
        [StorageVersion("3.3.0.0")]
        private ArrayList _childObjectGuids = new ArrayList();

        /// <summary>
        /// Returns the position in the stored order, or -1 when the list is null or the GUID is
        /// absent.
        /// </summary>
        public int GetChildIndex(Guid subObjectGuid)
        {
            if (_childObjectGuids != null)
            {
                return _childObjectGuids.IndexOf(subObjectGuid);
            }
            return -1;
        }


        /// <summary>
        /// A negative index appends at the end. An index greater than Count makes ArrayList.Insert
        /// throw ArgumentOutOfRangeException, and the GUID is inserted even if it is already in the
        /// list.
        /// </summary>
        public void AddChild(Guid subObjectGuid, int nIndex)
        {
            if (nIndex < 0)
            {
                nIndex = _childObjectGuids.Count;
            }
            _childObjectGuids.Insert(nIndex, subObjectGuid);
        }

        /// <summary>
        /// Removes the first occurrence of the GUID; an unknown GUID leaves the list unchanged.
        /// </summary>
        public void RemoveChild(IMetaObject moRemoved)
        {
            _childObjectGuids.Remove(moRemoved.ObjectGuid);
        }

        #endregion
        #region IStructuredLanguageModelProvider Members

        public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder)
        {
            if (lmbuilder == null)
                throw new ArgumentNullException("lmbuilder");

            if (_metaObject == null)
                throw new InvalidOperationException("This object does not belong to a meta object.");

            ILanguageModelBuilder3 lmbuilder3 = lmbuilder as ILanguageModelBuilder3;        // this interface is new in 3.5.1.0
            if (lmbuilder3 == null)
                return null;

            if (CompilerVersionMgr.CompilerVersionToUse() < VERSION_3510)
                return null;

            if (DeferLanguageModelProvision())
                return null;

            Guid deviceGuid;
            Guid applicationGuid;
            GetParentGuids(out deviceGuid, out applicationGuid);
            string library_id = string.Empty;
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            Debug.Assert(project != null);
            if (project.Library)
                library_id = project.Id;

            // The parent GUIDs and library id match the XML attributes of GetLanguageModel; an
            // empty GUID or an empty library id stands for none.
            ILanguageModel languageModel = lmbuilder3.CreateLanguageModel(applicationGuid, deviceGuid, _metaObject.ObjectGuid, library_id);

            // first create body, because interface parse builder may want to access body and body has to exist
            ILMPOU lmPou = lmbuilder3.CreatePou(_metaObject.Name, _metaObject.ObjectGuid);

            //
            // Interface
            //
            ISequenceStatement iface = null;
            Operator popKind = Operator.Undefined; // not nice, but compiler version may not support popKind anyway
            string popName = null;                  // not nice, but compiler version may not support popName anyway

            // Each of the four parts below is taken in structured form when the embedded object
            // offers it, and otherwise parsed from its text snippet. For this first part, the
            // structured path fills popKind and popName through the ref parameters, and the text
            // path fills them through GetHeaderInfo.
            if (this.Interface is IStructuredLanguageModelSnippetProvider)
            {
                iface = ((IStructuredLanguageModelSnippetProvider)this.Interface).GetStructuredDeclarationSnippet(lmbuilder3, ref popKind, ref popName);
            }

            if (iface == null)
            {
                string declDecl = ((ILanguageModelSnippetProvider)this.Interface).GetDeclarationSnippet();
                if (declDecl != null)
                {
                    // The main interface snippet is parsed with false as the second argument,
                    // while the other declaration snippets in this method use true.
                    iface = lmbuilder3.ParseInterfaceSnippet(declDecl, false);
                    GetHeaderInfo(declDecl, out popKind, out popName);
                }
            }

            //
            // Declaration editor
            //
            ISequenceStatement declDeclEditor = null;
            // The body part's declaration provider gets throw-away kind and name variables, so
            // only the declaration part's header decides the attributes.
            Operator ignored1 = Operator.Undefined;
            string ignored2 = null;

            if (this.Implementation is IStructuredLanguageModelSnippetProvider)
            {
                declDeclEditor = ((IStructuredLanguageModelSnippetProvider)this.Implementation).GetStructuredDeclarationSnippet(lmbuilder3, ref ignored1, ref ignored2);
            }

            if (declDeclEditor == null)
            {
                string declDeclEditorString = ((ILanguageModelSnippetProvider)this.Implementation).GetDeclarationSnippet();
                if (declDeclEditorString != null)
                {
                    declDeclEditor = lmbuilder3.ParseInterfaceSnippet(declDeclEditorString, true);
                }
            }

            //
            // Implementation editor interface
            //
            ISequenceStatement implEditorInterface = null;
            if (this.Interface is IStructuredLanguageModelSnippetProvider)
            {
                implEditorInterface = ((IStructuredLanguageModelSnippetProvider)this.Interface).GetStructuredImplementationSnippet(lmbuilder3);
            }

            if (implEditorInterface == null)
            {
                string implEditorInterfaceString = ((ILanguageModelSnippetProvider)this.Interface).GetImplementationSnippet();
                if (implEditorInterfaceString != null)
                {
                    implEditorInterface = lmbuilder3.ParseSTSnippet(implEditorInterfaceString, true);
                }
            }

            //
            // Implementation editor implementation
            //
            ISequenceStatement implEditorImplementation = null;
            if (this.Implementation is IStructuredLanguageModelSnippetProvider)
            {
                implEditorImplementation = ((IStructuredLanguageModelSnippetProvider)this.Implementation).GetStructuredImplementationSnippet(lmbuilder3);
            }

            if (implEditorImplementation == null)
            {
                string implEditorImplementationString = ((ILanguageModelSnippetProvider)this.Implementation).GetImplementationSnippet();
                if (implEditorImplementationString != null)
                {
                    implEditorImplementation = lmbuilder3.ParseSTSnippet(implEditorImplementationString, true);
                }
            }
            //
            // Merge interface parts
            //

            // create final interface statement for lmpou
            ISequenceStatement implicitStmt = lmbuilder3.CreateSequenceStatement(null);

            // Final interface order: check-function attributes plus 'no_check', object-name
            // attribute, 'subsequent', interface statements, body declarations, then child
            // implicit declarations. The prefix attributes require a non-null interface part.
            if (iface != null)
            {
                if (this.KindOfCheckFunction != CheckFunctionSelection.CF_NONE)
                {
                    foreach (IStatement s in CheckPOUWizardPage.GetInterfaceAttributes(lmbuilder3, KindOfCheckFunction))
                    {
                        implicitStmt.AddStatement(s);
                    }
                    implicitStmt.AddStatement(lmbuilder3.CreatePragmaStatement2(null, "attribute 'no_check'"));
                }

                // Uses a case-insensitive ordinal comparison. Unlike the text model there is no
                // separate version check, because this method already requires 3.5.1.0.
                if (popName != null && !String.Equals(popName, _metaObject.Name, StringComparison.OrdinalIgnoreCase))
                {
                    string attributeName = CompileAttributes.ATTRIBUTE_OBJECT_NAME;
                    string attributeString = string.Format("attribute '{0}' := '{1}'", attributeName, _metaObject.Name);
                    IStatement attributeStatement = lmbuilder3.CreatePragmaStatement2(null, attributeString);
                    implicitStmt.AddStatement(attributeStatement);
                }

                if (AddAttributeSubsequent && popKind == Operator.Function)
                {
                    implicitStmt.AddStatement(lmbuilder3.CreatePragmaStatement2(null, "attribute 'subsequent'"));
                }

                foreach (IStatement s in iface.Statements)
                {
                    implicitStmt.AddStatement(s);
                }
            }
            if (declDeclEditor != null)
            {
                foreach (IStatement s in declDeclEditor.Statements)
                {
                    implicitStmt.AddStatement(s);
                }
            }

            // merge body parts
            ISequenceStatement implicitBody = lmbuilder.CreateSequenceStatement(null);
            // Body order matches the text model: the declaration part's implementation statements
            // first, then the body part's.
            if (implEditorInterface != null)
            {
                foreach (IStatement s in implEditorInterface.Statements)
                {
                    implicitBody.AddStatement(s);
                }
            }
            if (implEditorImplementation != null)
            {
                foreach (IStatement s in implEditorImplementation.Statements)
                {
                    implicitBody.AddStatement(s);
                }
            }

            // append definitions of implicit attributes ...
            IEnumerable<Guid> subObjectGuids = this.GetOrderedSubObjectGuids();
            Debug.Assert(subObjectGuids != null);

            // Applies the same child order and build-exclusion rule as GetLanguageModel. A
            // structured snippet provider is preferred, with a text provider's snippet parsed as
            // the fallback.
            foreach (Guid subObjectGuid in subObjectGuids)
            {
                ISequenceStatement implicitObjectInterface = null;
                IMetaObjectStub subObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, subObjectGuid);

                //
                // child objects excluded from build are skipped, except for compiler versions
                // below 3.4.5.50 and from 3.5.0.0 below 3.5.2.20
                //
                if (
                    !(
                        !(CompilerVersionMgr.CompilerVersionToUse() >= (new Version(3, 5, 2, 20)))
                        &&
                        (
                            !(CompilerVersionMgr.CompilerVersionToUse() >= (new Version(3, 4, 5, 50)))
                            ||
                            !(CompilerVersionMgr.CompilerVersionToUse() < (new Version(3, 5, 0, 0)))
                        )
                    )
                    && IsExcludedFromBuild(subObjectStub.ProjectHandle, subObjectStub.ObjectGuid))
                {
                    continue;
                }

                Debug.Assert(subObjectStub != null);
                if (typeof(IStructuredImplicitDeclarationSnippetProvider).IsAssignableFrom(subObjectStub.ObjectType))
                {
                    IMetaObject subObject = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, subObjectGuid);
                    Debug.Assert(subObject != null);

                    IStructuredImplicitDeclarationSnippetProvider idsp = (IStructuredImplicitDeclarationSnippetProvider)subObject.Object;
                    implicitObjectInterface = idsp.GetStructuredImplicitDeclarationSnippet(lmbuilder3);
                }
                else if (typeof(IImplicitDeclarationSnippetProvider).IsAssignableFrom(subObjectStub.ObjectType))
                {
                    IMetaObject subObject = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, subObjectGuid);
                    Debug.Assert(subObject != null);

                    IImplicitDeclarationSnippetProvider idsp = (IImplicitDeclarationSnippetProvider)subObject.Object;
                    string implicitDeclarationSnippet = idsp.GetImplicitDeclarationSnippet();
                    if (implicitDeclarationSnippet != null)
                    {
                        implicitObjectInterface = lmbuilder3.ParseInterfaceSnippet(implicitDeclarationSnippet, true);
                    }
                }

                if (implicitObjectInterface != null)
                {
                    foreach (IStatement s in implicitObjectInterface.Statements)
                    {
                        implicitStmt.AddStatement(s);
                    }
                }
            }

            // The merged statements are attached to the POU only here, after every part and child
            // has been appended.
            lmPou.Interface = implicitStmt;
            lmPou.Body = implicitBody;
            languageModel.AddPou(lmPou);

            return languageModel;
        }
        #endregion
        #region Private Helper methods
        private IEnumerable<Guid> GetOrderedSubObjectGuids()
        {
            Guid[] subObjectGuids = _metaObject.SubObjectGuids;
            // if compiler version is 3.3.1.0 or newer then we want to sort them by name ...
            if (CompilerVersionMgr.CompilerVersionToUse() >= VERSION_3310)
            {
                SortedDictionary<string, Guid> dict = new SortedDictionary<string, Guid>();
                foreach (Guid childGuid in subObjectGuids)
                {
                    IMetaObjectStub childStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, childGuid);
                    Debug.Assert(childStub != null);
                    dict[childStub.Name] = childGuid;
                }

                return dict.Values;
            }
            return subObjectGuids;
        }
        /// <summary>
        /// Returns true when the object manager implements IObjectManager2 and some child
        /// implementing IImplicitDeclarationSnippetProvider is not loaded yet; both language-model
        /// methods then return null instead of opening that child. Without IObjectManager2 it
        /// always returns false.
        /// </summary>
        private bool DeferLanguageModelProvision()
        {
            // Workaround for REVAU-685: If we request the sub objects via 
            // IObjectManager2.GetNonVolatileObjectsRecursive() (in GetLanguageModel() or 
            // IStructuredLanguageModelProvider.GetStructuredLanguageModel()), we run into a 
            // deadlock between the two threads if one of the subobjects is not loaded, yet.
            IObjectManager2 om2 = SystemInstances.ObjectMgr as IObjectManager2;
            if (om2 != null)
            {
                foreach (Guid subObjectGuid in _metaObject.SubObjectGuids)
                {
                    IMetaObjectStub childStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, subObjectGuid);
                    Debug.Assert(childStub != null);

                    if (typeof(IImplicitDeclarationSnippetProvider).IsAssignableFrom(childStub.ObjectType) &&
                        !om2.IsObjectLoaded(childStub.ProjectHandle, childStub.ObjectGuid))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both outputs start empty, and only the direct parent is inspected. An application parent
        /// fills applicationGuid and a PLC logic parent fills deviceGuid; any other parent, or
        /// none, leaves both empty.
        /// </summary>
        private void GetParentGuids(out Guid deviceGuid, out Guid applicationGuid)
        {
            deviceGuid = Guid.Empty;
            applicationGuid = Guid.Empty;

            if (_metaObject.ParentObjectGuid != Guid.Empty)
            {
                IMetaObjectStub parentStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                Debug.Assert(parentStub != null);

                if (typeof(IApplicationObject).IsAssignableFrom(parentStub.ObjectType))
                {
                    applicationGuid = parentStub.ObjectGuid;
                }
                else if (typeof(IPlcLogicObject).IsAssignableFrom(parentStub.ObjectType))
                {
                    deviceGuid = parentStub.ObjectGuid;
                }
            }
        }

        /// <summary>
        /// Looked up from the instance factory on first access and cached in a static field. A null
        /// result is not cached, so the lookup repeats on the next access.
        /// </summary>
        private static ICompilerVersionManager CompilerVersionMgr
        {
            get
            {
                if (s_compilerVersionMgr == null)
                {
                    s_compilerVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
                }
                return s_compilerVersionMgr;
            }
        }
        private static ICompilerVersionManager s_compilerVersionMgr = null;


        private static readonly Version VERSION_3310 = new Version(3, 3, 1, 0);
        private static readonly Version VERSION_3410 = new Version(3, 4, 1, 0);
        private static readonly Version VERSION_3510 = new Version(3, 5, 1, 0);

        /// <summary>
        /// Objects that do not exist count as included. A language model manager implementing
        /// ILanguageModelManager17 decides when available; otherwise the child's build property is
        /// read, and a missing property also counts as included.
        /// </summary>
        private static bool IsExcludedFromBuild(int projectHandle, Guid objectGuid)
        {
            if (SystemInstances.ObjectMgr.ExistsObject(projectHandle, objectGuid) == false)
                return false;

            if (SystemInstances.LanguageModelMgr is ILanguageModelManager17)
            {
                return (SystemInstances.LanguageModelMgr as ILanguageModelManager17).IsExcludedFromBuild(projectHandle, objectGuid);
            }
            IMetaObjectStub stubChild = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
            Debug.Assert(stubChild != null);
            IBuildProperty buildProperty = stubChild.GetProperty(BUILD_PROPERTY_GUID) as IBuildProperty;
            if (buildProperty == null)
                return false;

            if (buildProperty.ExcludeFromBuild == true)
                return true;

            return false;
        }

        /// <summary>
        /// Component and class GUIDs used to create the declaration object and the extension
        /// provider, to identify the POU namespace and to read the build property.
        /// </summary>
        private static readonly Guid GUID_VARDECLOBJECT = new Guid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}");
        private static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
        private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
        private static readonly Guid BUILD_PROPERTY_GUID = new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}"); // IBuildProperty::ClassGuid
        #endregion
        #region Special members for check functions
        // don't persist any checkfunction, because of compatibility!
        [DefaultSerialization("SpecialFunc")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.3.0.0")]
        private CheckFunctionSelection CheckDummy
        {
            // Always reads as CF_NONE and ignores written values, so a SpecialFunc entry carries
            // no data for a plain POU.
            get
            {
                return CheckFunctionSelection.CF_NONE;
            }
            set
            {
            }
        }
        // filter storage names
        public override string[] SerializableValueNames
        {
            // The base list includes SpecialFunc because of the storage attribute on CheckDummy;
            // for anything other than a POUObjectCheckFunction it is removed before the list is
            // returned.
            get
            {
                if (this is POUObjectCheckFunction)
                    return base.SerializableValueNames;
                
                // remove the CheckDummy (to avoid double serialize; although the serialization is enough for the checkfunction object
                List<string> list = new List<string>(base.SerializableValueNames);
                list.Remove("SpecialFunc");
                return list.ToArray();
            }
        }

        /// <summary>
        /// Applies the same SpecialFunc filter to the version-aware name query, so both name lists
        /// stay consistent.
        /// </summary>
        public override string[] GetSerializableValueNames(IArchiveVersionInfo info, IArchiveReporter reporter)
        {
            if (this is POUObjectCheckFunction)
                return base.GetSerializableValueNames(info, reporter);

            List<string> list = new List<string>(base.GetSerializableValueNames(info, reporter));
            list.Remove("SpecialFunc");
            return list.ToArray();
        }
        #endregion
        #region IRefactoringSupport
        /// <summary>
        /// Lazy defers the service lookup until the first refactoring call, and its default mode
        /// runs the factory only once even under concurrent access.
        /// </summary>
        private static readonly Lazy<IRefactoringService> s_refactoringService = new Lazy<IRefactoringService>
        (
         () => (IRefactoringService)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IRefactoringService).ToString())
        );

        private static IRefactoringHelper RefactoringHelper
        {
            get { return s_refactoringService.Value.Helper; }
        }

        /// <additional_doc>
        /// POU Object uses the <see cref="PELTELOR.ElreVia.Refactoring.IRefactoringHelper.CheckRefactoringSupportForEmbeddedObjects(System.Type,PELTELOR.ElreVia.Core.Objects.IEmbeddedObject[])"/> 
        /// to create the support result for the interface and implementation object.
        /// <para>The interface and implementation object support an operation, if either the interface or the implemenattion object support the specified operation.</para>
        /// </additional_doc>
        public bool Supports(Type operation)
        {
            // Forwards the question to the helper together with both embedded parts; the helper
            // decides how their answers combine.
            return RefactoringHelper.CheckRefactoringSupportForEmbeddedObjects(operation,
                                                                               Interface,
                                                                               Implementation);
        }

        /// <additional_doc>
        /// This class forwards performing an rename action to the interface and implementation object by 
        /// calling the methdo <see cref="PELTELOR.ElreVia.Refactoring.IRefactoringHelper.PerformRefactoringForEmbeddedObjects(PELTELOR.ElreVia.Refactoring.RefactoringExecutionPerformerEventArgs, PELTELOR.ElreVia.Refactoring.ICrossRefCollection,PELTELOR.ElreVia.Core.Objects.IEmbeddedObject[])"/>.
        /// </additional_doc>
        public bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent,
                            ICrossRefCollection crossReferences)
        {
            // Passes the event and the cross references to the helper together with both embedded
            // parts and returns the helper's result.
            return RefactoringHelper.PerformRefactoringForEmbeddedObjects(refactoringEvent, crossReferences, Interface, Implementation);
        }
        #endregion
    }
}
