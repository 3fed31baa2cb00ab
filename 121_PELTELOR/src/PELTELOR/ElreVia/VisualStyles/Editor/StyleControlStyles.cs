/*
 * Presents the style entries of a StyleModel in a TreeTableView and turns user commands (create,
 * delete, move, cut, copy, paste, rename, view order) into undoable actions run through the parent
 * StyleControl. SetModel saves the old document's selection, installs a fresh
 * StyleControlStylesModel, subscribes to its events, loads it and restores the selection stored in
 * EditorOptions for the new file path. Edits run inside CompoundModification, which pairs the
 * tree's BeginUpdate/EndUpdate with the parent's compound action so several undo actions form one
 * undo step. The internal Refresh*, Focus* and Trigger* methods only record flags or a
 * DeferredFocus. ExecuteOptionalDeferredActions later rebuilds or resorts the model once and posts
 * the focus to the primary thread. A set of required entry names, filled from the informational
 * profile, makes deletes and renames that touch those entries ask for confirmation first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElemRepository;
using IArchivable = PELTELOR.ElreVia.Core.Objects.IArchivable;
using IRepositoryContent = PELTELOR.ElreVia.VisualElemRepository.IRepositoryContent;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    /// <summary>
    /// Serves both display-control interfaces; the profile-change interface is handled by
    /// OnInformationalProfileChanged, which refills the required names and refreshes every node.
    /// </summary>
    public class StyleControlStyles : UserControl, IStyleModelDisplayControl, IStyleModelDisplayControlNotifyInformationalProfileChange
    {        
        /// <summary>
        /// Holds a focus request as an id rather than a node reference, so it can be resolved after
        /// the model has been rebuilt or resorted and the old node objects may be gone.
        /// </summary>
        private class DeferredFocus
        {
            private long _id;
            /// <summary>
            /// Chooses how _id is resolved: as a style entry id through FindNodeByEntryId, or as a
            /// tree node id through FindNodeByNodeId.
            /// </summary>
            private bool _isEntryId;
            private int _columnIndex;
            /// <summary>
            /// When true, Execute clears the whole selection and selects only the target node; when
            /// false the selection stays as it is and only the focus moves.
            /// </summary>
            private bool _selectOnlyFocusedNode;            

            private DeferredFocus(long id, bool isEntryId, int columnIndex, bool selectOnlyFocusedNode) 
            {
                _id = id;
                _isEntryId = isEntryId;
                _columnIndex = columnIndex;
                _selectOnlyFocusedNode = selectOnlyFocusedNode;
            }

            /// <summary>
            /// The lookup runs only when Execute is called, against the model current at that
            /// moment; a null result makes Execute do nothing.
            /// </summary>
            private ITreeTableNode GetNode(StyleControlStylesModel model)
            {
                if (_isEntryId)
                {
                    return model.FindNodeByEntryId(_id);
                }
                else
                {
                    return model.FindNodeByNodeId(_id);
                }
            }

            /// <summary>
            /// The constructor is private, so callers must pick one of the two factories and the
            /// kind of id is stated at the call site.
            /// </summary>
            internal static DeferredFocus FromNodeId(long lNodeId, int nColumnIndex, bool selectOnlyFocusedNode)
            {
                return new DeferredFocus(lNodeId, false, nColumnIndex, selectOnlyFocusedNode);
            }

            internal static DeferredFocus FromEntryId(long lId, int nColumnIndex, bool selectOnlyFocusedNode)
            {
                return new DeferredFocus(lId, true, nColumnIndex, selectOnlyFocusedNode);
            }

            /// <summary>
            /// The order matters: deselecting comes before selecting the target, EnsureVisible
            /// scrolls the target column into view before Focus, and the tree control itself gets
            /// keyboard focus last.
            /// </summary>
            internal void Execute(StyleControlStyles control)
            {
                ITreeTableNode node = GetNode(control.StylesModel);
                if (node != null)
                {
                    if (_selectOnlyFocusedNode)
                    {
                        control._ttv.DeselectAll();
                    }
                    TreeTableViewNode viewNode = control._ttv.GetViewNode(node);
                    if (_selectOnlyFocusedNode)
                    {
                        viewNode.Selected = true;
                    }
                    viewNode.EnsureVisible(_columnIndex);
                    viewNode.Focus(_columnIndex);
                    control._ttv.Focus();
                }
            }
        }	
        
        /// <summary>
        /// Snapshot of a selected style node's category name and its index within its parent, used
        /// to sort the selection into runs of adjacent siblings for the move commands.
        /// </summary>
        private class CategorizedStylesNode : IComparable<CategorizedStylesNode>
        {
            private int _index;
            private string _category;
            private StyleControlStylesNode _node;

            public CategorizedStylesNode(StyleControlStylesNode node)
            {
                // Precondition: the node's parent must be a category node; otherwise category is
                // null and reading its Category throws.
                StyleControlStylesCategoryNode category = node.Parent as StyleControlStylesCategoryNode;
                _node = node;
                _category = category.Category;
                _index = _node.Parent.GetIndex(_node);
            }

            public string Category { get { return _category; } }
            public StyleControlStylesNode Node { get { return _node; } }
            public int Index { get { return _index; } }

            /// <summary>
            /// Orders by category name first and then by child index, so (A,3) sorts before (A,5),
            /// which sorts before (B,0); a null other sorts before this one.
            /// </summary>
            public int CompareTo(CategorizedStylesNode other)
            {
                if (other == null)
                {
                    return 1;
                }
                int nCompare = _category.CompareTo(other._category);
                if (nCompare != 0)
                {
                    return nCompare;
                }
                // Both indexes are child positions within a parent, so their difference gives the
                // needed sign directly.
                return _index - other._index;
            }
        }

        
        /// <summary>
        /// A run of selected style nodes that sit next to each other under the same category, in
        /// ascending index order; the move commands shift a whole block by one position.
        /// </summary>
        private class TTVNodeBlock : IEnumerable<StyleControlStylesNode>
        {
            private List<StyleControlStylesNode> _nodes = new List<StyleControlStylesNode>();
            /// <summary>
            /// Move directions are worked out once, on first access, and then cached; blocks are
            /// rebuilt on every read of SelectedStyleNodeBlocks.
            /// </summary>
            private bool _canMoveDetermined;
            private bool _canMoveDown;
            private bool _canMoveUp;

            internal void Add(StyleControlStylesNode node)
            {
                _nodes.Add(node);
            }

            internal bool CanMoveDown
            {
                get
                {
                    DetermineMoveDirections();
                    return _canMoveDown;
                }
            }

            internal bool CanMoveUp
            {
                get
                {
                    DetermineMoveDirections();
                    return _canMoveUp;
                }
            }

            /// <summary>
            /// Up is possible when the first node isn't at index 0, down when the last node isn't
            /// the parent's last child. Example: a parent with 5 children and a block at indexes 3
            /// and 4 gives up true and down false, because 4 equals 5 - 1. An empty block leaves
            /// both false.
            /// </summary>
            private void DetermineMoveDirections()
            {
                if (_canMoveDetermined)
                {
                    return;
                }
                if (_nodes.Count > 0)
                {
                    _canMoveUp = FirstNode.Parent.GetIndex(FirstNode) > 0;
                    _canMoveDown = LastNode.Parent.GetIndex(LastNode) < LastNode.Parent.ChildCount - 1;
                }
                _canMoveDetermined = true;
            }

            private StyleControlStylesNode FirstNode { get { return _nodes[0]; } }
            private StyleControlStylesNode LastNode { get { return _nodes[_nodes.Count - 1]; } }

            public IEnumerator<StyleControlStylesNode> GetEnumerator()
            {
                return _nodes.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _nodes.GetEnumerator();
            }
        }    
        
        #region members

        /// <summary>
        /// Owns the undo history and the compound actions; every undoable action this control
        /// creates goes through it.
        /// </summary>
        StyleControl _parentControl;
        /// <summary>
        /// Document currently shown; null until SetModel is given one, and code that reads
        /// DataModel or ReadOnly needs it set.
        /// </summary>
        private StyleModel _model;

        /// <summary>
        /// Names of entries the informational profile requires, compared ignoring case; refilled by
        /// SetModel and OnInformationalProfileChanged and checked before deleting or renaming.
        /// </summary>
        private HashSet<string> _requiredStyleEntryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Pending work for ExecuteOptionalDeferredActions, which clears both flags; when both are
        /// set only the rebuild runs.
        /// </summary>
        private bool _bRebuildModel;
        private bool _bResortModel;
        private DeferredFocus _deferredFocus;
        
        private IContainer components;
        private TreeTableView _ttv;
        /// <summary>
        /// Delegate types used with InvokeInPrimaryThread to run focus and selection changes later
        /// on the primary thread.
        /// </summary>
        private delegate void DelayFocusDelegate(DeferredFocus focus);
        private delegate void DelayedSelectionDelegate(IEnumerable<long> nodeIdsToSelect);

        #endregion

        #region ctor/dtor/properties

        /// <summary>
        /// SetModel(null) installs an empty StyleControlStylesModel, so StylesModel is non-null
        /// from construction on, before any document is assigned.
        /// </summary>
        public StyleControlStyles(StyleControl parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            _parentControl = parent;

            InitializeComponent();

            SetModel(null);
        }

        /// <summary>
        /// When the window handle goes away, the view model is disposed if it implements
        /// IDisposable.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (_ttv.Model != null && _ttv.Model is IDisposable)
            {
                ((IDisposable)_ttv.Model).Dispose();
            }
            base.OnHandleDestroyed(e);
        }

        public StyleControl ParentControl
        {
            get { return _parentControl; }
        }
        #endregion
        
        #region Public methods

        /// <summary>
        /// Order matters: the old selection is stored while _model and the tree still describe the
        /// old document, and only then are _model and the view model replaced.
        /// BeginUpdate/EndUpdate keep the tree from repainting in between.
        /// </summary>
        public void SetModel(StyleModel model)
        {
            try
            {
                _ttv.BeginUpdate();

                if (_model != null)
                {
                    // try to save currently selected nodes. Do this first
                    // before we detach from the existing model.
                    StoreSelectedNodes();
                }

                _model = model;

                // Must come after _model is assigned, because the required names are read from the
                // new document's informational profile; a null model leaves the set empty.
                RefillRequiredStyleEntries();

                // DetachFromModel also disposes the old view model, so nothing may use it after
                // this point.
                DetachFromModel(_ttv.Model as StyleControlStylesModel);

                // Create new Model
                var styleControlStylesModel = new StyleControlStylesModel();

                _ttv.Model = styleControlStylesModel;

                AttachToModel(styleControlStylesModel);

                // With a null document the tree keeps the fresh, empty model and nothing is loaded
                // or restored.
                if(_model != null)
                {
                    // Load the model with visualization style nodes
                    StylesModel.Load(_model, EditorOptions.LastUsedStylesViewType);

                    // try to restore selected node and properties (expanded, column widths)
                    TryRestoreSelectedNodes();
                }
            }
            finally
            {
                _ttv.EndUpdate();
            }
        }

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // Copy only needs selected entry nodes and is checked before the read-only test, so
            // copying works in read-only documents.
            if (commandGuid == Guids.EditCopy)
            {
                return SelectedStyleEntryNodes.Count > 0;
            }

            // anything below this test only applies to writable documents        
            if (_model.ReadOnly)
            {
                return false;
            }

            if (commandGuid == Guids.StyleCreateChildEntry)
            {
                return CanCreateChild;
            }
            else if (commandGuid == Guids.StyleCreateSiblingEntry)
            {
                return CanCreateSibling;
            }
            else if (commandGuid == Guids.StyleMoveDown)
            {
                // Move commands work only in the Flat view and are enabled when any block can
                // move. Example: selected indexes 0, 1 and 4 out of 5 children form blocks [0,1]
                // and [4]; MoveDown is enabled because [0,1] can move down, although [4] cannot.
                if (StylesModel.ModelType != StyleControlStylesModelType.Flat)
                {
                    return false;   // Order cannot be changed in hierachical model.
                }
                foreach (TTVNodeBlock block in SelectedStyleNodeBlocks)
                {
                    if (block.CanMoveDown)
                    {
                        return true;
                    }
                }
            }
            else if (commandGuid == Guids.StyleMoveUp)
            {
                if (StylesModel.ModelType != StyleControlStylesModelType.Flat)
                {
                    return false;   // Order cannot be changed in hierachical model.
                }
                foreach (TTVNodeBlock block in SelectedStyleNodeBlocks)
                {
                    if (block.CanMoveUp)
                    {
                        return true;
                    }
                }
            }
            else if (commandGuid == Guids.EditDelete)
            {
                return SelectedStyleNodes.Count > 0;
            }
            else if (commandGuid == Guids.EditCut)
            {
                return SelectedStyleEntryNodes.Count > 0;
            }
            else if (commandGuid == Guids.EditPaste)
            {
                // Paste is enabled only when the clipboard holds a byte array under the same key
                // CopyToClipboard writes.
                IDataObject dataObject = Clipboard.GetDataObject();
                return dataObject != null
                    && dataObject.GetDataPresent(CLIPBOARD_DATA_KEY)
                        && dataObject.GetData(CLIPBOARD_DATA_KEY) is byte[];
            }
            else if (commandGuid == Guids.StylesSortOrder)
            {
                // Cycling the view order is allowed whenever the document is writable.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dispatches without checking CanExecuteStandardCommand again; CreateSiblingEntry and
        /// CreateChildEntry read SelectedNodes[0], so they need a non-empty selection. Unknown
        /// GUIDs do nothing.
        /// </summary>
        public void ExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == Guids.EditDelete)
            {
                DeleteSelection();
            }
            else if (commandGuid == Guids.StyleCreateChildEntry)
            {
                CreateChildEntry();
            }
            else if (commandGuid == Guids.StyleCreateSiblingEntry)
            {
                CreateSiblingEntry();
            }
            else if (commandGuid == Guids.StyleMoveDown)
            {
                MoveSelectedNodesDown();
            }
            else if (commandGuid == Guids.StyleMoveUp)
            {
                MoveSelectedNodesUp();
            }
            else if (commandGuid == Guids.EditCopy)
            {
                CopyToClipboard();
            }
            else if (commandGuid == Guids.EditPaste)
            {
                PasteFromClipboard();
            }
            else if (commandGuid == Guids.EditCut)
            {
                CutToClipboard();
            }
            else if(commandGuid == Guids.StylesSortOrder)
            {
                ChangeModelViewType();
            }
        }
        #endregion

        #region Public properties for control layer

        /// <summary>
        /// True when exactly one style node is selected, whatever else is selected; or when no
        /// style node is selected and the only selected node is a category. Example: one category
        /// alone gives 0 style nodes and 1 node, which is a category, so true.
        /// </summary>
        private bool CanCreateHelp
        {
            get
            {
                int nSelectionCount = SelectedStyleNodes.Count;
                IList<StyleControlNodeBase> list = SelectedNodes;
                return
                    nSelectionCount == 1
                    || (nSelectionCount == 0
                        && list.Count == 1
                        && list[0] is StyleControlStylesCategoryNode);
            }
        }

        /// <summary>
        /// New children are offered only in the Hierarchical view; otherwise the same selection
        /// rule as for siblings applies.
        /// </summary>
        private bool CanCreateChild
        {
            get
            {
                if(StylesModel.ModelType != StyleControlStylesModelType.Hierarchical)
                {
                    return false;
                }
                return CanCreateHelp;  
            }
        }

        private bool CanCreateSibling
        {
            get
            {
                return CanCreateHelp;               
            }
        }

        #endregion

        #region Clipboard
        /// <summary>
        /// Data format name under which serialized entries are put on the clipboard;
        /// PasteFromClipboard and CanExecuteStandardCommand test the same key.
        /// </summary>
        private const string CLIPBOARD_DATA_KEY = "StyleEntries";

        /// <summary>
        /// If DeleteSelection is cancelled at its required-entries prompt, the entries stay in
        /// place but their copy remains on the clipboard.
        /// </summary>
        private void CutToClipboard()
        {
            CopyToClipboard();
            DeleteSelection();
        }

        /// <summary>
        /// Pastes style entries from clipboard and inserts these directly after the focused node.
        /// The pasted nodes will be selected afterwards.
        /// </summary>
        private void PasteFromClipboard()
        {
            IDataObject dataObject = Clipboard.GetDataObject();
            byte[] data = null;
            if (dataObject != null)
            {
                data = dataObject.GetData(CLIPBOARD_DATA_KEY) as byte[];
            }
            if (data != null)
            {
                // The bytes are deserialized with the binary archive reader into the
                // ClipboardStyleEntries object that CopyToClipboard saved, and all inserts then
                // run as one compound modification.
                using (var stream = new ChunkedMemoryStream(data))
                {
                    IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveReader);
                    reader.Initialize(stream);
                    ClipboardStyleEntries entries = (ClipboardStyleEntries)reader.Load();
                    CompoundModification(
                        delegate 
                        {              
                            long lNodeId;
                            long lEntryId;
                            // Yields the focused node's id and, for an entry-backed style node,
                            // its entry id; anything missing comes back as -1.
                            GetPastePositions(out lNodeId, out lEntryId);
                            // Misc is only a starting value: with nothing focused, the lNodeId ==
                            // -1 test below decides before the type is compared.
                            VisualizationStyleEntryType expectedInsertionType = VisualizationStyleEntryType.Misc;
                            if (lNodeId != -1)
                            {
                                // inserting after the selected node, set categoryNode to the node of the selected entry node
                                expectedInsertionType = StyleControlStylesModel.DeriveNodeType(StylesModel.FindNodeByNodeId(lNodeId));
                            }

                            // Captures the selection and focus before any insert, so undo can
                            // bring them back.
                            PerformUndoAction(new StyleEntryCaptureSelectionAndFocusUndoAction(this, true));
                            List<long> pastedNodes = new List<long>();
                            // Entries are inserted in reverse because each goes directly after the
                            // same anchor entry. Example: copied A, B, C with anchor X: C after X
                            // gives X,C; B gives X,B,C; A gives X,A,B,C, which is the original
                            // order.
                            foreach (ClipboardStyleEntry clipboardEntry in Fun.Reversed(entries.Entries))
                            {
                                StyleDataEntry pastedEntry = clipboardEntry.CreateEntry();

                                long lParentNodeId = lNodeId;
                                long lAfterEntryId = lEntryId;
                                // With no focus, or a type that doesn't match the focused node's
                                // category, the entry goes into its own type's category node with
                                // no anchor entry.
                                if (lNodeId == -1 || expectedInsertionType != pastedEntry.Type)
                                {
                                    // nothing focused or pasted entry doesn't fit into currently selected category node: insert into parent category node
                                    lParentNodeId = GetCategoryNodeId(pastedEntry.Type);
                                    lAfterEntryId = -1;
                                }
                                object createdObject;
                                // In the Hierarchical view a name containing the separator needs
                                // its leading parts to exist as virtual nodes before the entry can
                                // be inserted below them.
                                if ((StylesModel.ModelType == StyleControlStylesModelType.Hierarchical)                                  
                                    && pastedEntry.Name.Contains(StyleControlStylesModel.TOKEN_SEPARATOR.ToString()))
                                {
                                    // pasted entry has virtual categories in its name that might need to be created.
                                    TokenizedEntry tokenized = new TokenizedEntry(pastedEntry);
                                    int nIndex = 0;
                                    StyleControlNodeBase parentCategory = GetCategoryNode(pastedEntry.Type);
                                    string stTokenedName = tokenized.GetToken(0);
                                    // Walks all tokens but the last. Example for tokens a, b, c:
                                    // the first pass looks up path "a" and creates it under the
                                    // category if missing; the second looks up "a-b" under that
                                    // node. The entry is then inserted as a child of "a-b".
                                    for (nIndex = 0; nIndex < tokenized.TokenCount - 1; nIndex++)
                                    {
                                        StyleControlNodeBase nodeForVirtualEntry = StylesModel.FindNodeByPathAndType(stTokenedName, pastedEntry.Type);
                                        if (nodeForVirtualEntry == null)
                                        {
                                            // the current part of the entries name doesn't yet exist as virtual nodes: create it
                                            nodeForVirtualEntry = (StyleControlStylesNode)PerformUndoAction(new InsertVirtualNodeAction(this, parentCategory.NodeId, tokenized.GetToken(nIndex)));
                                        }
                                        parentCategory = nodeForVirtualEntry;
                                        stTokenedName = stTokenedName + "-" + tokenized.GetToken(nIndex + 1);
                                    }

                                    createdObject =
                                        PerformUndoAction(new InsertChildStyleEntryAction(
                                            this,
                                            lAfterEntryId,
                                            parentCategory.NodeId,
                                            UniquifyName(pastedEntry.Name),
                                            pastedEntry.Type,
                                            pastedEntry.Value,
                                            pastedEntry.Comment,
                                            pastedEntry.Attributes));
                                }
                                else
                                {
                                    createdObject =
                                        PerformUndoAction(new InsertSiblingStyleEntryAction(
                                            this,
                                            lAfterEntryId,
                                            lParentNodeId,
                                            UniquifyName(pastedEntry.Name),
                                            pastedEntry.Type,
                                            pastedEntry.Value,
                                            pastedEntry.Comment,
                                            pastedEntry.Attributes));
                                }
                                // Only long results are taken as new node ids and collected for
                                // selection; any other result is skipped.
                                if (createdObject != null && createdObject is long)
                                {
                                    pastedNodes.Add((long)createdObject);
                                }
                            }

                            if (pastedNodes.Count > 0)
                            {
                                // All pasted nodes are selected and pastedNodes[0] is passed as
                                // the focus; because the loop runs in reverse, that id belongs to
                                // the last clipboard entry.
                                PerformUndoAction(new StyleEntrySelectExplicitNodesAction(this, pastedNodes, pastedNodes[0]));
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Scans only the direct children of the sentinel. It returns the first category whose type
        /// matches; if none matches, the last category seen; with no category nodes at all, null.
        /// Example: categories of other types only give the last of them.
        /// </summary>
        private StyleControlStylesCategoryNode GetCategoryNode(VisualizationStyleEntryType type)
        {
            StyleControlStylesCategoryNode foundCategory = null;
            for(int i=0; i<StylesModel.Sentinel.ChildCount; i++)
            {
                StyleControlStylesCategoryNode categoryNode = StylesModel.Sentinel.GetChild(i) as StyleControlStylesCategoryNode;
                if (categoryNode != null)
                {
                    if (categoryNode.CategoryType == type)
                    {
                        return categoryNode;
                    }
                    else
                    {
                        foundCategory = categoryNode;
                    }
                }
            }
            return foundCategory;
        }

        /// <summary>
        /// Dereferences the result, so at least one category node must exist under the sentinel.
        /// </summary>
        private long GetCategoryNodeId(VisualizationStyleEntryType type)
        {
            var categoryNode = GetCategoryNode(type);
            return categoryNode.NodeId;
        }

        /// <summary>
        /// Any focused node supplies nodeId, including a category or a virtual node; entryId is set
        /// only when the focused node is a style node with an entry.
        /// </summary>
        private void GetPastePositions(out long nodeId, out long entryId)
        {
            StyleControlNodeBase focusedNode;
            int columnIndex;
            if (GetFocusedNode(out focusedNode, out columnIndex))
            {
                nodeId = focusedNode.NodeId;
                StyleControlStylesNode styleNode = focusedNode as StyleControlStylesNode;
                entryId = styleNode != null && styleNode.StyleEntry != null ? styleNode.StyleEntry.Id : -1;
            }
            else
            {
                nodeId = -1;
                entryId = -1;
            }
        }

        /// <summary>
        /// Copies all selected style entries into the clipboard.
        /// </summary>
        private void CopyToClipboard()
        {
            // Virtual nodes carry no entry and are skipped; an empty selection still writes an
            // empty entry list.
            List<StyleDataEntry> entriesList = new List<StyleDataEntry>();           
            foreach(StyleControlStylesNode node in SelectedStyleNodes)
            {
                if (node.StyleEntry != null)
                {
                    entriesList.Add(node.StyleEntry);
                }
            }
            
            using (var stream = new ChunkedMemoryStream())
            {
                // The entries are serialized with the binary archive writer in UTF-8, and the
                // clipboard gets a plain byte array, which is what the paste checks test for with
                // is byte[].
                IArchiveWriter bar = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveWriter);
                bar.Initialize(stream, Encoding.UTF8);
                bar.Save(new ClipboardStyleEntries(entriesList));
                stream.Close();
                Clipboard.SetDataObject(new DataObject(CLIPBOARD_DATA_KEY, stream.ToArray()));
            }
        }
        #endregion

        /// <summary>
        /// The parent runs and records the action and passes back its result; paste uses that
        /// result to collect new node and virtual node objects.
        /// </summary>
        private object PerformUndoAction(IUndoableAction action)
        {
            return _parentControl.PerformUndoAction(action);
        }
        
        #region refilling and updating model and control
        
        /// <summary>
        /// Lets callers batch tree changes; each call must be paired with EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            _ttv.BeginUpdate();
        }

        public void EndUpdate()
        {
            _ttv.EndUpdate();
        }

        /// <summary>
        /// Does nothing when no work is pending. Rebuild takes precedence over resort, and the
        /// focus is posted after the model work, so its id is resolved against the rebuilt or
        /// resorted tree.
        /// </summary>
        public void ExecuteOptionalDeferredActions()
        {
            if (!_bRebuildModel && !_bResortModel && _deferredFocus == null)
            {
                return;
            }
            try
            {
                BeginUpdate();

                if (_bRebuildModel)
                {
                    StylesModel.RebuildModel();
                }
                else if (_bResortModel)
                {
                    StylesModel.SortModel();
                }

                if (_deferredFocus != null)
                {
                    DelayFocusNode(_deferredFocus);
                }
            }
            finally
            {
                // Pending state is cleared in finally, so it is reset and EndUpdate is called even
                // when rebuilding or sorting throws.
                _bResortModel = false;
                _bRebuildModel = false;
                _deferredFocus = null;
                EndUpdate();
            }
        }

        private void DelayFocusNode(DeferredFocus focus)
        {
            // Posts the focus to the primary thread through the engine; DeferredFocus looks up its
            // node only when that posted call runs.
            SystemInstances.Engine.InvokeInPrimaryThread(new DelayFocusDelegate(DelayedFocusNode), new object[] { focus }, true);
        }

        private void DelayedFocusNode(DeferredFocus focus)
        {
            focus.Execute(this);
        }

        #endregion

        #region Selection handling and query

        /// <summary>
        /// Each read builds a new list from the tree's current selection; style nodes without an
        /// entry (virtual nodes) are included.
        /// </summary>
        internal IList<StyleControlStylesNode> SelectedStyleNodes
        {
            get
            {
                return GetSelectedNodes<StyleControlStylesNode>(null);
            }
        }

        /// <summary>
        /// Includes every selected node of the base type, category nodes among them.
        /// </summary>
        internal IList<StyleControlNodeBase> SelectedNodes
        {
            get
            {
                return GetSelectedNodes<StyleControlNodeBase>(null);
            }
        }


        /// <summary>
        /// Keeps only style nodes backed by an entry, so categories and virtual nodes don't count
        /// for copy and cut.
        /// </summary>
        internal IList<StyleControlNodeBase> SelectedStyleEntryNodes
        {
            get
            {
                return GetSelectedNodes<StyleControlNodeBase>(node =>
                {
                    StyleControlStylesNode styleNode = node as StyleControlStylesNode;
                    return styleNode != null && styleNode.StyleEntry != null;
                });
            }
        }

        /// <summary>
        /// Returns false when no view node is focused or its model node isn't a
        /// StyleControlNodeBase; columnIndex is set by the tree in both cases.
        /// </summary>
        internal bool GetFocusedNode(out StyleControlNodeBase node, out int columnIndex)
        {
            TreeTableViewNode viewNode = _ttv.GetFocusedNode(out columnIndex);
            if (viewNode != null)
            {
                node = _ttv.GetModelNode(viewNode) as StyleControlNodeBase;
                if (node != null)
                {
                    return true;
                }
            }
            node = null;
            return false;
        }

        /// <summary>
        /// Filters by type with as T and then by the optional predicate; the order follows the
        /// tree's SelectedNodes.
        /// </summary>
        private IList<T> GetSelectedNodes<T>(Predicate<T> optPredicate) where T : StyleControlNodeBase
        {
            List<T> result = new List<T>();
            foreach (TreeTableViewNode viewNode in _ttv.SelectedNodes)
            {
                T node = _ttv.GetModelNode(viewNode) as T;
                if (node != null)
                {
                    if (optPredicate == null || optPredicate(node))
                    {
                        result.Add(node);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sorts the selection by category and index, then starts a new block when the category
        /// changes or the index jumps by more than one. Example: indexes 1, 2, 4 in A and 0 in B
        /// give blocks [A:1,2], [A:4], [B:0]. Each selected style node's parent must be a category
        /// node.
        /// </summary>
        private IEnumerable<TTVNodeBlock> SelectedStyleNodeBlocks
        {
            get
            {
                List<StyleControlStylesNode> list
                    = new List<StyleControlStylesNode>(SelectedStyleNodes);

                List<CategorizedStylesNode> categorized = list.ConvertAll<CategorizedStylesNode>(node => new CategorizedStylesNode(node));
                categorized.Sort();

                CategorizedStylesNode previous = null;
                List<TTVNodeBlock> result = new List<TTVNodeBlock>();
                foreach (CategorizedStylesNode item in categorized)
                {
                    if (previous == null || item.Category != previous.Category || item.Index > previous.Index + 1)
                    {
                        result.Add(new TTVNodeBlock());
                    }
                    previous = item;
                    result[result.Count - 1].Add(item.Node);
                }
                return result;
            }
        }

        /// <summary>
        /// Replaces the whole selection with the ids that still resolve to a node and view node;
        /// ids that no longer exist are skipped.
        /// </summary>
        private void DelayedSelectNodes(IEnumerable<long> nodeIdsToSelect)
        {
            try
            {
                _ttv.BeginUpdate();
                _ttv.DeselectAll();
                foreach (long lId in nodeIdsToSelect)
                {
                    StyleControlNodeBase node = StylesModel.FindNodeByNodeId(lId);
                    if (node != null)
                    {
                        TreeTableViewNode viewNode = _ttv.GetViewNode(node);
                        if (viewNode != null)
                        {
                            viewNode.Selected = true;
                        }
                    }
                }
            }
            finally
            {
                _ttv.EndUpdate();
            }
        }
        #endregion       
        
        #region Attach to model, validate & process changes

        /// <summary>
        /// Paired with DetachFromModel, which removes the same three handlers and disposes the
        /// model, so a detached model can't be attached again.
        /// </summary>
        private void AttachToModel(StyleControlStylesModel model)
        {
            if (model != null)
            {
                model.EntryModified += OnModelEntryModified;
                model.NodeRenamed += OnNodeRenamed;
                model.ModelReloaded += OnModelReloaded;
            }
        }

        private void DetachFromModel(StyleControlStylesModel model)
        {
            if (model != null)
            {
                model.EntryModified -= OnModelEntryModified;
                model.NodeRenamed -= OnNodeRenamed;
                model.ModelReloaded -= OnModelReloaded;
                model.Dispose();
            }
        }

        /// <summary>
        /// Turns an edit made in the tree into an undoable action carrying the new value and the
        /// entry's current value from the data model. The current value must be read before
        /// PerformUndoAction applies the new one, or undo would have nothing to restore.
        /// </summary>
        private void OnModelEntryModified(object sender, StyleEntryModifedEventArgs e)
        {
            IUndoableAction action;
            switch (e.Modification)
            {
                case StyleEntryModificationType.Comment:
                    action = new AssignStyleEntryCommentAction(this, e.EntryId, (string)e.Value, DataModel.GetEntryById(e.EntryId).Comment);
                    break;
                case StyleEntryModificationType.Type:
                    action = new AssignStyleEntryTypeAction(this, e.EntryId, (VisualizationStyleEntryType)e.Value, DataModel.GetEntryById(e.EntryId).Type);
                    break;
                case StyleEntryModificationType.Value:
                    action = new AssignStyleEntryValueAction(this, e.EntryId, e.Value, DataModel.GetEntryById(e.EntryId).Value);
                    break;
                case StyleEntryModificationType.Attributes:
                    action = new AssignStyleEntryAttributesAction(this, e.EntryId, (string)e.Value, DataModel.GetEntryById(e.EntryId).Attributes);
                    break;
                default:
                    // Only the four listed kinds are handled; any other modification throws.
                    throw new InvalidOperationException("Unexpected modification: " + e.Modification);
            }
            PerformUndoAction(action);
        }

        private void OnModelReloaded(object sender, EventArgs e)
        {
            // If we're about to load another model the undo history needs to be cleared, too.
            _parentControl.ClearUndoHistory();
        }

        /// <summary>
        /// Works in two passes. First every new name for the node and all its entry-backed
        /// descendants is computed and validated, and validation throws before anything changes.
        /// Then required entries are confirmed, and only after that are the renames performed
        /// inside one compound modification.
        /// </summary>
        private void OnNodeRenamed(object sender, StyleControlStylesNodeRenamedEventArgs e)
        {
            IEnumerable<StyleControlStylesNode> allChildren = AllStyleEntryChildrenRecursive(e.Node);
            Dictionary<string, string> old2NewName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            bool virtualBecameReal = false;
            ValidateStyleEntryNameBeforeRenaming(e.Node, e.NewName, e.TokenIndex, ref virtualBecameReal, old2NewName);
            foreach (StyleControlStylesNode child in allChildren)
            {
                ValidateStyleEntryNameBeforeRenaming(child, e.NewName, e.TokenIndex, ref virtualBecameReal, old2NewName);
            }

            // A No answer returns here with nothing renamed.
            if (AccidentallyRenamedRequiredEntry(old2NewName))
            {
                // too dangerous, reverting
                return;
            }

            try
            {
                BeginCompoundModifcation();

                // Set when a new name lands on a path and type where a node already exists, so the
                // model gets rebuilt as part of this undo step.
                if (virtualBecameReal)
                {
                    PerformUndoAction(new TriggerRebuildModelUndoAction(this));
                }
                // Rename xml entry and dependent entries of entry nodes
                DoRenameNode(e.Node, e.NewName, e.TokenIndex, true);
                foreach (StyleControlStylesNode childNode in allChildren)
                {
                    // Rename each child xml entry and dependent entries of entry nodes
                    DoRenameNode(childNode, e.NewName, e.TokenIndex, false);
                }
            }
            finally
            {
                EndCompoundModification();
            }
        }

        /// <summary>
        /// An old required name counts as renamed only when it doesn't also appear among the new
        /// names. Returns true only when such names exist and the user answers No, which makes the
        /// caller abort.
        /// </summary>
        private bool AccidentallyRenamedRequiredEntry(Dictionary<string, string> oldNames2newNames)
        {
            List<string> accidentallyRenamedRequired = new List<string>();
            foreach (string oldName in oldNames2newNames.Keys)
            {
                if (_requiredStyleEntryNames.Contains(oldName) && !oldNames2newNames.ContainsValue(oldName))
                {
                    // It wasn't just a case change but really a rename.
                    accidentallyRenamedRequired.Add(oldName);
                }
            }

            if(accidentallyRenamedRequired.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string entryName in accidentallyRenamedRequired)
                {
                    // One bulleted line per name; the text is passed through
                    // Utilities.LimitNumberOfLines with 10 before going into the prompt.
                    sb.AppendLine(String.Format("  • {0}", entryName));
                }

                string prompt = 
                    String.Format(Resources.Strings.RenamingRequiredStyleEntries_Prompt, 
                    Utilities.LimitNumberOfLines(sb, 10));

                // No is the default answer, so the rename goes ahead only on an explicit Yes.
                if (SystemInstances.Engine.MessageService.Prompt(prompt, PromptChoice.YesNo, PromptResult.No) == PromptResult.No)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Virtual nodes (no entry) are skipped. For an entry-backed node, the token at tokenIndex
        /// is replaced to get the full new name, the old-to-new pair is recorded, and the name is
        /// validated, which throws on a duplicate or invalid name. virtualBecameReal is set when
        /// any node already exists at that path and type.
        /// </summary>
        private void ValidateStyleEntryNameBeforeRenaming(StyleControlStylesNode node, string newName, int tokenIndex, ref bool virtualBecameReal,Dictionary<string,string> old2NewName)
        {
            if (node.StyleEntry != null)
            {
                TokenBasedRenamer renamer = new TokenBasedRenamer(node.StyleEntry.Name, tokenIndex);
                string newEntryName = renamer.Rename(newName);
                old2NewName.Add(node.StyleEntry.Name, newEntryName);
                ValidateNewStyleEntryName(newEntryName, node.StyleEntry.Type);
                StyleControlNodeBase existingVirtualNode = StylesModel.FindNodeByPathAndType(newEntryName, node.StyleEntry.Type);
                if (existingVirtualNode != null)
                {
                    virtualBecameReal = true;
                }
            }
        }

        /// <summary>
        /// Collects the entry-backed style nodes below the node, in pre-order, without the node
        /// itself; virtual and category nodes are passed through but not added.
        /// </summary>
        private IEnumerable<StyleControlStylesNode> AllStyleEntryChildrenRecursive(ITreeTableNode node)
        {
            List<StyleControlStylesNode> list = new List<StyleControlStylesNode>();
            for(int i=0; i<node.ChildCount; i++)
            {
                FillAllChildrenRecursive(node.GetChild(i), list);
            }
            return list;
        }

        private void FillAllChildrenRecursive(ITreeTableNode node, List<StyleControlStylesNode> list)
        {
            StyleControlStylesNode styleNode = node as StyleControlStylesNode;
            if (styleNode != null && styleNode.StyleEntry != null)
            {
                list.Add(styleNode);
            }
            for (int i = 0; i < node.ChildCount; i++)
            {
                FillAllChildrenRecursive(node.GetChild(i), list);
            }
        }

        /// <summary>
        /// Renames the name of a StyleEntry and corresponding dependent entries contained
        /// in IVisualElements like layers, visualization elements, ... 
        /// </summary>
        private void DoRenameNode(StyleControlStylesNode node, string newName, int tokenIndex, bool doFocus)
        {
            // Entry-backed nodes get two undoable actions inside one compound action: the entry's
            // full name, then the node's token. This compound action nests inside the one
            // OnNodeRenamed opened.
            if (node.StyleEntry != null)
            {
                StyleDataEntry oldEntryValue = DataModel.GetEntryById(node.StyleEntry.Id);

                // Renaming involves renaming the entry with its complete name, and with the dependent 
                // entries we rename the node of the entry in the referencing tree structure.
                // For example, if we have
                //     Root
                //       ++Child
                //         ++Grandchild
                // and rename Grandchild to NewName, the entry of Grandchild will be called "Root-Child-NewName".
                // There are no actual entries "Root" and "Root-Child", so in the referenced data there will be
                // referenced entry "Root" -> referenced entry "Root-Child" -> Referenced entry "NewName" (placed below "Root-Child").
                // Additionally, our Grandchild-entry will be displayed in the tree as
                //    Root
                //      ++Child
                //        ++(Grandchild or NewName)

                // First we need to compute the new name of the entry with all of its dots
                TokenBasedRenamer renamer = new TokenBasedRenamer(oldEntryValue.Name, tokenIndex);

                // Example: renaming token 2 of "Root-Child-Grandchild" to "NewName" gives
                // stNewName "Root-Child-NewName", while stNameToken holds only "NewName" for the
                // node.
                string stOldName = oldEntryValue.Name;
                string stNewName = renamer.Rename(newName);
                string stValueToken = renamer.GetValue();
                string stNameToken = newName;

                try
                {
                    _parentControl.BeginCompoundAction();
                        
                    // Validated again here because earlier renames in the same loop have already
                    // changed the data model.
                    ValidateNewStyleEntryName(stNewName, oldEntryValue.Type);                       

                    // Actually rename entry, store old name as last user input
                    PerformUndoAction(new AssignStyleEntryNameAction(this, node.StyleEntry.Id, stNewName, stOldName, doFocus));

                    // Now rename the xml style entry node, too.
                    // This makes the entry-node grow or shrink and display the virtual category nodes
                    // we have anyways.
                    PerformUndoAction(new AssignNodeNameAction(this, node.NodeId, tokenIndex, stNameToken, stValueToken, doFocus));
                }
                finally
                {
                    _parentControl.EndCompoundAction();
                }
            }
            else
            {
                // Simply rename the node to the new name
                // editor actions count on it, that the ChangeNodeName method doesn't
                // return until the control tree has been actually updated
                PerformUndoAction(new AssignNodeNameAction(this, node.NodeId, -1, newName, node.Name, doFocus));
            }
        }
        /// <summary>
        /// The duplicate check compares against every data model entry ignoring case, and then the
        /// name format is checked for the given type. Each failure throws, ArgumentException for a
        /// duplicate.
        /// </summary>
        private void ValidateNewStyleEntryName(string stNewValueComplete, VisualizationStyleEntryType type)
        {
            // Is there already a node with the same name in the data model?
            if (Fun.Find<StyleDataEntry>(temp => temp.Name.Equals(stNewValueComplete, StringComparison.OrdinalIgnoreCase), _model.DataModel.Entries) != null)
            {
                throw new ArgumentException(String.Format(Resources.Strings.DuplicatedStyleEntries, stNewValueComplete));
            }

            Utilities.ValidateStyleNameOrThrow(stNewValueComplete, type);
        }
        #endregion

        #region Compound modification handling

        /// <summary>
        /// Event-handler forms of the compound begin/end pair, for use as EventHandler delegates.
        /// </summary>
        private void OnBeginCompoundModification(object sender, EventArgs e)
        {
            BeginCompoundModifcation();
        }

        private void OnEndCompoundModification(object sender, EventArgs e)
        {
            EndCompoundModification();
        }

        #endregion

        #region Hierarchical <-> Flat StylesModel handling

        /// <summary>
        /// Cycles Hierarchical to FlatAlphabetical to Flat and back to Hierarchical, and stores the
        /// choice as the last used view type. Selection is saved as path plus type, which doesn't
        /// depend on the view, and is restored in finally even when switching throws.
        /// </summary>
        private void ChangeModelViewType()
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                _ttv.BeginUpdate();

                // Store all expanded nodes and the selected node with its
                // property name
                this.StoreSelectedNodes();

                switch (StylesModel.ModelType)
                {
                    case StyleControlStylesModelType.Hierarchical:
                        StylesModel.ModelType = StyleControlStylesModelType.FlatAlphabetical;
                        break;
                    case StyleControlStylesModelType.FlatAlphabetical:
                        StylesModel.ModelType = StyleControlStylesModelType.Flat;
                        break;
                    case StyleControlStylesModelType.Flat:
                        StylesModel.ModelType = StyleControlStylesModelType.Hierarchical;
                        break;
                    default:
                        break;
                };

                EditorOptions.LastUsedStylesViewType = StylesModel.ModelType;
            }
            finally
            {
                TryRestoreSelectedNodes();
                _ttv.EndUpdate();
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Selects stored entries that still resolve by path and type, then posts the stored focus
        /// without clearing that selection. Nothing happens for documents without a file path, and
        /// any exception is swallowed, so a stale stored selection can't stop loading.
        /// </summary>
        private void TryRestoreSelectedNodes()
        {
            try
            {
                _ttv.BeginUpdate();
                if (_model.OptionalFilePath != null)
                {
                    foreach (SelectionEntry entry in EditorOptions.GetSelectedEntries(_model.OptionalFilePath))
                    {
                        var foundNode = StylesModel.FindNodeByPathAndType(entry.Path, entry.Type);
                        if (foundNode != null)
                        {
                            _ttv.GetViewNode(foundNode).Selected = true;
                        }
                    }

                    FocusEntry focusEntry = EditorOptions.GetFocusedEntry(_model.OptionalFilePath);
                    if (focusEntry != null)
                    {
                        var foundNode = StylesModel.FindNodeByPathAndType(focusEntry.Path, focusEntry.Type);
                        if (foundNode != null)
                        {
                            DelayFocusNode(DeferredFocus.FromNodeId(foundNode.NodeId, focusEntry.ColumnIndex, false));
                        }
                    }
                }
            }
            catch
            {
                /* ignore */
            }
            finally
            {
                _ttv.EndUpdate();
            }
        }

        /// <summary>
        /// Keyed by the document's file path and skipped without one. Only style nodes are stored,
        /// not categories, and the focus is written only when a style node has it; otherwise
        /// EditorOptions gets no new focus entry.
        /// </summary>
        private void StoreSelectedNodes()
        {
            if (_model.OptionalFilePath != null)
            {
                List<SelectionEntry> lSelectedEntries = new List<SelectionEntry>();
                foreach (StyleControlStylesNode node in SelectedStyleNodes)
                {
                    lSelectedEntries.Add(new SelectionEntry(StyleControlStylesModel.GetNodePath(node), StyleControlStylesModel.DeriveNodeType(node)));
                }

                EditorOptions.SetSelectedEntries(_model.OptionalFilePath, lSelectedEntries);

                StyleControlNodeBase focusedNode;
                int columnIndex; 
                if (GetFocusedNode(out focusedNode, out columnIndex))
                {
                    StyleControlStylesNode focusedStyleNode = focusedNode as StyleControlStylesNode;
                    if (focusedStyleNode != null)
                    {
                        FocusEntry focusEntry = new FocusEntry(StyleControlStylesModel.GetNodePath(focusedStyleNode), StyleControlStylesModel.DeriveNodeType(focusedStyleNode), columnIndex);
                        EditorOptions.SetFocusedEntry(_model.OptionalFilePath, focusEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Closes in the reverse order of BeginCompoundModifcation: the parent's compound action
        /// first, then the tree update.
        /// </summary>
        private void EndCompoundModification()
        {
            _parentControl.EndCompoundAction();
            _ttv.EndUpdate();
        }
        
        private void BeginCompoundModifcation()
        {
            _ttv.BeginUpdate();
            _parentControl.BeginCompoundAction();
        }
        
        #endregion
          
        #region Inserting, Deleting, Moving nodes

        /// <summary>
        /// Each block that can move up shifts one entry at a time to its data index minus one, top
        /// node first. Example: entries at 3 and 4 move to 2 and then 3, and the entry that was at
        /// 2 ends up at 4.
        /// </summary>
        private void MoveSelectedNodesUp()
        {
            CompoundModification(() =>
            {
                PerformUndoAction(new StyleEntryCaptureSelectionAndFocusUndoAction(this, false));
                foreach (TTVNodeBlock block in SelectedStyleNodeBlocks)
                {
                    if (block.CanMoveUp)
                    {
                        foreach (StyleControlStylesNode node in block)
                        {
                            StyleDataEntry entry = node.StyleEntry;
                            PerformUndoAction(new MoveStyleEntryAction(this, node.StyleEntry.Id, DataModel.GetEntryIndexById(entry.Id) - 1));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Nodes go bottom first so each one moves into a free slot. Example: entries at 3 and 4: 4
        /// moves to 5 first, then 3 moves to 4.
        /// </summary>
        private void MoveSelectedNodesDown()
        {           
            CompoundModification(() =>
            {
                PerformUndoAction(new StyleEntryCaptureSelectionAndFocusUndoAction(this, false));
                foreach (TTVNodeBlock block in SelectedStyleNodeBlocks)
                {
                    if (block.CanMoveDown)
                    {
                        foreach (StyleControlStylesNode node in Fun.Reversed(block))
                        {
                            StyleDataEntry entry = node.StyleEntry;
                            PerformUndoAction(new MoveStyleEntryAction(this, entry.Id, DataModel.GetEntryIndexById(entry.Id) + 1));
                        }
                    }
                }
            });
        }

        private void CreateSiblingEntry()
        {
            // Uses the first selected node; a category there adds a fresh entry to that category
            // instead of a sibling.
            StyleControlNodeBase baseNode = SelectedNodes[0];
            StyleControlStylesCategoryNode category = baseNode as StyleControlStylesCategoryNode;
            if (category != null)
            {
                AddNewEntry(category);
                return;
            }
            CompoundModification(() =>
            {
                var node = baseNode as StyleControlStylesNode;
                // For a virtual node the predecessor is its last entry-backed descendant, so the
                // node needs at least one; otherwise entry is null and entry.Id throws.
                StyleDataEntry entry = GetNewEntryPredecessor(node);
                string stNewValueComplete = GetNewSiblingEntryName(node);
                VisualizationStyleEntryType type = StyleControlStylesModel.DeriveNodeType(node);
                // Validation throws before any undo action is recorded, and CompoundModification
                // still ends the compound step.
                ValidateNewStyleEntryName(stNewValueComplete, type);

                this.PerformUndoAction(new StyleEntryCaptureSelectionAndFocusUndoAction(this, true));
                PerformUndoAction(new InsertSiblingStyleEntryAction(
                    this,
                    entry.Id,
                    node.NodeId,
                    stNewValueComplete,
                    type,
                    null,
                    string.Empty,
                    string.Empty));
            });
        }

        private void CreateChildEntry()
        {
            StyleControlNodeBase baseNode = SelectedNodes[0];
            StyleControlStylesCategoryNode category = baseNode as StyleControlStylesCategoryNode;
            if (category != null)
            {
                AddNewEntry(category);
                return;
            }
            CompoundModification(() =>
            {
                var node = baseNode as StyleControlStylesNode;
                StyleDataEntry entry = GetNewEntryPredecessor(node);
                string stNewValueComplete = GetNewChildEntryName(node);
                VisualizationStyleEntryType type = StyleControlStylesModel.DeriveNodeType(node);
                ValidateNewStyleEntryName(stNewValueComplete, type);                    

                this.PerformUndoAction(new StyleEntryCaptureSelectionAndFocusUndoAction(this, true));
                PerformUndoAction(new InsertChildStyleEntryAction(
                    this,
                    entry.Id,
                    node.NodeId,
                    stNewValueComplete,
                    type,
                    null,
                    string.Empty,
                    string.Empty));
            });
        }

        /// <summary>
        /// The new entry is named from the resource string "New", made unique, takes the category's
        /// type, and is inserted with no anchor entry (-1).
        /// </summary>
        private void AddNewEntry(StyleControlStylesCategoryNode catNode)        
        {
            CompoundModification(() =>
            {
                string stNewValueComplete = UniquifyName(Resources.Strings.New);
                ValidateNewStyleEntryName(stNewValueComplete, catNode.CategoryType);

                this.PerformUndoAction(new StyleEntryCaptureSelectionAndFocusUndoAction(this,true));
                PerformUndoAction(new InsertChildStyleEntryAction(
                    this,
                    -1,
                    catNode.NodeId,
                    stNewValueComplete,
                    catNode.CategoryType,
                    null,
                    string.Empty,
                    string.Empty));
            });
        }

        /// <summary>
        /// With no children the name is the parent's entry name, the separator and the parent's
        /// node name, made unique. Otherwise it is based on the last child's entry name or, for a
        /// virtual last child, its path.
        /// </summary>
        private string GetNewChildEntryName(StyleControlStylesNode parentNode)
        {
            if (parentNode.ChildCount == 0)
            {
                return UniquifyName(String.Format("{0}{1}{2}", parentNode.StyleEntry.Name, StyleControlStylesModel.TOKEN_SEPARATOR, parentNode.Name));
            }

            // We don't want to reuse the name of a virtual node!
            var childNode = (StyleControlStylesNode)parentNode.GetChild(parentNode.ChildCount - 1);
            if(childNode.StyleEntry != null)
            {
                return UniquifyName(childNode.StyleEntry.Name);
            }
            else
            {
                return UniquifyName(StyleControlStylesModel.GetNodePath(childNode));
            }
        }

        /// <summary>
        /// Creates a new name for a style entry based on the given base name that is unique among all existing
        /// style entries and all virtual nodes of the current document.
        /// </summary>
        /// <param name="stBaseName"></param>
        /// <returns></returns>
        private string UniquifyName(string stBaseName)
        {            
            HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in DataModel.Entries)
            {
                set.Add(entry.Name);
            }
            for (int i = 0; i < StylesModel.Sentinel.ChildCount; i++)
            {
                AddVirtualNodeNames(StylesModel.Sentinel.GetChild(i), set);
            }
            return Utilities.UniquifyName(stBaseName, set);
        }

        /// <summary>
        /// Recurses through the whole subtree; only style nodes without an entry add their path,
        /// and categories are walked but not added.
        /// </summary>
        private void AddVirtualNodeNames(ITreeTableNode root, HashSet<string> set)
        {
            StyleControlStylesNode node = root as StyleControlStylesNode;
            if (node != null && node.StyleEntry == null)
            {
                // virtual node
                set.Add(StyleControlStylesModel.GetNodePath(node));
            }
            for (int i=0; i<root.ChildCount; i++)
	        {
                AddVirtualNodeNames(root.GetChild(i), set);
	        }
        }

        /// <summary>
        /// The new sibling's name starts from the previous node's full path, so it lands in the
        /// same group of tokens.
        /// </summary>
        private string GetNewSiblingEntryName(StyleControlStylesNode previousNode)
        {       
            return UniquifyName(StyleControlStylesModel.GetNodePath(previousNode));
        }

        /// <summary>
        /// An entry-backed node is its own predecessor; a virtual node uses its last entry-backed
        /// descendant.
        /// </summary>
        private StyleDataEntry GetNewEntryPredecessor(StyleControlStylesNode node)
        {
            if (node.StyleEntry != null)
            {
                return node.StyleEntry;
            }

            // node is a virtual style node. Add it after the last child style node.
            StyleControlStylesNode entryChild = FindLastEntryChild(node);
            return entryChild.StyleEntry;
        }

        /// <summary>
        /// Searches children from last to first and recurses into each before testing the child
        /// itself, so the result is the last entry-backed node in pre-order. Example: children
        /// [A(entry), V(virtual) with child B(entry)] give B. Returns null when no descendant has
        /// an entry.
        /// </summary>
        private StyleControlStylesNode FindLastEntryChild(ITreeTableNode node)
        {
            for(int i = node.ChildCount-1; i>=0; i--)
            {
                ITreeTableNode child = node.GetChild(i);
                StyleControlStylesNode entryNode = FindLastEntryChild(child);
                if(entryNode != null)
                {
                    return entryNode;
                }
                else
                {
                    StyleControlStylesNode styleNode = child as StyleControlStylesNode;
                    if(styleNode != null && styleNode.StyleEntry != null)
                    {
                        return styleNode;
                    }
                }
            }
            return null;
        }

        private void DeleteSelection()
        {
            // The list is built once and read twice: once for the required-name check and once for
            // deletion, so both see the same nodes.
            IEnumerable<StyleControlStylesNode> nodesToDelete = CollectAllChildNodesDepthFirst(SelectedStyleNodes);

            List<string> requiredEntryNames = new List<string>();
            foreach (StyleControlStylesNode node in nodesToDelete)
            {
                if (node.StyleEntry != null)
                {
                    if(_requiredStyleEntryNames.Contains(node.StyleEntry.Name))
                    {
                        requiredEntryNames.Add(node.StyleEntry.Name);
                    }
                }
            }

            if (requiredEntryNames.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string entryName in requiredEntryNames)
                {
                    sb.AppendLine(String.Format("  • {0}", entryName));
                }
                string prompt = 
                    String.Format(Resources.Strings.DeletingRequiredStyleEntries_Prompt, 
                    Utilities.LimitNumberOfLines(sb, 10));
               
                // No is the default answer, and a No returns before any undo action is recorded.
                if (SystemInstances.Engine.MessageService.Prompt(prompt, PromptChoice.YesNo, PromptResult.No) == PromptResult.No)
                {
                    return;
                }
            }

            CompoundModification(delegate
            {
                PerformUndoAction(new StyleEntryCaptureSelectionAndFocusUndoAction(this, true));
                // Deepest nodes come first, so children are removed before their parents; each
                // node's entry, if any, is removed before its tree node.
                foreach (StyleControlStylesNode node in nodesToDelete)
                {
                    if (node.StyleEntry != null)
                    {
                        PerformUndoAction(new RemoveStyleEntryAction(this, node.StyleEntry.Id));
                    }
                    PerformUndoAction(new RemoveStyleNodeAction(this, node.NodeId));
                }
            });
        }

        /// <summary>
        /// Collects children before parents, and the visited set stops a child from being added
        /// twice when it and its parent are both selected. The final sort puts deeper nodes first;
        /// List.Sort isn't stable, so nodes of equal depth may change order.
        /// </summary>
        private IEnumerable<StyleControlStylesNode> CollectAllChildNodesDepthFirst(IEnumerable<StyleControlStylesNode> nodes)
        {
            HashSet<long> nodeIdsVisited = new HashSet<long>();
            List<StyleControlStylesNode> list = new List<StyleControlStylesNode>();
            foreach (StyleControlStylesNode node in nodes)
            {
                if (!nodeIdsVisited.Contains(node.NodeId))
                {
                    CollectChildNodesOnce(node, list, nodeIdsVisited);
                }
            }
            list.Sort(CompareNodesByDepth);
            return list;
        }

        /// <summary>
        /// Subtracts node1's depth from node2's, so deeper nodes sort first. Example: depths 4 and
        /// 2 compare as 2 - 4 = -2, putting the depth-4 node ahead.
        /// </summary>
        private int CompareNodesByDepth(StyleControlStylesNode node1, StyleControlStylesNode node2)
        {
            return NodeDepth(node2) - NodeDepth(node1);
        }

        /// <summary>
        /// Counts the node and all its ancestors; a node without a parent has depth 1.
        /// </summary>
        private int NodeDepth(ITreeTableNode node)
        {
            int nDepth = 1;
            while (node.Parent != null)
            {
                node = node.Parent;
                nDepth++;
            }
            return nDepth;
        }

        /// <summary>
        /// Post-order: children are added before the node itself. Children that aren't style nodes
        /// are skipped together with their subtrees.
        /// </summary>
        private void CollectChildNodesOnce(StyleControlStylesNode node, List<StyleControlStylesNode> list, HashSet<long> nodeIdsVisited)
        {
            for (int i = 0; i < node.ChildCount; i++)
            {
                StyleControlStylesNode child = node.GetChild(i) as StyleControlStylesNode;
                if (child != null && !nodeIdsVisited.Contains(child.NodeId))
                {
                    CollectChildNodesOnce(child, list, nodeIdsVisited);
                }
            }
            list.Add(node);
            nodeIdsVisited.Add(node.NodeId);
        }
        #endregion

        #region Compound Commands

        /// <summary>
        /// The finally makes sure the tree update and the parent's compound action end even when
        /// the callback throws, for example on a validation error.
        /// </summary>
        private void CompoundModification(VoidDelegate callback)
        {
            try
            {
                this.BeginCompoundModifcation();
                callback();
            }
            finally
            {
                EndCompoundModification();
            }
        }

        #endregion

        /// <summary>
        /// The node is refreshed at once, but focus only becomes pending; with bDoFocus it will
        /// select only this node.
        /// </summary>
        internal void RefreshNodeByEntryId(long lId, int nColumnIndex, bool bDoFocus)
        {
            StylesModel.RefreshNodeByEntryId(lId);
            if (bDoFocus)
            {
                _deferredFocus = DeferredFocus.FromEntryId(lId, nColumnIndex, true);
            }
        }

        internal void RefreshNodeByNodeId(long lNodeId, int nColumnIndex, bool bDoFocus)
        {                                    
            StylesModel.RefreshNodeByNodeId(lNodeId);
            if (bDoFocus)
            {
                _deferredFocus = DeferredFocus.FromNodeId(lNodeId, nColumnIndex, true);
            }
        }

        /// <summary>
        /// Moves focus later without touching the selection; FocusAndSelectNodeByNodeId below also
        /// replaces the selection.
        /// </summary>
        internal void FocusNodeByNodeId(long nodeId, int columnIndex)
        {
            _deferredFocus = DeferredFocus.FromNodeId(nodeId, columnIndex, false);
        }

        internal void FocusAndSelectNodeByNodeId(long nodeId, int columnIndex)
        {
            _deferredFocus = DeferredFocus.FromNodeId(nodeId, columnIndex, true);
        }

        /// <summary>
        /// The ids are copied into a new list before posting, so the later call doesn't depend on
        /// the caller's sequence staying unchanged.
        /// </summary>
        internal void SelectNodesByNodeId(IEnumerable<long> nodeIdsToSelect)
        {
            SystemInstances.Engine.InvokeInPrimaryThread(new DelayedSelectionDelegate(DelayedSelectNodes),
                new object[] { new List<long>(nodeIdsToSelect) }, true);
        }

        /// <summary>
        /// Cast of the tree's model; SetModel installs a StyleControlStylesModel on every call,
        /// including from the constructor.
        /// </summary>
        internal StyleControlStylesModel StylesModel
        {
            get
            {
                return (StyleControlStylesModel)_ttv.Model;
            }
        }

        #region private model access

        /// <summary>
        /// Reads through _model, so it throws when no document is set.
        /// </summary>
        private StyleDataModel DataModel
        {
            get { return _model.DataModel; }
        }

        /// <summary>
        /// Rebuilds all virtual nodes below the root of the model the next time
        /// the deferred method ExecuteOptionalDeferredActions is called.
        /// </summary>
        internal void TriggerRebuildModel()
        {
            _bRebuildModel = true;
        }

        /// <summary>
        /// Has no effect while a rebuild is also pending, because ExecuteOptionalDeferredActions
        /// then runs only the rebuild.
        /// </summary>
        internal void TriggerResortModel()
        {
            _bResortModel = true;
        }

        #endregion

        #region IStyleModelDisplayControlNotifyInformationalProfileChange Members

        /// <summary>
        /// Refills the required names before refreshing all nodes, so the refreshed display works
        /// from the new profile's set.
        /// </summary>
        public void OnInformationalProfileChanged()
        {
            try
            {
                _ttv.BeginUpdate();
                RefillRequiredStyleEntries();
                // Involves roughly also all the nodes when there is a new vis profile...
                StylesModel.RefreshAllNodes();
            }
            finally
            {
                _ttv.EndUpdate();
            }
        }

        /// <summary>
        /// Clears first, so a null document or profile leaves the set empty. Only
        /// IVisualElementIdentification6 elements add names, each through a new evaluator that
        /// lists the style entries the element requires.
        /// </summary>
        private void RefillRequiredStyleEntries()
        {
            _requiredStyleEntryNames.Clear();
            if (_model != null && _model.InformationalVisuProfile != null)
            {
                foreach (IVisualElementIdentification element in _model.InformationalVisuProfile.Content.Elements)
                {
                    IVisualElementIdentification6 elem6 = element as IVisualElementIdentification6;
                    if (elem6 != null)
                    {
                        StyleEntriesVisualElementAttributesEvaluator eval = new StyleEntriesVisualElementAttributesEvaluator();
                        eval.Initialize(elem6);
                        foreach (IReferencedStyleEntry refEntry in eval.AllRequiredStyleEntries())
                        {
                            _requiredStyleEntryNames.Add(refEntry.StyleEntryName);
                        }
                    }
                }
            }
        }

        #endregion

        #region dispose / component designer properties
        /// <summary>
        /// Disposes the designer's component container along with the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code von Designer generiert

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StyleControlStyles));
            this._ttv = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.SuspendLayout();
            // 
            // _ttv
            // 
            this._ttv.BackColor = System.Drawing.SystemColors.Window;
            this._ttv.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this._ttv, "_ttv");
            this._ttv.DoNotShrinkColumnsAutomatically = true;
            this._ttv.GridLines = false;
            this._ttv.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._ttv.HideSelection = true;
            this._ttv.ImmediateEdit = true;
            this._ttv.Indent = 20;
            this._ttv.KeepColumnWidthsAdjusted = true;
            this._ttv.Model = null;
            this._ttv.MultiSelect = true;
            this._ttv.Name = "_ttv";
            this._ttv.OpenEditOnDblClk = true;
            this._ttv.ReadOnly = false;
            this._ttv.Scrollable = true;
            this._ttv.ShowLines = false;
            this._ttv.ShowPlusMinus = true;
            this._ttv.ShowRootLines = true;
            // 
            // StyleControlStyles
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._ttv);
            this.Name = "StyleControlStyles";
            this.ResumeLayout(false);

        }

        #endregion

        #endregion
    }
}
