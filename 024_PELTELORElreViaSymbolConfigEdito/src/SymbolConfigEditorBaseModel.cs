/*
 * Backs the symbol configuration tree tables as a shared model. It gives a TreeTableView its
 * column headings, renderers and editors, and fills a root node from two signature sources: those
 * reported by the compiler and those stored in the edited object. Subclasses choose where
 * signatures come from by implementing GetSignatures. TryReload fetches them, builds a library
 * lookup table whose namespaces come from a cached namespace-derivation helper, and hands both to
 * the root node. Compile and signature events from the language model manager start reloads or
 * up-to-date checks, and the results are published through UpToDateChanged and
 * CompileContextErrorMessageChanged. Tree changes are wrapped in TreeTableViewUpdater so the view
 * is updated in batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.SymbolConfigObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
    #region --- SymbolConfigEditorBaseModel ---

    internal abstract class SymbolConfigEditorBaseModel : ITreeTableModel, IDisposable
    {
        internal SymbolConfigEditor _symbolConfigEditor;
        private TreeTableView _treeTableView;

        #region --- Members, construction and initialization ---

        /// <summary>
        /// Backing field for LanguageModelUpToDate; it is written only through that setter, so
        /// listeners hear about every change.
        /// </summary>
        bool _upToDate;
        /// <summary>
        /// Subclasses set this while they fetch compiler signatures. langmgr_AfterCompile then
        /// ignores compile notifications raised during that fetch instead of starting a nested
        /// reload.
        /// </summary>
        protected bool _bDuringForcedCompile = false;
        /// <summary>
        /// Factory the two namespace helpers were created from. While it is non-null,
        /// UpdateNSHelpers leaves the helpers alone; only Clear resets it to null.
        /// </summary>
        private ISymbolConfigObject _nsHelperCachedFactory;
        private INamespaceDerivation _nsHelperInstance;
        private INamespaceDerivation2 _nsHelper2Instance;

        internal readonly IUndoManager UndoManager;

        /// <summary>
        /// Read from the editor on every access, so it can turn null once the edited object is
        /// closed; the event handlers and TryReload check for that.
        /// </summary>
        internal IMetaObject MetaObject
        {
            get { return _symbolConfigEditor.GetObjectToRead(); }
        }

        /// <summary>
        /// Direct cast: throws InvalidCastException if the meta object's Object is not an
        /// ISymbolConfigObject.
        /// </summary>
        protected ISymbolConfigObject Symbols
        {
            get { return (ISymbolConfigObject)MetaObject.Object; }
        }

        /// <summary>
        /// Root of the node tree. It is built in the constructor with a back-reference to this
        /// model and is returned as the sentinel by both Sentinel properties.
        /// </summary>
        internal readonly SymbolConfigRootTreeTableNode _root;

        protected SymbolConfigEditorBaseModel(SymbolConfigEditor symbolConfigEditor, TreeTableView treeTableView, IUndoManager undoManager)
        {
            _symbolConfigEditor = symbolConfigEditor;
            _treeTableView = treeTableView;
            _root = new SymbolConfigRootTreeTableNode(this);
            UndoManager = undoManager;

            // Subscribes only when the manager implements ILanguageModelManager6. The three
            // signature events share one handler, and Dispose removes exactly these four
            // subscriptions.
            if (SystemInstances.LanguageModelMgr is ILanguageModelManager6)
            {
                ILanguageModelManager6 langmgr = (ILanguageModelManager6)SystemInstances.LanguageModelMgr;
                langmgr.SignatureChanged += new SignatureChangedEventHandler(OnSignatureChanged);
                langmgr.SignatureDeleted += new SignatureChangedEventHandler(OnSignatureChanged);
                langmgr.SignatureInserted += new SignatureChangedEventHandler(OnSignatureChanged);
                langmgr.AfterCompile += langmgr_AfterCompile;
            }
        }

        public ITreeTableNode Sentinel
        {
            get { return _root; }
        }

        public void Dispose()
        {
            // The constructor subscribes with or without an undo manager, so disposal always
            // unsubscribes.

            if (SystemInstances.LanguageModelMgr is ILanguageModelManager6)
            {
                ILanguageModelManager6 langmgr = (ILanguageModelManager6)SystemInstances.LanguageModelMgr;
                langmgr.SignatureChanged -= OnSignatureChanged;
                langmgr.SignatureDeleted -= OnSignatureChanged;
                langmgr.SignatureInserted -= OnSignatureChanged;
                langmgr.AfterCompile -= langmgr_AfterCompile;
            }
        }

        /// <summary>
        /// Gets an INamespaceDerivation service from the Symbol Configuration factory 
        /// that is applicable for the current meta object.
        /// (service can be retrieved via ISymbolConfigObject4.CreateNamespaceDerivation)
        /// </summary>
        private INamespaceDerivation NSHelper
        {
            get
            {
                UpdateNSHelpers();

                return _nsHelperInstance;
            }
        }

        /// <summary>
        /// Gets an INamespaceDerivation2 service from the Symbol Configuration factory 
        /// that is applicable for the current meta object.
        /// (service can be retrieved via ISymbolConfigObject4.CreateNamespaceDerivation)
        /// </summary>
        private INamespaceDerivation2 NSHelper2
        {
            get
            {
                UpdateNSHelpers();

                return _nsHelper2Instance;
            }
        }

        /// <summary>
        /// Builds the namespace helpers at most once per cached factory. The first call that sees a
        /// non-null Symbols asks an ISymbolConfigObject4 for a derivation and caches the factory;
        /// later calls leave at the first check until Clear empties the cache. A factory without
        /// ISymbolConfigObject4 leaves both helpers null, which makes GetNameSpace use its last
        /// fallback.
        /// </summary>
        private void UpdateNSHelpers()
        {
            if (_nsHelperCachedFactory != null)
                return; // namespace derivation is fix -> factory object needs to be the same!

            ISymbolConfigObject factory = Symbols; // possibly expensive call!

            if (object.ReferenceEquals(_nsHelperCachedFactory, factory))
                return; // this is the same factory -> not necessary to refresh cache!

            ISymbolConfigObject4 factory4 = factory as ISymbolConfigObject4;
            _nsHelperInstance = factory4 != null ? factory4.CreateNamespaceDerivation() : null;
            _nsHelper2Instance = _nsHelperInstance as INamespaceDerivation2;

            _nsHelperCachedFactory = factory;
        }

        /// <summary>
        /// Tries the richest helper first: INamespaceDerivation2 with its extra false argument,
        /// then plain INamespaceDerivation, then the symbol configuration's own CalculateNamespace.
        /// </summary>
        private string[] GetNameSpace(ISymbolConfigSignature sign)
        {
            if (NSHelper2 != null)
                return NSHelper2.GetNamespace(sign.LibraryId, false);

            if (NSHelper != null)
                return NSHelper.GetNamespace(sign.LibraryId);

            // use function provided at symbol configuration - fallback if factory does not implement anything else
            return Symbols.CalculateNamespace(sign.LibraryId);
        }

        /// <summary>
        /// Reloads compiler signatures after a compile, but skips it in three cases: a fetch by
        /// this model is in progress, the edited object is gone, or the compile belongs to another
        /// application (its GUID differs from the meta object's parent GUID).
        /// </summary>
        private void langmgr_AfterCompile(object sender, CompileEventArgs e)
        {
            if (_bDuringForcedCompile)
                return;

            if (MetaObject == null)
                return; //could be at application exit after last selected symbol configuration closed

            if (e.ApplicationGuid != MetaObject.ParentObjectGuid)
                return; //e.g. used in multi Application scenario with concurrent editors

            using (TreeTableUpdate())
            {
                TryReload(SignatureType.FromCompiler);
            }
        }

        /// <summary>
        /// Check whether new signatures were found, update them if possible
        /// ApplicationObject could not be found or the name-space could not be found
        /// </summary>
        protected virtual void TryReload(SignatureType sigType, bool bForceCompile = false)
        {
            // Clears any earlier compile-context message first; CheckLanguageModelUpToDate may set
            // a new one during a compiler reload.
            CompileContextErrorMessage = "";

            // May be nested inside Reload's own update scope, so begin/end calls to the view come
            // in pairs.
            using (TreeTableUpdate())
            {
                try
                {
                    if (MetaObject == null)
                    {
                        //could be at application exit after last selected symbol configuration closed
                        LanguageModelUpToDate = false;
                        return;
                    }

                    IList<ISymbolConfigSignature> sigs = GetSignatures(sigType, bForceCompile);

                    // An empty or null result leaves the tree untouched. For compiler signatures
                    // it also marks the model out of date; an empty object list changes nothing.
                    if (sigs == null || sigs.Count == 0)
                    {
                        if (sigType == SignatureType.FromCompiler)
                            LanguageModelUpToDate = false;

                        return;
                    }

                    // Built before the root is touched, so namespace and project lookups are done
                    // once per library rather than once per signature.
                    LDictionary<string, LibrarySymbolInfo> libTable = CreateLibResolutionTable(sigs);

                    // Prepare, refresh and finalize for this signature type, then re-evaluate
                    // visibility so the show flags apply to the updated nodes.
                    _root.PrepareForUpdate(sigType);
                    _root.RefreshSignaturesHierarchically(sigType, sigs, libTable);
                    _root.AfterUpdateSignature();
                    _root.UpdateVisibility();

                    // Only compiler reloads re-evaluate the up-to-date state; object reloads keep
                    // whatever state the compiler reload left.
                    if (sigType == SignatureType.FromCompiler)
                        CheckLanguageModelUpToDate();
                }
                catch (Exception exc)
                {
                    // Any failure during the reload marks the model out of date and reports the
                    // exception text through the engine's message service.
                    LanguageModelUpToDate = false;
                    SystemInstances.Engine.MessageService.Error(exc.Message);
                }
            }
        }

        protected abstract IList<ISymbolConfigSignature> GetSignatures(SignatureType sigType, bool bForceCompile);

        #region handle language model "up-to-date" state
        protected virtual void CheckLanguageModelUpToDate()
        {
            bool bUpToDate;
            // The compile context is looked up by the parent application's GUID, the same GUID
            // langmgr_AfterCompile filters on.
            var cc = SystemInstances.LanguageModelMgr.GetCompileContext(MetaObject.ParentObjectGuid);
            var cc10 = cc as ICompileContext10;

            CompileContextErrorMessage = "";
            if (cc == null)
            {
                LanguageModelUpToDate = false;
                return;
            }
            
            // A context that lacks ICompileContext10 cannot answer the question. The model is
            // marked out of date, and the message names both the context's actual type and the
            // required interface.
            if (cc10 == null)
            {
                LanguageModelUpToDate = false;
                CompileContextErrorMessage = string.Format(Strings.CompileContextOutdatedMessage,
                                                                cc.GetType().AssemblyQualifiedName,
                                                                typeof(ICompileContext10).FullName);
                return;
            }

            LanguageModelUpToDate = cc10.IsUpToDate(out bUpToDate);
        }

        /// <summary>
        /// Create a lookup table to get the libraries a signature origins from
        /// </summary>
        /// <param name="signs"></param>
        /// <returns>Returns a dictionary which can be used to get the namespaces and the project id from a library id </returns>
        private LDictionary<string, LibrarySymbolInfo> CreateLibResolutionTable(IEnumerable<ISymbolConfigSignature> signs)
        {
            LDictionary<string, LibrarySymbolInfo> libTable = new LDictionary<string, LibrarySymbolInfo>();
            foreach (ISymbolConfigSignature sig in signs)
            {
                if (sig.LibraryId == null || libTable.ContainsKey(sig.LibraryId))
                    continue;

                string[] ns = GetNameSpace(sig);

                //get project
                int prjId = -1;
                // Finds the project whose Id matches the library id under CommonStringComparer,
                // keeping its Handle; the first match wins.
                foreach (PELTELOR.ElreVia.Core.IProject prj in SystemInstances.Engine.Projects.Projects)
                {
                    if (Common.CommonStringComparer.Compare(prj.Id, sig.LibraryId) == 0)
                    {
                        prjId = prj.Handle;
                        break;
                    }
                }
                // prjId stays -1 when no loaded project matches the library id.
                libTable.Add(sig.LibraryId, new LibrarySymbolInfo(ns, prjId));
            }

            return libTable;
        }

        /// <summary>
        /// Raises UpToDateChanged only when the value actually flips, so setting the same value
        /// repeatedly is silent.
        /// </summary>
        public bool LanguageModelUpToDate
        {
            get { return _upToDate; }
            set
            {
                if (_upToDate != value)
                {
                    _upToDate = value;
                    if (UpToDateChanged != null)
                        UpToDateChanged(value);
                }
            }
        }

        /// <summary>
        /// Like LanguageModelUpToDate, raises CompileContextErrorMessageChanged only when the text
        /// differs from the stored one.
        /// </summary>
        public string CompileContextErrorMessage
        {
            get
            {
                return _stCompileContextErrorMessage;
            }
            set
            {
                if (_stCompileContextErrorMessage != value)
                {
                    _stCompileContextErrorMessage = value;
                    if (CompileContextErrorMessageChanged != null)
                    {
                        CompileContextErrorMessageChanged(value);
                    }
                }
            }
        }

        
        /// <summary>
        /// Handles signature insert, change and delete events for this object or its parent
        /// application by re-checking the up-to-date state.
        /// </summary>
        private void OnSignatureChanged(object sender, SignatureChangedEventArgs e)
        {
            try
            {
                if (e.ApplicationGuid == MetaObject.ObjectGuid || e.ApplicationGuid == MetaObject.ParentObjectGuid)
                {
                    // Changes to the model's own signatures are filtered out: those named
                    // __SYMBOLS or __SYMBOLS_INITCODE, or whose MessageGuid equals this object's
                    // GUID.
                    if (e.NewSignature != null && (e.NewSignature.Name == "__SYMBOLS" || e.NewSignature.Name == "__SYMBOLS_INITCODE" || e.NewSignature.MessageGuid == MetaObject.ObjectGuid))
                        return; // own signature shall not show up as something not up-to-date

                    // Re-checks only while the model is up to date. Once false, the state stays
                    // false until a later compiler reload recomputes it.
                    if (LanguageModelUpToDate)
                        CheckLanguageModelUpToDate();
                }
            }
            catch { }
        }

        /// <summary>
        /// Starts as an empty string, so the first reset to "" in TryReload raises no change event.
        /// </summary>
        private string _stCompileContextErrorMessage = "";

        #endregion

        #endregion
        #region --- Handle View Settings ---

        /// <summary>
        /// Update the Show-Flags
        /// </summary>
        internal bool SetShowFlags(bool bShowUnusedFromLibs, bool bShowUnused, bool bShowAttributeExported)
        {
            // Returns true and refreshes visibility only if at least one flag changed; otherwise
            // the tree is not touched and false is returned.
            if (bShowUnusedFromLibs != ShowUnusedFromLibs || bShowUnused != ShowUnusedFromProject || bShowAttributeExported != ShowAttributeExported)
            {
                ShowUnusedFromLibs = bShowUnusedFromLibs;
                ShowUnusedFromProject = bShowUnused;
                ShowAttributeExported = bShowAttributeExported;

                using (TreeTableUpdate())
                {
                    _root.UpdateVisibility();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// set the "show unused from libraries" flag
        /// </summary>
        internal bool ShowUnusedFromLibs
        {
            get;
            private set;
        }

        /// <summary>
        /// set the "show unused" flag
        /// </summary>
        internal bool ShowUnusedFromProject
        {
            get;
            private set;
        }

        /// <summary>
        /// set the "show attribute exported" flag
        /// </summary>
        internal bool ShowAttributeExported
        {
            get;
            private set;
        }
        #endregion

        #region --- Handle View updates ---

        internal event Action<bool> UpToDateChanged;
        internal event Action<string> CompileContextErrorMessageChanged;

        /// <summary>
        /// Also empties the namespace-helper cache, so the next namespace lookup rebuilds the
        /// helpers from whatever Symbols returns then. The structure-changed event carries a null
        /// node and index -1.
        /// </summary>
        internal void Clear()
        {
            _nsHelperCachedFactory = null;
            _nsHelper2Instance = null;
            _nsHelperInstance = null;
            _root.Clear();
            RaiseStructureChanged(new TreeTableModelEventArgs(null, -1, null));
        }

        /// <summary>
        /// Each caller must dispose the returned object, normally with using, so every BeginUpdate
        /// is matched by an EndUpdate. With a null view it does nothing.
        /// </summary>
        protected IDisposable TreeTableUpdate()
        {
            return new TreeTableViewUpdater(_treeTableView);
        }
        #endregion

        /// <summary>
        /// Compiler signatures load before object signatures, and both run inside one outer update
        /// scope so the view refreshes once.
        /// </summary>
        internal virtual void Reload()
        {
            using (TreeTableUpdate())
            {
                TryReload(SignatureType.FromCompiler);
                TryReload(SignatureType.FromObject);
            }
        }

        internal void WriteTo(IList<ISymbolConfigSignature> destList, ISymbolConfigObject factory)
        {
            _root.WriteTo(destList, factory);
        }

        #region ITreeTableModel interface implementation

        /// <summary>
        /// Explicit interface version of Sentinel; both return the same root node.
        /// </summary>
        ITreeTableNode ITreeTableModel.Sentinel
        {
            get
            {
                return _root;
            }
        }

        /// <summary>
        /// HEADINGS, EDITABLE, RENDERERS and EDITORS are parallel arrays indexed by column number.
        /// All four must keep the same length and order, because ColumnCount is taken from HEADINGS
        /// alone.
        /// </summary>
        private static readonly string[] HEADINGS = new string[] { 
                Strings.Column_Symbol,
                Strings.Column_AccessRights,
                Strings.Column_MaxAccess,
                Strings.Column_ByAttribute,
                Strings.Column_Type,
                Strings.Column_Members,
                Strings.Column_Comment
            };

        /// <summary>
        /// Only column 1 (access rights) and column 5 (members) can be edited.
        /// </summary>
        private static readonly bool[] EDITABLE = new bool[]{
                false,
                true,
                false, // max access right is only used in HTML output - so no need to set it manually
                false, // attributes are not editable - they are written by reading a cfg-file
                false, // type has its own editor window for this type
                true,
                false // symbol comment is defined in lib and read in via config file ?! no possibility to edit it in CFG editor
            };

        /// <summary>
        /// The type info button renderer sits at index 5, the value TypeInfoColumnIndex derives
        /// from this array, so reordering the array moves that index.
        /// </summary>
        private static readonly ITreeTableViewRenderer[] RENDERERS = new  ITreeTableViewRenderer[]{
                ColoredSymbolConfigRenderer.Singleton,
                AccessRightTreeTableViewRenderer.Singleton,
                AccessRightTreeTableViewRenderer.Singleton, 
                AccessRightTreeTableViewRenderer.Singleton,
                LabelTreeTableViewRenderer.NormalString,
                SymbolConfigTypeInfoButtonRenderer.Singleton,
                LabelTreeTableViewRenderer.NormalString
            };

        /// <summary>
        /// Index for the column which contains the type info button
        /// </summary>
        internal static readonly int TypeInfoColumnIndex = RENDERERS.ToList().IndexOf(SymbolConfigTypeInfoButtonRenderer.Singleton);

        private static readonly ITreeTableViewEditor[] EDITORS = new ITreeTableViewEditor[]{
            IconTextBoxTreeTableViewEditor.TextBox, 
            AccessRightTreeTableViewEditor.Singleton,
            AccessRightTreeTableViewEditor.Singleton, 
            AccessRightTreeTableViewEditor.Singleton, 
            TextBoxTreeTableViewEditor.TextBox,
            TextBoxTreeTableViewEditor.TextBox, 
            TextBoxTreeTableViewEditor.TextBox,
        };

        public int ColumnCount
        {
            get { return HEADINGS.Length; }
        }

        /// <summary>
        /// No bounds check: an index outside 0 to 6 throws IndexOutOfRangeException here and in the
        /// other column getters.
        /// </summary>
        public string GetColumnName(int nColumnIndex)
        {
            return HEADINGS[nColumnIndex];
        }

        public HorizontalAlignment GetColumnAlignment(int nColumnIndex)
        {
            return HorizontalAlignment.Left;
        }

        public ITreeTableViewRenderer GetColumnRenderer(int nColumnIndex)
        {
            return RENDERERS[nColumnIndex];
        }

        public ITreeTableViewEditor GetColumnEditor(int nColumnIndex)
        {
            return EDITORS[nColumnIndex];
        }

        public bool IsColumnEditable(int nColumnIndex)
        {
            return EDITABLE[nColumnIndex];
        }

        /// <summary>
        /// Sorting is not offered; any call throws.
        /// </summary>
        public void Sort(ITreeTableNode rootNode,
            bool bRecursive, IComparer comparer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each Raise method does nothing when no handler is registered, and otherwise invokes the
        /// stored delegates with an argument array of this model and the event data.
        /// </summary>
        public virtual void RaiseChanged(TreeTableModelEventArgs e)
        {
            if (_ehChanged != null)
                _ehChanged.Invoke(new object[] { this, e });
        }

        public virtual void RaiseInserted(TreeTableModelEventArgs e)
        {
            if (_ehInserted != null)
                _ehInserted.Invoke(new object[] { this, e });
        }

        public virtual void RaiseRemoved(TreeTableModelEventArgs e)
        {
            if (_ehRemoved != null)
                _ehRemoved.Invoke(new object[] { this, e });
        }

        public virtual void RaiseStructureChanged(TreeTableModelEventArgs e)
        {
            if (_ehStructureChanged != null)
                _ehStructureChanged.Invoke(new object[] { this, e });
        }

        public virtual void RaiseColumnsChanged()
        {
            if (_ehColumnsChanged != null)
                _ehColumnsChanged.Invoke(new object[] { this, EventArgs.Empty });
        }

        /// <summary>
        /// Each event stores its handlers in a WeakMulticastDelegate, changed through CombineUnique
        /// and Remove; the Raise methods read these fields.
        /// </summary>
        WeakMulticastDelegate _ehChanged;
        public event TreeTableModelEventHandler Changed
        {
            add { _ehChanged = WeakMulticastDelegate.CombineUnique(_ehChanged, value); }
            remove { _ehChanged = WeakMulticastDelegate.Remove(_ehChanged, value); }
        }

        WeakMulticastDelegate _ehInserted;
        public event TreeTableModelEventHandler Inserted
        {
            add { _ehInserted = WeakMulticastDelegate.CombineUnique(_ehInserted, value); }
            remove { _ehInserted = WeakMulticastDelegate.Remove(_ehInserted, value); }
        }

        WeakMulticastDelegate _ehRemoved;
        public event TreeTableModelEventHandler Removed
        {
            add { _ehRemoved = WeakMulticastDelegate.CombineUnique(_ehRemoved, value); }
            remove { _ehRemoved = WeakMulticastDelegate.Remove(_ehRemoved, value); }
        }

        WeakMulticastDelegate _ehStructureChanged;
        public event TreeTableModelEventHandler StructureChanged
        {
            add { _ehStructureChanged = WeakMulticastDelegate.CombineUnique(_ehStructureChanged, value); }
            remove { _ehStructureChanged = WeakMulticastDelegate.Remove(_ehStructureChanged, value); }
        }

        WeakMulticastDelegate _ehColumnsChanged;
        public event EventHandler ColumnsChanged
        {
            add { _ehColumnsChanged = WeakMulticastDelegate.CombineUnique(_ehColumnsChanged, value); }
            remove { _ehColumnsChanged = WeakMulticastDelegate.Remove(_ehColumnsChanged, value); }
        }

        #endregion

        /// <summary>
        /// Applies the access-state change at once. It is recorded in the undo manager only if it
        /// actually changed something, so an ineffective click leaves no empty undo step.
        /// </summary>
        internal void SetCheckStateAction(LList<AbstractSymbolConfigTreeTableNode> nodesToChange, CheckState newCheckState)
        {
            PerformSetAccessStateOperation action = new PerformSetAccessStateOperation(this);
            action.PerformAndRecord(newCheckState, nodesToChange);

            if (action.WasEffective)
            {
                UndoManager.AddAction(action);
            }
        }

        /// <summary>
        /// return the POU node to be used in order to find a base signature for a variable
        /// </summary>
        /// <param name="stRawName">name under which config knows the base signature e.g. Symboltypedef</param>
        /// <param name="stFullQualifiedName">fully qualified name under which config knows the base signature e.g. User.Library.Symboltypedef</param>
        /// <returns>POU node containing the base signature</returns>
        internal SymbolConfigPouTreeTableNode GetPouNode(string stRawName, string stFullQualifiedName)
        {
            // Tries the short name first and falls back to the fully qualified name only when the
            // short name finds no node.
            SymbolConfigPouTreeTableNode candidate = GetPouNodeInternal(stRawName);
            if (candidate == null)
            {
                candidate = GetPouNodeInternal(stFullQualifiedName);
            }
            return candidate;
        }

        /// <summary>
        /// Splits the name on dots, walks namespace nodes for all but the last segment, then looks
        /// the last segment up among POU children. Example: "User.Library.Symboltypedef" walks
        /// User, then Library, then finds the POU Symboltypedef. A null or empty name, or any
        /// missing step, gives null.
        /// </summary>
        private SymbolConfigPouTreeTableNode GetPouNodeInternal(string stCandidate)
        {
            if (string.IsNullOrEmpty(stCandidate))
                return null;

            #region --- retrieve namespace nodes along the name ---
            string stCandCopy = stCandidate;

            string[] parts = stCandCopy.Split('.');
            int nMaxNsIndex = parts.Length - 1;
            AbstractSymbolConfigPouContainerTreeTableNode currentNode = _root;

            // For a name without dots nMaxNsIndex is 0, so the loop is skipped and the lookup
            // happens directly under the root.
            for (int i = 0; i < nMaxNsIndex; i++)
            {
                SymbolConfigNamespaceTreeTableNode nsNode;
                if (!currentNode.NameSpaceChildren.TryGetValue(parts[i], out nsNode))
                    return null;
                currentNode = nsNode;
            }
            #endregion

            SymbolConfigPouTreeTableNode pouNode;
            if (!currentNode.POUChildren.TryGetValue(parts[nMaxNsIndex], out pouNode))
            {
                return null;
            }
            return pouNode;
        }

        /// <summary>
        /// return a type signatur for a given ids and baseType - used in case the model wants to resolve the type of a variable
        /// returns exactly the same as corresponding sub model
        /// </summary>
        /// <param name="stTypeId">short typename e.g. Symboltypedef</param>
        /// <param name="stFullQualifiedBaseType">fully qualified name e.g. User.Library.Symboltypedef</param>
        /// <returns></returns>
        internal virtual ISymbolConfigSignature GetTypeSignature(SignatureType sigType, string stTypeId, string stFullQualifiedBaseType)
        {
            // The base version asks the editor's type model; SymbolConfigTypeTreeModel overrides
            // this to search its own tree.
            return _symbolConfigEditor.TypeModel.GetTypeSignature(sigType, stTypeId, stFullQualifiedBaseType);
        }
    }
    #endregion

    /// <summary>
    /// Scope helper: BeginUpdate when built and EndUpdate when disposed, both skipped for a null
    /// view.
    /// </summary>
    internal class TreeTableViewUpdater : IDisposable
    {
        private readonly TreeTableView _treeTableView;

        public TreeTableViewUpdater(PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView)
        {
            this._treeTableView = _treeTableView;

            if (_treeTableView != null)
            {
                _treeTableView.BeginUpdate();
            }
        }
        public void Dispose()
        {
            if (_treeTableView != null)
            {
                _treeTableView.EndUpdate();
            }
        }
    }
}
