/*
 * Undoable edits to an SFC graph held by the editor's implementation object. Each action takes a
 * snapshot when it is built, using read access: an attribute's old text, a clone of an element
 * about to be removed plus its index in the parent, or a clone of an element to insert. Undo and
 * Redo later fetch the implementation object with write access, look the parent up by id, change
 * it at the stored index, and refresh cells between BeginUpdate and EndUpdate. Both return the ids
 * to select when the action was created with selection enabled. CompoundAction groups actions so
 * they undo in reverse and redo in order, with one layout.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	#region AbstractAction - base (SFC)
	/// <summary>
	/// Base of the actions below: holds the editor, an id for the affected item, and whether undo
	/// and redo report ids for selection.
	/// </summary>
	internal abstract class AbstractAction : IUndoableAction
	{
		#region Members
		protected SFCEditor _editor;
		protected long _id;
		protected bool _bSelection;
		#endregion
		#region constructor/destructor
		public AbstractAction(SFCEditor editor, bool bSelection)
		{
			if (editor == null)
			{
				throw new ArgumentNullException("editor");
			}

			_editor = editor;
			// _id starts as the implementation object's IDVOID; subclasses overwrite it with the
			// id of the item they change.
			_id = _editor.GetImplementationObject(false).IDVOID;
			_bSelection = bSelection;
		}
		#endregion
		#region IUndoableAction
		/// <summary>
		/// A description of this action, which can be shown in the edit menu regarding the next redo/undo
		/// </summary>
		public abstract string Description { get; }

		public long Id { get { return _id; } }

		/// <summary>
		/// True if undo and redo of this action report the affected ids for selection.
		/// </summary>
		public bool UpdateSelection { get { return _bSelection; } }

		/// <summary>
		/// Undo this action.
		/// </summary>
		/// <param name="bUpdate">TRUE indicates undo shoud refresh the editor after action, FALSE otherwise</param>
		/// <returns>List of Ids representing states or NULL</returns>
		public abstract LList<long> Undo(bool bUpdate);

		/// <summary>
		/// This function cancels the undo operation.
		/// </summary>
		/// <param name="bUpdate">TRUE indicates redo shoud refresh the editor after action, FALSE otherwise</param>
		/// <returns>List of Ids representing states or NULL</returns>
		public abstract LList<long> Redo(bool bUpdate);
		/// <summary>
		/// Never merges, so each action remains its own undo step.
		/// </summary>
		public bool Merge(IUndoableAction action)
		{
			return false;
		}
		/// <summary>
		/// The parameterless forms pass true so a standalone call refreshes the editor;
		/// CompoundAction calls its children with false instead.
		/// </summary>
		public object Undo()
		{
			return Undo(true);
		}
		public object Redo()
		{
			return Redo(true);
		}

		#endregion
		#region Helpers
		/// <summary>
		/// Returns null when the editor has no implementation object; write access is requested
		/// only by Undo and Redo, which modify the item.
		/// </summary>
		protected ISFCItem GetItem(long id, bool bWriteAccess)
		{
			ISFCImplementationObject impl = _editor.GetImplementationObject(bWriteAccess);
			if (impl != null)
			{
				return impl.FindItem(id);
			}
			return null;
		}
		protected ISFCAttribute GetAttribute(long id, bool bWriteAccess)
		{
			return GetItem(id, bWriteAccess) as ISFCAttribute;
		}
		/// <summary>
		/// Unlike GetItem this resolves through GetElement, which is used for containers and the
		/// elements they hold.
		/// </summary>
		protected ISFCElement GetElement(long id, bool bWriteAccess)
		{
			ISFCImplementationObject impl = _editor.GetImplementationObject(bWriteAccess);
			if (impl != null)
			{
				return impl.GetElement(id);
			}
			return null;
		}
		#endregion
	}
	#endregion
	#region CompoundAction
	internal class CompoundAction : AbstractAction
	{
		#region Members
		private bool _bSelectOnUndoRedoOnly;
		private LList<AbstractAction> _actions = new LList<AbstractAction>();
		#endregion
		#region constructor/destructor
		public CompoundAction(SFCEditor editor, bool bSelection, bool bSelectOnUndoRedoOnly)
			: base(editor, bSelection)
		{
			_bSelectOnUndoRedoOnly = bSelectOnUndoRedoOnly;
		}
		public CompoundAction(SFCEditor editor, bool bSelection)
			: this(editor, bSelection, false)
		{ }
		#endregion
		#region SFCEditor - Properties
		public bool SelectOnUndoRedoOnly { get { return _bSelectOnUndoRedoOnly; } }
		public int Count { get { return _actions.Count; } }
		#endregion
		#region IUndoableAction - Properties
		public override string Description { get { return string.Empty; } }
		#endregion

		/// <summary>
		/// Children are undone last to first, so each change is reverted before the ones it was
		/// built on, and each gets false so layout runs once here. Inserting at index 0 keeps
		/// selection in creation order: children A and B returning [a] and [b] are visited B then
		/// A, giving [b] and then [a, b].
		/// </summary>
		public override LList<long> Undo(bool bUpdate)
		{
			LList<long> lSelection = new LList<long>();
			try
			{
				// BeginUpdate sits inside try so the finally always pairs it with EndUpdate, even
				// when a child throws.
				_editor.BeginUpdate();
				for (int nIndex = _actions.Count - 1; nIndex >= 0; nIndex--)
				{
					AbstractAction action = _actions[nIndex];
					if (action != null)
					{
						LList<long> lEntry = action.Undo(false);
						if (_bSelection && (lEntry != null))
						{
							lSelection.InsertRange(0, lEntry);
						}
					}
				}
				if (bUpdate) { _editor.LayoutCells(); }
			}
			finally
			{
				_editor.EndUpdate();
			}
			return lSelection;
		}

		/// <summary>
		/// Replays children in the order they were added and appends their ids, so the selection
		/// order matches that of Undo.
		/// </summary>
		public override LList<long> Redo(bool bUpdate)
		{
			LList<long> lSelection = new LList<long>();
			try
			{
				_editor.BeginUpdate();
				foreach (AbstractAction action in _actions)
				{
					LList<long> lEntry = action.Redo(false);
					if (_bSelection && (lEntry != null))
					{
						lSelection.AddRange(lEntry);
					}
				}
				if (bUpdate) { _editor.LayoutCells(); }
			}
			finally
			{
				_editor.EndUpdate();
			}
			return lSelection;
		}

		/// <summary>
		/// The order of calls fixes the redo order; undo uses the reverse.
		/// </summary>
		public void AddAction(AbstractAction aa)
		{
			_actions.Add(aa);
		}
	}
	#endregion
	#region ChangeAttributeAction
	internal class ChangeAttributeAction : AbstractAction
	{
		#region Members
		private long _idAttribute;
		private string _stText;
		private string _stOldText;
		/// <summary>
		/// When set, the first Redo reports selection as configured and then forces _bSelection to
		/// true.
		/// </summary>
		private bool _bSuppressFirstOnly;
		#endregion
		#region constructor/destructor
		public ChangeAttributeAction(SFCEditor editor, long idAttribute, string stText, bool bSelection)
			: this(editor, idAttribute, stText, bSelection, false)
		{
		}
		public ChangeAttributeAction(SFCEditor editor, long idAttribute, string stText, bool bSelection, bool bSuppressFirstSelectionOnly)
			: base(editor, bSelection)
		{
			_bSuppressFirstOnly = bSuppressFirstSelectionOnly;
			_idAttribute = idAttribute;
			_stText = stText;
			// The previous text is read now, before any change; if the attribute is not found,
			// _stOldText stays null.
			ISFCAttribute attribute = GetAttribute(idAttribute, false);
			if (attribute != null)
			{
				_stOldText = attribute.Value.Value;
			}
			// The action is identified by the attribute instead of the IDVOID set by the base.
			_id = _idAttribute;
		}
		#endregion

		#region Helpers
		private void SetValue(ISFCAttribute attribute, string stText)
		{
			// an attribute can be NULL, if the step doesn't own any attribute
			if (attribute != null)
			{
				attribute.Value.Value = stText;
			}
		}
		#endregion

		#region IUndoableAction - Properties
		public override string Description { get { return string.Empty; } }
		#endregion
		/// <summary>
		/// The id is reported even if the attribute can no longer be found; only the write and the
		/// refresh depend on it being present.
		/// </summary>
		public override LList<long> Undo(bool bUpdate)
		{
			ISFCAttribute attribute = GetAttribute(_idAttribute, true);
			if (attribute != null)
			{
				SetValue(attribute, _stOldText);
				if (bUpdate) { _editor.RefreshEditorContent(false); }
			}
			LList<long> lSelection = new LList<long>();
			if (_bSelection)
			{
				lSelection.Add(_idAttribute);
			}
			return lSelection;
		}

		/// <summary>
		/// Example: built with bSelection false and suppress true, the first Redo returns an empty
		/// list, and every later Undo or Redo returns [idAttribute].
		/// </summary>
		public override LList<long> Redo(bool bUpdate)
		{
			ISFCAttribute attribute = GetAttribute(_idAttribute, true);
			if (attribute != null)
			{
				SetValue(attribute, _stText);
				if (bUpdate) { _editor.RefreshEditorContent(false); }
			}
			LList<long> lSelection = new LList<long>();
			if (_bSelection)
			{
				lSelection.Add(_idAttribute);
			}
			if(_bSuppressFirstOnly)
			{ // reset suppress to ensure undo remains operable
				_bSelection = true;
			}
			return lSelection;
		}

	}
	#endregion
	#region RemoveElementAction
	internal class RemoveElementAction : AbstractAction
	{
		#region Members
		private ISFCElement _oldelement;
		private int _nPos = -1;
		#endregion
		#region constructor/destructor
		/// <summary>
		/// Clones the element before it is removed so Undo has its own copy, and records its index
		/// through parent.Find. If the element or its parent is missing, _nPos stays -1 and both
		/// Undo and Redo only return an empty list.
		/// </summary>
		public RemoveElementAction(SFCEditor editor, long idItem, bool bSelection)
			: base(editor, bSelection)
		{
			ISFCElement oldelement = GetElement(idItem, false);
			if (oldelement != null)
			{
				_oldelement = oldelement.Clone() as ISFCElement;
				ISFCContainer parent = GetElement(oldelement.IdParent, false) as ISFCContainer;
				if (parent != null)
				{
					_nPos = parent.Find(oldelement);
				}
			}
			_id = idItem;
		}
		#endregion

		#region IUndoableAction - Properties
		public override string Description { get { return string.Empty; } }
		#endregion
		/// <summary>
		/// A fresh clone of the snapshot is inserted each time, so _oldelement itself stays out of
		/// the tree and the action can be undone and redone repeatedly.
		/// </summary>
		public override LList<long> Undo(bool bUpdate)
		{
			LList<long> lSelection = new LList<long>();
			if ((_nPos >= 0) && (_oldelement != null))
			{
				ISFCImplementationObject impl = _editor.GetImplementationObject(true);
				if (impl != null)
				{
					ISFCContainer parent = GetElement(_oldelement.IdParent, true) as ISFCContainer;
					if (parent != null)
					{
						ISFCElement clone = _oldelement.Clone() as ISFCElement;
						// insert
						if ((parent is ISFCBranch) && (_oldelement is ISFCSegment))
						{
							(parent as ISFCBranch).InsertSegment(_nPos, clone as ISFCSegment);
						}
						else if ((parent is ISFCSegment) && (_oldelement is ISFCSegmentElement))
						{
							(parent as ISFCSegment).InsertElement(_nPos, clone as ISFCSegmentElement);
						}
						else if ((parent is ISFCStep) && (_oldelement is ISFCActionAssociation))
						{
							(parent as ISFCStep).InsertActionAssociation(_nPos, clone as ISFCActionAssociation);
						}
						else
						{
							// Only three parent and child pairs can be restored: a segment in a
							// branch, a segment element in a segment, and an action association in
							// a step; any other combination throws.
							throw new InvalidOperationException("Undoaction does contain invalid information");
						}
						// update the cellWrappers
						try
						{
							_editor.BeginUpdate();
							// Cells are updated for the inserted clone with false as the second
							// argument; Redo passes true for the removed element.
							_editor.UpdateCells(clone, false, false);
							if (bUpdate) { _editor.LayoutCells(); }
						}
						finally
						{
							_editor.EndUpdate();
						}
						// create selection
						if (_bSelection)
						{
							// Ids are gathered by visiting the stored snapshot, not the inserted
							// clone.
							SFCIdCollector idColl = new SFCIdCollector(true, false);
							_oldelement.Accept(idColl);
							lSelection.AddRange(idColl.Ids);
						}
					}
				}
			}
			return lSelection;
		}

		/// <summary>
		/// Removes by the stored index, not by id, so it depends on the parent's children being in
		/// the same order as when the action was built.
		/// </summary>
		public override LList<long> Redo(bool bUpdate)
		{
			LList<long> lSelection = new LList<long>();
			if ((_nPos >= 0) && (_oldelement != null))
			{
				ISFCImplementationObject impl = _editor.GetImplementationObject(true);
				if (impl != null)
				{
					ISFCContainer parent = GetElement(_oldelement.IdParent, true) as ISFCContainer;
					if (parent != null)
					{
						// delete
						parent.Remove(_nPos);
						if (_bSelection)
						{
							ISFCElement select = parent;
							int nSelect = _nPos;
							// Selection falls to the element now at the removed index, or to the
							// one before it when the index is past the end. Example: with three
							// children, removing index 2 leaves Count 2, so index 1 is selected.
							if (nSelect >= parent.Count)
							{
								nSelect -= 1;
							}
							if (nSelect >= 0)
							{
								select = parent.Get(nSelect);
							}
							else if ((parent is ISFCSegment) && (parent.IdParent != parent.IDVOID))
							{
								// With the container now empty, a segment that has a parent
								// selects that parent element, except a macro, where the empty
								// segment itself is selected; in other cases the container stays
								// selected.
								select = impl.GetElement(parent.IdParent);
								if (select is ISFCMacro)
								{
									select = parent;
								}
							}
							if (select != null)
							{
								lSelection.Add(select.Id);
							}
						}
						// update the cellWrappers
						try
						{
							_editor.BeginUpdate();
							// Cells are updated for the removed snapshot with true as the second
							// argument, unlike Undo.
							_editor.UpdateCells(_oldelement, true, false);
							if (bUpdate) { _editor.LayoutCells(); }
						}
						finally
						{
							_editor.EndUpdate();
						}
					}
				}
			}
			return lSelection;
		}

	}
	#endregion
	#region InsertElementAction
	internal class InsertElementAction : AbstractAction
	{
		#region Members
		private ISFCElement _element;
		private long _idParent;
		private int _nPos = -1;
		#endregion
		#region constructor/destructor
		/// <summary>
		/// Stores a clone of the element to insert; _nPos is kept only if the parent container
		/// exists now, otherwise it stays -1 and Undo and Redo do nothing. The constructor does not
		/// insert; Redo does, and _id stays IDVOID until the first Redo.
		/// </summary>
		public InsertElementAction(SFCEditor editor, long idParent, int nPos, ISFCElement element, bool bSelection)
			: base(editor, bSelection)
		{
			if (element != null)
			{
				_idParent = idParent;
				_element = element.Clone() as ISFCElement;
				// only segments, segment-elements or action-associations are valid
				if (_element != null)
				{
					ISFCContainer parent = GetElement(_idParent, false) as ISFCContainer;
					if (parent != null)
					{
						_nPos = nPos;
					}
				}
			}
		}
		#endregion

		#region IUndoableAction - Properties
		public override string Description { get { return string.Empty; } }
		#endregion
		/// <summary>
		/// Removes the element at the stored index and picks the next selection the same way as
		/// RemoveElementAction.Redo.
		/// </summary>
		public override LList<long> Undo(bool bUpdate)
		{
			LList<long> lSelection = new LList<long>();
			if ((_nPos >= 0) && (_element != null))
			{
				ISFCImplementationObject impl = _editor.GetImplementationObject(true);
				if (impl != null)
				{
					ISFCContainer parent = GetElement(_idParent, true) as ISFCContainer;
					if (parent != null)
					{
						// remove again
						parent.Remove(_nPos);
						if (_bSelection)
						{
							ISFCElement select = parent;
							int nSelect = _nPos;
							if (nSelect >= parent.Count)
							{
								nSelect -= 1;
							}
							if (nSelect >= 0)
							{
								select = parent.Get(nSelect);
							}
							else if ((parent is ISFCSegment) && (parent.IdParent != parent.IDVOID))
							{
								select = impl.GetElement(parent.IdParent);
								if (select is ISFCMacro)
								{
									select = parent;
								}
							}
							if (select != null)
							{
								lSelection.Add(select.Id);
							}
						}
						// update the cellWrappers
						try
						{
							_editor.BeginUpdate();
							// After a Redo, _element is a copy of the inserted element, so the
							// cell update refers to what was in the tree.
							_editor.UpdateCells(_element, true, false);
							if (bUpdate) { _editor.LayoutCells(); }
						}
						finally
						{
							_editor.EndUpdate();
						}
					}
				}
			}
			return lSelection;
		}

		public override LList<long> Redo(bool bUpdate)
		{
			LList<long> lSelection = new LList<long>();
			if ((_nPos >= 0) && (_element != null))
			{
				ISFCImplementationObject impl = _editor.GetImplementationObject(true);
				if (impl != null)
				{
					ISFCContainer parent = GetElement(_idParent, true) as ISFCContainer;
					if (parent != null)
					{
						// Inserts a fresh clone at _nPos; the same three parent and child pairs as
						// in RemoveElementAction.Undo are accepted, and any other pair throws.
						ISFCElement clone = _element.Clone() as ISFCElement;
						// insert
						if ((parent is ISFCBranch) && (_element is ISFCSegment))
						{
							(parent as ISFCBranch).InsertSegment(_nPos, clone as ISFCSegment);
						}
						else if ((parent is ISFCSegment) && (_element is ISFCSegmentElement))
						{
							(parent as ISFCSegment).InsertElement(_nPos, clone as ISFCSegmentElement);
						}
						else if ((parent is ISFCStep) && (_element is ISFCActionAssociation))
						{
							(parent as ISFCStep).InsertActionAssociation(_nPos, clone as ISFCActionAssociation);
						}
						else
						{
							throw new InvalidOperationException("Undoaction does contain invalid information");
						}

						// set _element to the clone
						// NEEDED FOR AGAIN UNDO: it is not allowed to insert a element with an allready existing ID into the iec project!
						_element = clone.Clone() as ISFCElement;
						// set id
						_id = _element.Id;
						
						// update the cellWrappers
						try
						{
							_editor.BeginUpdate();
							// Cells are built from the inserted clone, while the selection ids
							// below come from the new snapshot.
							_editor.UpdateCells(clone, false, false);
							if (bUpdate) { _editor.LayoutCells(); }
						}
						finally
						{
							_editor.EndUpdate();
						}
						
						// create selection
						if (_bSelection)
						{
							SFCIdCollector idColl = new SFCIdCollector(true, false);
							_element.Accept(idColl);
							lSelection.AddRange(idColl.Ids);
						}
					}
				}
			}
			return lSelection;
		}
	}
	#endregion
}
