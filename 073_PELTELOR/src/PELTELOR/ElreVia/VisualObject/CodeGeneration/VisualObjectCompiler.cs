/*
 * Provides the shared state and helper types used while generating code for a visualization.
 * CodeGenContext is built once from a visual object. It holds the element list (static elements
 * are stripped unless the target is a TargetVisuLight), a flat list of all elements, a lazily
 * built DescriptionTreeCache, the identifier generator, the language-model helper with its object
 * factory, and a combined language model version. GlobalErrorChecks reads the flat list from that
 * context and turns a missing profile, uninstalled elements and duplicate element GUIDs into
 * message statements. DynamicInstancesList resolves pointer nodes to generated instance
 * expressions, and the Lazy types hand out a fresh duplicate or cloned position on each read.
 * GenericFbDescription maps a function block and its method names to GUIDs, and
 * CompoundAddMethodHelper rebuilds that map while keeping existing GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.Xml;
using System.Xml.Schema;

using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using Microsoft.SqlServer.Server;
using PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition;

using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	#region ### ComplexElementInitialization

	#region +++ DynamicInstancesList +++



	/// <summary>
	/// Class that supports creation of all necessary ComplexElement-functions
	/// and -blocks.
	/// </summary>
	internal class DynamicInstancesList
		: DynamicInstancesList_Base
	{
		#region - Construction -
		/// <summary>
		/// Constructs a new DynamicInstancesList using a compilation context and
		/// a ComplexElementInitialization instance.
		/// </summary>
		/// <param name="cgContext">the CodeGenContext to be used.</param>
		/// <param name="complexElementInit">the ComplexElementInitialization to be used.</param>
		internal DynamicInstancesList(CodeGenContext cgContext, ComplexElementInitialization_Base complexElementInit)
			: base(cgContext, complexElementInit) {}
		#endregion

		#region - Operations -
		/// <summary>
		/// Returns the dynamically created instance expression that is used
		/// for initialization of the given node. May return null, if <paramref name="node"/>
		/// has not been initialized dynamically.
		/// </summary>
		/// <param name="node">the node to retrieve the dynamically created instance for</param>
		/// <returns>the generated instance expression or null</returns>
		internal IExpression GetInstance(IPointerTypeNode node)
		{
			// The result comes from two lookups: the pointer node entry gives its type and its
			// index within that type, and the type entry gives the generated variable name and how
			// many instances share it. A null node, a null pointer entry or a null type entry each
			// yield null.
			if(node == null)
				return null;

			PointerNodeEntry ptrEntry = _pointerNodes[node];
			if(ptrEntry == null)
				return null;

			TypeEntry typeEntry = _typeEntries[ptrEntry.type];
			
			if(typeEntry == null)
				return null;
			
			// When more than one node shares the type, the instances are held in an array and this
			// node's index selects its element; for example a count of 3 and index 2 give name[2].
			// A count of one gives a plain variable reference to the name.
			if(typeEntry.count > 1)
                return _context.LMHelp.CreateLiteralArrayAccess(typeEntry.name, ptrEntry.index);
			return _context.LMHelp.CreateVarExpr(typeEntry.name);
		}
		#endregion
	}
	#endregion

	#endregion

	#region ### LazyDuplicateExpression

	/// <summary>
	/// Lazily duplicates an expression. Initially the original expression is given, such
	/// that it may be used in a LM-expression instance. When calling 'Duplicate()' a
	/// duplicate of that expression is returned.
	/// </summary>
	internal class LazyDuplicateExpression
	{
		#region - Construction  -
		/// <summary>
		/// Both arguments are checked only by Debug.Assert, so release builds accept null, and a
		/// null helper surfaces only on the first read of DuplicatedExpression.
		/// </summary>
		internal LazyDuplicateExpression(IExpression expr, LanguageModelHelper lmHelp)
		{
			Debug.Assert(expr != null, "expr != null");
			Debug.Assert(lmHelp != null, "lmHelp != null");
			_expr   = expr;
			_lmHelp = lmHelp;
		}
		#endregion

		#region - Operations  -
		internal IExpression DuplicatedExpression
		{
			// Every read asks the helper for a new duplicate, so two reads never return the same
			// instance and the stored original itself is never handed out.
			get { return _lmHelp.Duplicate<IExpression>(_expr); }
		}
		#endregion

		#region - Implementation -
		IExpression _expr;
		LanguageModelHelper _lmHelp;
		#endregion
	}
	#endregion

	#region ### LazySourcePosition

	/// <summary>
	/// Creates on demand a source position using a clone of the given VisualSourcePosition.
	/// </summary>
	internal class LazySourcePosition
	{
		#region - Construction -
		/// <summary>
		/// Only the node's IdNumber is kept, not the node. The base position is held by reference,
		/// so later changes to that VisualSourcePosition object show up in positions produced
		/// afterwards.
		/// </summary>
		internal LazySourcePosition(VisualSourcePosition pos, ITypeNode node)
		{
			Debug.Assert(pos != null, "pos != null");
			Debug.Assert(node != null,      "node != null");
			_basePos = pos;
			_nodeId  = node.IdNumber;
		}

		/// <summary>
		/// Lets EmptyPosition supply a raw node id without having a type node.
		/// </summary>
		private LazySourcePosition(VisualSourcePosition pos, short nodeId)
		{
			Debug.Assert(pos != null, "pos != null");
			_basePos = pos;
			_nodeId  = nodeId;
		}
		#endregion

		#region - Operations -
		internal static LazySourcePosition EmptyPosition
		{
			// Each read builds a new default position paired with node id 0, so no instance is
			// shared between callers.
			get { return new LazySourcePosition(new VisualSourcePosition(), (short)0); }
		}

		internal long Position
		{
			// Position and PositionPragma each go through ThePosition, so reading both costs two
			// separate clones.
			get { return ThePosition.Position; }
		}

		internal string PositionPragma
		{
			get { return ThePosition.PositionPragma; }
		}
		#endregion

		#region - Implementation -
		VisualSourcePosition ThePosition
		{
			get
			{
				// VisualSourcePosition is not immutable => must clone for isolation
				VisualSourcePosition pos = (VisualSourcePosition)_basePos.Clone();
				// The node id is stamped onto the clone, leaving _basePos untouched, so one base
				// position can serve many nodes.
				pos.TypeNodeId = _nodeId;
				return pos;
			}
		}

		VisualSourcePosition _basePos;
		short _nodeId;
		#endregion
	}
	#endregion

	#region ### CodeGenContext

	#region + CodeGenContext +
	/// <summary>
	/// The central context during code generation.
	/// </summary>
	public class CodeGenContext
	{
		#region - Construction -
		/// <summary>
		/// vo and idGen are mandatory and throw ArgumentNullException; idents is only asserted in
		/// debug builds; itfInfo, optTypesMap and lmHelp may be null.
		/// </summary>
		public CodeGenContext(VisualObject vo, VisualizationInterfaceInfo itfInfo, UniqueIdentifierGenerator idGen,
							  ILibraryIdentifiers idents, ILocalCodegenTypesMap optTypesMap, LanguageModelHelper lmHelp)
		{
			if (vo == null)
				throw new ArgumentNullException("vo");
			if (idGen == null)
				throw new ArgumentNullException("idGen");
			Debug.Assert(idents != null, "idents != null");

			// An interface info without a variable list is stored as null, so right after
			// construction a non-null InterfaceInfo implies a non-null Variables list; the setter
			// does not enforce this.
			if (itfInfo == null || itfInfo.Variables == null)
				_itfInfo = null;		// enforce null
			else
				_itfInfo = itfInfo;

			_idGen = idGen;
			_vo = vo;
            // For a TargetVisuLight object the full element list is kept; otherwise
            // StaticElementOptimizer supplies the list without static elements. Everything derived
            // below, including the flat list and the description trees, is built from the chosen
            // list.
            TargetVisuLight tvlAccess = new TargetVisuLight(vo.MetaObject.ProjectHandle, vo.MetaObject.ObjectGuid);
            if (tvlAccess.IsTargetVisuLight())
            {
                _vel = vo.VisualElemList;
            }
            else
            {
                _vel = StaticElementOptimizer.GetElementListWithoutStaticElements(vo.VisualElemList, vo.MetaObject.ProjectHandle, vo.MetaObject.ObjectGuid);
            }

			_flatElements = new FlatVisualElementList(_vel);

			_identifiers  = idents;
			_optTypesMap  = optTypesMap;
			_lmHelp       = lmHelp;
			// Without a language-model helper the obsolete factory is used. Either factory
			// receives this context before _omitUptodateCheck and the language model version are
			// assigned, so a factory constructor reading them would see false and 0.
			if(_lmHelp != null)
				_factory = new ObjectFactory(this);
			else
				_factory = new PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete.ObsoleteObjectFactory(this);

			// determine if up-to-date checks of MemMan-generated code should be omitted
			_omitUptodateCheck = _vo.UseDelayedLanguageModel();

			_languageModelVersion = DeriveLanguageModelVersion();
		}

		/// <summary>
		/// Returns a number wit the major
		/// version of the language model of the current visualization profile.
		/// </summary>
		private uint DeriveLanguageModelVersion()
		{
			// Packs the major version into the upper 16 bits and the minor into the lower 16, each
			// first truncated to ushort; for major 3 and minor 5 the result is (3 << 16) | 5 =
			// 196613. Without an active IVisualizationProfile3 or without version info the result
			// is 0.
			uint uLMVersion = 0;
			IVisualizationProfileManager mgr = Common.VisualProfileManager;
			IVisualizationProfile3 profile = mgr.ActiveProfile as IVisualizationProfile3;

			IVersionInfo ver = profile != null ? profile.ProfileInfo2.LanguageModelVersionInfo : null;
			if (ver != null)
			{
				uLMVersion = (ushort)ver.MajorVersion;
				uLMVersion = uLMVersion << 16;
				uLMVersion |= (ushort)ver.MinorVersion;
			}
			return uLMVersion;
		}
		#endregion

		#region - Operations -
		public UniqueIdentifierGenerator IdentifierGenerator
		{
			get { return _idGen; }
			set { _idGen = value; }
		}

		public IVisualElemList VisualElemList
		{
			get { return _vel; }
			set { _vel = value; }
		}

		public FlatVisualElementList AllElementsFlat
		{
			get { return _flatElements; }
			set { _flatElements = value; }
		}

		public DescriptionTreeCache DescriptionTrees
		{
			get
			{
				// The cache is built from the flat list current at the first read; assigning
				// AllElementsFlat afterwards does not rebuild it. Building also resets the codegen
				// flags of every element it visits.
				if(_treeCache == null)
					_treeCache = new DescriptionTreeCache(_flatElements);
				return _treeCache;
			}
			set
			{
				// Null is rejected, so once a cache exists there is no way to make the getter
				// rebuild it lazily.
				if(value == null)
					throw new ArgumentNullException("DescriptionTrees");
				_treeCache = value;
			}
		}

		public VisualizationInterfaceInfo InterfaceInfo
		{
			get { return _itfInfo; }
			set { _itfInfo = value; }
		}

		public VisualObject VisualObject
		{
			get { return _vo; }
			set { _vo = value; }
		}

        internal MajorLanguageModelVersion MajorLanguageModelVersion
        {
            // available directly via CodeGenContext to ease comaprison with ILanguageModelVersion.Major
            get 
            { 
                // Read from the visual object on every access, so it follows a replaced
                // VisualObject, unlike OmitUpToDateCheck and LanguageModelVersionCombined.
                return (MajorLanguageModelVersion)_vo.MajorLanguageModelVersion; 
            }
        }

		internal ILibraryIdentifiers Identifiers
		{
			get { return _identifiers; }
		}

		internal ILocalCodegenTypesMap OptionalTypesMap
		{
			get { return _optTypesMap; }
		}

		internal LanguageModelHelper LMHelp
		{
			get { return _lmHelp; }
		}

		internal ICodegenerationObjectFactory ObjectFactory
		{
			get { return _factory; }
		}

		internal uint LanguageModelVersionCombined
		{
			// Fixed at construction from the profile active at that time; a later profile change
			// is not reflected.
			get { return _languageModelVersion; }
		}

		/// <summary>
		/// Flag, if the code generator should omit the up-to-date check for MemMan 
		/// code, in case the LM versioning is used.
		/// </summary>
		internal bool OmitUpToDateCheck
		{
			// Taken once in the constructor from UseDelayedLanguageModel of the visual object
			// given then; assigning VisualObject later does not update it.
			get { return _omitUptodateCheck; }
		}
		#endregion

		#region - Implementation -
		VisualObject _vo;
		/// <summary>
		/// _vel and _flatElements are independent after construction: setting VisualElemList does
		/// not rebuild the flat list or the tree cache.
		/// </summary>
		IVisualElemList _vel;
		DescriptionTreeCache _treeCache;
		VisualizationInterfaceInfo _itfInfo;
		UniqueIdentifierGenerator _idGen;
		ILibraryIdentifiers _identifiers;
		ILocalCodegenTypesMap _optTypesMap;
		FlatVisualElementList _flatElements;
		LanguageModelHelper _lmHelp;
		ICodegenerationObjectFactory _factory;
		bool _omitUptodateCheck;

		uint _languageModelVersion;
		#endregion
	}
	#endregion

	#endregion

    #region ### Common

	#region + DescriptionTreeCache +
	/// <summary>
	/// Cache for all distinct type node trees of the descriptions of
	/// all embedded elements.
	/// </summary>
	public class DescriptionTreeCache
	{
		#region - Construction -
		/// <summary>
		/// Constructs an instance of DescriptionTreeCache from a flat
		/// element list.
		/// </summary>
		/// <param name="fvel">flat element list to use to retrieve all elements from</param>
		/// <exception cref="ArgumentNullException"><paramref name="fvel"/> must not be null</exception>
		internal DescriptionTreeCache(FlatVisualElementList fvel)
		{
			if (fvel == null)
				throw new ArgumentNullException("vo");

			// Builds eagerly, so every element of the flat list has an entry before the
			// constructor returns.
			BuildCache(fvel);
		}

		/// <summary>
		/// Fills the description tree cache with a single element
		/// </summary>
		/// <param name="elem">element whose description tree should be cached</param>
		internal DescriptionTreeCache(IVisualElem elem)
		{
			if (elem == null)
				throw new ArgumentNullException("elem");
			// Single-element form, giving a cache whose only entry is this element's tree.
			_cacheByGuid = new Dictionary<Guid, ITypeNodeTree>(1);
			AddEntryForElement(elem);
		}
		#endregion

		#region - Operations -
		public ITypeNodeTree GetTypeNodeTree(Guid gdElem)
		{
			if (_cacheByGuid == null)
				throw new InvalidOperationException("cache not yet filled");

			// A GUID that was not cached makes the Dictionary indexer throw KeyNotFoundException
			// instead of returning null.
			return _cacheByGuid[gdElem];
		}
		#endregion

		#region - Implementation -
		void BuildCache(FlatVisualElementList fvel)
		{
			// Capacity is sized to the element count, since each element adds exactly one entry or
			// the build fails.
			_cacheByGuid = new Dictionary<Guid, ITypeNodeTree>(fvel.Count);
			for (int i = 0; i < fvel.Count; ++i)
			{
				AddEntryForElement(fvel[i].Element);
			}
		}

		void AddEntryForElement(IVisualElem elem)
		{
			// Elements implementing IVisualElem9 supply the tree built for the code-generation
			// interface target; the others fall back to their plain DescriptionTree.
			IVisualElem9 elem9 = elem as IVisualElem9;
			if (elem9 != null)
			{
				// Dictionary.Add throws ArgumentException when two elements share an
				// Identification, so a flat list with duplicate element GUIDs, which
				// GlobalErrorChecks reports, makes the cache construction fail.
				_cacheByGuid.Add(elem.Identification, elem9.GetDescriptionTree(VisualTargetType.CODEGEN_INTERFACE));
			}
			else
			{
				_cacheByGuid.Add(elem.Identification, elem.DescriptionTree);
			}

			// After its entry is added, each element's codegen flags are reset, so building the
			// cache changes element state as a side effect.
			elem.Update(VisualUpdateFlags.ResetAllCodegenFlags);
		}

		Dictionary<Guid, ITypeNodeTree> _cacheByGuid;
		#endregion
	}
	#endregion

	#region + GlobalErrorChecks +
	/// <summary>
	/// Class encapsulating a checking passing that must be executed before
	/// starting overall code generation. This class checks, if all elements
	/// used are available. The checks fail, if an element isn't installed.
	/// </summary>
	public class GlobalErrorChecks
	{
		#region - Construction  -
		public GlobalErrorChecks(CodeGenContext cgCon)
		{
			Debug.Assert(cgCon != null);

			// All three checks run once here; their results stay fixed for the object's lifetime,
			// and NoErrors and ErrorStatements only read them.
			_stMissingProfileError = CheckProfileAvailable();
			CheckAllElementsInstalled(cgCon.AllElementsFlat);
			CheckDuplicateElementIds(cgCon.AllElementsFlat);
		}
		#endregion

		#region - Operations  -
		public bool NoErrors
		{
			get
			{
				// True only when none of the three checks found anything.
				return _notInstalledElements.Count == 0
					&& _duplicateElementIds.Count == 0
					&& _stMissingProfileError == null;
			}
		}

		public IStatement ErrorStatements(LanguageModelHelper lmHelp)
		{
			if (lmHelp == null)
				throw new ArgumentNullException("lmHelp");
			if (NoErrors)
				return lmHelp.Builder.CreateEmptyStatement(null);

			// Messages are ordered. The profile error comes first and carries no element position,
			// then one message per uninstalled element with its name filled into the pattern, then
			// one message per duplicate-ID occurrence.
			ISequenceStatement2 throwMessageList = lmHelp.Builder.CreateSequenceStatement(null);
			if (_stMissingProfileError != null)
			    throwMessageList.AddStatement(lmHelp.CreateMessageStatement(_stMissingProfileError, Severity.Error, false));
			foreach (var m in _notInstalledElements)
			{
				string stErrorMsg = string.Format(Strings.VisuElemNotInstalled_Pattern, m.Name);
                throwMessageList.AddStatement(lmHelp.CreateMessageStatement(stErrorMsg, Severity.Error, 
                                                                            GetElementPosition(m.IndexOrID), true));
			}
			foreach (var id in _duplicateElementIds)
			{
				throwMessageList.AddStatement(lmHelp.CreateMessageStatement(Strings.DuplicateElementIds_Error, Severity.Error, GetElementPosition(id), true));
			}
			return throwMessageList;
		}

        private VisualSourcePosition GetElementPosition(VisualElemIndexOrID elemIndexOrID)
        {
            // The element's compile position is marked as belonging to the visualization init
            // method.
            VisualSourcePosition pos = VisualSourcePosition.GetCompilePositionForElement(elemIndexOrID);
            pos.VisuInitMethod = true;
            return pos;
        }

        public static string CheckProfileAvailable()
		{
			IVisualizationProfileManager profileMgr = null;
			// Any exception while obtaining the profile manager is swallowed and, like a null
			// manager, counts as no profile error.
			try
			{
				profileMgr = Common.VisualProfileManager;
			}
			catch {}

			if(profileMgr == null)
				return null;

			// Without an active profile, the message names the loaded profile if there is one and
			// is otherwise the generic no-active-profile text; an active profile gives null.
			if(profileMgr.ActiveProfile == null)
			{
				if(profileMgr.LoadedProfile != null)
					return string.Format(Strings.ProjectProfileNotAvailable, profileMgr.LoadedProfile.Name);
				return Strings.NoActiveProfile;
			}
			return null;
		}
		#endregion

		#region - Implementation -
		/// <summary>
		/// Pairs an element's index-or-ID with the element name captured at check time, for
		/// building the message and its position.
		/// </summary>
		protected class MissingElementInfo
		{
			public MissingElementInfo(VisualElemIndexOrID elemIndexOrID, string stName)
			{
				_elemIndexOrID = elemIndexOrID;
				_stName = stName;
			}

			public VisualElemIndexOrID IndexOrID
			{
				get { return _elemIndexOrID; }
			}

			public string Name
			{
				get { return _stName; }
			}
			
			#region Implementation
            private VisualElemIndexOrID _elemIndexOrID;
            private string _stName;
            #endregion
        }

        private void CheckAllElementsInstalled(FlatVisualElementList vel)
		{
            _notInstalledElements.Clear();
            // Each element is looked up in the installed-element repository by its TypeName; a
            // null result marks it as not installed.
            IVisualElementRepository repos = (IVisualElementRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualElementRepository).FullName);
			for (int i = 0; i < vel.Count; ++i)
			{
				IVisualElem elem = vel[i].Element;
				IVisualElementIdentification identification = repos.FindInstalledElement(elem.TypeName);
				if (identification == null)
				{
                    _notInstalledElements.Add(new MissingElementInfo(vel[i].ElementIndexOrID, elem.ElementName));
				}
			}
		}

		private void CheckDuplicateElementIds(FlatVisualElementList vel)
		{
            // The first element with a given GUID is remembered and each later one is recorded, so
            // three elements sharing one GUID produce two entries, pointing to the second and
            // third.
            Dictionary<Guid, VisualElemIndexOrID> dict = new Dictionary<Guid, VisualElemIndexOrID>();
            VisualElemIndexOrID prev;
            foreach (var entry in vel)
            {
                if (dict.TryGetValue(entry.Element.Identification, out prev))
                {
                    _duplicateElementIds.Add(entry.ElementIndexOrID);
                }
                else
                {
                    dict[entry.Element.Identification] = entry.ElementIndexOrID;
                }
            }
		}

        /// <summary>
        /// Null means the profile check passed; otherwise it holds the ready message text.
        /// </summary>
        protected string _stMissingProfileError;
        protected List<MissingElementInfo> _notInstalledElements = new List<MissingElementInfo>();
        protected List<VisualElemIndexOrID> _duplicateElementIds = new List<VisualElemIndexOrID>();
        #endregion
    }
	#endregion

    internal static class LanguageModelUtilities
    {
        #region + NoPoolObjects +
        public static bool NoPoolObjects
        {
            get
            {
                // Evaluated on every read: it is false unless the engine supports IEngine3 and the
                // OEM customization defines Visualization/NoPoolObjects, in which case that
                // boolean is returned.
                IEngine3 engine3 = SystemInstances.Engine as IEngine3;
                if (engine3 != null)
                {
                    IOEMCustomization oemCustomization = engine3.OEMCustomization;
                    if (oemCustomization.HasValue("Visualization", "NoPoolObjects"))
                    {
                        return oemCustomization.GetBoolValue("Visualization", "NoPoolObjects");
                    }
                }
                return false;
            }
        }
        #endregion

        #region + RemoveLanguageModelOfFbDesc +
        /// <summary>
        /// Removes the language model of all description's methods and the FB-Decl. Any
        /// dependencies on an outdated declaration (VarDecl, struct) are possibly removed.
        /// </summary>
        /// <param name="fbDesc">description containing the GUIDs of all methods and the FB</param>
        /// <param name="nProjectHandle">project handle</param>
        public static void RemoveLanguageModelOfFbDesc(GenericFbDescription fbDesc, int nProjectHandle)
        {
            if (fbDesc == null)
                throw new ArgumentNullException("fbDesc");
            ILanguageModelManager lmMgr = SystemInstances.LanguageModelMgr;
            // The language model of every method GUID is removed first, then that of the FB's own
            // GUID.
            foreach (Guid metaGuid in fbDesc.Methods.Values)
            {
                RemoveLanguageModelOfObject(nProjectHandle, metaGuid);
            }
            RemoveLanguageModelOfObject(nProjectHandle, fbDesc.FbGuid);
        }

        public static void RemoveLanguageModelOfObject(int nProjectHandle, Guid lmGuid)
        {
            // An empty GUID is skipped, so a description reset by Clear can be passed without
            // effect for its FB entry.
            if (lmGuid == Guid.Empty)
                return;

            ILanguageModelManager lmMgr = SystemInstances.LanguageModelMgr;
            // The ILanguageModelManager5 overload is preferred and called with an explicit false
            // flag; older managers get the two-argument call.
            if (lmMgr is ILanguageModelManager5)
                ((ILanguageModelManager5)lmMgr).RemoveLanguageModelOfObject(nProjectHandle, lmGuid, false);
            else
                lmMgr.RemoveLanguageModelOfObject(nProjectHandle, lmGuid);
        }
        #endregion

        public static string ReplaceXMLTemplateIdentifierPlaceholders(ILibraryIdentifiers idents, string stCode,
                                                                      bool bGenerateAccessRightsCode, string methName)
        {
            // Null or empty code is returned unchanged without touching idents.
            if (String.IsNullOrEmpty(stCode))
                return stCode;

            Debug.Assert(idents != null);
            string stCodeRes = stCode;
            // Each $NAME$ placeholder is replaced by the matching library identifier; the
            // replacements run one after another on the accumulated result.
            stCodeRes = stCodeRes.Replace("$VISUSTRUCTPOINT$", idents.VisuStructPoint);
            stCodeRes = stCodeRes.Replace("$IVISUALISATION$", idents.Interfaces.IVisualization);
            stCodeRes = stCodeRes.Replace("$VISUSTRUCTCLIENTDATA$", idents.VisuStructClientData);
            stCodeRes = stCodeRes.Replace("$IVISUALELEMENT$", idents.Interfaces.IVisualElement);
            stCodeRes = stCodeRes.Replace("$VISUSTRUCTFONT$", idents.VisuStructFont); 
            stCodeRes = stCodeRes.Replace("$IVISUALISATIONDIALOG$", idents.Interfaces.IVisualizationDialog);
            stCodeRes = stCodeRes.Replace("$VISUENUMCURSOR$", idents.VisuEnumCursor);
            stCodeRes = stCodeRes.Replace("$VISUSTRUCTSIMPLERECTANGLE$", idents.VisuStructSimpleRectangle);
            stCodeRes = stCodeRes.Replace("$VISUFBCOMMANDBUFFER$", idents.VisuFbCommandBuffer);
		    stCodeRes = stCodeRes.Replace("$VISU_STRUCTELEMENTINFO$", idents.Visu_StructElementInfo);
		    stCodeRes = stCodeRes.Replace("$IVISUTEXTTRANSLATOR$", idents.Interfaces.IVisuTextTranslator);
		    stCodeRes = stCodeRes.Replace("$VISUSTRUCTEVENT$", idents.VisuStructEvent);
		    stCodeRes = stCodeRes.Replace("$VISU_DIALOGRESULT$", idents.Visu_DialogResult);
		    stCodeRes = stCodeRes.Replace("$VISU_TYPESTRING$", idents.Visu_TypeString);
            stCodeRes = stCodeRes.Replace("$IVISUALELEMENT$", idents.Interfaces.IVisualElement);
		    // This placeholder gets a fixed literal rather than a value from idents.
		    stCodeRes = stCodeRes.Replace("$ITARGETVISULIGHT$", "TVL.ITargetVisuLight");

			// The VAR block declaring _dwUserGroup with initial value -1 is appended, joined by
			// carriage returns, only when access-rights code is requested and the method is
			// ExecuteKeyDown or ExecuteKeyUp. methName is read only in this branch, so it must be
			// non-null when the flag is true; the comparison is case-sensitive.
			if (bGenerateAccessRightsCode)
			{
				if (methName.Equals("ExecuteKeyDown") || methName.Equals("ExecuteKeyUp"))
				{
					stCodeRes += "\r" + "VAR" + "\r" + "_dwUserGroup : DWORD := -1;" + "\r" + "END_VAR";
				}
			}

            return stCodeRes;
        }

        public static bool IsMethodAllowedForMajorLMVersion(XmlAttribute attr, MajorLanguageModelVersion version)
        {
            Debug.Assert(attr != null);

            // The attribute holds a comma-separated list of major version numbers, and entries
            // that do not parse are skipped. For example "0, 1" allows versions 0 and 1, since
            // int.TryParse accepts the leading space.
            string[] arrVersions = attr.Value.Split(',');
            int nVersion;
            foreach (string stVersion in arrVersions)
            {
                if (int.TryParse(stVersion, out nVersion))
                {
                    if (nVersion == (int)version)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns, if there is an input defined in the GUI that is handled by code instead of an a response to the input.
        /// </summary>
        /// <param name="config">Input configuration on which to check</param>
        /// <returns>true, if there is an input configured by code, otherwise false</returns>
        public static bool HasConfiguredInputByInputConfiguration(IInputConfiguration config)
        {
            // A null configuration counts as having no configured input.
            if (config == null)
                return false;

            // Any complex input is enough; otherwise the result is true as soon as one input event
            // has at least one action.
            if (config.ComplexInputs.Length > 0)
                return true;

            foreach (IInputEvent iEvent in config.InputEvents)
            {
                if (iEvent.Actions.Length > 0)
                    return true;
            }

            return false;
        }

		/// <summary>
		/// Checks if the variable of given node should be omitted from the variable initialization list. This function can be used by the dynamic instances first step.
		/// </summary>
		/// <param name="node">Node supposed to be omitted</param>
		/// <returns>						
		///		true							node should be omitted
		///		false							node should not be omitted
		/// </returns>
		internal static bool MustOmitColumnVarAssign(ITypeNode node)
		{
			// A null path is never omitted, since both rules below require a non-null path.
			string varName = node.CompletePath;
			bool retVal = false;

			// Only paths containing Columns.Column.[ are checked against OMITTABLE_VARIABLES,
			// matched as substrings, and the loop stops at the first hit.
			if (varName != null && varName.IndexOf("Columns.Column.[") >= 0)
			{
				int i = 0;
				while (!retVal && i < VariableInitializationMapping.OMITTABLE_VARIABLES.Length)
				{
					if (varName.IndexOf(VariableInitializationMapping.OMITTABLE_VARIABLES[i]) >= 0)
						retVal = true;

					++i;
				}
			}

			//m_RowHeaderColumn.m_arrCells[ ].m_pInputHandler
			//Pointer to Column input handler is not needed and should be ignored
			if (!retVal)
				retVal = varName != null && varName.StartsWith("m_RowHeaderColumn.m_arrCells") && varName.EndsWith("m_pInputHandler");

			return retVal;
		}
    }
    #endregion

}


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    #region ### GenericFbDescription

	#region + GenericFbDescription +
	/// <summary>
	/// This class represents all supported fundamental names.
	/// </summary>
	[TypeGuid("{40D6DD8D-DFD0-493A-8E29-C9A35E1E6539}")]
	[StorageVersion("3.3.0.0")]
	public class GenericFbDescription : GenericObject2
	{
	    /// <summary>
	    /// _fbName, _fbGuid and, through SerMethods, the method table form the serialized state;
	    /// name and GUID are duplicated by value and the table by copy.
	    /// </summary>
	    [StorageVersion("3.3.0.0")]
		[DefaultSerialization("FbName")]
		[DefaultDuplication(DuplicationMethod.Value)]
		private string		_fbName;
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("FbGuid")]
		[DefaultDuplication(DuplicationMethod.Value)]
		private Guid		_fbGuid;
		/// <summary>
		/// Maps each method name to its Guid boxed in the Hashtable. UpdateGuids,
		/// EndCompoundAddMethod and sometimes SerMethods replace this table object, so a reference
		/// obtained from Methods earlier may no longer be the live table.
		/// </summary>
		private Hashtable	_Methods = new CaseInsensitiveHashtable();

		#region - Construction -
		public GenericFbDescription(){}

		internal static GenericFbDescription CreateVisuFbDescription(MajorLanguageModelVersion version, bool bForDialog)
		{
			// Every call creates new GUIDs for the FB and each method, so separate calls produce
			// descriptions with different identifiers.
			GenericFbDescription fbDesc = new GenericFbDescription();
			fbDesc.FbName = "NotImportant";
			fbDesc.FbGuid = Guid.NewGuid();
            fbDesc.AddMethod("ContainsPoint",       Guid.NewGuid());
            fbDesc.AddMethod("GetUpdateRects",      Guid.NewGuid());
            fbDesc.AddMethod("HandleInput",         Guid.NewGuid());
            fbDesc.AddMethod("Initialize",          Guid.NewGuid());
            fbDesc.AddMethod("Paint",               Guid.NewGuid());
            fbDesc.AddMethod("SetClientData",       Guid.NewGuid());
            fbDesc.AddMethod("SetStaticState",      Guid.NewGuid());
            fbDesc.AddMethod("Update",              Guid.NewGuid());
            fbDesc.AddMethod("ElementInfo",         Guid.NewGuid());
            fbDesc.AddMethod("GetSize",             Guid.NewGuid());
            fbDesc.AddMethod("Destruct",            Guid.NewGuid());
            fbDesc.AddMethod("GetTextProperties",   Guid.NewGuid());
			fbDesc.AddMethod("GetSurroundingRect",  Guid.NewGuid());
            fbDesc.AddMethod("GetTranslator",       Guid.NewGuid());
            fbDesc.AddMethod("GetClientData",       Guid.NewGuid());
            fbDesc.AddMethod("SetVisuFlagsInternal", Guid.NewGuid());
            fbDesc.AddMethod("GetNamespace",        Guid.NewGuid());
            fbDesc.AddMethod("GetName",             Guid.NewGuid());
            // The method set depends on the major language model version: Version_0 adds
            // GetClientSpecificData, Version_1 adds the text, tooltip and element-array methods,
            // and any other version gets neither set.
            if (version == MajorLanguageModelVersion.Version_0)
                fbDesc.AddMethod("GetClientSpecificData", Guid.NewGuid());
            if (version == MajorLanguageModelVersion.Version_1)  // this methods are not allowed for V0
            {
				fbDesc.AddMethod("GetText",             Guid.NewGuid());
                fbDesc.AddMethod("GetTooltip",          Guid.NewGuid());
				fbDesc.AddMethod("GetElementArray",     Guid.NewGuid());
				fbDesc.AddMethod("GetElementIdArray",   Guid.NewGuid());
            }
			fbDesc.AddMethod("HasInputAccess",      Guid.NewGuid());
			fbDesc.AddMethod("HasVisibilityAccess", Guid.NewGuid());
			fbDesc.AddMethod("GetLocalUsergroup",   Guid.NewGuid());
			// Dialogs additionally get interface accessors whose names depend on the version, plus
			// GetInstance, GetResult and SetResult.
			if (bForDialog)
			{
                if (version == MajorLanguageModelVersion.Version_0)
                {
                    fbDesc.AddMethod("GetInterface", Guid.NewGuid());
                    fbDesc.AddMethod("SetInterface", Guid.NewGuid());
                    fbDesc.AddMethod("GetInterfaceSize", Guid.NewGuid());
                }
                if (version == MajorLanguageModelVersion.Version_1)       // method only defined, if > V0
                {
                    fbDesc.AddMethod("GetDialogInterface",   Guid.NewGuid());
                    fbDesc.AddMethod("SetDialogInterface",   Guid.NewGuid());
                    fbDesc.AddMethod("GetDialogInterfaceSize", Guid.NewGuid());
                }
                fbDesc.AddMethod("GetInstance",         Guid.NewGuid());
				fbDesc.AddMethod("GetResult",           Guid.NewGuid());
				fbDesc.AddMethod("SetResult",           Guid.NewGuid());
			}
			fbDesc.AddMethod("FB_Reinit",				Guid.NewGuid());
            fbDesc.AddMethod("GetInitializeVersion",    Guid.NewGuid());
			fbDesc.AddMethod("FB_Exit",					Guid.NewGuid());					// call to destructor, do not display to user
			return fbDesc;
		}

        internal static GenericFbDescription CreateComplexElementCallFbDescription()
        {
            GenericFbDescription fbDesc = new GenericFbDescription();
            // The description holds a single ElementCall method besides the FB GUID.
            fbDesc.FbGuid = Guid.NewGuid();
            fbDesc.FbName = "NotImportant";
            fbDesc.AddMethod("ElementCall", Guid.NewGuid());
            return fbDesc;
        }

		/// <returns>ready GenericFbDescription</returns>
		internal static GenericFbDescription CreateMemManInitPou()
		{
			GenericFbDescription fbDesc = new GenericFbDescription();

			fbDesc.FbGuid = Guid.NewGuid();
			fbDesc.FbName = "NotImportant";
			fbDesc.AddMethod("FB_Init",		Guid.NewGuid());
			fbDesc.AddMethod("FB_Reinit",	Guid.NewGuid());

			return fbDesc;
		}

		public static GenericFbDescription CreateVisuRegisterDescription()
		{
			GenericFbDescription fbDesc = new GenericFbDescription();
			fbDesc.FbGuid = Guid.NewGuid();
			fbDesc.FbName = "NotImportant";
			fbDesc.AddMethod("FB_Init",     Guid.NewGuid());
			fbDesc.AddMethod("FB_Exit",     Guid.NewGuid());
			fbDesc.AddMethod("FB_Reinit",   Guid.NewGuid());
			return fbDesc;
		}

		internal static GenericFbDescription CreateVisuInputsDescription(bool bCreateCompilerMethods,
                                                                         string stOptAdditionalMethod)
		{
			GenericFbDescription fbDesc = new GenericFbDescription();
			fbDesc.FbGuid = Guid.NewGuid();
			fbDesc.FbName = "NotImportant";

            // Every input method name from the templates receives its own fresh GUID.
            foreach (string methName in FunctionBlockTemplates.GetAllInputMethodNames())
            {
                fbDesc.AddMethod(methName, Guid.NewGuid());
            }

			// FB_Init, FB_Reinit and FB_Exit are added only on request.
			if (bCreateCompilerMethods)
			{
				fbDesc.AddMethod("FB_Init",     Guid.NewGuid());
				fbDesc.AddMethod("FB_Reinit",   Guid.NewGuid());
				fbDesc.AddMethod("FB_Exit",     Guid.NewGuid());
			}

            // An additional name that equals an existing one trips the assert in debug builds and
            // overwrites that entry's GUID otherwise.
            if (stOptAdditionalMethod != null)
                fbDesc.AddMethod(stOptAdditionalMethod, Guid.NewGuid());

			return fbDesc;
		}
		#endregion

		#region - Operations (final) -
		public string FbName
		{
			get { return _fbName; }
			set { _fbName = value; }
		}

		public Guid FbGuid
		{
			get { return _fbGuid; }
			set { _fbGuid = value; }
		}

		public Hashtable Methods
		{
			get { return _Methods; }
		}

		public void AddMethod(string stName, Guid guid)
		{
			// Duplicate names or GUIDs are caught only by Debug.Assert; in release builds the
			// indexer assignment replaces the GUID stored for an existing name.
			Debug.Assert(!_Methods.ContainsKey(stName) && !_Methods.ContainsValue(guid));
			_Methods[stName] = guid;
		}

        public void RemoveMethod(string stName)
        {
            // Removing a name that is not present leaves the table unchanged.
            _Methods.Remove(stName);
        }

		public CompoundAddMethodHelper BeginCompoundAddMethod()
		{
			// Starts a rebuild: call AddMethod on the helper for every method that should remain,
			// then pass it to EndCompoundAddMethod.
			return new CompoundAddMethodHelper(_Methods);
		}

		public void EndCompoundAddMethod(CompoundAddMethodHelper helper)
		{
			// The helper's table replaces the whole method table, so names not added through the
			// helper are dropped. Example: existing {Paint:g1, Update:g2}; the helper adds Paint
			// with g3 and Init with g4; the result is {Paint:g1, Init:g4}.
			_Methods = helper._Result;
		}

		public void Clear()
		{
			// After Clear the empty FbGuid is skipped by RemoveLanguageModelOfObject.
			_fbGuid = Guid.Empty;
			_fbName = null;
			_Methods.Clear();
		}

		public void UpdateGuids()
		{
			// The FB and every method receive new GUIDs while the method names are kept. The old
			// table object is left unchanged for anyone still holding it.
			_fbGuid = Guid.NewGuid();
			Hashtable oldCollectionOfMethods = _Methods;
			_Methods = new CaseInsensitiveHashtable();
			foreach(DictionaryEntry entry in oldCollectionOfMethods)
				_Methods[entry.Key] = Guid.NewGuid();
		}
		#endregion

		#region - Serialization -
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("FbMethods")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private Hashtable SerMethods
		{
			get { return _Methods; }
			set
			{
				// A deserialized table of the expected type is adopted as is; any other Hashtable
				// is copied entry by entry into the current table, so the field keeps its
				// CaseInsensitiveHashtable type.
				if(value is CaseInsensitiveHashtable)
				{
					_Methods = value;
				}
				else
				{
					_Methods.Clear();
					foreach(DictionaryEntry entry in value)
						_Methods.Add(entry.Key, entry.Value);
				}
			}
		}
		#endregion
	}
	#endregion

    #region + CompoundAddMethodHelper +

    /// <summary>
    /// Collects the method set for a rebuild while reusing the GUIDs of the original table for
    /// names it already contains.
    /// </summary>
    public class CompoundAddMethodHelper
    {
		#region - Construction -
		internal CompoundAddMethodHelper(Hashtable htOrigMethods)
		{
			_htOrigMethods = htOrigMethods;
        }
        #endregion

        #region - Implementation - 
        public void AddMethod(string stName, Guid guid)
        {
            // A name already in the original table keeps its old GUID and the passed guid is
            // ignored; otherwise the passed guid is stored. Adding the same name twice keeps the
            // last assignment, which for a known name is still the old GUID.
            if (_htOrigMethods.ContainsKey(stName))
            {
                _htResultingMethods[stName] = _htOrigMethods[stName];
                return;
            }

            _htResultingMethods[stName] = guid;
        }

        internal Hashtable _Result
        {
            get { return _htResultingMethods; }
        }

		/// <summary>
		/// The original table is only read here and never modified.
		/// </summary>
		private Hashtable _htOrigMethods;
        private Hashtable _htResultingMethods = new CaseInsensitiveHashtable();
        #endregion
    }
    #endregion

    #endregion
}
