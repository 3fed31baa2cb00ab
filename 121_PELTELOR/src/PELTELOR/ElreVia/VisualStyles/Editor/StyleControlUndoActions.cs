/*
 * Implements the undoable edits of the style editor: value changes, entry and node inserts,
 * removals and moves, selection snapshots and localization key renames. Every action wraps the
 * display control it was built for. Its public Undo and Redo run the subclass step and then switch
 * the parent control to the action's page. Structural actions record positions, parents and
 * objects while redoing, and their undo reads those fields, so an undo is only meaningful after a
 * redo has run. Insert actions keep the entry and node IDs from their first redo and reapply them
 * on later redos, so the history keeps finding the same items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls;
using System.Windows.Forms;

#pragma warning disable 1591

namespace PELTELOR.ElreVia.VisualStyles.Editor {
	/// <summary>
	/// Base of every action here: Undo and Redo call the subclass step first and then select
	/// AffectedPage on the parent control, so the page shown is the one that just changed; both
	/// return null unless a subclass overrides them.
	/// </summary>
	internal abstract class AbstractUndoAction : IUndoableAction {

		#region Member fields
		/// <summary>
		/// Set once by the constructor, which rejects null, so the accessors below dereference it
		/// without checking.
		/// </summary>
		IStyleModelDisplayControl _control; // not null;
		#endregion

		/// <summary>
		/// Page that Undo and Redo make visible after applying their change.
		/// </summary>
		protected abstract StyleControlPageType AffectedPage { get; }		

		// === Initialization
		#region --------------------- Initialization

		internal AbstractUndoAction(IStyleModelDisplayControl control)
			: base() {
			if (control == null) {
				throw new ArgumentNullException("control");
			}
			_control = control;
		}
		#endregion Initialization

		#region IUndoableAction Members

		public virtual string Description {
			get { return "NoDescription"; }
		}

		public virtual object Undo() {
			this.DoUndo();
			_control.ParentControl.SelectedPageType = AffectedPage;
			return null;
		}

		public virtual object Redo() {
			this.DoRedo();
			_control.ParentControl.SelectedPageType = AffectedPage;
			return null;
		}

		/// <summary>
		/// Always false here and no action in this file overrides it, so each edit stays a separate
		/// history step.
		/// </summary>
		public virtual bool Merge(IUndoableAction action) {
			return false;
		}

		#endregion
        // === Member Functions/Methods

		protected abstract void DoUndo();
		protected abstract void DoRedo();

		// === Protected Accessors
		protected StyleDataModel DataModel {
			// Read through the parent control on every access rather than cached in the action.
			get {
				return _control.ParentControl.DataModel;
			}
		}

		protected IStyleModelDisplayControl DisplayControl {
			get { return _control; }
		}
		/// <summary>
		/// Each typed accessor casts the wrapped control and throws InvalidOperationException on a
		/// mismatch, so subclasses that use it take that control type in their constructor.
		/// </summary>
		protected StyleControlStyles StylesControl {
			get {
				return this.GetControl<StyleControlStyles>();
			}
		}

		protected StyleControlLocalization LocalizationControl {
			get {
				return this.GetControl<StyleControlLocalization>();
			}
		}

		/// <summary>
		/// returns the control cast to T.
		/// Throws an InvalidOperationException if the cast fails.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		private T GetControl<T>() where T : class {
			T ctrl = this.DisplayControl as T;
			if (ctrl == null) {
				throw new InvalidOperationException("GetControl<T> must only be called with a correct control");
			}
			return ctrl;									
		}



	}

	/// <summary>
	/// Holds an old and new value of one property: undo assigns the old one, redo the new one.
	/// Subclasses say where the value goes (Assign) and which view to update (RefreshControl).
	/// </summary>
	internal abstract class AssignSimpleValueAction<T> : AbstractUndoAction {

		private T _newValue;
		private T _oldValue;

		internal AssignSimpleValueAction(IStyleModelDisplayControl control, T newValue, T oldValue) : base(control) {
			_newValue = newValue;
			_oldValue = oldValue;
		}

		/// <summary>
		/// The model is written before the refresh so the view reads the value just assigned.
		/// </summary>
		private void DoAssign(T value) {
			this.Assign(this.DataModel, value);
			this.RefreshControl();
		}

		protected override void DoUndo() {
			DoAssign(_oldValue);
		}

		protected override void DoRedo() {
			DoAssign(_newValue);
		}

		protected abstract void Assign(StyleDataModel model, T value);
		protected abstract void RefreshControl();

	}



	/// <summary>
	/// Base for edits on the General page; subclasses only choose the model property and the
	/// matching refresh call.
	/// </summary>
	internal abstract class AssignGeneralControlAction<T> : AssignSimpleValueAction<T> {

		internal AssignGeneralControlAction(StyleControlGeneral control, T newValue, T oldValue) : base(control, newValue, oldValue) {
		}

		protected override StyleControlPageType AffectedPage {
			get {
				return StyleControlPageType.General;
			}
		}

		/// <summary>
		/// Uses a plain as-cast, which yields null instead of throwing; the constructor's
		/// StyleControlGeneral parameter is what keeps it non-null.
		/// </summary>
		protected StyleControlGeneral GeneralControl {
			get {
				StyleControlGeneral ctrl = this.DisplayControl as StyleControlGeneral;
				return ctrl;
			}
		}

	}

	/// <summary>
	/// Company field of the model; refresh updates only the company box.
	/// </summary>
	internal class AssignCompanyAction : AssignGeneralControlAction<string> {

		internal AssignCompanyAction(StyleControlGeneral control, string newValue, string oldValue) : base(control, newValue, oldValue) {
		}

		protected override void Assign(StyleDataModel model, string value) {
			model.Company = value;
		}

		protected override void RefreshControl() {
			this.GeneralControl.RefreshCompany();
		}

	}

	/// <summary>
	/// Name field of the model; refresh updates only the name box.
	/// </summary>
	internal class AssignNameAction : AssignGeneralControlAction<string> {

		internal AssignNameAction(StyleControlGeneral control, string newValue, string oldValue) : base(control, newValue, oldValue) {
		}

		protected override void Assign(StyleDataModel model, string value) {
			model.Name = value;
		}

		protected override void RefreshControl() {
			this.GeneralControl.RefreshName();
		}

	}

	/// <summary>
	/// Sets VersionString as given; refresh updates only the version box.
	/// </summary>
	internal class AssignVersionAction : AssignGeneralControlAction<string> {

		internal AssignVersionAction(StyleControlGeneral control, string newValue, string oldValue) : base(control, newValue, oldValue) {
		}

		protected override void Assign(StyleDataModel model, string value) {
			model.VersionString = value;
		}

		protected override void RefreshControl() {
			this.GeneralControl.RefreshVersion();
		}

	}


    #region Assign Styles Entries Stuff

    /// <summary>
    /// Base for value edits on the style entries page.
    /// </summary>
    internal abstract class AssignStyleEntriesControlAction<T> : AssignSimpleValueAction<T> {

        internal AssignStyleEntriesControlAction(StyleControlStyles control, T newValue, T oldValue)
            : base(control, newValue, oldValue) {
        }

        protected override StyleControlPageType AffectedPage {
            get {
                return StyleControlPageType.StyleEntries;
            }
        }

    }

    /// <summary>
    /// Edits one property of a single style entry. The entry is found by ID on every assign, so the
    /// action also reaches an entry that an insert action re-created under its original ID.
    /// </summary>
    internal abstract class ModifyStyleEntryValueAction<T> : AssignStyleEntriesControlAction<T> {
        private long _lId;

        internal ModifyStyleEntryValueAction(StyleControlStyles control, long lEntryId, T newValue, T oldValue)
            : base(control, newValue, oldValue) {
            _lId = lEntryId;
        }

        protected override void Assign(StyleDataModel model, T value) {
            // Overload resolution passes the looked-up entry to the entry-level Assign that
            // subclasses implement.
            Assign(model.GetEntryById(_lId), value);
        }

        protected abstract void Assign(StyleDataEntry entry, T value);

        protected override void RefreshControl() {
            // Redraws the entry's node and, when DoFocus is true, focuses the column this action
            // edited.
            this.StylesControl.RefreshNodeByEntryId(this._lId, this.ColumnIndex, this.DoFocus);
        }

        /// <summary>
        /// Column of the styles view the edited property is shown in; the subclasses here use 0
        /// name, 1 value, 2 type, 3 attributes and 5 comment.
        /// </summary>
        protected abstract int ColumnIndex { get; }

        /// <summary>
        /// True by default; only the name action lets the caller switch focusing off.
        /// </summary>
        protected virtual bool DoFocus {
            get {
                return true;
            }
        }

    }

    /// <summary>
    /// Comment text, column 5.
    /// </summary>
    internal class AssignStyleEntryCommentAction : ModifyStyleEntryValueAction<string> {

        internal AssignStyleEntryCommentAction(StyleControlStyles control, long lEntryId, string newValue, string oldValue)
            : base(control, lEntryId, newValue, oldValue) {
        }

        protected override void Assign(StyleDataEntry entry, string value) {
            entry.Comment = value;
        }

        protected override int ColumnIndex {
            get { return 5; }
        }
    }

    /// <summary>
    /// Entry type, column 2. Only the type changes; the stored value is left as it is.
    /// </summary>
    internal class AssignStyleEntryTypeAction : ModifyStyleEntryValueAction<VisualizationStyleEntryType> {

        internal AssignStyleEntryTypeAction(StyleControlStyles control, long lEntryId, VisualizationStyleEntryType newValue, VisualizationStyleEntryType oldValue)
            : base(control, lEntryId, newValue, oldValue) {
        }

        protected override void Assign(StyleDataEntry entry, VisualizationStyleEntryType value) {
            entry.Type = value;
        }
        
        protected override int ColumnIndex {
            get { return 2; }
        }

    }

    /// <summary>
    /// Entry value as an untyped object, column 1.
    /// </summary>
    internal class AssignStyleEntryValueAction : ModifyStyleEntryValueAction<object> {
        internal AssignStyleEntryValueAction(StyleControlStyles control, long lEntryId, object newValue, object oldValue)
            : base(control, lEntryId, newValue, oldValue) {
        }

        protected override void Assign(StyleDataEntry entry, object value) {
            entry.Value = value;
        }

        protected override int ColumnIndex {
            get { return 1; }
        }
    }

    /// <summary>
    /// Attributes string, column 3.
    /// </summary>
    internal class AssignStyleEntryAttributesAction : ModifyStyleEntryValueAction<string> {
        internal AssignStyleEntryAttributesAction(StyleControlStyles control, long lEntryId, string newValue, string oldValue)
            : base(control, lEntryId, newValue, oldValue) {
        }

        protected override void Assign(StyleDataEntry entry, string value) {
            entry.Attributes = value;
        }

        protected override int ColumnIndex {
            get { return 3; }
        }
    }
    
    /// <summary>
    /// Renames a whole entry; in a hierarchical view this can move its node to another depth.
    /// </summary>
    internal class AssignStyleEntryNameAction : ModifyStyleEntryValueAction<string> {
		private bool _bRebuildModel;
        private bool _bDoFocus;

        internal AssignStyleEntryNameAction(StyleControlStyles control, long lEntryId, string newValue, string oldValue, bool bDoFocus)
            : base(control, lEntryId, newValue, oldValue) {
			// In hierarchical mode each separator-delimited token of a name is one tree level, so
			// a change in token count changes the depth. Example: an old name of 2 tokens and a
			// new one of 3 give true, while renaming within 2 tokens gives false. Worked out once
			// from both names, so undo and redo treat it alike; both names must be non-null for
			// Split.
			_bRebuildModel = control.StylesModel.ModelType == StyleControlStylesModelType.Hierarchical &&
				             newValue.Split(StyleControlStylesModel.TOKEN_SEPARATOR).Length != oldValue.Split(StyleControlStylesModel.TOKEN_SEPARATOR).Length;
            _bDoFocus = bDoFocus;
        }

        /// <summary>
        /// After the name is set, a resort is always requested, and the tree is rebuilt only when
        /// the depth changed.
        /// </summary>
        protected override void Assign(StyleDataEntry entry, string value) {
            entry.Name = value;
            this.StylesControl.TriggerResortModel();
			if (_bRebuildModel) {
				this.StylesControl.TriggerRebuildModel();
			}
        }

        protected override int ColumnIndex {
            get { return 0; }
        }

        protected override bool DoFocus {
            get {
                return _bDoFocus;
            }
        }
    }
    #endregion Assign Styles Entries Stuff

    /// <summary>
    /// Renames a single token of a node's name at index _iIndex, rather than an entry's whole name.
    /// </summary>
    internal class AssignNodeNameAction : AssignStyleEntriesControlAction<string> {
        private long _nodeId;
        private int _iIndex;
        private bool _bRebuildModel;
        private bool _bDoFocus;

        internal AssignNodeNameAction(StyleControlStyles control, long nodeId, int iTokenIndex, string newValue, string oldValue, bool bDoFocus)
            : base(control, newValue, oldValue) {
            _iIndex = iTokenIndex;
            _nodeId = nodeId;
            // A separator inside the new token would add tree levels, so the rebuild flag is set.
            // Only newValue is checked, and the same flag also serves the undo back to oldValue.
            _bRebuildModel = this.StylesControl.StylesModel.ModelType == StyleControlStylesModelType.Hierarchical && newValue.Contains(StyleControlStylesModel.TOKEN_SEPARATOR.ToString());
            _bDoFocus = bDoFocus;
        }

        protected override void Assign(StyleDataModel model, string value) {
            // Looked up by node ID on every assign, so the current node object is used even after
            // a rebuild.
            StyleControlStylesNode node = this.StylesControl.StylesModel.FindNodeByNodeId(_nodeId) as StyleControlStylesNode;
            node.SetNameToken(value, _iIndex);
            this.StylesControl.TriggerResortModel();
			if (_bRebuildModel) {
				this.StylesControl.TriggerRebuildModel();
			}
        }

        protected override void RefreshControl() {
            // Token names are shown in column 0.
            this.StylesControl.RefreshNodeByNodeId(this._nodeId, 0, _bDoFocus);
        }

    }




    /// <summary>
    /// Removes a data entry by ID. Redo records the entry's index and object, and undo puts that
    /// same object back at that index.
    /// </summary>
    internal class RemoveStyleEntryAction : AbstractUndoAction {
        private StyleDataEntry _entryRemoved;
        private int _entryIndexRemoved;
        private long _entryIdToRemove;

        internal RemoveStyleEntryAction(StyleControlStyles control, long entryIdToRemove)
            : base(control) {
            _entryIdToRemove = entryIdToRemove;
        }

        protected override StyleControlPageType AffectedPage {
            get { return StyleControlPageType.StyleEntries; }
        }

        protected override void DoUndo() {
            this.DataModel.InsertEntry(this._entryIndexRemoved, this._entryRemoved);
        }

        protected override void DoRedo() {
            // Index and object are read before RemoveEntryById, while the ID still resolves; undo
            // needs both.
            this._entryIndexRemoved = this.DataModel.GetEntryIndexById(_entryIdToRemove);
            this._entryRemoved = this.DataModel.GetEntryById(_entryIdToRemove);
            this.DataModel.RemoveEntryById(_entryIdToRemove);
        }
    }

    /// <summary>
    /// Removes a node from the view tree, keeping its parent ID and its position among siblings so
    /// undo can reinsert the same node object there.
    /// </summary>
    internal class RemoveStyleNodeAction : AbstractUndoAction {
        private StyleControlStylesNode _nodeRemoved;
        private int _nodeIndexRemoved;
        private long _parentNodeId;
        private long _nodeIdToRemove;

        internal RemoveStyleNodeAction(StyleControlStyles control, long nodeIdToRemove) : base(control) {
            _nodeIdToRemove = nodeIdToRemove;
        }

        protected override StyleControlPageType AffectedPage {
            get { return StyleControlPageType.StyleEntries; }
        }

        protected override void DoUndo() {
            StylesControl.StylesModel.InsertNode(_parentNodeId, _nodeIndexRemoved, _nodeRemoved);
        }

        protected override void DoRedo() {
            _nodeRemoved = StylesControl.StylesModel.FindNodeByNodeId(_nodeIdToRemove) as StyleControlStylesNode;
            // The parent is stored by ID and resolved again by InsertNode on undo.
            _parentNodeId = _nodeRemoved._Parent.NodeId;
            _nodeIndexRemoved = _nodeRemoved.Parent.GetIndex(_nodeRemoved);
            StylesControl.StylesModel.RemoveNodeByNodeId(_nodeIdToRemove);
        }
    }
    





    /// <summary>
    /// Adds a data entry and a tree node for it. Subclasses choose the parent node and the index at
    /// which the node is inserted. The entry goes into the data model after the predecessor entry.
    /// </summary>
    internal abstract class InsertStyleEntryActionBase : AbstractUndoAction {

        /// <summary>
        /// -1 means no redo has run yet; after the first redo these hold the IDs every later redo
        /// reuses.
        /// </summary>
        private long _createdEntryId = -1;
        private long _createdNodeId = -1;

        private long _predecessorEntryId;
        private string _newName;
        private VisualizationStyleEntryType _type;
        private string _comment;
        private string _attributes;
        private object _value;

        internal InsertStyleEntryActionBase(StyleControlStyles control, long predecessorEntryId, string newName, VisualizationStyleEntryType type, object optValue, string comment, string attributes) : base(control) {
            _predecessorEntryId = predecessorEntryId;
            _newName = newName;
            _type = type;
            // A null value is replaced once, here, by the default for the type, so every redo
            // inserts the same value.
            if (optValue != null) {
                _value = optValue;
            } else {
                _value = StyleDataModel.GetDefaultValue(_type);
            }
            _comment = comment;
			_attributes = attributes;
        }


        protected override StyleControlPageType AffectedPage {
            get { return StyleControlPageType.StyleEntries; }
        }

        protected override void DoUndo() {
            // The node is removed before the entry it wraps, then the tree is resorted.
            StylesModel.RemoveNodeByNodeId(_createdNodeId);
            DataModel.RemoveEntryById(_createdEntryId);
            this.StylesControl.TriggerResortModel();
        }

        protected override void DoRedo() {
            // Each redo creates a fresh entry. The first time, its ID is kept. Later its ID is
            // rewritten to the kept one, e.g. the first redo yields 42, undo removes it, the next
            // redo yields 57 and SetEntryId sets it back to 42.
            long createdEntryId = this.DataModel.AddEntryAfter(_newName, _type, _value, _comment, _attributes, _predecessorEntryId);
            if (_createdEntryId == -1) {
                _createdEntryId = createdEntryId;
            } else {
                this.DataModel.SetEntryId(this.DataModel.GetEntryById(createdEntryId), _createdEntryId);
            }

            // After the branch above the entry carries _createdEntryId either way, so the node
            // wraps the right entry; its node ID follows the same keep-or-restore rule.
            StyleControlStylesNode newNode = new StyleControlStylesNode(this.StylesModel, this.DataModel.GetEntryById(_createdEntryId));
            if (this._createdNodeId == -1) {
                _createdNodeId = newNode.NodeId;
            } else {
                newNode.NodeId = _createdNodeId;
            }

            // Parent and index are worked out now from the current tree, not when the action was
            // built.
            this.ParentNodeForInsertion.InsertChild(this.NodeInsertionIndex, newNode);
            this.StylesControl.TriggerResortModel();
            // Focus lands on column 0 of the new node.
            this.StylesControl.FocusAndSelectNodeByNodeId(this._createdNodeId, 0); 
        }

        /// <summary>
        /// Returns the created node ID, which a caller can use right after inserting.
        /// </summary>
        public override object Redo() {
            base.Redo();
            return this._createdNodeId;
        }

        protected abstract StyleControlNodeBase ParentNodeForInsertion { get; }
        protected abstract int NodeInsertionIndex { get; }

        protected StyleControlStylesModel StylesModel {
            get { return StylesControl.StylesModel; }
        }


    }

    /// <summary>
    /// Inserts after a given node. If that node is a category, the new node goes inside it;
    /// otherwise it goes into the same parent.
    /// </summary>
    internal class InsertSiblingStyleEntryAction : InsertStyleEntryActionBase {

        private long _predecessorNodeId;

        internal InsertSiblingStyleEntryAction(StyleControlStyles control, long predecessorEntryId, long predecessorNodeId, string newName, VisualizationStyleEntryType type, object optValue, string comment, string attributes)
            : base(control, predecessorEntryId, newName, type, optValue, comment, attributes) {
            _predecessorNodeId = predecessorNodeId;
        }

        protected override StyleControlNodeBase ParentNodeForInsertion {
            get {
                StyleControlNodeBase preceedingNode = StylesModel.FindNodeByNodeId(_predecessorNodeId);
                return preceedingNode is StyleControlStylesCategoryNode ? preceedingNode : preceedingNode._Parent;
            }
        }

        protected override int NodeInsertionIndex {
            get {
                StyleControlNodeBase preceedingNode = StylesModel.FindNodeByNodeId(_predecessorNodeId);
                // One past the predecessor's position in the chosen parent, e.g. a predecessor at
                // index 2 gives index 3.
                return ParentNodeForInsertion.GetIndex(preceedingNode) + 1;
            }
        }

    }

    /// <summary>
    /// Appends the new node as the last child of a given parent node.
    /// </summary>
    internal class InsertChildStyleEntryAction : InsertStyleEntryActionBase {

		private long _parentNodeId;

		internal InsertChildStyleEntryAction(StyleControlStyles control, long predecessorEntryId, long parentNodeId, string newName, VisualizationStyleEntryType type, object optValue, string comment, string attributes)
            : base(control, predecessorEntryId, newName, type, optValue, comment, attributes) {
			_parentNodeId = parentNodeId;
        }

		protected override StyleControlNodeBase ParentNodeForInsertion {
			get {
				StyleControlNodeBase parent = StylesModel.FindNodeByNodeId(_parentNodeId);
				return  parent;
			}
		}

		protected override int NodeInsertionIndex {
			get { 
				// ChildCount as index places the node after all existing children.
				return ParentNodeForInsertion.ChildCount;
			}
		}
	}

	/// <summary>
	/// Adds a named tree node backed by a StyleVirtualEntriesTreeNode instead of a data-model
	/// entry, always as the parent's last child. It keeps its node ID across redos the same way the
	/// insert actions do.
	/// </summary>
	internal class InsertVirtualNodeAction : AbstractUndoAction {
		private long _parentNodeId;
		private string _name;
		private long _insertedNodeId = -1;

		internal InsertVirtualNodeAction(StyleControlStyles control, long parentNodeId, string name)
			: base(control)
		{
			_parentNodeId = parentNodeId;
			_name = name;
		}

		protected override StyleControlPageType AffectedPage {
			get { return StyleControlPageType.StyleEntries; }
		}

		/// <summary>
		/// Unlike the entry inserts, this returns the inserted node object, found again by its ID.
		/// </summary>
		public override object Redo() {
			base.Redo();
			StyleControlStylesNode node = StylesControl.StylesModel.FindNodeByNodeId(_insertedNodeId) as StyleControlStylesNode;
			return node;
		}
		protected override void DoUndo() {
            // Only the tree node is removed; the data model was not touched on insert.
            StylesControl.StylesModel.RemoveNodeByNodeId(_insertedNodeId);
		}

		protected override void DoRedo() {
			StyleControlNodeBase parent = this.StylesControl.StylesModel.FindNodeByNodeId(_parentNodeId);
			StyleControlNodeBase newNode = new StyleControlStylesNode(this.StylesControl.StylesModel, new StyleVirtualEntriesTreeNode(this._name));

			if (_insertedNodeId == -1) {
				_insertedNodeId = newNode.NodeId;
			} else {
				newNode.NodeId = _insertedNodeId;
			}

			this.StylesControl.StylesModel.InsertNode(_parentNodeId, parent.ChildCount, newNode);
		}
	}


    /// <summary>
    /// Moves an entry to a new index in the flat data list and shifts its tree node within its
    /// parent by the same offset.
    /// </summary>
    internal class MoveStyleEntryAction : AbstractUndoAction {

        private long _entryIdToMove;
        private int _newEntryIndex;
        private int _oldEntryIndex;
        private int _newNodeIndex;
        private int _oldNodeIndex;
        private long _parentNodeId;

		internal MoveStyleEntryAction(StyleControlStyles control, long entryId, int newIndex)
            : base(control) {
            
            _entryIdToMove = entryId;
            _newEntryIndex = newIndex;
        }

        protected override StyleControlPageType AffectedPage {
            get { return StyleControlPageType.StyleEntries; }
        }

        /// <summary>
        /// Moves the node and then the entry back to the positions recorded by the last redo.
        /// </summary>
        protected override void DoUndo() {
            StyleControlStylesNode node = StylesModel.FindNodeByEntryId(_entryIdToMove);
            StylesModel.RemoveNodeByNodeId(node.NodeId);
            StylesModel.InsertNode(_parentNodeId, _oldNodeIndex, node);

            StyleDataEntry entry = DataModel.GetEntryById(_entryIdToMove);
            DataModel.RemoveEntryById(_entryIdToMove);
            DataModel.InsertEntry(_oldEntryIndex, entry);
        }
        
        protected override void DoRedo() {
            StyleDataEntry entry = DataModel.GetEntryById(_entryIdToMove);
            // The old index is read before the entry is removed, while it is still in the list.
            this._oldEntryIndex = DataModel.GetEntryIndexById(_entryIdToMove);
            DataModel.RemoveEntryById(_entryIdToMove);
            DataModel.InsertEntry(_newEntryIndex, entry);

            StyleControlStylesNode node = StylesModel.FindNodeByEntryId(_entryIdToMove);
            _oldNodeIndex = node.Parent.GetIndex(node);
            // Same offset as the entry. Example: entry 4 to 6 is +2, so a node at index 1 in its
            // parent goes to 3.
            _newNodeIndex = _oldNodeIndex + _newEntryIndex - _oldEntryIndex;
            _parentNodeId = node._Parent.NodeId;

            StylesModel.RemoveNodeByNodeId(node.NodeId);
            StylesModel.InsertNode(_parentNodeId, _newNodeIndex, node);
        }

        protected StyleControlStylesModel StylesModel {
            get { return StylesControl.StylesModel; }
        }

    }








    /// <summary>
    /// Changes no data: undo and redo both just rebuild the styles tree.
    /// </summary>
    internal class TriggerRebuildModelUndoAction : AbstractUndoAction {

        internal TriggerRebuildModelUndoAction(StyleControlStyles control) : base(control) {
        }

        protected override StyleControlPageType AffectedPage {
            get { return StyleControlPageType.StyleEntries; }
        }

        protected override void DoRedo() {
            StylesControl.TriggerRebuildModel();
        }

        protected override void DoUndo() {
            StylesControl.TriggerRebuildModel();
        }
    }

    #region Select Additional Stuff

    /// <summary>
    /// Restores a recorded selection and focus on the styles page.
    /// </summary>
    internal abstract class StyleEntrySelectAndFocusActionBase : AbstractUndoAction {

        /// <summary>
        /// When true, redo does nothing, so the recorded state comes back only on undo.
        /// </summary>
        private bool _forUndoOnly;

        protected List<long> _selectedNodeIds = new List<long>();
        protected long _focusedNodeId = -1;
        protected int _focusedColumn;
        

        internal StyleEntrySelectAndFocusActionBase(StyleControlStyles control, bool forUndoOnly) : base(control) {
            _forUndoOnly = forUndoOnly;
        }

        protected override StyleControlPageType AffectedPage {
            get { return StyleControlPageType.StyleEntries; }
        }

        protected override void DoUndo() {
            Replay();
        }

        protected override void DoRedo() {
            if (!_forUndoOnly) {
                Replay();
            }
        }

        private void Replay() {
            StylesControl.SelectNodesByNodeId(_selectedNodeIds);
            // -1 marks no focus recorded, and focusing is skipped.
            if (_focusedNodeId != -1 && _focusedColumn != -1) {
                StylesControl.FocusNodeByNodeId(_focusedNodeId, _focusedColumn);
            }
        }

    }

    /// <summary>
    /// Records the selection and focused cell as they are when the action is constructed, not when
    /// it is redone.
    /// </summary>
    internal class StyleEntryCaptureSelectionAndFocusUndoAction : StyleEntrySelectAndFocusActionBase {

        internal StyleEntryCaptureSelectionAndFocusUndoAction(StyleControlStyles control, bool forUndoOnly)
            : base(control, forUndoOnly) {
            Capture();
        }

        private void Capture() {
            _selectedNodeIds.Clear();
            foreach (StyleControlNodeBase node in StylesControl.SelectedNodes) {
                _selectedNodeIds.Add(node.NodeId);
            }
            StyleControlNodeBase focusedNode;
            int col;
            if (StylesControl.GetFocusedNode(out focusedNode, out col)) {
                _focusedNodeId = focusedNode.NodeId;
                _focusedColumn = col;
            } else {
                // Both set to -1 so Replay only restores the selection.
                _focusedNodeId = -1;
                _focusedColumn = -1;
            }
        }

    }

    /// <summary>
    /// Selects the given node IDs on both undo and redo. It focuses column 0 of optNodeIdToFocus,
    /// and passing -1 skips focusing.
    /// </summary>
    internal class StyleEntrySelectExplicitNodesAction : StyleEntrySelectAndFocusActionBase {

        internal StyleEntrySelectExplicitNodesAction(StyleControlStyles control, IEnumerable<long> nodesToSelect, long optNodeIdToFocus) : base(control, false) {
            _selectedNodeIds.AddRange(nodesToSelect);
            _focusedNodeId = optNodeIdToFocus;
            _focusedColumn = 0;
        }

    }

    #endregion Select Additional Stuff








    




    /// <summary>
    /// Base for edits on the Strings page, giving access to the localization table and the view
    /// model of the key list.
    /// </summary>
    internal abstract class AbstractLocalizationControlAction : AbstractUndoAction {

        internal AbstractLocalizationControlAction(StyleControlLocalization control) : base(control) { 
        }

        protected override StyleControlPageType AffectedPage {
            get { return StyleControlPageType.Strings; }
        }

        protected LocalizationTable Localization {
            get { return DataModel.Localization; }
        }

        protected StyleControlLocalizationModel LocalizationModel {
            get { return LocalizationControl.LocalizationModel; }
        }


        /// <summary>
        /// True as soon as one language returns non-null text for the key.
        /// </summary>
        protected bool DoesAnyLanguageContainText(string key) {
            foreach (LocalizationLanguage lang in Localization.GetAllLanguages()) {
                if (lang.GetText(key) != null) {
                    return true;
                }
            }
            return false;
        }

        protected bool DoesViewModelContainText(string key) {
            // Scans only the direct children of the sentinel, comparing keys exactly.
            for (int i = 0; i < LocalizationModel.Sentinel.ChildCount; i++) {
                StyleControlLocalizationNode otherNode = LocalizationModel.Sentinel.GetChild(i) as StyleControlLocalizationNode;
                if (otherNode != null) {
                    if (otherNode.Key == key) {
                        return true;
                    }
                }
            }
            return false;
        }



    }

    /// <summary>
    /// Renames a localization key in every language and in the key list view.
    /// </summary>
    internal class AssignLocalizationKeyAction : AbstractLocalizationControlAction {
        private string _newValue;
        private string _oldValue;

        internal AssignLocalizationKeyAction(StyleControlLocalization control, string newValue, string oldValue) : base(control) {
            _newValue = newValue;
            _oldValue = oldValue;
        }

        protected override void DoRedo() {
            // The data model is renamed first: if it throws for a duplicate key, the view node is
            // left unchanged.
            RenameInDataModel(_newValue, _oldValue);
            RenameNode(_newValue, _oldValue);
        }

        protected override void DoUndo() {
            RenameInDataModel(_oldValue, _newValue);
            RenameNode(_oldValue, _newValue);
        }

        private void RenameNode(string newValue, string oldValue) {
            // The node is found by its current key and then given the new one; the view then
            // refreshes and resorts.
            StyleControlLocalizationNode node = LocalizationModel.FindNodeByKey(oldValue);
            node.Key = newValue;
            this.LocalizationControl.RefreshNodeByKeyAndFocus(newValue, 0);
            this.LocalizationControl.TriggerResortModel();
        }

        private void RenameInDataModel(string newValue, string oldValue) {
            // Checked for all languages before any is changed, so a clash leaves every language as
            // it was.
            if (DoesAnyLanguageContainText(newValue)) {
                throw new InvalidOperationException(string.Format(Resources.Strings.DuplicateTexts, newValue));
            }
            foreach (LocalizationLanguage lang in Localization.GetAllLanguages()) {
                lang.RenameKey(newValue, oldValue);                             
            }                       
        }

    }



}
#pragma warning restore 1591
